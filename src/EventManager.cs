using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public enum LoopOrCycleEvents
{
    LoopEvents,  // Loops the current event (replays the event all over to start) 
    CycleEvents,  // CyclesTo the next event (plays the next event after the 
}

public class EventManager : MonoBehaviour
{
    /// <summary>
    /// EventTitleImages must be at least as long as this, since Update looks titles up by the same
    /// index.
    /// </summary>
    public TextAsset[] EventCsvFiles = new TextAsset[3];
    public Texture[] EventTitleImages = new Texture[3];
    public int IndexOfEventToLoadOnStart;
    public bool LoadEventOnStart = true;
    public LoopOrCycleEvents EndOfEventHandling;
    [HideInInspector]
    public string CurrentEventName = string.Empty;
    [HideInInspector]
    public LoadingState LoadingState;

    private ParticleSystemsManager _particleSystemsManager;
    private PathLinesManager _pathLinesManager;
    private TimeManager _timeManager;
    private CurrentEventTitleSpriteController _currentEventTitleSpriteController;
    public List<DetectorIdentifierData> DetectorIdentifierData;

    /// <summary>
    /// -1 means no event yet; StartNextEvent then loads index 0.
    /// </summary>
    private int _currentEventIndex = -1;
    private readonly Dictionary<string, List<ParticleData>> _particlesDataByType = new Dictionary<string, List<ParticleData>>();
    private readonly Dictionary<int, ParticleData> _particleDataByTrackId = new Dictionary<int, ParticleData>();
    private readonly Dictionary<int, List<ParticleData>> _particlesDataByParentTrackId = new Dictionary<int, List<ParticleData>>();
    private Thread _readingThread;
    [HideInInspector]
    public bool BEventDataLoaded;
    private bool _bEventDataDistributed;
    private float _earliestTime;
    private float _latestTime;
    private ParticleConstantsManager _particleConstantsManager;

    public void Start()
    {
        InitializeObjectReferences();

        _particleConstantsManager.LoadData();

        if (LoadEventOnStart)
        {
            LoadEvent(IndexOfEventToLoadOnStart);
        }
    }

    private void InitializeObjectReferences()
    {
        _particleConstantsManager = Utility.GetParticleConstantsManager();
        _particleSystemsManager = Utility.GetParticleSystemsManager();
        _pathLinesManager = Utility.GetPathLinesManager();
        _timeManager = Utility.GetTimeManager();
        _currentEventTitleSpriteController = Utility.GetEventCanvasI().GetComponentInChildren<CurrentEventTitleSpriteController>();
    }

    /// <summary>
    /// Starts the graphical representation of the next event listed 
    /// in the GraphAssets GameObject
    /// 
    /// The events are to be found in the Assets/Event folder
    /// </summary>
    public void StartNextEvent()
    {
        if (_currentEventIndex + 1 < EventCsvFiles.Length)
        {
            LoadEvent(_currentEventIndex + 1);
        }
        else
        {
            LoadEvent(0);
        }
    }

    /// <summary>
    /// Starts the graphical representation of the previous event listed 
    /// in the GraphAssets GameObject
    /// 
    /// The events are to be found in the Assets/Event folder
    /// </summary>
    public void StartPreviousEvent()
    {
        // From index 0 this wraps to the last event.
        if (_currentEventIndex - 1 >= 0)
        {
            LoadEvent(_currentEventIndex - 1);
        }
        else
        {
            LoadEvent(EventCsvFiles.Length - 1);
        }
    }

    public void LoadEvent(string eventName)
    {
        var newIndex = -1;
        for (var i = 0; i < EventCsvFiles.Length; i++)
        {
            // With duplicate names the last match wins.
            if (EventCsvFiles[i].name == eventName)
            {
                newIndex = i;
            }
        }
        
        
        if (newIndex >= 0)
        {
            LoadEvent(newIndex);
        }
        else
        {
            Debug.Log("invalid event name, could not load event: " + eventName);
        }
        
    }

    /// <summary>
    /// Loads the event specified by the index argument as defined in the GraphAssets GameObject
    /// 
    /// Each event index is a link to an Asset contained in the Assets/Events folder
    /// 
    /// Update: Reading the graph happens in a background thread, to improve performance
    /// Data is retrieved once ReadingThread is no longer alive
    /// </summary>
    public void LoadEvent(int eventIndex)
    {
        // A load in progress rejects new requests silently.
        if (LoadingState == LoadingState.Loading)
        {
            return;
        }
        
        if (eventIndex >= 0)
        {
            // Set only for a valid index, so an invalid one leaves the state as it was.
            LoadingState = LoadingState.Loading;
            CurrentEventName = EventCsvFiles[eventIndex].name;
            Debug.Log("loading event: " + CurrentEventName);

            BEventDataLoaded = false;
            _bEventDataDistributed = false;
            // The dictionaries are cleared on the main thread before the reader starts; Update
            // hands them out only when the thread has finished.
            _particlesDataByType.Clear();
            _particleDataByTrackId.Clear();
            _particlesDataByParentTrackId.Clear();

            _currentEventIndex = eventIndex;
            // Empty rows, such as the one a final newline leaves, are dropped.
            var csvFileRows = EventCsvFiles[eventIndex].text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Parsing runs off the main thread; the shared fields are read by Update only after
            // IsAlive becomes false.
            _readingThread = new Thread(() => { ReadEventCSV(ref csvFileRows); });
            _readingThread.Start();
        }
        else
        {
            Debug.Log("invalid event index, could not load event index: " + eventIndex);
        }
    }

    /// <summary>
    /// Sets behavior at the end of the currently loaded event
    /// </summary>
    /// <param name="newSetting">If true, loops the current event. If false, cycles to the next event in line</param>
    public void SetEndOfEventHandling(LoopOrCycleEvents newSetting)
    {
        EndOfEventHandling = newSetting;
    }

    public void Update()
    {
        // Waits for LoadEvent to have made a thread; _bEventDataDistributed makes the hand-off run
        // once per load.
        if (_readingThread != null && !_readingThread.IsAlive && !_bEventDataDistributed)
        {
            BEventDataLoaded = true;
            
            if (_particleSystemsManager)
            {
                _particleSystemsManager.ReceiveData(_particlesDataByType, _particleDataByTrackId, _particlesDataByParentTrackId);
            }

            if (_pathLinesManager)
            {
                _pathLinesManager.ReceiveData(_particlesDataByType);
            }

            if (_timeManager)
            {
                // Current time is set to the earliest time, so playback starts at the beginning of
                // the event.
                _timeManager.SetCurrentTime(_earliestTime);
                _timeManager.SetStartTime(_earliestTime);
                _timeManager.SetEndTime(_latestTime);
            }
            
            if (_currentEventTitleSpriteController)
            {
                _currentEventTitleSpriteController.SetImage(EventTitleImages[_currentEventIndex]);
            }

            _bEventDataDistributed = true;
            LoadingState = LoadingState.Loaded;
        }
    }

    public bool IsLoading()
    {
        return _readingThread.IsAlive;
    }

    private void AssignDetectorIdentifierData()
    {
        DetectorIdentifierData = new List<DetectorIdentifierData>();

        // The same object is changed and added again each time, so every list entry ends up
        // holding the last values.
        var data = new DetectorIdentifierData
        {
            Name = "PXD",
            Texture = Resources.Load("Sprites/Detectors/PXD-white") as Texture,
            Sprite = Resources.Load<Sprite>("Sprites/Detectors/PXD-white"),
            Position = new Vector3(0.2f, 0.2f, -0.2f)
        };
        DetectorIdentifierData.Add(data);

        data.Name = "SVD";
        data.Texture = Resources.Load("Sprites/Detectors/SVD-white") as Texture;
        data.Sprite = Resources.Load<Sprite>("Sprites/Detectors/SVD-white");
        data.Position = new Vector3(0.3f, 0.3f, -0.2f);
        DetectorIdentifierData.Add(data);

        data.Name = "CDC";
        data.Texture = Resources.Load("Sprites/Detectors/CDC-white") as Texture;
        data.Sprite = Resources.Load<Sprite>("Sprites/Detectors/CDC-white");
        data.Position = new Vector3(0.5f, 0.5f, -0.2f);
        DetectorIdentifierData.Add(data);

        data.Name = "TOP";
        data.Texture = Resources.Load("Sprites/Detectors/TOP-white") as Texture;
        data.Sprite = Resources.Load<Sprite>("Sprites/Detectors/TOP-white");
        data.Position = new Vector3(1f, 1f, -0.2f);
        DetectorIdentifierData.Add(data);

        data.Name = "ECL";
        data.Texture = Resources.Load("Sprites/Detectors/ECL-white") as Texture;
        data.Sprite = Resources.Load<Sprite>("Sprites/Detectors/ECL-white");
        data.Position = new Vector3(1.5f, 1.5f, -0.2f);
        DetectorIdentifierData.Add(data);

        data.Name = "ARICH";
        data.Texture = Resources.Load("Sprites/Detectors/ARICH-white") as Texture;
        data.Sprite = Resources.Load<Sprite>("Sprites/Detectors/ARICH-white");
        data.Position = new Vector3(0.5f, 0.5f, 0.8f);
        DetectorIdentifierData.Add(data);

        data.Name = "BKLM";
        data.Texture = Resources.Load("Sprites/Detectors/BKLM-white") as Texture;
        data.Sprite = Resources.Load<Sprite>("Sprites/Detectors/BKLM-white");
        data.Position = new Vector3(2.5f, 2.5f, -0.2f);
        DetectorIdentifierData.Add(data);

        data.Name = "EKLM";
        data.Texture = Resources.Load("Sprites/Detectors/EKLM-white") as Texture;
        data.Sprite = Resources.Load<Sprite>("Sprites/Detectors/EKLM-white");
        data.Position = new Vector3(1.5f, 1.5f, 3.2f);
        DetectorIdentifierData.Add(data);

        data.Position = new Vector3(1.5f, 1.5f, -2.7f);
        DetectorIdentifierData.Add(data);
    }

    /// <summary>
    /// ReadEventCSV processes the input of the loaded .csv file, and saves the data.
    ///
    /// in the provides .CSV file, every particle is defined by:
    ///		At least two points at which it is measured.
    ///
    /// As such, the first two points that are read are used as the start and end points.
    /// This can be adjusted manually in "Experiment data points." in the part of the inspector under the Event Manager script
    /// </summary>
    /// <param name="csvFileRows">All file rows</param>
    public void ReadEventCSV(ref string[] csvFileRows)
    {
        // first identify number of measurements per particle trajectory
        //  --> take the number of rows read
        var rowsPerTrack = new Dictionary<int, int>();
        var firstRowPerTrack = new Dictionary<int, int>();
        // Sentinel for no track yet; a real track id of -99999 would be merged into the empty
        // start.
        var currentTrackId = -99999;
        var measurementsPerCurrentTrack = 0;
        // Row 0 is the header. Rows must be grouped by track id; a track id that appears again
        // after other tracks makes Add throw on the duplicate key.
        for (var i = 1; i < csvFileRows.Length; ++i)
        {
            var fields = csvFileRows[i];
            var trackId = int.Parse(fields.Substring(0, fields.IndexOf(',')));
            if (trackId == currentTrackId)
            {
                // same track as current one ==> increase number of measurements
                measurementsPerCurrentTrack += 1;
            }
            else
            {
                // new track ==> save track length and start new track
                if (measurementsPerCurrentTrack > 0)
                {
                    // The count is stored only when the id changes, so the last track is added
                    // after the loop.
                    rowsPerTrack.Add(currentTrackId, measurementsPerCurrentTrack);
                }

                currentTrackId = trackId;
                firstRowPerTrack.Add(trackId, i);
                measurementsPerCurrentTrack = 1;
            }
        }
        rowsPerTrack.Add(currentTrackId, measurementsPerCurrentTrack);

        // Mark earliest and latest time of an event
        _earliestTime = 1e+35f;
        // Start far beyond any real time so the first measurement sets both bounds.
        _latestTime = -1e+35f;

        // -------- now prepare everything for the track construction --------
        // first define the order of the particle tracks to be constructed
        var ascendingTrackIds = rowsPerTrack.Keys.ToList();
        // Tracks are built in ascending id order, each from its own first row in the file.
        ascendingTrackIds.Sort();

        // the convertUnitFactor specifies how to convert from the csv file units (mm) into the units used
        // in the belle2 scene.
        // In this scene the detector is around 25 units long, while it is 5m=5000mm long in reality
        // ==> detector is 0.005 unit per mm in this scene ==> factor 0.001 to convert
        // another example: csv values are in cm while unity scene is in m ==> factor 0.01 to convert
        const float convertUnitFactor = 0.001f;

        // Create Measurement data for all particles of the event
        foreach (var curTrackId in ascendingTrackIds)
        {
            var rowIndex = firstRowPerTrack[curTrackId];
            // prepare particle data for the current track
            var trackLength = rowsPerTrack[curTrackId];
            // One extra slot holds a synthetic end point at the last measurement's post point.
            var curParticleData =
                    new ParticleData
                    {
                        Measurements = new ParticleDataMeasurement[trackLength + 1],
                        MeasurementTimeStamps = new float[trackLength + 1]
                    }; // plus 1 because I need to create an end point

            //first read all measurements of the rows corresponding to the current track
            for (var measIndex = 0; measIndex < trackLength; ++measIndex)
            {
                var fields = csvFileRows[rowIndex++].Split(',');
                curParticleData.Measurements[measIndex] = new ParticleDataMeasurement();
                var curMeasurement = curParticleData.Measurements[measIndex];

                curMeasurement.TrackId = int.Parse(fields[0]);
                curMeasurement.ParentTrackId = int.Parse(fields[1]);
                curMeasurement.ParticleType = fields[2];
                curMeasurement.DetectorName = fields[3];

                curMeasurement.PrePoint.x = float.Parse(fields[4], CultureInfo.InvariantCulture) * convertUnitFactor;
                curMeasurement.PrePoint.y = float.Parse(fields[5], CultureInfo.InvariantCulture) * convertUnitFactor;
                curMeasurement.PrePoint.z = float.Parse(fields[6], CultureInfo.InvariantCulture) * convertUnitFactor;
                // Times are not unit-converted, only positions.
                curMeasurement.PreTime = float.Parse(fields[7], CultureInfo.InvariantCulture);

                curMeasurement.PostPoint.x = float.Parse(fields[8], CultureInfo.InvariantCulture) * convertUnitFactor;
                curMeasurement.PostPoint.y = float.Parse(fields[9], CultureInfo.InvariantCulture) * convertUnitFactor;
                curMeasurement.PostPoint.z = float.Parse(fields[10], CultureInfo.InvariantCulture) * convertUnitFactor;
                curMeasurement.PostTime = float.Parse(fields[11], CultureInfo.InvariantCulture);

                curMeasurement.Position = curMeasurement.PrePoint;
                // Each measurement is placed at its pre point; the post point is used only for the
                // end point below.
                curMeasurement.Time = curMeasurement.PreTime;

                curParticleData.MeasurementTimeStamps[measIndex] = curMeasurement.Time;

                // Save event earliest and latest time
                _earliestTime = Math.Min(_earliestTime, curMeasurement.PreTime);
                _latestTime = Math.Max(_latestTime, curMeasurement.PostTime);
            }

            // special case: last point of trajectory --> last point can be taken from last measurement
            //               since there is no next measurement
            curParticleData.Measurements[trackLength] = new ParticleDataMeasurement();
            var endPoint = curParticleData.Measurements[trackLength];
            // trackLength is at least 1, since every counted track has one row, so this index is
            // valid.
            var lastMeas = curParticleData.Measurements[trackLength - 1];
            endPoint.TrackId = lastMeas.TrackId;
            endPoint.ParentTrackId = lastMeas.ParentTrackId;
            endPoint.ParticleType = lastMeas.ParticleType;
            endPoint.DetectorName = lastMeas.DetectorName;

            endPoint.PrePoint = lastMeas.PrePoint;
            endPoint.PreTime = lastMeas.PreTime;

            endPoint.PostPoint = lastMeas.PostPoint;
            endPoint.PostTime = lastMeas.PostTime;

            endPoint.Position = endPoint.PostPoint;
            endPoint.Time = endPoint.PostTime;

            curParticleData.MeasurementTimeStamps[trackLength] = endPoint.Time;

            // Fill additional track data (use track data of first measurement)
            var firstMeas = curParticleData.Measurements[0];
            curParticleData.TrackId = firstMeas.TrackId;
            curParticleData.ParentTrackId = firstMeas.ParentTrackId;
            curParticleData.ParticleType = firstMeas.ParticleType;
            // Track-wide values come from the first measurement; later rows with a different type
            // or parent are ignored.
            curParticleData.LeptonNumber =
                _particleConstantsManager.GetLeptonNumberByParticleType(curParticleData.ParticleType);
            curParticleData.SpriteColor =
                _particleConstantsManager.GetColorByParticleType(curParticleData.ParticleType);
            curParticleData.FirstTime = firstMeas.Time;
            curParticleData.LastTime = endPoint.Time;
            curParticleData.FinalPosition = endPoint.Position;

            // Add current particle track to the event's list of particles
            // (use particle type as a key to get all tracks of a specific particle trpe)
            if (_particlesDataByType.ContainsKey(curParticleData.ParticleType))
            {
                _particlesDataByType[curParticleData.ParticleType].Add(curParticleData);
            }
            else
            {
                _particlesDataByType.Add(curParticleData.ParticleType, new List<ParticleData> { curParticleData });
            }

            if (_particlesDataByParentTrackId.ContainsKey(curParticleData.ParentTrackId))
            {
                _particlesDataByParentTrackId[curParticleData.ParentTrackId].Add(curParticleData);
            }
            else
            {
                _particlesDataByParentTrackId.Add(curParticleData.ParentTrackId, new List<ParticleData>
                {
                    curParticleData
                });
            }

            // A duplicate track id throws here.
            _particleDataByTrackId.Add(curParticleData.TrackId, curParticleData);
        }
    }

    public int GetCurrentEventIndex()
    {
        return _currentEventIndex;
    }
}
