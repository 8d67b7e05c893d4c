using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A running scene, built as the start program builds it, with the frame loop under the test's
/// control: keys, frames and event files that the test makes.
/// </summary>
public class Play
{
    public const float FrameTime = 1f / 90f;
    public readonly Scene Scene;

    public Play(params string[] events)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scene = Scene.Build(events.Length > 0 ? events : Program.SampleEventFiles());
    }

    /// <summary>
    /// Writes an event file from rows under a header, named after the event.
    /// </summary>
    public static string Event(string name, params string[] rows)
    {
        var dir = Path.Combine(Path.GetTempPath(), "event-display-tests");
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, name + ".csv");
        var header = "trackId,parentTrackId,particleType,detectorName,preX,preY,preZ,preTime,"
            + "postX,postY,postZ,postTime\n";
        File.WriteAllText(path, header + string.Join("\n", rows));
        return path;
    }

    public Play Start()
    {
        EngineHost.Begin();
        return Frames(1).Loaded();
    }

    public Play Frames(int count, params KeyCode[] keys)
    {
        for (var i = 0; i < count; i++)
        {
            Input.SetFrame(keys);
            EngineHost.Tick(FrameTime);
        }
        return this;
    }

    /// <summary>
    /// One frame with the keys held, then one without, so each key is pressed once.
    /// </summary>
    public Play Press(params KeyCode[] keys)
    {
        return Frames(1, keys).Frames(1);
    }

    /// <summary>
    /// Runs frames until the event reader's thread has handed its data over.
    /// </summary>
    public Play Loaded()
    {
        for (var i = 0; i < 500 && Utility.GetEventManager().LoadingState != LoadingState.Loaded; i++)
        {
            Thread.Sleep(2);
            Frames(1);
        }
        Assert.Equal(LoadingState.Loaded, Utility.GetEventManager().LoadingState);
        return Frames(1);
    }

    /// <summary>
    /// Connects or disconnects each controller, as the start program's Left.Connect and Right.Connect do.
    /// </summary>
    public Play Connect(bool left, bool right)
    {
        Scene.ControllerLeft.GetComponent<SteamVR_TrackedObject>().enabled = left;
        Scene.ControllerRight.GetComponent<SteamVR_TrackedObject>().enabled = right;
        return this;
    }

    /// <summary>
    /// The particle system of the loaded event that draws the given particle type.
    /// </summary>
    public static ParticleSystemController SystemOf(string type)
    {
        return Utility.GetParticleSystemsManager().GetComponentsInChildren<ParticleSystemController>()
            .Single(s => s.ParticleType == type);
    }

    /// <summary>
    /// The first point that the given particle type's system draws.
    /// </summary>
    public static ParticleSystem.Particle Point(string type)
    {
        var points = new ParticleSystem.Particle[1];
        SystemOf(type).GetComponent<ParticleSystem>().GetParticles(points);
        return points[0];
    }
}

/// <summary>
/// Asserts that points and turns match the expected ones, component by component within a tolerance.
/// </summary>
public static class Near
{
    public static void Point(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
    {
        var near = Math.Abs(expected.x - actual.x) < tolerance && Math.Abs(expected.y - actual.y) < tolerance
            && Math.Abs(expected.z - actual.z) < tolerance;
        Assert.True(near, "expected " + expected + " but was " + actual);
    }

    public static void Points(Vector3[] expected, IEnumerable<Vector3> actual)
    {
        var points = actual.ToArray();
        Assert.Equal(expected.Length, points.Length);
        for (var i = 0; i < expected.Length; i++)
        {
            Point(expected[i], points[i]);
        }
    }

    /// <summary>
    /// Compares where the two turns take the right and the up axes.
    /// </summary>
    public static void Turn(Quaternion expected, Quaternion actual)
    {
        Point(expected * Vector3.right, actual * Vector3.right);
        Point(expected * Vector3.up, actual * Vector3.up);
    }
}
