using System.Collections;
using UnityEngine;

/// <summary>
/// EventController.cs handles the time manipulation 
/// functions during run-time. 
/// The functions are mapped to the Vive controller 
/// so does not have any parameters. 
/// </summary>
public class EventController : MonoBehaviour
{
    // public properties
    public float TimeDamping = 0.25f;
    /// <summary>
    /// Toggling slow motion multiplies then divides by this, so it must be nonzero; with 0.25,
    /// speed and damping go to a quarter and back.
    /// </summary>
    public float SlowMoFactor = 0.25f;
    public bool DebugMode { get; set; }

    // private members
    private bool _paused = true;
    /// <summary>
    /// True until the first event is started by the user; NextEvent then loads index 1 instead of
    /// advancing.
    /// </summary>
    private bool _freshScene;
    private bool _slowMo;
    private bool _eventLoaded;
    private float _eventStartTime;
    private float _eventEndTime;
    private GameObject _timeCanvas;
    private EventManager _eventManager;
    private TimeManager _timeManager;
    private SpriteController _spriteController;
    private DetectorController _detectorController;

    public bool IsPaused()
    {
        return _paused;
    }

    // Use this for initialization
    private void Start()
    {
        _eventManager = Utility.GetEventManager();
        _timeManager = Utility.GetTimeManager();
        _detectorController = Utility.GetDetectorController();

        _freshScene = true;
    }

    // Update is called once per frame
    private void Update()
    {
        // Find canvas in hierarchy and initialize corresponding variables
        if (!DebugMode && !_timeCanvas)
        {
            // Searched each frame until found, because the HUD canvas may appear after this
            // component starts.
            _timeCanvas = GameObject.FindWithTag("CanvasHUD");

            if (_timeCanvas && !_spriteController)
            {
                var timeSpeedIndicator = GameObject.FindWithTag("TimeSpeedIndicator");
                if (timeSpeedIndicator)
                {
                    _spriteController = timeSpeedIndicator.GetComponent<SpriteController>();
                }
                // Hidden until SetEventTimes shows it once an event has loaded.
                _timeCanvas.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Toggles whether the event is paused or playing
    /// </summary>
    public void ToggleTime()
    {
        if (_eventLoaded)
        {
            _timeManager.TogglePause();
            // Tracked here as well as in TimeManager; both flip together, so they stay in step
            // only while all pause changes go through this method.
            _paused = !_paused;
        }
    }

    /// <summary>
    /// Changes the time of the current event
    /// </summary>
    /// <param name="deltaTime">Determines change in time</param>
    public void ChangeTime(float deltaTime)
    {
        if (_eventLoaded)
        {
            // check for the controller mode
            if (Mathf.Approximately(deltaTime, 0))
            {
                return;
            }

            // Example: a scrub of 1.0 with damping 0.25 moves time by 0.25; in slow motion it is
            // 0.0625.
            var newTime = _timeManager.GetCurrentTime() + deltaTime * TimeDamping;
            // Steps that would leave the event's time range are dropped, not clamped to the edge.
            if (newTime >= _eventStartTime && newTime <= _eventEndTime)
            {
                _timeManager.SetCurrentTime(newTime);
            }
        }
    }

    public void ToggleSlowMotion()
    {
        if (_eventLoaded)
        {
            var playbackSpeed = _timeManager.GetFinePlaybackSpeed();

            if (_slowMo)
            {
                _timeManager.SetFinePlaybackSpeed(playbackSpeed / SlowMoFactor);
                TimeDamping /= SlowMoFactor;
            }
            else
            {
                _timeManager.SetFinePlaybackSpeed(playbackSpeed * SlowMoFactor);
                TimeDamping *= SlowMoFactor;
            }
            
            if (_spriteController)
            {
                _spriteController.ToggleSprites();
            }

            _slowMo = !_slowMo;
        }
    }

    /// <summary>
    /// Loads the previous event as defined in the EventManager
    /// </summary>
    public void PreviousEvent()
    {
        // Index 1 and below count as the start, so index 0 cannot be reached by going back.
        if (_eventManager.GetCurrentEventIndex() > 1)
        {
            _eventManager.StartPreviousEvent();
            StartCoroutine("SetEventTimes");
        }
        else
        {
            Debug.Log("Requesting previous event, but first event already loaded...");
        }
    }

    /// <summary>
    /// Loads the next event as defined in the EventManager
    /// </summary>
    public void NextEvent()
    {
        if (!_eventManager.LoadEventOnStart)
        {
            _eventManager.LoadEventOnStart = true;
        }
        if (_freshScene)
        {
            // The first press loads event 1, not the one after the start-up event.
            _eventManager.LoadEvent(1);
            _freshScene = false;
        }
        else
        {
            _eventManager.StartNextEvent();
        }

        StartCoroutine("SetEventTimes");
    }

    /// <summary>
    /// Loads the B event as defined in the EventManager
    /// </summary>
    public void LoadBEvent()
    {
        // Fixed index; EventCsvFiles must hold at least 12 entries or LoadEvent throws.
        _eventManager.LoadEvent(11);
        StartCoroutine("SetEventTimes");
    }

    /// <summary>
    /// Resets everything on the scene and loads a fresh scene
    /// </summary>
    public void ResetEvent()
    {
        if (!_eventLoaded)
        {
            return;
        }

        if (!_paused)
        {
            ToggleTime();
        }

        // Slow motion is switched off, so its speed and damping are undone.
        if (_slowMo)
        {
            ToggleSlowMotion();
        }

        // Index 0 serves as the reset event.
        _eventManager.LoadEvent(0);
        _freshScene = true;

        if (_timeCanvas && _timeCanvas.activeSelf)
        {
            _timeCanvas.SetActive(false);
        }

        if (_spriteController)
        {
            _spriteController.SetOriginalSprite();
        }
        else
        {
            Debug.Log("EventScriptController: No spriteController has been found. Are you running in debug mode (without controllers)?");
        }
    }

    /// <summary>
    /// Runs once per load; _eventLoaded stays true from the earlier event, so controls keep working
    /// on old times until this finishes.
    /// </summary>
    private IEnumerator SetEventTimes()
    {
        // wait for the event to be loaded
        while (_eventManager.LoadingState != LoadingState.Loaded)
        {
            yield return null;
        }
        
        _eventStartTime = _timeManager.GetStartTime();
        _eventEndTime = _timeManager.GetEndTime();

        // Initialize canvas
        if (_timeCanvas && !_timeCanvas.activeSelf)
        {
            _timeCanvas.SetActive(true);
        }

        // Each load applies the detector rotation again to the particle roots.
        _detectorController.RotateParticles();

        _eventLoaded = true;
    }

    public void RepositionTimeCanvas()
    {
        _timeCanvas.transform.localPosition = new Vector3(0, -0.23f, .24f);
        _timeCanvas.transform.localRotation = Quaternion.Euler(23.4f, 189.8f, 3.9f);
    }
}
