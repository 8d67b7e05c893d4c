/*
 * Exercises controller input in the running scene. Each test builds a Play, connects the left and
 * right devices, writes button and touchpad state through Scene.Device and advances frames. It
 * then checks the detector transform, the event index, the current time, the warning message or
 * the description canvases. Press, PointAt and AssertCanvasesShow hold the input and assertion
 * steps that several tests share. Every test ends by asserting that EngineHost.Exceptions is
 * empty, so an exception recorded while frames ran fails the test even when the other assertions
 * pass.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class ControllerTests
{
    /// <summary>
    /// Render model name given to the left controller's "Model" child. The layout test shows that
    /// it takes effect only if it is set before the first connection.
    /// </summary>
    const string Oculus = "oculus_cv1_controller_left";
    /// <summary>
    /// Pure red at full alpha, set as TextHandler.HighlightColor before Start so the colour checks
    /// can tell a highlighted part from the white default.
    /// </summary>
    static readonly Color Highlight = new Color(1, 0, 0, 1);

    /// <summary>
    /// Holds the buttons for exactly one frame and releases them for one frame, keeping the same
    /// pad position in both. Code that reacts to either the press or the release has therefore run
    /// before Press returns.
    /// </summary>
    static void Press(Play play, GameObject controller, ulong buttons, Vector2 pad)
    {
        Scene.Device(controller).SetState(buttons, pad);
        play.Frames(1);
        Scene.Device(controller).SetState(0, pad);
        play.Frames(1);
    }

    /// <summary>
    /// Render model component on the controller's child named "Model"; tests change its
    /// renderModelName before connecting to choose the button layout.
    /// </summary>
    static SteamVR_RenderModel Model(GameObject controller)
    {
        return controller.transform.Find("Model").GetComponent<SteamVR_RenderModel>();
    }

    static TextHandler TextHandler()
    {
        return GameObject.Find("DetectorInfo").GetComponent<TextHandler>();
    }

    /// <summary>
    /// Moves the right controller to the x and y of the part's "&lt;part&gt;_Piece" child, keeping
    /// its own z, then runs two frames. The tracked controller's triggerPressed flag and the
    /// device's trigger bit are set together, so trigger false points at the part without pressing.
    /// </summary>
    static void PointAt(Play play, string part, bool trigger = true)
    {
        var right = play.Scene.ControllerRight;
        var piece = GameObject.Find(part).transform.Find(part + "_Piece").position;
        right.transform.position = new Vector3(piece.x, piece.y, right.transform.position.z);
        right.GetComponent<SteamVR_TrackedController>().triggerPressed = trigger;
        Scene.Device(right).SetState(trigger ? InputHandler.ButtonMask.Trigger : 0, Vector2.zero);
        play.Frames(2);
    }

    /// <summary>
    /// A null description expects both tagged canvases to show EventSprite and hide DetectorText.
    /// Any other value expects the opposite, with the TextMeshPro text equal to the description on
    /// both canvases.
    /// </summary>
    static void AssertCanvasesShow(string description)
    {
        foreach (var tag in new[] { "EventCanvasI", "EventCanvasII" })
        {
            var canvas = GameObject.FindWithTag(tag).transform;
            var text = canvas.Find("DetectorText").gameObject;
            Assert.Equal(description != null, text.activeSelf);
            Assert.Equal(description == null, canvas.Find("EventSprite").gameObject.activeSelf);
            if (description != null)
            {
                Assert.Equal(description, text.GetComponent<TextMeshPro>().text);
            }
        }
    }

    static Color ColorOf(string part)
    {
        return GameObject.Find(part).GetComponent<Renderer>().sharedMaterial.color;
    }

    [Fact]
    public void TwoViveControllersTurnMoveAndCutAwayTheDetectorStepEventsAndMoveTheTimeCanvas()
    {
        var play = new Play().Start();
        var left = play.Scene.ControllerLeft;
        var belle = play.Scene.BelleII.transform;
        // With both controllers connected, one frame is enough for the warning message to be
        // hidden.
        play.Connect(true, true);
        play.Frames(1);
        Assert.False(play.Scene.AppController.transform.Find("WarningMessage").gameObject.activeSelf);
        Near.Point(new Vector3(0, -0.23f, 0.24f), left.transform.Find("CanvasHUD").localPosition);

        // Grip is held with the pad at x = 1 while the left controller moves 0.01 along x on each
        // of 4 frames, so the detector is moved and turned at the same time.
        Scene.Device(left).SetState(InputHandler.ButtonMask.Grip, new Vector2(1, 0));
        for (var i = 0; i < 4; i++)
        {
            left.transform.position += new Vector3(0.01f, 0, 0);
            play.Frames(1);
        }
        // Expected x is the product written out: 4 steps of 0.01, scaled by 500, 2.5 and
        // Play.FrameTime, within 1e-3.
        Near.Point(new Vector3(4 * 0.01f * 500 * 2.5f * Play.FrameTime, 0, 0), belle.position, 1e-3f);
        // Four frames at -0.625 degrees each give a -2.5 degree turn about up, applied on top of
        // the 45 degree turn about forward.
        var turn = Quaternion.AngleAxis(-4 * 0.625f, Vector3.up) * Quaternion.AngleAxis(45, Vector3.forward);
        Near.Turn(turn, belle.localRotation);

        var enclosure = belle.Find("Enclosure").gameObject;
        var enclosureShown = enclosure.activeSelf;
        // A touchpad press at the pad centre on the left controller flips the Enclosure's active
        // state, whatever it was before.
        Press(play, left, InputHandler.ButtonMask.Touchpad, Vector2.zero);
        Assert.Equal(!enclosureShown, enclosure.activeSelf);

        // Pressing the top of the right pad loads the next event, which the test expects to be
        // "Tau-Pair-Events".
        Press(play, play.Scene.ControllerRight, InputHandler.ButtonMask.Touchpad, Vector2.up);
        play.Loaded();
        Assert.Equal("Tau-Pair-Events", Utility.GetEventManager().CurrentEventName);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// Rows: no controllers gives count 0 and a warning; only the left controller gives count 1 and
    /// a warning; only the left controller in single-controller mode gives no warning, and its held
    /// pad turns the detector.
    /// </summary>
    [Theory]
    [InlineData(false, false, false, 0, "No controllers connected!", false)]
    [InlineData(true, false, false, 1, "Only one controller connected!", false)]
    [InlineData(true, false, true, 1, null, true)]
    public void ControllerCountSetsTheWarningAndOnlyOneControllerIsUsedInSingleControllerMode(
        bool left, bool right, bool single, int count, string warning, bool turns)
    {
        var play = new Play();
        // Set before Start so the mode is already in force when the scene starts up.
        play.Scene.AppController.GetComponent<ControllManager>().SingleControllerMode = single;
        play.Start();
        play.Connect(left, right);
        // The left pad is held at x = 1 for three frames. The detector counts as turned once its
        // rotation's w drops below 0.99.
        Scene.Device(play.Scene.ControllerLeft).SetState(InputHandler.ButtonMask.Touchpad, new Vector2(1, 0));
        play.Frames(3);

        Assert.Equal(count, Utility.GetInputHandler().NumberOfActiveControllers());
        var message = play.Scene.AppController.transform.Find("WarningMessage").gameObject;
        Assert.Equal(warning != null, message.activeSelf);
        if (warning != null)
        {
            Assert.Equal(warning, message.GetComponent<TextMesh>().text);
        }
        Assert.Equal(turns, play.Scene.BelleII.transform.localRotation.w < 0.99f);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// If the Oculus name is set before the first connection, a left trigger press moves to event
    /// 2, and right stick x = 1 held for 4 frames moves time by 1.25. Otherwise the trigger leaves
    /// the index at 1 and time does not change.
    /// </summary>
    [Theory]
    [InlineData(true, 2, 1.25f)]
    [InlineData(false, 1, 0f)]
    public void AnOculusModelNameGivesTheButtonLayoutOnlyIfItIsTheFirstNameRead(
        bool oculusAtFirstConnection, int eventAfterTrigger, float stickScrub)
    {
        var play = new Play().Start();
        var left = play.Scene.ControllerLeft;
        if (oculusAtFirstConnection)
        {
            Model(left).renderModelName = Oculus;
        }
        play.Connect(true, false);
        play.Frames(1);
        // Renaming after the first connection and reconnecting must not change the layout chosen
        // at that first connection.
        Model(left).renderModelName = Oculus;
        play.Connect(true, true);
        // The N key loads the next event, so the index is 1 before the trigger press.
        play.Press(KeyCode.N).Loaded();

        Press(play, left, InputHandler.ButtonMask.Trigger, Vector2.zero);
        play.Loaded();
        Assert.Equal(eventAfterTrigger, Utility.GetEventManager().GetCurrentEventIndex());

        var time = Utility.GetTimeManager().GetCurrentTime();
        Scene.Device(play.Scene.ControllerRight).SetState(0, new Vector2(1, 0));
        play.Frames(4);
        // Compared to 4 decimal places, because time grows by float steps over frames.
        Assert.Equal(time + stickScrub, Utility.GetTimeManager().GetCurrentTime(), 4);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void RightTouchpadSectorsStepPauseAndSlowDownOnlyWithinFortyFiveDegrees()
    {
        var play = new Play().Start();
        play.Connect(true, true);
        var right = play.Scene.ControllerRight;
        var events = Utility.GetEventManager();
        var eventController = Utility.GetEventController();

        // Up loads the next event. (0.3, 1) is about 16.7 degrees from up, inside the 45 degree
        // sector, so it steps again to index 2. (-0.3, -1) lies in the down sector and steps back
        // to 1.
        Press(play, right, InputHandler.ButtonMask.Touchpad, Vector2.up);
        play.Loaded();
        Press(play, right, InputHandler.ButtonMask.Touchpad, new Vector2(0.3f, 1));
        play.Loaded();
        Assert.Equal(2, events.GetCurrentEventIndex());
        Press(play, right, InputHandler.ButtonMask.Touchpad, new Vector2(-0.3f, -1));
        play.Loaded();
        Assert.Equal(1, events.GetCurrentEventIndex());

        // Stepping leaves playback paused, and a press on the left sector toggles the pause off.
        Assert.True(eventController.IsPaused());
        Press(play, right, InputHandler.ButtonMask.Touchpad, Vector2.left);
        Assert.False(eventController.IsPaused());

        // (1, 0.9) is about 42 degrees above the right axis, still inside the right sector. It
        // slows time to a damping of 0.0625 without stepping the event or pausing.
        Press(play, right, InputHandler.ButtonMask.Touchpad, new Vector2(1, 0.9f));
        Assert.Equal(0.0625f, eventController.TimeDamping);
        Assert.Equal(1, events.GetCurrentEventIndex());
        Assert.False(eventController.IsPaused());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void RevolvingOnTheHeldRightTouchpadScrubsTimeByTheTurnDirectionWithAPulse()
    {
        var play = new Play().Start();
        play.Connect(true, true);
        var right = play.Scene.ControllerRight;
        Press(play, right, InputHandler.ButtonMask.Touchpad, Vector2.up);
        play.Loaded();
        var time = Utility.GetTimeManager();
        var start = time.GetCurrentTime();

        // Holding the pad at the bottom (180 degrees) sets the start angle. Angles are measured
        // clockwise from up, with x = sin and y = cos.
        Scene.Device(right).SetState(InputHandler.ButtonMask.Touchpad, Vector2.down);
        play.Frames(1);
        // The turns 180→210→240→270 are three forward 30 degree steps and 270→240 is one step
        // back: a net of two steps. Each step sends one 150 haptic pulse, four pulses in all.
        foreach (var degrees in new[] { 210, 240, 270, 240 })
        {
            var angle = degrees * Mathf.Deg2Rad;
            var pad = new Vector2((float)System.Math.Sin(angle), (float)System.Math.Cos(angle));
            Scene.Device(right).SetState(InputHandler.ButtonMask.Touchpad, pad);
            play.Frames(1);
        }
        Assert.Equal(start + 2 * 1.5f * 1.25f * 0.25f, time.GetCurrentTime(), 4);
        Assert.Equal(new ushort[] { 150, 150, 150, 150 }, Scene.Device(right).HapticPulses);

        // After three idle frames a 5 degree move to 245 is too small to count as a step, so
        // neither time nor the pulse count changes.
        play.Frames(3);
        var jitter = 245 * Mathf.Deg2Rad;
        Scene.Device(right).SetState(InputHandler.ButtonMask.Touchpad,
            new Vector2((float)System.Math.Sin(jitter), (float)System.Math.Cos(jitter)));
        play.Frames(1);
        Assert.Equal(start + 2 * 1.5f * 1.25f * 0.25f, time.GetCurrentTime(), 4);
        Assert.Equal(4, Scene.Device(right).HapticPulses.Count);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void HoldingTheGripTwoSecondsResetsTheDetectorButAnInterruptedHoldDoesNot()
    {
        var play = new Play().Start();
        var left = play.Scene.ControllerLeft;
        var belle = play.Scene.BelleII.transform;
        // The Oculus layout is set before connecting so that the grip hold is read with that
        // layout.
        Model(left).renderModelName = Oculus;
        play.Connect(true, true);
        // Holding W for 20 frames moves the detector away from the origin, giving a position the
        // reset can be measured against.
        play.Frames(20, KeyCode.W);
        var moved = belle.position;

        // Two holds of 170 frames with one released frame between them: neither hold is long
        // enough, so the detector must stay where W left it.
        Scene.Device(left).SetState(InputHandler.ButtonMask.Grip, Vector2.zero);
        play.Frames(170);
        Scene.Device(left).SetState(0, Vector2.zero);
        play.Frames(1);
        Scene.Device(left).SetState(InputHandler.ButtonMask.Grip, Vector2.zero);
        play.Frames(170);
        Near.Point(moved, belle.position);

        // Fifteen more frames make an unbroken hold of 185 frames. The detector has started back
        // toward the origin (smaller x) and reaches it within 100 more frames.
        play.Frames(15);
        Scene.Device(left).SetState(0, Vector2.zero);
        Assert.True(belle.position.x < moved.x);
        play.Frames(100);
        Near.Point(Vector3.zero, belle.position);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void HoldingTheRightTriggerOnTheCdcHighlightsItAndDescribesItOnBothCanvasesUntilPointedOff()
    {
        var play = new Play();
        TextHandler().HighlightColor = Highlight;
        var pointer = play.Scene.ControllerRight.GetComponent<Pointer>();
        // The pointer is switched off during Start and connection and turned back on afterwards,
        // so only the PointAt calls below can highlight.
        pointer.Activated = false;
        play.Start();
        play.Connect(true, true);
        pointer.Activated = true;

        // Pointing without the trigger leaves the part white and the canvases showing the event
        // sprite.
        PointAt(play, "Active_CDC", false);
        Assert.Equal(Color.white, ColorOf("Active_CDC"));
        AssertCanvasesShow(null);

        PointAt(play, "Active_CDC");
        Assert.Equal(Highlight, ColorOf("Active_CDC"));
        AssertCanvasesShow(TextHandler().DescriptionCDC[0]);

        // Pointing at another part with the trigger held clears the earlier highlight, and the
        // passive part shows no text.
        PointAt(play, "Passive_CDC");
        Assert.Equal(Color.white, ColorOf("Active_CDC"));
        AssertCanvasesShow(null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void GermanDescriptionsCoverTheArichEnvelopeAndEveryPieceOfAPartWhileOtherTagsClear()
    {
        var play = new Play();
        // German selects index 1 of each description array; the English case above reads index 0.
        TextHandler().German = true;
        TextHandler().HighlightColor = Highlight;
        play.Start();
        var barrel = GameObject.Find("Active_ECL").transform.Find("Active_ECL_Barrel").GetComponent<Renderer>();

        PointAt(play, "ARICH_Envelope");
        Assert.Equal(Highlight, ColorOf("ARICH_Envelope"));
        AssertCanvasesShow(TextHandler().DescriptionARICH[1]);

        // Pointing at a part highlights its child pieces as well, here Active_ECL_Barrel, and puts
        // the previous part back to white.
        PointAt(play, "Active_ECL");
        Assert.Equal(Color.white, ColorOf("ARICH_Envelope"));
        Assert.Equal(Highlight, ColorOf("Active_ECL"));
        Assert.Equal(Highlight, barrel.sharedMaterial.color);
        AssertCanvasesShow(TextHandler().DescriptionECL[1]);

        PointAt(play, "Passive_ARICH");
        Assert.Equal(Color.white, ColorOf("Active_ECL"));
        Assert.Equal(Color.white, barrel.sharedMaterial.color);
        AssertCanvasesShow(null);
        Assert.Empty(EngineHost.Exceptions);
    }
}
