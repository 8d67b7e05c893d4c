/*
 * Checks what the scene draws from event data and settings. This covers path lines, particle
 * sprites and trails, model section visibility, transparency and highlighting, mesh merging, the
 * event canvases, saved particle records, identifier markers, particle state over time and sprite
 * toggling. Events come from Play.Event rows of the form track, parent, type, detector, start x y
 * z, start time, end x y z, end time. Positions in a row are scaled by 0.001 and then by the
 * BelleII scale. Tests that change the scene do so between new Play() and Start, so startup reads
 * the changed values, then compare drawn results with numbers worked out from the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

public class DisplayTests
{
    /// <summary>
    /// Searches the active models parent first and falls back to the passive one. A name in neither
    /// makes .gameObject throw NullReferenceException.
    /// </summary>
    static GameObject Section(string name)
    {
        var models = Utility.GetModelManager();
        var active = models.ActiveModelsParent.transform.Find(name);
        return (active ?? models.PassiveModelsParent.transform.Find(name)).gameObject;
    }

    static Material SectionMaterial(string name)
    {
        // Reads Renderer.material, the renderer's own instance material on the first renderer
        // found among the section's children, so the checks see what the code under test changed
        // on that instance.
        return Section(name).GetComponentInChildren<Renderer>().material;
    }

    static Sprite EventSprite(string canvas)
    {
        return GameObject.FindWithTag(canvas).transform.Find("EventSprite").GetComponent<Image>().sprite;
    }

    [Fact]
    public void PathLinesDrawOneScaledLinePerMeasurementInTheTypeColourAndShowOrHideByType()
    {
        // Two mu- segments share track 1 and one e- segment is track 2. With BelleII at scale 2, a
        // coordinate of 100 becomes 100 × 0.001 × 2 = 0.2, so the muon runs
        // (0,0,0)→(0.2,0,0)→(0.2,0.4,0) and the electron ends at (0,0,0.6).
        var play = new Play(Play.Event("Lines",
            "1,0,mu-,PXD,0,0,0,0,100,0,0,1",
            "1,0,mu-,SVD,100,0,0,1,100,200,0,2",
            "2,0,e-,CDC,0,0,0,0,0,0,300,1"));
        play.Scene.BelleII.transform.localScale = Vector3.one * 2;
        play.Start();

        // One PathLinesController child per particle type, keyed by object name, which the test
        // expects to be the type.
        var drawers = Utility.GetPathLinesManager().transform.Cast<Transform>()
            .Select(t => t.GetComponent<PathLinesController>()).ToDictionary(d => d.name);
        var muon = drawers["mu-"].FastLineRenderer.DrawnLines;
        Assert.Equal(new[] { "e-", "mu-" }, drawers.Keys.OrderBy(k => k));
        Near.Points(new[] { Vector3.zero, new Vector3(0.2f, 0, 0) }, muon.Select(l => l.Start));
        Near.Points(new[] { new Vector3(0.2f, 0, 0), new Vector3(0.2f, 0.4f, 0) }, muon.Select(l => l.End));
        Near.Point(new Vector3(0, 0, 0.6f), drawers["e-"].FastLineRenderer.DrawnLines.Single().End);
        // Every muon line carries the same colour, with alpha 0.3.
        Assert.All(muon, l => Assert.Equal(new Color(0, 200 / 255f, 80 / 255f, 0.3f), l.Color));

        // Hiding by type turns off only that type's drawer. ShowAllLines and HideAllLines switch
        // every drawer together.
        Utility.GetInterfaceManager().SetPathLinesDisplayStateByParticleType("mu-", false);
        Assert.False(drawers["mu-"].gameObject.activeSelf);
        Assert.True(drawers["e-"].gameObject.activeSelf);
        Utility.GetPathLinesManager().ShowAllLines();
        Assert.True(drawers["mu-"].gameObject.activeSelf);
        Utility.GetPathLinesManager().HideAllLines();
        Assert.All(drawers.Values, d => Assert.False(d.gameObject.activeSelf));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ParticleSizeDeadParticlesTrailSettingsAndTrailsFollowTheUi()
    {
        // Rows: a mu- track alive from 0.5 to 1, a mu- track from 0 to 1, and an e- track from 0
        // to 0.5 ending at z 300.
        var play = new Play(Play.Event("Trails",
            "0,0,mu-,PXD,0,0,0,0.5,100,0,0,1",
            "1,0,mu-,PXD,0,0,0,0,100,0,0,1",
            "2,0,e-,CDC,0,0,0,0,0,0,300,0.5")).Start();
        var ui = Utility.GetInterfaceManager();
        var trails = Utility.GetParticleTrailsManager().FastLineRenderer;

        // At time 0.75 the electron is past its last time. Once dead particles are shown it is
        // active, white, and sits at its end point (0,0,0.3).
        ui.SetCurrentTime(0.75f);
        play.Frames(1);
        Assert.Equal(0.5f * 0.35f, Play.Point("mu-").startSize, 5);
        ui.ShowDeadParticles(true);
        // After size 0.8 the start sizes are 0.4 for mu- and 0.08 for e-, and both controllers'
        // local scales become 0.8 on every axis.
        ui.SetParticleSize(0.8f);
        play.Frames(1);
        var electron = Play.SystemOf("e-").ParticleControllers[0];
        Assert.True(electron.gameObject.activeSelf);
        Assert.Equal(Color.white, Play.Point("e-").startColor);
        Near.Point(new Vector3(0, 0, 0.3f), Play.Point("e-").position);
        Near.Point(new Vector3(0, 0, 0.3f), electron.transform.localPosition);
        Assert.Equal(0.08f, Play.Point("e-").startSize, 5);
        Assert.Equal(0.4f, Play.Point("mu-").startSize, 5);
        Assert.Equal("mu-", Utility.GetParticleConstantsManager().GetTextureByParticleType("mu-").name);
        Near.Point(Vector3.one * 0.8f, Play.SystemOf("mu-").ParticleControllers[0].transform.localScale);
        Near.Point(Vector3.one * 0.8f, electron.transform.localScale);

        // GatherParticleTrailInfo writes back through its ref arguments what the setters stored:
        // length 5 and vertex distance 0.02.
        ui.SetParticleTrailLength(5f);
        Utility.GetParticleSystemsManager().SetParticleTrailVertexDistance(0.02f);
        int length = 0;
        float distance = 0;
        ui.GatherParticleTrailInfo(ref length, ref distance);
        Assert.Equal(5, length);
        Assert.Equal(0.02f, distance);

        // Running three frames after TogglePause draws trail lines. A jump to time 2, past every
        // track, leaves none after two frames.
        ui.TogglePause();
        play.Frames(3);
        Assert.NotEmpty(trails.DrawnLines);
        ui.SetCurrentTime(2f);
        play.Frames(2);
        Assert.Empty(trails.DrawnLines);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ModelSectionsStartAsSetUpAndHighlightAndGetMeshColliders()
    {
        // For each section, the InitialVisibility<name> and InitialTransparency<name> fields are
        // found by reflection, ignoring case, after underscores are taken out of the name. Even
        // indices start visible, and alpha is 0.02 × (i + 1): 0.02 for i = 0, 0.1 for i = 4.
        var play = new Play();
        var models = GameObject.FindWithTag("ModelManager").GetComponent<ModelManager>();
        var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
        for (var i = 0; i < Scene.ModelSections.Length; i++)
        {
            var field = Scene.ModelSections[i].Replace("_", "");
            typeof(ModelManager).GetField("InitialVisibility" + field, flags).SetValue(models, i % 2 == 0);
            typeof(ModelManager).GetField("InitialTransparency" + field, flags).SetValue(models, 0.02f * (i + 1));
        }
        play.Start();

        for (var i = 0; i < Scene.ModelSections.Length; i++)
        {
            Assert.Equal(i % 2 == 0, Section(Scene.ModelSections[i]).activeSelf);
            Assert.Equal(0.02f * (i + 1), SectionMaterial(Scene.ModelSections[i]).color.a, 5);
        }

        // Highlighting ARICH turns on _EMISSION with 0.3 grey on both ARICH sections and leaves
        // other sections such as Active_CDC alone. DeHighlight sets the emission colour back to
        // black.
        models.HighlightDetector("ARICH");
        var arich = new[]
        {
            SectionMaterial("Active_ARICH_AerogelSupport"), SectionMaterial("Active_ARICH_ModuleWindow")
        };
        Assert.All(arich, m => Assert.True(m.IsKeywordEnabled("_EMISSION")));
        Assert.All(arich, m => Assert.Equal(new Color(0.3f, 0.3f, 0.3f), m.GetColor("_EmissionColor")));
        Assert.False(SectionMaterial("Active_CDC").IsKeywordEnabled("_EMISSION"));
        models.DeHighlightDetector("ARICH");
        Assert.All(arich, m => Assert.Equal(new Color(0, 0, 0), m.GetColor("_EmissionColor")));

        // Each geometry piece gets a convex trigger MeshCollider that shares the MeshFilter's mesh
        // instead of holding its own.
        models.AddMeshColliderToGeometryModelObjects();
        var piece = GameObject.Find("Passive_IR_Piece");
        var collider = piece.GetComponent<MeshCollider>();
        Assert.Same(piece.GetComponent<MeshFilter>().sharedMesh, collider.sharedMesh);
        Assert.True(collider.convex && collider.isTrigger);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// Runs once with the scene's MeshMerger and once with it switched off and a
    /// MeshMergerController on a fresh object instead. Both paths must give the same merged result.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MeshMergingJoinsEachPartsTaggedPiecesIntoOneShadowlessMeshWithACollider(bool controller)
    {
        var play = new Play();
        if (controller)
        {
            GameObject.Find("MeshMerger").SetActive(false);
            new GameObject("Merger").AddComponent<MeshMergerController>();
        }
        // Pieces are collected by tag before Start, because merging deactivates them and
        // GameObject.FindGameObjectsWithTag returns only active objects.
        var pieces = Scene.MergedParts.ToDictionary(p => p, p => GameObject.FindGameObjectsWithTag(p));
        var barrel = GameObject.Find("Active_ECL_Barrel");
        GameObject.Find("Hangar").transform.position = Vector3.up;
        play.Start();

        foreach (var part in Scene.MergedParts)
        {
            var parent = GameObject.Find(part);
            var mesh = parent.GetComponent<MeshFilter>().sharedMesh;
            var renderer = parent.GetComponent<MeshRenderer>();
            Assert.Equal(part, parent.tag);
            // The merged mesh has 8 vertices for each tagged piece, and the same mesh backs the
            // part's collider. Shadows are off both ways.
            Assert.Equal(pieces[part].Length * 8, mesh.vertices.Length);
            Assert.All(pieces[part], p => Assert.False(p.activeSelf));
            Assert.Equal(ShadowCastingMode.Off, renderer.shadowCastingMode);
            Assert.False(renderer.receiveShadows);
            Assert.Same(mesh, parent.GetComponent<MeshCollider>().sharedMesh);
        }
        // Hangar is moved up by 1 before Start; the merged bar vertices are expected to average to
        // y 4.5.
        var bar = GameObject.Find("Hangar_Bars").GetComponent<MeshFilter>().sharedMesh.vertices;
        Near.Point(new Vector3(0, 4.5f, 0), bar.Aggregate((a, b) => a + b) / bar.Length);
        // Pieces that are not among the merged parts, such as the ECL barrel, keep their own tag.
        Assert.Equal("Active_ECL", barrel.tag);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void EventTitleGoesOnCanvasIAndItsNamePicksTheFeynmanDiagramOnCanvasII()
    {
        var play = new Play().Start();
        var titles = Utility.GetEventManager().EventTitleImages;
        Assert.Same(titles[0], EventSprite("EventCanvasI").texture);
        // Canvas II's diagram is identified by texture width: 4 for the first event, 16 once
        // BB-Events-4 loads with title image 2.
        Assert.Equal(4, EventSprite("EventCanvasII").texture.width);

        Utility.GetInterfaceManager().LoadEvent("BB-Events-4");
        play.Loaded();
        Assert.Same(titles[2], EventSprite("EventCanvasI").texture);
        Assert.Equal(16, EventSprite("EventCanvasII").texture.width);
        var widths = new List<int>();
        // Sampling after 220, 230, 455, 680 and 905 frames in total gives widths 16, 32, 64, 128,
        // 16: four images in a cycle that wraps back to the first.
        foreach (var frames in new[] { 220, 10, 225, 225, 225 })
        {
            play.Frames(frames);
            widths.Add(EventSprite("EventCanvasII").texture.width);
        }
        Assert.Equal(new[] { 16, 32, 64, 128, 16 }, widths);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void DataRecordsCopyAParticleAndPlaceIdentifierMarkersScaledByTheDetector()
    {
        var play = new Play().Start();
        var data = Utility.GetParticleSystemsManager().ParticleDataByTrackId[2];
        var saved = new SavedParticleData();
        // The record copies index 4, time 1.5 and track 2's fields. Measurements and time stamps
        // are the same list objects as the source, not copies.
        saved.SetFromParticleData(4, 1.5f, data);
        Assert.Equal(new object[] { 4, 1.5f, 2, 0, "e+", data.SpriteColor, 0f, 4.564f }, new object[]
        {
            saved.Index, saved.TimeSaved, saved.TrackId, saved.ParentTrackId, saved.ParticleType,
            saved.SpriteColor, saved.FirstTime, saved.LastTime
        });
        Near.Point(new Vector3(-0.978711f, -0.855642f, -0.39f), saved.FinalPosition);
        Assert.Same(data.Measurements, saved.Measurements);
        Assert.Same(data.MeasurementTimeStamps, saved.MeasurementTimeStamps);

        var markers = new GameObject("Markers").AddComponent<ParticleSystem>();
        var identifiers = markers.gameObject.AddComponent<DetectorIdentifiersManager>();
        // Markers are placed at the received positions times the BelleII scale of 2, so (0.5,0,1)
        // becomes (1,0,2).
        play.Scene.BelleII.transform.localScale = Vector3.one * 2;
        identifiers.ReceiveData(new List<DetectorIdentifierData>
        {
            new DetectorIdentifierData { Position = new Vector3(0.5f, 0, 1) },
            new DetectorIdentifierData { Position = new Vector3(0, 1, 0) }
        });
        // A second call with one default entry leaves the two markers from the first call, each
        // with size 0.1.
        identifiers.ReceiveData(new List<DetectorIdentifierData> { new DetectorIdentifierData() });
        var points = new ParticleSystem.Particle[3];
        Assert.Equal(2, markers.GetParticles(points));
        var positions = points.Take(2).Select(p => p.position);
        Near.Points(new[] { new Vector3(1, 0, 2), new Vector3(0, 2, 0) }, positions);
        Assert.All(points.Take(2), p => Assert.Equal(0.1f, p.startSize));
    }

    [Fact]
    public void ParticleIsAliveFromItsFirstTimeUntilJustBeforeItsLastAndFindsItsSegmentAfterAStepBack()
    {
        // One mu- track: (0,0,0) at t 2 to (1,0,0) at t 4, then on to (1,2,0) at t 6.
        var play = new Play(Play.Event("States",
            "1,0,mu-,PXD,0,0,0,2,1000,0,0,4",
            "1,0,mu-,SVD,1000,0,0,4,1000,2000,0,6")).Start();
        var system = Play.SystemOf("mu-");
        var particle = system.ParticleControllers[0];
        // Before t 2 the particle is Potential and parked at y -10000. At t 5 it is halfway along
        // the second segment, (1,1,0). Stepping back to t 3 must find the first segment again,
        // halfway at (0.5,0,0). At t 6 it is Dead at the end point, so the last time itself is not
        // alive.
        var steps = new[]
        {
            (1.99f, ParticleState.Potential, new Vector3(0, -10000, 0)),
            (2f, ParticleState.Alive, Vector3.zero),
            (5f, ParticleState.Alive, new Vector3(1, 1, 0)),
            (3f, ParticleState.Alive, new Vector3(0.5f, 0, 0)),
            (6f, ParticleState.Dead, new Vector3(1, 2, 0))
        };
        foreach (var (time, state, position) in steps)
        {
            Utility.GetInterfaceManager().SetCurrentTime(time);
            play.Frames(1);
            Assert.Equal(state, system.CheckStateByTime(time, 2, 6));
            Assert.Equal(state, particle.CheckStateByTime(time));
            Assert.Equal(state, particle.CurrentState);
            Assert.Equal(state == ParticleState.Alive, particle.gameObject.activeSelf);
            Near.Point(position, Play.Point("mu-").position);
            if (state == ParticleState.Alive)
            {
                Near.Point(position, particle.transform.localPosition);
            }
        }
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TransparencyBelowOneSwitchesTheMaterialToTransparentModeAndOneBackToOpaque()
    {
        new Play().Start();
        var ui = Utility.GetInterfaceManager();
        var material = SectionMaterial("Passive_IR");
        // Collects the material's mode, source and destination blend, ZWrite, the three alpha
        // keywords, the render queue and alpha, compared as a single array.
        Func<object[]> mode = () => new object[]
        {
            material.GetFloat("_Mode"), material.GetFloat("_SrcBlend"), material.GetFloat("_DstBlend"),
            material.GetFloat("_ZWrite"), material.IsKeywordEnabled("_ALPHATEST_ON"),
            material.IsKeywordEnabled("_ALPHABLEND_ON"), material.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON"),
            material.renderQueue, material.color.a
        };
        // The keywords are switched on before each call to show that the call clears them.
        material.EnableKeyword("_ALPHATEST_ON");
        material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        ui.SetBelleIIModelSectionTransparency("Passive_IR", 1f);
        // Alpha 1 gives opaque settings: mode 0, blend One/Zero, ZWrite on, no alpha keywords, and
        // render queue -1, the shader default.
        Assert.Equal(new object[] { 0f, 1f, 0f, 1f, false, false, false, -1, 1f }, mode());

        material.EnableKeyword("_ALPHATEST_ON");
        material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        ui.SetBelleIIModelSectionTransparency("Passive_IR", 0.99f);
        // Alpha below 1 gives mode 2 with SrcAlpha/OneMinusSrcAlpha blending, ZWrite off, only
        // _ALPHABLEND_ON, and render queue 3000.
        Assert.Equal(new object[] { 2f, 5f, 10f, 0f, false, true, false, 3000, 0.99f }, mode());
    }

    [Fact]
    public void ToggleSpritesWrapsByTheNumberOfSprites()
    {
        var play = new Play().Start();
        var hud = play.Scene.ControllerLeft.transform.Find("CanvasHUD");
        var sprites = hud.Find("TimeSpeedIndicator").GetComponent<SpriteController>();
        var image = sprites.GetComponent<Image>();
        // With the array cut to two sprites, toggling from SpriteB wraps back to SpriteA and shows
        // Sprites[0].
        sprites.Sprites = sprites.Sprites.Take(2).ToArray();
        sprites.SetSprite(SpriteController.SpriteName.SpriteB);
        sprites.ToggleSprites();
        Assert.Equal(SpriteController.SpriteName.SpriteA, sprites.CurrentSprite());
        Assert.Same(sprites.Sprites[0], image.sprite);
    }

    [Fact]
    public void OnlyTheExactDummyNameIsSwappedAndAnotherEventStopsTheFourImageCycle()
    {
        var samples = Program.SampleEventFiles();
        var dummy = Play.Event("Dummy-Events-2", "1,0,e-,PXD,0,0,0,0,1,0,0,1");
        var play = new Play(dummy, samples[1], samples[2]).Start();
        var ui = Utility.GetInterfaceManager();
        // The event named exactly "Dummy-Events-2" leaves canvas II with no sprite.
        Assert.Null(EventSprite("EventCanvasII"));

        var canvas = GameObject.FindWithTag("EventCanvasII");
        // A cycle time of 1/9 makes the BB diagram cycle fast enough to move within a few frames.
        // Loading the tau event must stop it, leaving the width-8 image after 30 frames.
        canvas.GetComponentInChildren<CurrentEventFeynmanController>().CycleTime = 1f / 9;
        ui.LoadEvent("BB-Events-4");
        play.Loaded().Frames(4);
        ui.LoadEvent("Tau-Pair-Events");
        play.Loaded().Frames(30);
        Assert.Equal(8, EventSprite("EventCanvasII").texture.width);
        Assert.Empty(EngineHost.Exceptions);
    }
}
