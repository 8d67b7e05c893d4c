/*
 * Keeps the loaded particle lookup tables and owns one ParticleSystemController per particle type,
 * each created from a prefab as a child of this object. ReceiveData first destroys the previous
 * systems, then matches this object's scale to the BelleII object and builds the new ones. The
 * setters pass size, trail and show-dead settings to every system, or to every particle in them,
 * and the trail getters read them back from the first particle of the first system. It also keeps
 * a list of selected particles and can gather a track's descendants into a dictionary grouped by
 * type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// ReSharper disable InconsistentNaming

public class ParticleSystemsManager : MonoBehaviour
{
    /// <summary>
    /// Fetched in Start and again in ReceiveData, which may be called before Start.
    /// </summary>
    private GameObject BelleII;


    [HideInInspector]
    public Dictionary<string, List<ParticleData>> ParticlesDataByType;
    [HideInInspector]
    public Dictionary<int, ParticleData> ParticleDataByTrackId;
    [HideInInspector]
    public Dictionary<int, List<ParticleData>> ParticlesDataByParentTrackId;

    public GameObject ParticleSystemPrefab;
    public GameObject ParticleGameObjectPrefab;

    private bool _bShowDeadParticles;

    /// <summary>
    /// Uses the default string comparer, so keys here are case-sensitive, unlike the constants
    /// lookup.
    /// </summary>
    private readonly Dictionary<string, ParticleSystemController> _particleSystemControllersByParticleType = new Dictionary<string, ParticleSystemController>();

    // keep track of which particles are selected, so we know when we can remove other particles from view
    public readonly List<ParticleController> SelectedParticles = new List<ParticleController>();


    public void Start()
    {
        InitializeObjectReferences();   
    }



    public void ReceiveData(Dictionary<string, List<ParticleData>> particlesDataByType, Dictionary<int, ParticleData> particleDataByTrackId, Dictionary<int, List<ParticleData>> particlesDataByParentTrackId)
    {
        InitializeObjectReferences();
        
        // Without this, Add below would throw for any type loaded before, and the old objects
        // would stay in the scene.
        DestroyCurrentParticleSystems();

        ParticlesDataByType = particlesDataByType;
        ParticleDataByTrackId = particleDataByTrackId;
        ParticlesDataByParentTrackId = particlesDataByParentTrackId;

        // we need to match the scale of the BelleII object with this gameobject
        // because we have manually matched the position when initialising
        // then every time we update the position of belle we will update the position of the individual particle systems
        // this means it can all be moved and scaled and located together.
        gameObject.transform.localScale = BelleII.transform.localScale;

        // The Keys and Values of one Dictionary enumerate in the same order, so index i pairs a
        // type with its list.
        var particlesDataListsArray = ParticlesDataByType.Values.ToArray();
        var particlesDataKeysArray = ParticlesDataByType.Keys.ToArray();

        for (int i = 0; i < ParticlesDataByType.Count; i++)
        {
            // lets instantiate a new particleSystem object, and position it at 0 inside this object


            var currentParticleSystemObject = Instantiate(ParticleSystemPrefab, Vector3.zero, Quaternion.identity, gameObject.transform);
            // A zero local position puts every system at this object's origin, so moving or
            // scaling this object moves them all.
            currentParticleSystemObject.transform.localPosition = Vector3.zero;


            // need to give it the particlesData and the prefab for the GameObject each particle has attached to it
            ParticleSystemController newParticleSystemController = currentParticleSystemObject.GetComponent<ParticleSystemController>();
            // Builds the points and particle objects of this type.
            newParticleSystemController.ReceiveData(particlesDataListsArray[i], ParticleGameObjectPrefab);


            _particleSystemControllersByParticleType.Add(particlesDataKeysArray[i], newParticleSystemController);
        }
    }

    private void InitializeObjectReferences()
    {
        BelleII = Utility.GetBelleIIObject();
    }
    
    /// <summary>
    /// Kill destroys the particle objects, which live under BelleII; then the system object itself
    /// is destroyed.
    /// </summary>
    private void DestroyCurrentParticleSystems()
    {
        foreach (KeyValuePair<string, ParticleSystemController> keyValuePair in _particleSystemControllersByParticleType)
        {
            keyValuePair.Value.Kill();
            Destroy(keyValuePair.Value.gameObject);
        }
        _particleSystemControllersByParticleType.Clear();
    }



    public void SetParticleSize(float newVal)
    {
        foreach (KeyValuePair<string, ParticleSystemController> particleSystemDataKeyPair in _particleSystemControllersByParticleType)
        {
            var particleSystemController = particleSystemDataKeyPair.Value;
            particleSystemController.SetParticleSize(newVal);
        }
    }

    public void SetParticleTrailLength(int newVal)
    {
        foreach (KeyValuePair<string, ParticleSystemController> particleSystemDataKeyPair in _particleSystemControllersByParticleType)
        {
            var particleSystemController = particleSystemDataKeyPair.Value;
            foreach (var particleController in particleSystemController.ParticleControllers)
            {
                // Sets every trail's length; the matching getter reads only the first one.
                particleController.ParticleTrailController.Length = newVal;
            }
        }
    }

    public int GetParticleTrailLength()
    {
        // Throws InvalidOperationException when no systems exist, and IndexOutOfRangeException if
        // the first system has no particles.
        return _particleSystemControllersByParticleType.First().Value.ParticleControllers[0].ParticleTrailController.Length;
    }

    public void SetParticleTrailVertexDistance(float newVal)
    {
        foreach (KeyValuePair<string, ParticleSystemController> particleSystemDataKeyPair in _particleSystemControllersByParticleType)
        {
            var particleSystemController = particleSystemDataKeyPair.Value;
            foreach (var particleController in particleSystemController.ParticleControllers)
            {
                // Applied to every trail, like the length setter.
                particleController.ParticleTrailController.MinVertexDistance = newVal;
            }
        }
    }

    public float GetParticleTrailVertexDistance()
    {
        return _particleSystemControllersByParticleType.First().Value.ParticleControllers[0].ParticleTrailController.MinVertexDistance;
    }

    public void SetShowDeadParticles(bool bOnOff)
    {
        foreach (KeyValuePair<string, ParticleSystemController> particleSystemDataKeyPair in _particleSystemControllersByParticleType)
        {
            var particleSystemController = particleSystemDataKeyPair.Value;
            foreach (var particleController in particleSystemController.ParticleControllers)
            {
                particleController.SetShowDeadParticles(bOnOff);
            }
            // The particle flags are set before the system's, because the system then reapplies
            // states and TransitionToState reads each particle's flag.
            particleSystemController.SetShowDeadParticles(bOnOff);
        }
        // Kept so GetShowDeadParticles can answer without asking a system.
        _bShowDeadParticles = bOnOff;
    }

    public bool GetShowDeadParticles()
    {
        return _bShowDeadParticles;
    }




    public void RegisterParticleAsSelected(ParticleController pc)
    {
        // The list accepts the same controller twice; Remove takes out only one occurrence.
        SelectedParticles.Add(pc);
    }

    public void DeregisterParticleAsSelected(ParticleController pc)
    {
        SelectedParticles.Remove(pc);
    }


    /// <summary>
    /// Depth-first: each child is added, then its own children. Example: track 1 with children 2
    /// and 3, where 2 has child 4, adds 2, 4, 3. A track with no children adds nothing.
    /// </summary>
    private void AddAllSubchildrenParticlesToDictionary(int trackId, ref Dictionary<string, List<ParticleData>> dictionary)
    {
        List<ParticleData> particlesDataList;
        if (ParticlesDataByParentTrackId.TryGetValue(trackId, out particlesDataList))
        {
            foreach (var particleData in particlesDataList)
            {
                AddParticleDataToDictionary(particleData, dictionary);
                AddAllSubchildrenParticlesToDictionary(particleData.TrackId, ref dictionary);
            }
        }
    }

    private void AddParticleDataToDictionary(ParticleData particleData, Dictionary<string, List<ParticleData>> dictionary)
    {
        // Appends to the type's list, or starts a new one-element list for a type not seen yet.
        if (dictionary.ContainsKey(particleData.ParticleType))
        {
            dictionary[particleData.ParticleType].Add(particleData);
        }
        else
        {
            var particleDataList = new List<ParticleData> {particleData};
            dictionary.Add(particleData.ParticleType,particleDataList);
        }
    }

}
