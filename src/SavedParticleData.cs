/*
 * Holds one particle's values at a saved moment, filled by SetFromParticleData from a ParticleData
 * plus an index and save time given by the caller.
 */
using System;
using UnityEngine;

public class SavedParticleData
{
    // Event specific data
    public int Index;
    public float TimeSaved;

    // Particle specific data
    public int TrackId;
    public int ParentTrackId;
    public string ParticleType = string.Empty;
    public Color SpriteColor = new Color();
    public Vector3 InitialMomentum = new Vector3();
    public Vector3 CurrentMomentum = new Vector3();
    public Vector3 FinalMomentum = new Vector3();
    public float FirstTime;
    public float LastTime;
    public Vector3 FinalPosition = new Vector3();

    public float InitialEnergy;
    public float CurrentEnergy;
    public float FinalEnergy;
    public float LeptonNumber;
    public float Charge;

    public ParticleDataMeasurement[] Measurements;
    public float[] MeasurementTimeStamps;

    // Methods
    public void SetFromParticleData(int index, float timeSaved, ParticleData particleData)
    {
        // Only some fields are copied; the momenta, energies and Charge keep whatever values they
        // already hold.
        Index = index;
        TimeSaved = timeSaved;
        TrackId = particleData.TrackId; 
        ParentTrackId = particleData.ParentTrackId; 
        ParticleType = particleData.ParticleType; 
        SpriteColor = particleData.SpriteColor; 
        FirstTime = particleData.FirstTime;
        LastTime = particleData.LastTime;
        FinalPosition = particleData.FinalPosition;
        LeptonNumber = particleData.LeptonNumber;
        // Arrays are assigned by reference, so this record and the source ParticleData share the
        // same measurements and time stamps.
        Measurements = particleData.Measurements;
        MeasurementTimeStamps = particleData.MeasurementTimeStamps;
    }
}
