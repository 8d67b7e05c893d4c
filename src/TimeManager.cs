/*
 * Runs the playback clock of the loaded event. Each frame, while unpaused, with the event loaded
 * and _endTime positive, the time grows by frame time times 10 to the log speed times the fine
 * speed. It wraps inside the loop window when looping is on, and at _endTime either asks
 * EventManager for the next event or returns to _startTime. The time-flow sprite shows paused,
 * playing or a manual jump, and UI calls set the time, speeds and loop bounds.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    public float FinePlaybackSpeedMin;                                        // minimum for fine playback multiplier
    public float FinePlaybackSpeedMax = 50f;                                  // maximum for fine playback multiplier

    [HideInInspector] public bool BStopTimeIncrementingIndependentOfPause = false;

    public float EndOfEventTimeBufferInSeconds = 10.0f;       // reasonable default after on/off of reading status
    
    /// <summary>
    /// Playback starts paused; TogglePause is the only switch.
    /// </summary>
    private bool _paused = true;                // pauses the current time counter

    private float _finePlaybackSpeed = 3;       // fine-tune multiplier
    private float _currentTime;                 // current time in seconds
    /// <summary>
    /// A large default so the end is not reached before SetEndTime runs.
    /// </summary>
    private float _endTime = 9999999.0f;        // time when event/simulation ends (for GUI/slider)
    private float _timeLastFrame;               // used for one-shot saving of new start time
    /// <summary>
    /// Set by SetCurrentTime so that CheckTimeStatus leaves the jump sprite in place for that
    /// frame.
    /// </summary>
    private bool _timeModified;
    private bool _bLoop;                        // true = looping
    private float _loopStartTime;               // seconds
    private float _loopEndTime;                 // seconds
    /// <summary>
    /// An exponent of ten: 0 gives a factor of 1, 1 a factor of 10, and -1 a factor of 0.1.
    /// </summary>
    private float _logPlaybackSpeed = 0.0f;     // indirectly modified via slider (logarithmic slider)
    private float _startTime;

    // GUI Components
    private GameObject _timeCanvas;

    // Managers
    private EventManager _eventManager;
    
    // References
    private SpriteController _spriteController;

    void Start()
    {
        _eventManager = Utility.GetEventManager();
    }

    void Update()
    {
        // Fetch reference
        if (!_spriteController)
        {
            // Searched by tag every frame until found; the sprite stays untouched until then.
            GameObject spriteObject = GameObject.FindWithTag("TimeFlowIndicator");
            if (spriteObject)
            {
                _spriteController = spriteObject.GetComponent<SpriteController>();
            }
        }

        // If playing
        if (!_paused && _eventManager.LoadingState == LoadingState.Loaded && _endTime > 0.0f)
        {
            UpdateTime();
        }

        CheckTimeStatus();
    }

    private void CheckTimeStatus()
    {
        // After a manual jump the sprite is kept for one frame, then the flag is cleared and the
        // play or pause sprite returns.
        if (!_timeModified && _spriteController != null)
        {
            if (_paused)
            {
                _spriteController.SetSprite(SpriteController.SpriteName.SpriteB);
            }
            else
            {
                _spriteController.SetSprite(SpriteController.SpriteName.SpriteC);
            }
        }
        _timeModified = false;
    }

    private void UpdateTime() // Increment current time by speed (game objects speed, increments once per frame)
    {
        _timeLastFrame = _currentTime;
        // E.g. deltaTime 0.02 s, log speed 1 and fine speed 3 advance the clock by 0.02 × 10 × 3 =
        // 0.6 s.
        _currentTime += Time.deltaTime * Mathf.Pow(10, _logPlaybackSpeed) * _finePlaybackSpeed;

        // The loop test uses > and comes before the end test; with a loop end beyond _endTime, the
        // end handling fires first once the time passes _endTime.
        if (_bLoop && _currentTime > _loopEndTime) _currentTime = _loopStartTime;

        CheckForTimeLoop();
    }

    // End-of-event handling: Loop or cycle to next event
    private void CheckForTimeLoop()
    {
        if (_currentTime >= _endTime)
        {
            if (_eventManager.EndOfEventHandling == LoopOrCycleEvents.CycleEvents)
            {
                // For collisions, this expects sensor and track data for two background particles to be present
                _eventManager.StartNextEvent();
            }
            else
            {
                // Replay restarts at _startTime, not at the loop start.
                _currentTime = _startTime;
            }
        }
    }
    
    // Called from UI
    public void SetCurrentTime(float newTime)
    {
        if (_spriteController != null)
        {
            // Going back or staying in place shows SpriteA; going forward shows SpriteC.
            if (newTime <= _currentTime)
            {
                _spriteController.SetSprite(SpriteController.SpriteName.SpriteA);
            }
            else
            {
                _spriteController.SetSprite(SpriteController.SpriteName.SpriteC);
            }
        }

        _currentTime = newTime;
        _timeLastFrame = _currentTime;
        _timeModified = true;
        
        // A time at or past _endTime triggers end handling at once, even while paused.
        CheckForTimeLoop();
    }

    public void SetStartTime(float newStartTime)
    {
        _startTime = newStartTime;
    }

    public void SetEndTime(float newEndTime)
    {
        // The stored end includes the buffer: SetEndTime(20) with the default 10 makes GetEndTime
        // return 30.
        _endTime = newEndTime + EndOfEventTimeBufferInSeconds;
    }

    public void SetLogPlaybackSpeed(float newScalar)
    {
        _logPlaybackSpeed = newScalar;
    }

    public void SetFinePlaybackSpeed(float newScalar)
    {
        // Unlike ModifyFinePlaybackSpeed, this value is not clamped to the min and max.
        _finePlaybackSpeed = newScalar;
    }

    public void ModifyFinePlaybackSpeed(float delta)
    {
        _finePlaybackSpeed += delta;
        // Clamped after adding; with FinePlaybackSpeedMin left at 0, e.g. 3 - 5 gives 0 and stops
        // time from advancing.
        _finePlaybackSpeed = _finePlaybackSpeed > FinePlaybackSpeedMax ? FinePlaybackSpeedMax : _finePlaybackSpeed;
        _finePlaybackSpeed = _finePlaybackSpeed < FinePlaybackSpeedMin ? FinePlaybackSpeedMin : _finePlaybackSpeed;
    }

    public void TogglePause()
    {
        _paused = !_paused;
    }

    /// Getters
    public float GetCurrentTime()
    {
        return _currentTime;
    }

    public float GetTimeLastFrame()
    {
        return _timeLastFrame;
    }

    public float GetStartTime()
    {
        return _startTime;
    }

    public float GetEndTime()
    {
        return _endTime;
    }

    public float GetFinePlaybackSpeed()
    {
        return _finePlaybackSpeed;
    }

    public float GetLogPlaybackSpeed()
    {
        return _logPlaybackSpeed;
    }

    public float GetCurrentSimulationSpeed()
    {
        // The same factor that UpdateTime multiplies frame time by.
        return Mathf.Pow(10, _logPlaybackSpeed) * _finePlaybackSpeed;
    }

    public void SetLoopToggle(bool bLoop)
    {
        _bLoop = bLoop;
    }

    public void SetLoopStartTime(float loopStartTime)
    {
        _loopStartTime = loopStartTime;
    }

    public void SetLoopStartTimeToCurrentTime()
    {
        SetLoopStartTime(_currentTime);
    }

    public void SetLoopEndTime(float loopEndTime)
    {
        _loopEndTime = loopEndTime;
    }

    public void SetLoopEndTimeToCurrentTime()
    {
        SetLoopEndTime(_currentTime);
    }

    public bool GetLoopOnOff()
    {
        return _bLoop;
    }

    public float GetLoopStartTime()
    {
        return _loopStartTime;
    }

    public float GetLoopEndTime()
    {
        return _loopEndTime;
    }
}
