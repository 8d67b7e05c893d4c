/*
 * Serves as a single entry point for UI widgets and input code. Each public setter forwards its
 * value to one of the time, event, transform, model, particle-system or path-line managers. Each
 * Gather method copies current state back into the caller's variables. The manager references are
 * looked up through Utility in Start, so the forwarding methods must not be called before Start
 * has run on this component. Widget overloads that take a Toggle or Slider read the section name
 * from the widget's parent GameObject and then call the string overloads. Model-section state is
 * read directly from the children of two parent objects, not from the model manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InterfaceManager : MonoBehaviour
{
    /// <summary>
    /// Root of the detector model. GatherModelTransformInfo reads its local position and scale
    /// directly, while moves go through the transform manager.
    /// </summary>
    public GameObject BelleII;
    /// <summary>
    /// Each direct child of this object, and of PassiveModelsParent, counts as one model section in
    /// GatherModelSectionsInfo, keyed by the child's name.
    /// </summary>
    public GameObject ActiveModelsParent;
    public GameObject PassiveModelsParent;
    /// <summary>
    /// Filled in Start from Utility's cached lookups. These fields stay null until Start has run.
    /// </summary>
    private EventManager _eventManager;
    private TransformManager _transformManager;
    private ModelManager _modelManager;
    private TimeManager _timeManager;
    private ParticleSystemsManager _particleSystemsManager;
    private PathLinesManager _pathLinesManager;


    private void Start()
    {
        _eventManager = Utility.GetEventManager();
        _transformManager = Utility.GetTransformManager();
        _modelManager = Utility.GetModelManager();
        _timeManager = Utility.GetTimeManager();
        _particleSystemsManager = Utility.GetParticleSystemsManager();
        _pathLinesManager = Utility.GetPathLinesManager();
    }

    public void ResetBelleIITransform()
    {
        _transformManager.ResetBelleIITransform();
    }

    /// <summary>
    /// The translation setters and Transform methods below pass straight through. The overloads
    /// without an amount leave the step size to the transform manager.
    /// </summary>
    public void SetBelleIIXTranslation(float newX) { _transformManager.SetBelleIIXTranslation(newX); }
    public void SetBelleIIYTranslation(float newY) { _transformManager.SetBelleIIYTranslation(newY); }
    public void SetBelleIIZTranslation(float newZ) { _transformManager.SetBelleIIZTranslation(newZ); }

    public void TransformBelleIIUp() { _transformManager.TransformBelleIIUp(); }
    public void TransformBelleIIUp(float amount) { _transformManager.TransformBelleIIUp(amount); }
    public void TransformBelleIIDown() { _transformManager.TransformBelleIIDown(); }
    public void TransformBelleIIDown(float amount) { _transformManager.TransformBelleIIDown(amount); }
    public void TransformBelleIIForward() { _transformManager.TransformBelleIIForward(); }
    public void TransformBelleIIBack() { _transformManager.TransformBelleIIBack(); }
    public void TransformBelleIIRight() { _transformManager.TransformBelleIIRight(); }
    public void TransformBelleIILeft() { _transformManager.TransformBelleIILeft(); }
    public void TransformBelleIIRelative_Away() { _transformManager.TransformBelleIIRelative_AwayFromUser(); }
    public void TransformBelleIIRelative_Toward() { _transformManager.TransformBelleIIRelative_TowardUser(); }
    public void TransformBelleIIRelative_Right() { _transformManager.TransformBelleIIRelative_RightFromUser(); }
    public void TransformBelleIIRelative_Left() { _transformManager.TransformBelleIIRelative_LeftFromUser(); }
    public void TransformBelleIIRelative_Away(float amount) { _transformManager.TransformBelleIIRelative_AwayFromUser(amount); }
    public void TransformBelleIIRelative_Toward(float amount) { _transformManager.TransformBelleIIRelative_TowardUser(amount); }
    public void TransformBelleIIRelative_Right(float amount) { _transformManager.TransformBelleIIRelative_RightFromUser(amount); }
    public void TransformBelleIIRelative_Left(float amount) { _transformManager.TransformBelleIIRelative_LeftFromUser(amount); }

    /// <summary>
    /// The toggle's parent GameObject name is used as the model name, so each toggle must sit
    /// directly under an object named after its model section.
    /// </summary>
    public void ToggleBelleIIModelSection(Toggle inToggle)
    {
        ToggleBelleIIModelSection(inToggle.transform.parent.gameObject.name, inToggle.isOn);
    }

    public void ToggleBelleIIModelSection(string modelName, bool bOnOff)
    {
        _modelManager.ToggleModel(modelName, bOnOff);
    }

    /// <summary>
    /// Same naming rule as the Toggle overload: the slider's parent name selects the section, and
    /// the slider's value is passed on as the transparency.
    /// </summary>
    public void SetBelleIIModelSectionTransparency(Slider inSlider)
    {
        SetBelleIIModelSectionTransparency(inSlider.transform.parent.gameObject.name, inSlider.value);
    }

    public void SetBelleIIModelSectionTransparency(string modelName, float newTransparency)
    {
        _modelManager.SetModelTransparency(modelName, newTransparency);
    }
    public void ShowDeadParticles(bool bOnOff)
    {
        _particleSystemsManager.SetShowDeadParticles(bOnOff);
    }

    public void SetParticleSize(float newSize)
    {
        _particleSystemsManager.SetParticleSize(newSize);
    }
    /// <summary>
    /// A slider delivers a float, so the cast truncates toward zero before the int overload runs:
    /// 3.9 becomes 3, and -0.5 becomes 0.
    /// </summary>
    public void SetParticleTrailLength(float newLength)
    {
        SetParticleTrailLength((int)newLength);
    }
    public void SetParticleTrailLength(int newLength)
    {
        _particleSystemsManager.SetParticleTrailLength(newLength);
    }


    public void SetPathLinesDisplayStateByParticleType(string particleType, bool bStateOnOff)
    {
        _pathLinesManager.SetDisplayStateByParticleType(particleType, bStateOnOff);
    }

    // time
    public void SetTimeLoopOnOff(bool bOnOff)
    {
        Debug.Log("SetTimeLoopOnOff: " + bOnOff);
        _timeManager.SetLoopToggle(bOnOff);
    }
    public void SetTimeLoopStartTime(float newVal) { _timeManager.SetLoopStartTime(newVal); }
    public void SetTimeLoopEndTime(float newVal) { _timeManager.SetLoopEndTime(newVal); }
    public void SetTimeLoopStartTimeToCurrentTime() { _timeManager.SetLoopStartTimeToCurrentTime(); }
    public void SetTimeLoopEndTimeToCurrentTime() { _timeManager.SetLoopEndTimeToCurrentTime(); }

    public void SetPlaybackSpeedLog(float newSpeed) { _timeManager.SetLogPlaybackSpeed(newSpeed); }
    public void SetPlaybackSpeedFine(float newSpeed) { _timeManager.SetFinePlaybackSpeed(newSpeed); }
    public void ModifyFinePlaybackSpeed(float delta) { _timeManager.ModifyFinePlaybackSpeed(delta); }

    /// <summary>
    /// Requests are dropped unless the event manager reports LoadingState.Loaded, so scrubbing
    /// while an event is loading has no effect.
    /// </summary>
    public void SetCurrentTime(float newTime)
    {
        if (_eventManager.LoadingState == LoadingState.Loaded)
        {
            _timeManager.SetCurrentTime(newTime);
        }
    }

    public void TogglePause() { _timeManager.TogglePause(); }

    // handling events
    public void LoadEvent(string eventName) { _eventManager.LoadEvent(eventName); }

    /// <summary>
    /// Maps a dropdown-style index: 0 selects CycleEvents, 1 selects LoopEvents, and any other
    /// value leaves the current handling unchanged.
    /// </summary>
    public void SetEventLoopHandling(int optionNum)
    {
        if (optionNum == 0)
        {
            _eventManager.SetEndOfEventHandling(LoopOrCycleEvents.CycleEvents);
        }
        else if (optionNum == 1)
        {
            _eventManager.SetEndOfEventHandling(LoopOrCycleEvents.LoopEvents);
        }
    }

    // Gather data to send to the interface user interface objects
    public void GatherEventInfo(ref string eventName)
    {
        eventName = _eventManager.CurrentEventName;
    }

    /// <summary>
    /// Each ref argument is overwritten with the time manager's current value, so the values the
    /// caller passes in are ignored.
    /// </summary>
    public void GatherSimulationTimeInfo(ref float startTime, ref float endTime, ref float currentTime, ref float finePlaybackSpeed, ref float logPlaybackSpeed)
    {
        startTime = _timeManager.GetStartTime();
        endTime = _timeManager.GetEndTime();
        currentTime = _timeManager.GetCurrentTime();
        finePlaybackSpeed = _timeManager.GetFinePlaybackSpeed();
        logPlaybackSpeed = _timeManager.GetLogPlaybackSpeed();
    }

    public void GatherSimulationLoopInfo(ref bool bLoop, ref float startLoopTime, ref float endLoopTime)
    {
        bLoop = _timeManager.GetLoopOnOff();
        startLoopTime = _timeManager.GetLoopStartTime();
        endLoopTime = _timeManager.GetLoopEndTime();
    }

    public void GatherParticleTrailInfo(ref int length, ref float vertexDistance)
    {
        length = _particleSystemsManager.GetParticleTrailLength();
        vertexDistance = _particleSystemsManager.GetParticleTrailVertexDistance();
}

    /// <summary>
    /// Appends each particle type key to the caller's list without clearing it first, so calling
    /// twice with the same list repeats every name.
    /// </summary>
    public void GatherParticleTypeInfo(ref List<string> particleTypes)
    {
        foreach (KeyValuePair<string, List<ParticleData>> entry  in _particleSystemsManager.ParticlesDataByType )
        {
            particleTypes.Add(entry.Key);
        }
    }

    /// <summary>
    /// Appends the name of every event CSV asset, in the order of the event manager's collection.
    /// Like the particle-type method, it does not clear the list first.
    /// </summary>
    public void GatherEventNameInfo(ref List<string> eventNames)
    {
        foreach (TextAsset eventCSV in _eventManager.EventCsvFiles)
        {
            eventNames.Add(eventCSV.name);
        }
    }

    /// <summary>
    /// Scale is reported from the x axis only, so a non-uniform scale on BelleII is not reflected.
    /// </summary>
    public void GatherModelTransformInfo(ref Vector3 translation, ref float scale)
    {
        translation = BelleII.transform.localPosition;
        scale = BelleII.transform.localScale.x;
    }

    /// <summary>
    /// Clears all four dictionaries, then records two values for each child. The first is its own
    /// active flag (activeSelf, which ignores whether a parent is inactive). The second is a
    /// transparency taken from its first renderer. Dictionary.Add throws ArgumentException if two
    /// children under the same parent share a name.
    /// </summary>
    public void GatherModelSectionsInfo(ref Dictionary<string, bool> activeSectionsOnOffByName, ref Dictionary<string, float> activeSectionsTransparencyByName, ref Dictionary<string, bool> passiveSectionsOnOffByName, ref Dictionary<string, float> passiveSectionsTransparencyByName)
    {
        activeSectionsOnOffByName.Clear();
        activeSectionsTransparencyByName.Clear();
        passiveSectionsOnOffByName.Clear();
        passiveSectionsTransparencyByName.Clear();
        foreach (Transform child in ActiveModelsParent.transform)
        {
            activeSectionsOnOffByName.Add(child.gameObject.name, child.gameObject.activeSelf);
            activeSectionsTransparencyByName.Add(child.gameObject.name, GetTransparencyValueFromGameObjectsChildren(child.gameObject));
        }
        foreach (Transform child in PassiveModelsParent.transform)
        {
            passiveSectionsOnOffByName.Add(child.gameObject.name, child.gameObject.activeSelf);
            passiveSectionsTransparencyByName.Add(child.gameObject.name, GetTransparencyValueFromGameObjectsChildren(child.gameObject));
        }
    }

    /// <summary>
    /// Refreshes only the model-section info; time, event and particle info are not gathered here.
    /// </summary>
    public void UpdateInterfacesWithAllSimulationInfo()
    {
        UpdateInterfacesModelSectionsInfo();
    }

    public void UpdateInterfacesModelSectionsInfo()
    {
        Dictionary<string, bool> activeSectionsOnOffByName = new Dictionary<string, bool>();
        Dictionary<string, float> activeSectionsTransparencyByName = new Dictionary<string, float>();
        Dictionary<string, bool> passiveSectionsOnOffByName = new Dictionary<string, bool>();
        Dictionary<string, float> passiveSectionsTransparencyByName = new Dictionary<string, float>();

        GatherModelSectionsInfo(ref activeSectionsOnOffByName, ref activeSectionsTransparencyByName, ref passiveSectionsOnOffByName, ref passiveSectionsTransparencyByName);
    }

    /// <summary>
    /// GetComponentsInChildren lists go itself first, then its descendants, and skips inactive ones
    /// by default. The alpha of the first renderer's material colour is returned, so a section
    /// whose first renderer has alpha 0.4 reports 0.4 even if deeper renderers differ. With no
    /// active renderer it reports 1, fully opaque.
    /// </summary>
    private float GetTransparencyValueFromGameObjectsChildren(GameObject go)
    {
        Transform[] childTransforms = go.GetComponentsInChildren<Transform>();
        foreach(Transform child in childTransforms)
        {
            Renderer renderer = child.gameObject.GetComponent<Renderer>();
            if (renderer)
            {
                return renderer.material.color.a;
            }
        }
        return 1f;
    }
}
