/// <summary>
/// An event's load: the default, NotLoading, means that nothing is loading yet.
/// </summary>
public enum LoadingState
{
    NotLoading,
    Loading,
    Loaded
}
