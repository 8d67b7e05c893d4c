/*
 * A per-particle component that keeps a ParticleData, works out from a given time whether the
 * particle is yet to appear, alive or finished, and switches its GameObject and collider to match.
 * ReceiveData must be called first, because it fetches the model manager, trail controller and
 * transform that the other methods use. While the particle is selected, it also moves a detector
 * highlight as the particle passes from detector to detector.
 */
using System;
using UnityEngine;

public class ParticleController : MonoBehaviour
{

    [HideInInspector]
    public ParticleState CurrentState;

    // should the display of anything relating to this particle be ON or OFF
    public bool BDisplayState = true;
    private ModelManager _modelManager;
    [HideInInspector]
    public ParticleTrailController ParticleTrailController;
    private Transform _mytransform;
    /// <summary>
    /// Read by SetCurrentDetector; while false, detector changes are ignored.
    /// </summary>
    private bool bSelected;
    [HideInInspector]
    public ParticleData ParticleData;
    [HideInInspector]
    public bool ActiveSelfStandIn;
    private bool _bShowDeadParticles;
    /// <summary>
    /// Last detector highlighted for this particle; it starts as null.
    /// </summary>
    private string _previousDetector;
    [HideInInspector]
    public float InitialLocalScale = 1;

    private void Initialize()
    {
        _modelManager = Utility.GetModelManager();
        ParticleTrailController = GetComponent<ParticleTrailController>();
        _mytransform = gameObject.GetComponent<Transform>();
    }


    public void ReceiveData(ParticleData particleData, string theName, Sprite theSprite, Color theColor)
    {
        Initialize();

        ParticleData = particleData;

        // The object is named by its track id, so track 42 becomes "42".
        gameObject.name = Convert.ToString(ParticleData.TrackId);

        ParticleTrailController.TrailColor = theColor;
    }


    /// <summary>
    /// Example with FirstTime 2 and LastTime 5: time 1 gives Potential, times 2 and 4.9 give Alive,
    /// and time 5 or later gives Dead.
    /// </summary>
    public ParticleState CheckStateByTime(float timeToCheck)
    {
        if (timeToCheck < ParticleData.FirstTime)
        {
            return ParticleState.Potential;
        }
        if (timeToCheck < ParticleData.LastTime)
        {
            return ParticleState.Alive;
        }
        return ParticleState.Dead;
    }

    public void HandleTimeSkip()
    {
        ParticleTrailController.HandleTimeSkip();
    }


    public void TransitionToState(ParticleState newState)
    {
        switch (newState)
        {
            case ParticleState.Potential:
                // Potential hides the object and turns off its collider.
                gameObject.SetActive(false);
                GetComponent<Collider>().enabled = false;
                break;
            case ParticleState.Dead:
                // Dead particles stay visible only when SetShowDeadParticles(true) has been called
                // on this controller.
                gameObject.SetActive(_bShowDeadParticles);
                break;
            case ParticleState.Alive:
                gameObject.SetActive(true);
                // Becoming alive clears the trail, so it does not connect to positions from before
                // the jump.
                ParticleTrailController.HandleTimeSkip();
                break;
        }
        CurrentState = newState;
    }


    /// <summary>
    /// Clears the trail first, then destroys the object at the end of the frame.
    /// </summary>
    public void Kill()
    {
        ParticleTrailController.Kill();
        Destroy(gameObject);
    }

    public void SetShowDeadParticles(bool bOnOff)
    {
        _bShowDeadParticles = bOnOff;
    }

    public void SetCurrentDetector(string currentDetector)
    {
        // Nothing happens unless the particle is selected and the detector has changed; a null
        // detector only removes the old highlight.
        if (bSelected && currentDetector != _previousDetector)
        {
            _modelManager.DeHighlightDetector(_previousDetector);
            if (currentDetector != null)
            {
                _modelManager.HighlightDetector(currentDetector);
            }
            _previousDetector = currentDetector;
        }
    }

    // size of particles usually depends on the type, so need to wait for particle instances to have their type set
    public void SetScale(float newScale)
    {
        _mytransform.localScale = new Vector3(newScale, newScale, newScale);
    }

    public float GetScale()
    {
        return _mytransform.localScale.x;
    }
}
