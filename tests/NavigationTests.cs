/*
 * Feeds simulated key presses, gamepad frames and engine ticks into a started Play scene and
 * checks how the detector and scene respond. The first tests cover moving and turning per key, the
 * cut-away toggle, the return to the origin, and Escape asking to quit. They also cover hangar
 * wall limits with haptic pulses and the console logging of gamepad input. The last test checks,
 * after one frame, that event canvases face away from the camera and that controller models cast
 * no shadows. Expected positions are counted in Step units, so they do not depend on the frame
 * length itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class NavigationTests
{
    /// <summary>
    /// This is one frame's movement along a horizontal axis while a movement key is held. The y
    /// axis moves half a Step per frame, as the 3 and 50 step counts below show.
    /// </summary>
    const float Step = 2.5f * Play.FrameTime;

    [Fact]
    public void KeysMoveTurnAndCutAwayTheDetectorVBringsItBackOverAHundredFramesAndEscapeQuits()
    {
        var play = new Play().Start();
        var belle = play.Scene.BelleII.transform;
        var enclosure = belle.Find("Enclosure").gameObject;
        var cutAway = belle.Find("CutAway").gameObject;
        var enclosureShown = enclosure.activeSelf;
        var cutAwayShown = cutAway.activeSelf;

        // Each opposing key pair nets six frames, for example W for 9 frames against S for 3. That
        // gives 6 Steps on x and z and 3 half-speed Steps on y.
        play.Frames(9, KeyCode.W, KeyCode.A, KeyCode.X, KeyCode.R, KeyCode.Q);
        play.Frames(3, KeyCode.S, KeyCode.D, KeyCode.Z, KeyCode.F, KeyCode.E);
        Near.Point(new Vector3(6 * Step, 3 * Step, 6 * Step), belle.position);
        // Over the same six net frames, the expected turn works out to 7 degrees per frame about
        // forward and 0.5 about up.
        var turn = Quaternion.AngleAxis(3, Vector3.up) * Quaternion.AngleAxis(42, Vector3.forward);
        Near.Turn(turn, belle.localRotation);

        // A single C press flips the enclosure and the cut-away parts, each to the opposite of its
        // starting visibility.
        play.Press(KeyCode.C);
        Assert.Equal(!enclosureShown, enclosure.activeSelf);
        Assert.Equal(!cutAwayShown, cutAway.activeSelf);

        // The return is spread over frames. After 95 frames the detector is still measurably off
        // the origin, and one frame later it is at the origin with no rotation.
        play.Press(KeyCode.V).Press(KeyCode.V).Frames(95);
        Assert.True(Vector3.Distance(Vector3.zero, belle.position) > 1e-3f);
        play.Frames(1);
        Near.Point(Vector3.zero, belle.position);
        Near.Turn(Quaternion.identity, belle.localRotation);

        Assert.False(EngineHost.QuitRequested);
        play.Frames(1, KeyCode.Escape);
        Assert.True(EngineHost.QuitRequested);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void HangarWallsStopAMoveHalfAMetreShortWithAPulseButLeaveMovesFarFromThemAlone()
    {
        var play = new Play().Start();
        // Connecting the controllers gives the left device a list of recorded haptic pulse
        // durations.
        play.Connect(true, true);
        var pulses = Scene.Device(play.Scene.ControllerLeft).HapticPulses;
        var belle = play.Scene.BelleII.transform;

        // After 100 frames at (-100, -50, 100) Steps the detector is still inside the walls, so
        // the move is unchanged and no pulse fires.
        play.Frames(100, KeyCode.S, KeyCode.A, KeyCode.Z);
        Near.Point(new Vector3(-100 * Step, -50 * Step, 100 * Step), belle.position, 1e-3f);
        Assert.Empty(pulses);

        // Another 120 frames would go far past the walls. Instead the detector is held within one
        // frame's move of x -5.5, y -2.5 and z 5.5, and every pulse lasts 500.
        play.Frames(120, KeyCode.S, KeyCode.A, KeyCode.Z);
        Assert.InRange(belle.position.x, -5.5f, -5.5f + Step);
        Assert.InRange(belle.position.y, -2.5f, -2.5f + Step / 2);
        Assert.InRange(belle.position.z, 5.5f - Step, 5.5f);
        Assert.NotEmpty(pulses);
        Assert.All(pulses, duration => Assert.Equal(500, duration));

        // Moving the opposite way stops at x 5.5, y 4.5 and z -5.5. The y limits are not
        // symmetric, unlike x and z.
        play.Frames(520, KeyCode.W, KeyCode.D, KeyCode.X);
        Assert.InRange(belle.position.x, 5.5f - Step, 5.5f);
        Assert.InRange(belle.position.y, 4.5f - Step / 2, 4.5f);
        Assert.InRange(belle.position.z, -5.5f, -5.5f + Step);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void GamepadLogsEachButtonPressOnceAndEachNonZeroAxisEveryFrame()
    {
        var play = new Play().Start();
        var buttons = new[]
        {
            "XboxA", "XboxB", "XboxX", "XboxY", "XboxLeftJoystickClick", "XboxRightJoystickClick",
            "XboxSelect", "XboxStart"
        };
        var axes = new[]
        {
            "XboxLeftJoystickX", "XboxLeftJoystickY", "XboxRightJoystickX", "XboxRightJoystickY", "XboxDPadX",
            "XboxDPadY", "XboxLeftBumper", "XboxLeftTrigger", "XboxRightTrigger"
        }.ToDictionary(a => a, a => 0.5f);
        // Console output is redirected so the input log can be read. The finally block restores it
        // even if a tick throws.
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            // In the first frame all buttons are pressed and every axis reads 0.5. In the second
            // frame the buttons are still held, D-pad X is -1, D-pad Y is 0 and the other axes are
            // absent.
            Input.SetFrame(new KeyCode[0], buttons, axes);
            EngineHost.Tick(Play.FrameTime);
            var dpad = new Dictionary<string, float> { { "XboxDPadX", -1f }, { "XboxDPadY", 0f } };
            Input.SetFrame(new KeyCode[0], buttons, dpad);
            EngineHost.Tick(Play.FrameTime);
        }
        finally
        {
            Console.SetOut(console);
        }

        // Only the "input xbox" lines are kept. The expected list shows held buttons logged once,
        // while from the second frame only the non-zero D-pad X appears.
        var lines = log.ToString().Split(Environment.NewLine).Where(l => l.StartsWith("input xbox"));
        Assert.Equal(new[]
        {
            "input xbox_A: True", "input xbox_B: True", "input xbox_X: True", "input xbox_Y: True",
            "input xbox_leftjoystick_X: 0.5", "input xbox_leftjoystick_Y: 0.5",
            "input xbox_leftjoystick_click: True", "input xbox_rightjoystick_X: 0.5",
            "input xbox_rightjoystick_Y: 0.5", "input xbox_rightjoystick_click: True",
            "input xbox_dpad_X: 0.5", "input xbox_dpad_Y: 0.5", "input xbox_leftbumper axis value: 0.5",
            "input xbox_lefttrigger: 0.5", "input xbox_righttrigger: 0.5", "input xbox_select: True",
            "input xbox_start: True",
            "input xbox_dpad_X: -1"
        }, lines);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void EventCanvasesTurnTheirBackToTheCameraAndControllerModelsCastNoShadows()
    {
        var play = new Play().Start();
        var camera = GameObject.FindWithTag("MainCamera").transform;
        camera.position = new Vector3(4, 1, -4);
        play.Frames(1);

        foreach (var tag in new[] { "EventCanvasI", "EventCanvasII" })
        {
            var canvas = GameObject.FindWithTag(tag).transform;
            // Each canvas's forward must point from the camera toward the canvas, so its back
            // faces the camera.
            Near.Point((canvas.position - camera.position).normalized, canvas.forward);
        }
        foreach (var controller in new[] { play.Scene.ControllerLeft, play.Scene.ControllerRight })
        {
            foreach (var part in new[] { "body", "trigger", "trackpad" })
            {
                var renderer = controller.transform.Find("Model").Find(part).GetComponent<MeshRenderer>();
                Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.Off, renderer.shadowCastingMode);
            }
        }
        Assert.Empty(EngineHost.Exceptions);
    }
}
