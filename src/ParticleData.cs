/*
 * Holds one particle track: its ids, type, time span, measurements with matching time stamps, and
 * final position.
 */
using System;
using UnityEngine;
// ReSharper disable InconsistentNaming

public class ParticleData
{
    public int TrackId;
    public int ParentTrackId;
    public string ParticleType = String.Empty;
    public string FriendlyName = String.Empty;
    public float FirstTime;
    public float LastTime;
    public ParticleDataMeasurement[] Measurements;
    /// <summary>
    /// Indexed like Measurements; ParticleSystemController searches it by time and reads the
    /// measurement at the same index.
    /// </summary>
    public float[] MeasurementTimeStamps;
    public float LeptonNumber;
    public Color SpriteColor = new Color();
    public Vector3 FinalPosition = new Vector3();
}
