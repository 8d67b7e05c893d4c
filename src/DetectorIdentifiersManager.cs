/*
 * Places one small particle per detector identifier entry, scaled to the detector's size.
 * ReceiveData runs once, fetching the detector and particle system through
 * InitializeObjectReferences, emitting a particle for each entry and then overwriting their size
 * and position.
 */
using System.Collections.Generic;
using UnityEngine;

public class DetectorIdentifierData
{
    public Vector3 Position = new Vector3();
    public string Name = string.Empty;
    public Texture Texture = new Texture();
    public Sprite Sprite = new Sprite();
}

public class DetectorIdentifiersManager : MonoBehaviour
{
    /// <summary>
    /// Set in the constructor; a component added by Unity takes the particle system on its own
    /// object instead.
    /// </summary>
    private ParticleSystem _detectorIdentifiers;
    private ParticleSystem.Particle[] _points;
    private GameObject BelleII;
    private bool _initialized;
    public GameObject MyGo;

    public DetectorIdentifiersManager()
    {
    }

    public DetectorIdentifiersManager(ParticleSystem detectorIdentifiers)
    {
        _detectorIdentifiers = detectorIdentifiers;
    }

    public void Start()
    {
        InitializeObjectReferences();
        _initialized = false;
    }

    public void ReceiveData(List<DetectorIdentifierData> detectorIdentifierData)
    {
        // Only the first data set is shown; later calls return at once.
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        InitializeObjectReferences();

        MyGo = new GameObject("DetectorIdentifiers");
        MyGo.transform.parent = BelleII.transform;
        MyGo.transform.localPosition = Vector3.zero;

        _points = new ParticleSystem.Particle[detectorIdentifierData.Count];

        // Emit only creates the particles; GetParticles copies them out, the loop edits the
        // copies, and SetParticles writes them back.
        _detectorIdentifiers.Emit(_points.Length);

        var size = BelleII.transform.localScale.x;
        _detectorIdentifiers.GetParticles(_points);

        for (var i = 0; i < _points.Length; i++)
        {
            _points[i].startSize = 0.1f;
            // Positions are multiplied by the detector's x scale, so (0.2, 0.2, -0.2) at scale 2
            // becomes (0.4, 0.4, -0.4).
            _points[i].position = detectorIdentifierData[i].Position * size;
        }
        _detectorIdentifiers.SetParticles(_points, _points.Length);
    }

    private void Update()
    {
    }

    private void InitializeObjectReferences()
    {
        BelleII = Utility.GetBelleIIObject();
        // A system passed to the constructor is kept; otherwise the one on this object is used.
        if (!_detectorIdentifiers)
        {
            _detectorIdentifiers = GetComponent<ParticleSystem>();
        }
    }
}
