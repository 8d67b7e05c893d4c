/*
 * Drives the interface manager of a started Play scene and checks three things: its setters and
 * button methods move the detector, they switch and fade model sections, and its Gather methods
 * report the resulting state back through ref parameters. Each test builds a fresh Play, starts it
 * and reaches the managers through Utility. The long test also checks that resetting the detector
 * leaves the camera's scale alone and that the engine recorded no exceptions. The shorter tests
 * pin down how SetCurrentTime behaves while an event loads and how end-of-event option numbers map
 * to loop or cycle handling.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InterfaceTests
{
    /// <summary>
    /// The component sits on a child called "Control" under a parent named after the section. The
    /// asserts below expect results keyed by that parent name, for example "Passive_Coil", and
    /// never by "Control".
    /// </summary>
    static T Control<T>(string section) where T : MonoBehaviour
    {
        var parent = new GameObject(section);
        var control = new GameObject("Control");
        control.transform.SetParent(parent.transform, false);
        return control.AddComponent<T>();
    }

    [Fact]
    public void PanelMovesTheDetectorSwitchesSectionsSetsTimeAndGathersTheState()
    {
        var play = new Play();
        var camera = Utility.GetMainCamera().transform;
        // The camera scale is set to 2 here so that the final reset can be shown to leave the
        // camera untouched.
        camera.localScale = Vector3.one * 2;
        play.Start();
        var ui = Utility.GetInterfaceManager();
        var belle = play.Scene.BelleII.transform;

        ui.SetBelleIIXTranslation(1);
        // The Y value is passed as the text "2.0" under German culture, where the decimal mark is
        // a comma. The expected y of 2 below only holds if the parse ignores the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        belle.GetComponent<TransformManager>().SetBelleIIYTranslation("2.0");
        // Restoring the invariant culture keeps the rest of the run independent of the German
        // setting.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        ui.SetBelleIIZTranslation(3);
        // Each direction button without an argument moves 1.5. From (1, 2, 3) these three steps
        // give (2.5, 3.5, 4.5).
        ui.TransformBelleIIUp();
        ui.TransformBelleIIRight();
        ui.TransformBelleIIForward();
        Near.Point(new Vector3(2.5f, 3.5f, 4.5f), belle.localPosition);
        // Down(3.5) takes y from 3.5 to 0, Left and Back take x to 1 and z to 3, and
        // Relative_Right(1) takes x to 2, giving (2, 0, 3).
        ui.TransformBelleIIDown(3.5f);
        ui.TransformBelleIILeft();
        ui.TransformBelleIIBack();
        ui.TransformBelleIIRelative_Right(1);
        Near.Point(new Vector3(2, 0, 3), belle.localPosition);
        // Relative_Left(2) brings x to 0, Relative_Away(1) raises z to 4, Up(1) raises y to 1 and
        // Relative_Toward(3) lowers z to 1. With the default camera, Away therefore adds to z and
        // Toward subtracts from it.
        ui.TransformBelleIIRelative_Left(2);
        ui.TransformBelleIIRelative_Away(1);
        ui.TransformBelleIIUp(1);
        ui.TransformBelleIIRelative_Toward(3);
        Near.Point(new Vector3(0, 1, 1), belle.localPosition);
        // The scale is set directly, not through a button, so the gathered scale must be read from
        // the transform itself.
        belle.localScale = Vector3.one * 3;
        var translation = Vector3.zero;
        var scale = 0f;
        ui.GatherModelTransformInfo(ref translation, ref scale);
        Near.Point(new Vector3(0, 1, 1), translation);
        Assert.Equal(3f, scale);
        ui.ResetBelleIITransform();
        Near.Point(Vector3.zero, belle.localPosition);
        Near.Point(Vector3.one, belle.localScale);
        Near.Point(Vector3.one * 2, camera.localScale);

        var toggle = Control<Toggle>("Passive_Coil");
        ui.ToggleBelleIIModelSection(toggle);
        var slider = Control<Slider>("Active_CDC");
        slider.value = 0.5f;
        ui.SetBelleIIModelSectionTransparency(slider);
        var activeOn = new Dictionary<string, bool>();
        var activeAlpha = new Dictionary<string, float>();
        // The "Stale" entry shows that gathering leaves only real section names in the passive
        // dictionary, not leftovers from the caller.
        var passiveOn = new Dictionary<string, bool> { { "Stale", true } };
        var passiveAlpha = new Dictionary<string, float>();
        ui.GatherModelSectionsInfo(ref activeOn, ref activeAlpha, ref passiveOn, ref passiveAlpha);
        Assert.False(passiveOn["Passive_Coil"]);
        Assert.DoesNotContain("Stale", passiveOn.Keys);
        Assert.Equal(0.5f, activeAlpha["Active_CDC"]);
        // Passive_IR and Active_PXD were never touched, so these lines check the defaults: 0.3
        // transparency and shown.
        Assert.Equal(0.3f, passiveAlpha["Passive_IR"]);
        Assert.True(activeOn["Active_PXD"]);

        float start = -1, end = -1, now = -1, fine = -1, log = -1, loopStart = -1, loopEnd = -1;
        var loop = true;
        ui.GatherSimulationTimeInfo(ref start, ref end, ref now, ref fine, ref log);
        ui.GatherSimulationLoopInfo(ref loop, ref loopStart, ref loopEnd);
        // End time 14.916 is the dummy event's 4.916 plus 10 (see the startup tests), fine speed
        // defaults to 3, and time looping starts off.
        Assert.Equal(new[] { 0f, 14.916f, 0f, 3f, 0f }, new[] { start, end, now, fine, log });
        Assert.Equal((false, 0f, 0f), (loop, loopStart, loopEnd));

        var eventName = "";
        var names = new List<string>();
        var types = new List<string>();
        ui.GatherEventInfo(ref eventName);
        ui.GatherEventNameInfo(ref names);
        ui.GatherParticleTypeInfo(ref types);
        Assert.Equal("Dummy-Events", eventName);
        Assert.Equal(Program.SampleEvents, names);
        // The order is sorted before comparing because the gathered particle types come in no
        // asserted order.
        Assert.Equal(new[] { "e+", "e-", "gamma" }, types.OrderBy(t => t, System.StringComparer.Ordinal));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void SetCurrentTimeIsIgnoredWhileAnEventLoads()
    {
        var play = new Play().Start();
        var ui = Utility.GetInterfaceManager();
        var time = Utility.GetTimeManager();

        ui.LoadEvent("Tau-Pair-Events");
        ui.SetCurrentTime(5);
        Assert.Equal(0f, time.GetCurrentTime());
        Assert.Equal("Tau-Pair-Events", Utility.GetEventManager().CurrentEventName);
        play.Loaded();
        ui.SetCurrentTime(1.5f);
        Assert.Equal(1.5f, time.GetCurrentTime());
    }

    [Fact]
    public void EndOfEventOptionZeroCyclesOneLoopsAndOthersLeaveItAsItIs()
    {
        new Play().Start();
        var ui = Utility.GetInterfaceManager();
        var events = Utility.GetEventManager();

        ui.SetEventLoopHandling(0);
        Assert.Equal(LoopOrCycleEvents.CycleEvents, events.EndOfEventHandling);
        ui.SetEventLoopHandling(2);
        Assert.Equal(LoopOrCycleEvents.CycleEvents, events.EndOfEventHandling);
        ui.SetEventLoopHandling(1);
        Assert.Equal(LoopOrCycleEvents.LoopEvents, events.EndOfEventHandling);
        ui.SetEventLoopHandling(-1);
        Assert.Equal(LoopOrCycleEvents.LoopEvents, events.EndOfEventHandling);
    }
}
