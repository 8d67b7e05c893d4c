/*
 * Checks that starting Play loads "Dummy-Events" and hands its particles to particle systems, path
 * lines and the clock. It also checks how later loads, event keys and ResetScene change the loaded
 * event, time state and detector. TypesAndCounts turns the particle systems and path lines into
 * sorted summary strings, so a load can be compared before and after Play.Loaded completes it.
 * Each test ends by checking that the engine recorded no exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartupTests
{
    /// <summary>
    /// Builds strings of the form "type particles n" from each particle system and "name lines n"
    /// from each path-line drawer. Ordinal sorting makes the result independent of child order and
    /// puts "e+ lines" before "e+ particles".
    /// </summary>
    static string[] TypesAndCounts()
    {
        var systems = Utility.GetParticleSystemsManager().GetComponentsInChildren<ParticleSystemController>()
            .Select(s => s.ParticleType + " particles " + s.ParticleControllers.Length);
        var lines = Utility.GetPathLinesManager().GetComponentsInChildren<PathLinesController>()
            .Select(d => d.name + " lines " + d.FastLineRenderer.DrawnLines.Count);
        return systems.Concat(lines).OrderBy(s => s, StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void StartAndLoadEventHandTheParsedEventToParticleSystemsLinesAndClock()
    {
        var play = new Play().Start();
        var events = Utility.GetEventManager();
        var time = Utility.GetTimeManager();
        Assert.Equal("Dummy-Events", events.CurrentEventName);
        Assert.Equal(10, Utility.GetParticleConstantsManager().ParticleConstantDataByType.Count);
        Assert.Equal(new[]
        {
            "e+ lines 9", "e+ particles 2", "e- lines 11", "e- particles 2", "gamma lines 3",
            "gamma particles 1"
        }, TypesAndCounts());
        Assert.Equal(0f, time.GetStartTime());
        Assert.Equal(0f, time.GetCurrentTime());
        // The end time is compared to 4 decimal places because 4.916 + 10 is not exact as a float.
        Assert.Equal(4.916f + 10f, time.GetEndTime(), 4);

        // Until Play.Loaded runs, the state stays Loading and the old six summaries remain in
        // place.
        events.LoadEventOnStart = false;
        events.LoadEvent("Tau-Pair-Events");
        Assert.Equal(LoadingState.Loading, events.LoadingState);
        Assert.Equal(6, TypesAndCounts().Length);
        play.Loaded();

        Assert.Equal(1, events.GetCurrentEventIndex());
        Assert.Equal(10, TypesAndCounts().Length);
        // After the load, the clock range follows the new event: it starts at 0.001 and ends at
        // 11.111 + 10.
        Assert.Equal(0.001f, time.GetStartTime());
        Assert.Equal(11.111f + 10f, time.GetEndTime(), 4);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void KeysStepThroughTheEventsAndResetSceneReturnsToEventZeroPausedAndHidden()
    {
        var play = new Play().Start();
        var events = Utility.GetEventManager();
        var ui = Utility.GetInterfaceManager();
        ui.LoadEvent("Gamma-Pair-Events");
        play.Loaded();
        Assert.Equal(5, events.GetCurrentEventIndex());
        var visited = new List<int>();
        // From index 5 this sequence visits 1, 2, 1, 1, 11, 0. P stays at 1 rather than going to
        // 0, B jumps to 11, and N from 11 wraps to 0.
        foreach (var key in new[] { KeyCode.N, KeyCode.N, KeyCode.P, KeyCode.P, KeyCode.B, KeyCode.N })
        {
            play.Press(key).Loaded();
            visited.Add(events.GetCurrentEventIndex());
        }
        Assert.Equal(new[] { 1, 2, 1, 1, 11, 0 }, visited);

        var belle = play.Scene.BelleII.transform;
        var origin = belle.position;
        var hud = play.Scene.Timeboard.transform.parent.gameObject;
        var speedSprite = GameObject.FindWithTag("TimeSpeedIndicator").GetComponent<Image>();
        var fineSpeed = Utility.GetTimeManager().GetFinePlaybackSpeed();
        // T, G and twenty frames of W leave the clock, the speed and the position changed, so the
        // reset has something to undo.
        play.Press(KeyCode.T).Press(KeyCode.G).Frames(20, KeyCode.W);
        Assert.True(hud.activeSelf);
        Assert.True(Vector3.Distance(origin, belle.position) > 1e-3f);
        Assert.False(belle.Find("Enclosure").gameObject.activeSelf);

        Utility.GetControllManager().ResetScene();
        // The 100 frames give the detector's return to the origin time to finish, as in the V key
        // test.
        play.Loaded().Frames(100);

        Assert.Equal("Dummy-Events", events.CurrentEventName);
        Assert.True(Utility.GetEventController().IsPaused());
        Assert.Equal(0f, Utility.GetTimeManager().GetCurrentTime());
        Assert.False(hud.activeSelf);
        Assert.Equal("TimeSpeedIndicatorA", speedSprite.sprite.name);
        Assert.Equal(fineSpeed, Utility.GetTimeManager().GetFinePlaybackSpeed());
        Assert.Equal(0.25f, Utility.GetEventController().TimeDamping);
        Near.Point(origin, belle.position);
        Assert.True(belle.Find("Enclosure").gameObject.activeSelf);
        // From event 0, Previous wraps around to 11.
        events.StartPreviousEvent();
        play.Loaded();
        Assert.Equal(11, events.GetCurrentEventIndex());
        ui.LoadEvent("K-Pair-Events");
        // After loading by name, N lands on index 1, just as it did after "Gamma-Pair-Events"
        // above.
        play.Loaded().Press(KeyCode.N).Loaded();
        Assert.Equal(1, events.GetCurrentEventIndex());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LoadEventRefusesANewLoadWhileOneRunsAndOnlyLogsAnUnknownName()
    {
        var play = new Play().Start();
        var events = Utility.GetEventManager();

        // The second call arrives while the first load is still running, so it is refused and
        // event 1 remains.
        events.LoadEvent(1);
        events.LoadEvent(2);
        play.Loaded();
        Assert.Equal("Tau-Pair-Events", events.CurrentEventName);
        // -1 starts no load, so the following request for index 2 goes through.
        events.LoadEvent(-1);
        events.LoadEvent(2);
        play.Loaded();
        Assert.Equal("BB-Events-4", events.CurrentEventName);

        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            Utility.GetInterfaceManager().LoadEvent("No-Such-Events");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("invalid event name, could not load event: No-Such-Events", log.ToString());
        // An unknown name only writes the log line: the loading state and the current index stay
        // as they were.
        Assert.Equal(LoadingState.Loaded, events.LoadingState);
        Assert.Equal(2, events.GetCurrentEventIndex());
        Assert.Empty(EngineHost.Exceptions);
    }
}
