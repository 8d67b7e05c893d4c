/*
 * Builds small events from CSV rows, or uses the sample events, and steps them frame by frame. It
 * checks the clock, the timeboard text, the indicator sprites, and each particle's state and
 * position over time. Further tests cover the speed and scrub keys, loop ranges set from the UI,
 * pausing, scrubs that would leave the event's range, and what happens at an event's end. Now
 * reads the shared time manager, and PlayUntil advances frames until a given time, up to a fixed
 * limit.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TimeTests
{
    static float Now()
    {
        return Utility.GetTimeManager().GetCurrentTime();
    }

    /// <summary>
    /// The limit of 100 frames stops a clock that never advances from hanging the test; the final
    /// assert then fails instead.
    /// </summary>
    static void PlayUntil(Play play, float time)
    {
        for (var i = 0; i < 100 && Now() < time; i++)
        {
            play.Frames(1);
        }
        Assert.True(Now() >= time);
    }

    static string SpriteOf(string indicatorTag)
    {
        return GameObject.FindWithTag(indicatorTag).GetComponent<Image>().sprite.name;
    }

    [Fact]
    public void PlayingMovesTheClockAndTheParticlesThroughTheEventAndLoopsAtItsEnd()
    {
        var idle = Play.Event("TimeIdle", "1,0,gamma,SVD,0,0,0,0,0,0,100,1");
        var flight = Play.Event("TimeFlight",
            "1,0,gamma,SVD,0,0,0,0,0,0,300,0.3",
            "2,0,e-,CDC,0,0,0,0.3,300,0,0,0.6",
            "2,0,e-,CDC,300,0,0,0.6,300,600,0,1.2");
        // N loads the second built event, "TimeFlight". The flow sprite B shown before T marks the
        // paused state.
        var play = new Play(idle, flight).Start().Press(KeyCode.N).Loaded();
        var electron = Play.SystemOf("e-").ParticleControllers.Single();
        Assert.Equal("TimeFlowIndicatorB", SpriteOf("TimeFlowIndicator"));

        play.Press(KeyCode.T);
        var before = Now();
        play.Frames(1);
        // One frame advances three frame times, matching the default fine speed of 3.
        Assert.Equal(before + Play.FrameTime * 3, Now(), 5);
        Assert.Equal(Now().ToString("N2"), play.Scene.Timeboard.text);
        Assert.Equal("TimeFlowIndicatorC", SpriteOf("TimeFlowIndicator"));
        // The electron's first row begins at 0.3, so before that it is still Potential.
        Assert.Equal(ParticleState.Potential, electron.CurrentState);

        PlayUntil(play, 0.45f);
        Assert.True(electron.gameObject.activeSelf);
        // Between 0.3 and 0.6 the electron's x grows at the same rate as time past 0.3. For
        // example, at 0.45 x is about 0.15.
        Near.Point(new Vector3(Now() - 0.3f, 0, 0), Play.Point("e-").position);

        PlayUntil(play, 0.9f);
        // After 0.6, x stays at 0.3 and y grows as time passes 0.6.
        Near.Point(new Vector3(0.3f, Now() - 0.6f, 0), Play.Point("e-").position);
        Near.Point(Play.Point("e-").position, electron.transform.localPosition);

        PlayUntil(play, 1.2f);
        Assert.Equal(ParticleState.Dead, electron.CurrentState);
        Assert.False(electron.gameObject.activeSelf);

        // 11.19 is just under the end, 1.2 plus 10. One frame at speed 3 crosses it, so the clock
        // goes back to 0 and the same event stays loaded.
        Utility.GetInterfaceManager().SetCurrentTime(11.19f);
        play.Frames(1);
        Assert.Equal(0f, Now());
        Assert.Equal("TimeFlight", Utility.GetEventManager().CurrentEventName);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TimeKeysAndUiSetSpeedScrubLoopAndPause()
    {
        var play = new Play().Start().Press(KeyCode.N).Loaded();
        var time = Utility.GetTimeManager();
        var controller = Utility.GetEventController();
        var ui = Utility.GetInterfaceManager();

        play.Press(KeyCode.G);
        Assert.Equal(0.75f, time.GetFinePlaybackSpeed());
        Assert.Equal(0.0625f, controller.TimeDamping);
        Assert.Equal("TimeSpeedIndicatorB", SpriteOf("TimeSpeedIndicator"));
        // While paused, each Equals frame scrubs forward by 1.25 times the damping and each Minus
        // frame scrubs back by the same amount. Four forward and two back net 2 × 1.25 × 0.0625
        // beyond the start time of 0.001.
        play.Frames(4, KeyCode.Equals).Frames(1).Frames(2, KeyCode.Minus);
        Assert.Equal(0.001f + 2 * 1.25f * 0.0625f, Now(), 5);

        play.Press(KeyCode.G);
        Assert.Equal(3f, time.GetFinePlaybackSpeed());
        Assert.Equal(0.25f, controller.TimeDamping);
        Assert.Equal("TimeSpeedIndicatorC", SpriteOf("TimeSpeedIndicator"));
        var before = Now();
        // With damping now 0.25, the keypad keys net one scrub of 0.3125.
        play.Frames(2, KeyCode.KeypadPlus).Frames(1, KeyCode.KeypadMinus);
        Assert.Equal(before + 1.25f * 0.25f, Now(), 5);

        play.Press(KeyCode.T);
        // A log speed of 1 multiplies by 10 and the fine speed becomes 2 + 0.5. One frame then
        // advances 25 frame times.
        ui.SetPlaybackSpeedLog(1);
        ui.SetPlaybackSpeedFine(2);
        ui.ModifyFinePlaybackSpeed(0.5f);
        before = Now();
        play.Frames(1);
        Assert.Equal(before + Play.FrameTime * 10 * 2.5f, Now(), 4);

        ui.SetCurrentTime(6f);
        ui.SetTimeLoopEndTimeToCurrentTime();
        ui.SetCurrentTime(5f);
        ui.SetTimeLoopStartTimeToCurrentTime();
        ui.SetTimeLoopOnOff(true);
        // With the loop on from 5 to 6, five frames leave the clock at 5 plus 25 frame times
        // rather than running past 6.
        play.Frames(5);
        Assert.Equal(5f + Play.FrameTime * 25f, Now(), 4);

        ui.TogglePause();
        before = Now();
        play.Frames(2);
        Assert.Equal(before, Now());
        Assert.Equal("TimeFlowIndicatorB", SpriteOf("TimeFlowIndicator"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TimeKeysAndPreviousWaitForAStartedEventAndScrubsLeavingTheRangeAreDropped()
    {
        // Before N starts an event, T, G, P and Equals change nothing: time stays 0, fine speed
        // stays 3 and the index stays 0.
        var play = new Play().Start().Press(KeyCode.T).Press(KeyCode.G).Press(KeyCode.P)
            .Frames(3, KeyCode.Equals).Frames(3);
        Assert.Equal(0f, Now());
        Assert.Equal(3f, Utility.GetTimeManager().GetFinePlaybackSpeed());
        Assert.Equal(LoadingState.Loaded, Utility.GetEventManager().LoadingState);
        Assert.Equal(0, Utility.GetEventManager().GetCurrentEventIndex());

        play.Press(KeyCode.N).Loaded();
        var ui = Utility.GetInterfaceManager();
        ui.SetCurrentTime(0.2f);
        // A back scrub from 0.2 would reach about -0.11, below the start of 0.001, so it is
        // dropped.
        play.Frames(1, KeyCode.Minus);
        Assert.Equal(0.2f, Now());
        ui.SetCurrentTime(20.9f);
        // A forward scrub from 20.9 would reach 21.2125, past the end of 21.111, so it is dropped.
        play.Frames(1, KeyCode.Equals);
        Assert.Equal(20.9f, Now());
        Assert.Equal("Tau-Pair-Events", Utility.GetEventManager().CurrentEventName);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void EventEndReturnsToTheEventStartOrLoadsTheNextEvent()
    {
        var play = new Play().Start().Press(KeyCode.N).Loaded();
        var events = Utility.GetEventManager();
        var ui = Utility.GetInterfaceManager();

        ui.SetTimeLoopStartTime(2f);
        ui.SetTimeLoopEndTime(30f);
        ui.SetTimeLoopOnOff(true);
        // 21.2 is past the event's end, so the clock returns to the event start of 0.001 even
        // though the time loop reaches to 30.
        ui.SetCurrentTime(21.2f);
        Assert.Equal(0.001f, Now());

        ui.SetEventLoopHandling(0);
        // In cycle mode the same overrun loads the next event, and the clock starts at that
        // event's start time.
        ui.SetCurrentTime(21.2f);
        play.Loaded();
        Assert.Equal("BB-Events-4", events.CurrentEventName);
        Assert.Equal(Utility.GetTimeManager().GetStartTime(), Now());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ModifyingTheFineSpeedStopsAtItsMaximumAndMinimum()
    {
        new Play().Start();
        var time = Utility.GetTimeManager();
        var ui = Utility.GetInterfaceManager();

        // Changes to the fine speed stop at the bounds of 0 and 50.
        ui.ModifyFinePlaybackSpeed(100f);
        Assert.Equal(50f, time.GetFinePlaybackSpeed());
        ui.ModifyFinePlaybackSpeed(-100f);
        Assert.Equal(0f, time.GetFinePlaybackSpeed());
    }
}
