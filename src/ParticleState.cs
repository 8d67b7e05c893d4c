/// <summary>
/// A particle's life-cycle by time: before its first time, up to its last time, and after it.
/// </summary>
public enum ParticleState
{
    Potential,
    Alive,
    Dead
}
