using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start program: does the engine's part. Each line of standard input is one frame and names
/// the keys held in it (KeyCode names); a number alone runs that many frames with no key.
/// </summary>
public static class Program
{
    const float FrameTime = 1f / 90f;
    public static readonly string[] SampleEvents =
    {
        "Dummy-Events", "Tau-Pair-Events", "BB-Events-4", "Bhabha-Events", "Mu-Pair-Events",
        "Gamma-Pair-Events", "Pi-Pair-Events", "K-Pair-Events", "Proton-Events",
        "Radiative-Bhabha-Events", "Charm-Events", "B-Events"
    };

    /// <summary>
    /// The paths of the sample event files copied beside the program, in SampleEvents' order.
    /// </summary>
    public static string[] SampleEventFiles()
    {
        return SampleEvents.Select(e => Path.Combine(AppContext.BaseDirectory, "events", e + ".csv"))
            .ToArray();
    }

    public static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var eventFiles = args.Length > 0 ? args : SampleEventFiles();
        var scene = Scene.Build(eventFiles);
        EngineHost.Begin();

        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            int frames;
            if (int.TryParse(line.Trim(), out frames))
            {
                for (var i = 0; i < frames && !EngineHost.QuitRequested; i++)
                {
                    Frame(scene, new string[0]);
                }
            }
            else
            {
                Frame(scene, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            Console.WriteLine(Status(scene));
        }
        return 0;
    }

    /// <summary>
    /// Runs one frame with the given input, then waits out the rest of the frame's real time.
    /// A token is a KeyCode name, a gamepad button name, name=value for a gamepad axis, or a VR
    /// controller's input: Left. or Right. then Connect, Disconnect, Trigger, Grip, Touchpad, Menu
    /// or Pad=x,y (the touchpad axis).
    /// </summary>
    static void Frame(Scene scene, string[] tokens)
    {
        var watch = Stopwatch.StartNew();
        var keys = new List<KeyCode>();
        var buttons = new List<string>();
        var axes = new Dictionary<string, float>();
        var pressed = new Dictionary<GameObject, ulong>
        {
            { scene.ControllerLeft, 0 }, { scene.ControllerRight, 0 }
        };
        var pads = new Dictionary<GameObject, Vector2>
        {
            { scene.ControllerLeft, Vector2.zero }, { scene.ControllerRight, Vector2.zero }
        };
        foreach (var token in tokens)
        {
            KeyCode key;
            var parts = token.Split('=');
            var controller = token.StartsWith("Left.") ? scene.ControllerLeft
                : token.StartsWith("Right.") ? scene.ControllerRight
                : null;
            var control = controller == null ? null : parts[0].Substring(parts[0].IndexOf('.') + 1);
            if (control == "Pad")
            {
                var xy = parts[1].Split(',');
                pads[controller] = new Vector2(
                    float.Parse(xy[0], CultureInfo.InvariantCulture),
                    float.Parse(xy[1], CultureInfo.InvariantCulture));
            }
            else if (control == "Connect" || control == "Disconnect")
            {
                controller.GetComponent<SteamVR_TrackedObject>().enabled = control == "Connect";
            }
            else if (control != null)
            {
                pressed[controller] |= (ulong)typeof(InputHandler.ButtonMask).GetField(control).GetValue(null);
            }
            else if (parts.Length == 2)
            {
                axes[parts[0]] = float.Parse(parts[1], CultureInfo.InvariantCulture);
            }
            else if (Enum.TryParse(token, out key))
            {
                keys.Add(key);
            }
            else
            {
                buttons.Add(token);
            }
        }
        foreach (var controller in pressed.Keys)
        {
            Scene.Device(controller).SetState(pressed[controller], pads[controller]);
            controller.GetComponent<SteamVR_TrackedController>().triggerPressed =
                (pressed[controller] & InputHandler.ButtonMask.Trigger) != 0;
        }
        Input.SetFrame(keys, buttons, axes);
        EngineHost.Tick(FrameTime);
        var rest = FrameTime - watch.Elapsed.TotalSeconds;
        if (rest > 0)
        {
            Thread.Sleep(TimeSpan.FromSeconds(rest));
        }
    }

    static string Status(Scene scene)
    {
        var belle = scene.BelleII.transform;
        var alive = scene.BelleII.GetComponentsInChildren<ParticleController>()
            .Count(p => p.CurrentState == ParticleState.Alive);
        return string.Format("event={0} time={1} paused={2} alive={3} detector={4} rotation={5}",
            Utility.GetEventManager().CurrentEventName, scene.Timeboard.text,
            Utility.GetEventController().IsPaused(), alive, belle.position, belle.eulerAngles);
    }
}
