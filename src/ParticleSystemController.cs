/*
 * Draws every particle of one type as a point in a single Unity ParticleSystem, paired by index
 * with one ParticleController GameObject per particle. ReceiveData must run first: it caches
 * references, emits one point per particle, builds the controllers and sets _bDataReceived, which
 * gates Update. Each frame, the current time decides each particle's state. Live particles are
 * placed by interpolating within the measurement whose time stamps bracket that time, particles
 * yet to appear are parked far below, and finished ones sit at their final position. Point colour
 * is set only when the state changes, and sizes are reapplied once per particle after each size
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
// ReSharper disable InconsistentNaming

public class ParticleSystemController : MonoBehaviour
{

    public string ParticleType;


    private ParticleData[] _particlesData;
    /// <summary>
    /// Per-particle measurement index cached from the last frame; -1 means there is none and forces
    /// a new search.
    /// </summary>
    private int[] _previousMeasurementIndex;


    private ParticleSystem _myparticleSystem;
    private ParticleSystem.Particle[] _points;

    private GameObject _belleII;
    private TimeManager _timeManager;
    private ParticleConstantsManager _particleConstantsManager;

    private GameObject _particleObjectsParent;
    public ParticleController [] ParticleControllers;

    private bool _bDataReceived;
    /// <summary>
    /// 0.35 by default; alive points use half of it as their start size and dead points a tenth.
    /// </summary>
    private float _currentParticleScale = 0.5f * 0.7f;
    private bool _bShowDeadParticles;
    private Vector3 _faraway;
    private bool _allParticlesScaled = false;
    /// <summary>
    /// One flag per particle; _allParticlesScaled becomes true once all of them are set, which
    /// stops further scaling checks.
    /// </summary>
    private bool[] _hasBeenScaledAlready;


    void Update()
    {
        UpdateParticles();
    }


    public void ReceiveData(List<ParticleData> particlesDataList, GameObject particleGameObjectPrefab)
    {
        InitializeObjectReferences();

        // The type comes from the first entry, so an empty list throws here.
        ParticleType = particlesDataList[0].ParticleType;
        gameObject.name = "ParticleSystem_" + ParticleType;

        // Points of particles that have not started yet are moved here, out of view.
        _faraway = new Vector3(0, -10000, 0);


        
        _particlesData = new ParticleData[particlesDataList.Count];
        _previousMeasurementIndex = new int[particlesDataList.Count];

        for (int i = 0; i < _particlesData.Length; i++)
        {
            _particlesData[i] = particlesDataList[i];
            // Starting at -1 makes the first live frame of every particle run a search.
            _previousMeasurementIndex[i] = -1;
        }

        _points = new ParticleSystem.Particle[_particlesData.Length];

        // Emits exactly one point per particle, so _points[i], _particlesData[i] and
        // ParticleControllers[i] all describe the same particle.
        _myparticleSystem.Emit(_points.Length);

        GetComponent<ParticleSystemRenderer>().material = _particleConstantsManager.GetMaterialByParticleType(ParticleType);

        GetComponent<ParticleSystemRenderer>().material.SetTexture("_MainTex", _particleConstantsManager.GetTextureByParticleType(ParticleType));

        // Destroys particle objects left from an earlier ReceiveData; on the first call
        // ParticleControllers is null and nothing happens.
        Kill();

        _particleObjectsParent = new GameObject { transform = { parent = transform } };
        // this GameObject will be under the ParticleSystems_XXX lists, right under that object. Again it means we can 
        // position the whole kit'n'kaboodle together, which we need.
        _particleObjectsParent.transform.localPosition = Vector3.zero;
        _particleObjectsParent.name = "ParticleObjects";

        ParticleControllers = new ParticleController [_particlesData.Length];
        // Name, sprite and colour are looked up once for the type and passed to every particle.
        var particleDisplayName = _particleConstantsManager.GetFriendlyNameByParticleType(ParticleType);
        var particleSprite = _particleConstantsManager.GetSpriteByParticleType(ParticleType);
        var particleColor = _particleConstantsManager.GetColorByParticleType(ParticleType);


        for (int i = 0; i < _particlesData.Length; i++)
        {

            // Particle objects are children of the BelleII object, so the positions set each frame
            // are in its local space.
            GameObject currentParticleGameObject = Instantiate(particleGameObjectPrefab, Vector3.zero, Quaternion.identity, _belleII.transform);

            currentParticleGameObject.transform.localPosition = Vector3.zero;

            // as a component, also have a particle controller attached

            ParticleControllers[i] = currentParticleGameObject.GetComponent<ParticleController>();

            // give the particle controller all the relevant data
            ParticleControllers[i].ReceiveData(_particlesData[i], particleDisplayName,particleSprite, particleColor);

        }

        // From here on, Update moves the particles.
        _bDataReceived = true;

        _allParticlesScaled = false;
        _hasBeenScaledAlready = null;
        // Resizing a null array creates a new one filled with false, so every particle is scaled
        // once more.
        Array.Resize(ref _hasBeenScaledAlready, _particlesData.Length);
        
    }


    private void InitializeObjectReferences()
    {
        _belleII = Utility.GetBelleIIObject();
        _timeManager = Utility.GetTimeManager();
        _particleConstantsManager = Utility.GetParticleConstantsManager();
        _myparticleSystem = GetComponent<ParticleSystem>();
    }

    private void UpdateParticles()
    {
        if (_bDataReceived)
        {
            // update the particles
            _myparticleSystem.GetParticles(_points);
            float currentTime = _timeManager.GetCurrentTime();
            for (int i = 0; i < _particlesData.Length; i++)
            {
                // get the state of the current particle
                ParticleData particleData = _particlesData[i];
                float[] timeStamps = particleData.MeasurementTimeStamps;
                ParticleDataMeasurement[] measurements = particleData.Measurements;
                ParticleController particleController = ParticleControllers[i];
                ParticleState currentState = CheckStateByTime(currentTime, particleData.FirstTime, particleData.LastTime);
                

                // check if the current particle point meta, i.e. its life-cycle is such that it should change state, then
                // do the checks and act accordingly.
                if (ParticleControllers[i].CurrentState != currentState)
                {
                    // ref writes the new start colour straight into _points[i]; the controller
                    // then records the state, so this runs only on a change.
                    TransitionParticleToNewState(ref ParticleControllers[i],ref _points[i], currentState);
                }
                if (particleController.CurrentState == ParticleState.Potential)
                {
                    _points[i].position = _faraway;
                }
                else if (particleController.CurrentState == ParticleState.Alive)
                {
                    // only equalize its size after we check which type it is and what scale it should be


                    if (!_allParticlesScaled && !_hasBeenScaledAlready[i])
                    {
                        // At the default scale of 0.35, this gives a start size of 0.175, while
                        // the object's local scale becomes 0.35.
                        _points[i].startSize = 0.5f * _currentParticleScale;
                        particleController.SetScale(_currentParticleScale);
                        _hasBeenScaledAlready[i] = true;
                        // All rescans every flag each time one is set.
                        if (_hasBeenScaledAlready.All(scaled => scaled))
                        {
                            _allParticlesScaled = true;
                        }
                    }

                    int previousMeasurementIndex = _previousMeasurementIndex[i];
                    if (previousMeasurementIndex >= 0)
                    {
                        // The cached index stays valid while timeStamps[idx] <= currentTime <
                        // timeStamps[idx+1]. Example: with stamps 0, 1, 2, a cached 0 and a time
                        // of 1.5, the check fails, so the index is searched again.
                        if (timeStamps[previousMeasurementIndex] > currentTime || timeStamps[previousMeasurementIndex + 1] <= currentTime)
                        {
                            previousMeasurementIndex = -1;
                        }
                    }
                    if (previousMeasurementIndex < 0)
                    {
                        // The result is stored, so later frames within the same interval skip the
                        // search.
                        previousMeasurementIndex = Utility.BinarySearch(timeStamps, currentTime);

                        _previousMeasurementIndex[i] = previousMeasurementIndex;
                    }

                    // A negative index, or the last one, which has no following stamp, leaves this
                    // particle where it was for this frame.
                    if (previousMeasurementIndex < 0 || previousMeasurementIndex >= timeStamps.Length - 1)
                        continue;
                    
                    ParticleDataMeasurement dataPoint = measurements[previousMeasurementIndex];
                    float time = dataPoint.PreTime;
                    float time2 = dataPoint.PostTime;
                    Vector3 m = dataPoint.PrePoint;
                    float diff = time2 - time;
                    if (diff > 0)
                    {
                        Vector3 p2 = dataPoint.PostPoint;
                        Vector3 delta = p2 - m;
                        // Linear interpolation: PreTime 1, PostTime 3 and a time of 2 give a
                        // factor of 0.5, the midpoint of PrePoint and PostPoint. With a zero or
                        // negative span, PrePoint is used as it is.
                        float factor = (currentTime - time) / diff;

                        m += delta * factor;
                    }
                    _points[i].position = m;
                    // The point and the object move together; the trail then records from the
                    // object's new local position.
                    particleController.transform.localPosition = m;
                    particleController.ParticleTrailController.RecordPosition();

                    // possible should just inject the current detectorName into the particleData
                    particleController.SetCurrentDetector(dataPoint.DetectorName);



                }
                else
                {
                    // only equalize its size after we check which type it is and what scale it should be
                    

                    if (!_allParticlesScaled && !_hasBeenScaledAlready[i])
                    {
                        // Dead points are a fifth of the alive size, 0.035 at the default scale.
                        _points[i].startSize = 0.1f * _currentParticleScale;
                        ParticleControllers[i].SetScale(_currentParticleScale);
                        _hasBeenScaledAlready[i] = true;
                        if (_hasBeenScaledAlready.All(scaled => scaled))
                        {
                            _allParticlesScaled = true;
                        }
                    }

                    Vector3 finalPosition = particleData.FinalPosition;
                    _points[i].position = finalPosition;
                    particleController.transform.localPosition = finalPosition;
                }
            }
            // Writes all points back; without this, the positions and sizes changed above would
            // not be shown.
            _myparticleSystem.SetParticles(_points, _points.Length);



        }
    }

    /// <summary>
    /// Uses the same boundaries as ParticleController.CheckStateByTime, but takes the times as
    /// arguments.
    /// </summary>
    public ParticleState CheckStateByTime(float timeToCheck, float firstTime, float lastTime)
    {
        if (timeToCheck < firstTime)
        {
            return ParticleState.Potential;
        }
        if (timeToCheck < lastTime)
        {
            return ParticleState.Alive;
        }
        return ParticleState.Dead;
    }

    public void TransitionParticleToNewState(ref ParticleController particleController, ref ParticleSystem.Particle point, ParticleState particleState)
    {
        int trackid = particleController.ParticleData.TrackId;


        if (particleState == ParticleState.Potential)
        {
            point.startColor = Color.clear;
        }
        else if (particleState == ParticleState.Alive)
        {
            // need to only use particle color set from the data
            if (trackid == -6)
            {
                // Track ids -6 and -7 get fixed orange and blue; any other live particle is white.
                point.startColor = new Color(1, 0.5f,0f, 1);

            }
            else if (trackid == -7)
            {
                point.startColor = new Color(0, 0f, 1f, 1);

            }
            else
            {
                point.startColor = Color.white;
            }
        }
        else if (particleState == ParticleState.Dead)
        {
            // Net effect for Dead: white only when dead particles are shown and the track id is
            // zero or more; clear otherwise.
            if (trackid < 0)
            {
                point.startColor = Color.clear;
            }
            else if (_bShowDeadParticles)
            {
                point.startColor = Color.white;
            }
            if (!_bShowDeadParticles)
            {
                point.startColor = Color.clear;

            }
        }

        // After the point's colour is set, the controller updates its GameObject and CurrentState.
        particleController.TransitionToState(particleState);
    }

    /// <summary>
    /// Reapplies each particle's current state, so colour and visibility follow a changed show-dead
    /// setting without waiting for a state change. ReceiveData must have run first.
    /// </summary>
    public void UpdateParticleStates()
    {
        _myparticleSystem.GetParticles(_points);
        for (int i = 0; i < _particlesData.Length; i++)
        {

            TransitionParticleToNewState(ref ParticleControllers[i], ref _points[i], ParticleControllers[i].CurrentState);

        }
        _myparticleSystem.SetParticles(_points, _points.Length);


    }

    public void SetShowDeadParticles(bool bOnOff)
    {
        _bShowDeadParticles = bOnOff;
        UpdateParticleStates();

    }

    public void SetParticleSize(float newSize)
    {
        // Every particle is resized again by the one-time scaling in UpdateParticles.
        _currentParticleScale = newSize;
        _allParticlesScaled = false;
        // _hasBeenScaledAlready is created in ReceiveData, so this must come after it.
        Array.Clear(_hasBeenScaledAlready, 0, _hasBeenScaledAlready.Length);
    }

    /// <summary>
    /// Each controller clears its trail and destroys its object; the arrays keep the destroyed
    /// references until they are replaced.
    /// </summary>
    public void Kill()
    {
        if (ParticleControllers != null)
        {
            foreach (ParticleController particleController in ParticleControllers)
            {
                particleController.Kill();
            }
        }
    }
}
