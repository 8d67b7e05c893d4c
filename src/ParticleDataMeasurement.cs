/*
 * One measured step of a track: start and end points with their times, and the detector it lies
 * in.
 */
using UnityEngine;
// ReSharper disable InconsistentNaming

public class ParticleDataMeasurement
{
    public int TrackId;
    public int ParentTrackId;
    public string ParticleType;
    public string DetectorName;
    public Vector3 PrePoint;
    public float PreTime;
    public Vector3 PostPoint;
    public float PostTime;
    public Vector3 Position;
    public float Time;
}
