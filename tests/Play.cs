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
        Scene = Scene.Build(events.Length > 0 ? events : Samples());
    }

    public static string[] Samples()
    {
        return Program.SampleEvents
            .Select(e => Path.Combine(System.AppContext.BaseDirectory, "events", e + ".csv")).ToArray();
    }

    /// <summary>Writes an event file from rows under a header, named after the event.</summary>
    public static string Event(string name, params string[] rows)
    {
        var dir = Path.Combine(Path.GetTempPath(), "event-display-tests");
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, name + ".csv");
        File.WriteAllText(path, "trackId,parentTrackId,particleType,detectorName,preX,preY,preZ,preTime,postX,postY,postZ,postTime\n" + string.Join("\n", rows));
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

    /// <summary>One frame with the keys held, then one without, so each key is pressed once.</summary>
    public Play Press(params KeyCode[] keys)
    {
        return Frames(1, keys).Frames(1);
    }

    /// <summary>Runs frames until the event reader's thread has handed its data over.</summary>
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
}
