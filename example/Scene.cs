/*
 * Builds in code the whole object tree that the scripts expect to find while playing. It makes
 * detector cubes under BelleII, a six-walled hangar and one tagged object per manager, with fields
 * wired between them. It also makes prefabs turned into assets, a camera rig with two VR
 * controllers and a HUD, and the AppController that holds the input scripts. Build first resets
 * the engine host and controller input, so each call gives a fresh scene, and no Awake runs during
 * Build because the host is left not playing; the host must call Begin and then Tick. The helpers
 * Tagged, Child and Piece make named, tagged objects and cubes that share one material, and the
 * returned Scene keeps the objects that a host or test drives directly.
 */
using System;
using System.IO;
using System.Linq;
using DigitalRuby.FastLineRenderer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds, in code, the scene that the scripts look up (tags, names, components and inspector
/// fields), as the engine would load it.
/// </summary>
public class Scene
{
    /// <summary>
    /// Each section gets one cube piece in Build; names that start with Passive go under
    /// PassiveModels, all others under ActiveModels.
    /// </summary>
    public static readonly string[] ModelSections =
    {
        "Active_ARICH_AerogelSupport", "Active_ARICH_ModuleWindow", "Active_BKLM_Gas", "Active_BKLM_Scint",
        "Active_CDC", "Active_ECL", "Active_EKLM", "Active_PXD", "Active_SVD", "Active_TOP_Cuttest",
        "Active_TOP_Sensitive", "Passive_ARICH", "Passive_BKLM", "Passive_CDC", "Passive_Coil",
        "Passive_Cryostat", "Passive_IR", "Passive_PXD", "Passive_SVD", "Passive_TOP"
    };

    /// <summary>
    /// The parents that the mesh mergers look up by name; their pieces carry the parent's name as tag.
    /// </summary>
    public static readonly string[] MergedParts =
    {
        "Active_ECL", "Active_SVD", "Active_PXD", "Active_BKLM", "Active_TOP_Sensitive",
        "Active_TOP_Scintilator", "Active_ARICH", "Active_CDC", "ARICH_Envelope", "Passive_CDC",
        "Hangar_Bars", "Hangar_Walls"
    };

    public GameObject BelleII;
    public GameObject AppController;
    public GameObject ControllerLeft;
    public GameObject ControllerRight;
    public Text Timeboard;

    static readonly Material Standard = new Material(Shader.Find("Standard"));

    /// <summary>
    /// Builds the scene for the given event files (CSV paths), event 0 loading at start.
    /// </summary>
    public static Scene Build(string[] eventFiles)
    {
        // Reset marks every earlier object destroyed and clears the playing flag, so nothing made
        // below wakes until the host calls Begin.
        EngineHost.Reset();
        SteamVR_Controller.Reset();
        var scene = new Scene();

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -4);

        scene.BelleII = Tagged("BelleII", "BelleII");
        scene.BelleII.AddComponent<TransformManager>();
        var active = Child(scene.BelleII, "ActiveModels");
        var passive = Child(scene.BelleII, "PassiveModels");
        // The offset grows by 0.35 before each use, so the first piece sits at x = -4.2 + 0.35 =
        // -3.85 and the 24th (20 sections plus 4 merged-only ones) at -4.2 + 24 × 0.35 = 4.2.
        var offset = -4.2f;
        // These names are in MergedParts but not in ModelSections, so with the two hangar parents
        // below every MergedParts name gets a parent object holding a piece tagged with its name.
        var mergedOnly = new[] { "Active_BKLM", "Active_TOP_Scintilator", "Active_ARICH", "ARICH_Envelope" };
        foreach (var section in ModelSections.Concat(mergedOnly))
        {
            var parent = Child(section.StartsWith("Passive") ? passive : active, section);
            // A piece carries its parent's name as tag only when that name is in MergedParts; for
            // example, Active_CDC_Piece is tagged Active_CDC while Active_BKLM_Gas_Piece stays
            // Untagged.
            var tag = MergedParts.Contains(section) ? section : "Untagged";
            Piece(parent, section + "_Piece", tag, new Vector3(offset += 0.35f, 0, 0));
        }
        // Read after the loop has made the ECL piece, so the barrel sits 0.4 above it in the same
        // parent's space.
        var ecl = GameObject.Find("Active_ECL_Piece").transform.localPosition;
        Piece(GameObject.Find("Active_ECL"), "Active_ECL_Barrel", "Active_ECL_Barrel",
            ecl + new Vector3(0, 0.4f, 0));
        Piece(Tagged("Enclosure", "DetectorEnclosure", scene.BelleII), "EnclosurePiece", "Untagged",
            new Vector3(0, -1.5f, 0));
        Piece(Tagged("CutAway", "CrossSectionView", scene.BelleII), "CutAwayPiece", "Untagged",
            new Vector3(0, -1.5f, 0.5f));

        var hangar = new GameObject("Hangar");
        Piece(Child(hangar, "Hangar_Bars"), "Bar", "Hangar_Bars", new Vector3(0, 4.5f, 0));
        var hangarWalls = Child(hangar, "Hangar_Walls");
        var walls = new[]
        {
            new Vector3(0, 0, 6), new Vector3(6, 0, 0), new Vector3(0, 5, 0),
            new Vector3(0, 0, -6), new Vector3(0, -3, 0), new Vector3(-6, 0, 0)
        };
        // Wall i is named after the i-th name of DistanceCalculator.Directions, pairing positions
        // and names by index; the enum needs at least six names or the lookup throws.
        var directions = Enum.GetNames(typeof(DistanceCalculator.Directions));
        var planeObjects = walls
            .Select((position, i) => Piece(hangarWalls, "Wall_" + directions[i], "Hangar_Walls", position))
            .ToArray();
        // PlaneObjects receives the walls in the same order as the enum names.
        new GameObject("DistanceController").AddComponent<DistanceCalculator>().PlaneObjects = planeObjects;
        new GameObject("MeshMerger").AddComponent<MeshMerger>();

        // Before the event manager, whose reader thread reads the constants' defaults set in Start.
        var constants = Tagged("ParticleConstantsManager", "ParticleConstantsManager")
            .AddComponent<ParticleConstantsManager>();
        // The constants file is read from a Data folder beside the running program;
        // File.ReadAllText throws if it is absent, which ends Build.
        var constantsFile = Path.Combine(AppContext.BaseDirectory, "Data", "ParticleConstants.csv");
        constants.ParticleConstantsDataFile = new TextAsset(File.ReadAllText(constantsFile));
        constants.DefaultMaterial = new Material(Shader.Find("Particles/Additive")) { name = "ParticleMaterial" };
        var eventManager = Tagged("EventManager", "EventManager").AddComponent<EventManager>();
        eventManager.EventCsvFiles = eventFiles
            .Select(f => new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) })
            .ToArray();
        // One 8×8 texture per event file, named like that CSV, so title images line up with
        // EventCsvFiles by index.
        eventManager.EventTitleImages = eventManager.EventCsvFiles
            .Select(f => (Texture)new Texture2D(8, 8) { name = f.name })
            .ToArray();
        eventManager.IndexOfEventToLoadOnStart = 0;
        eventManager.LoadEventOnStart = true;
        Tagged("DetectorConstantsManager", "DetectorConstantsManager").AddComponent<DetectorConstantsManager>();

        var systemPrefab = new GameObject("ParticleSystemPrefab");
        systemPrefab.AddComponent<ParticleSystem>();
        systemPrefab.AddComponent<ParticleSystemRenderer>();
        systemPrefab.AddComponent<ParticleSystemController>();
        var particlePrefab = new GameObject("ParticlePrefab");
        particlePrefab.AddComponent<ParticleController>();
        particlePrefab.AddComponent<ParticleTrailController>();
        particlePrefab.AddComponent<BoxCollider>();
        var drawerPrefab = new GameObject("PathLineDrawerPrefab");
        drawerPrefab.AddComponent<PathLinesController>().FastLineRenderer =
            drawerPrefab.AddComponent<FastLineRenderer>();
        // Made into assets only after all components are added, so they stay out of Find and tag
        // lookups and only their clones made by Instantiate ever wake.
        foreach (var prefab in new[] { systemPrefab, particlePrefab, drawerPrefab })
        {
            EngineHost.MakeAsset(prefab);
        }

        var systems = Tagged("ParticleSystemsManager", "ParticleSystemsManager")
            .AddComponent<ParticleSystemsManager>();
        systems.ParticleSystemPrefab = systemPrefab;
        systems.ParticleGameObjectPrefab = particlePrefab;
        var trails = Tagged("ParticleTrailsManager", "ParticleTrailsManager");
        trails.AddComponent<ParticleTrailsManager>().FastLineRenderer = trails.AddComponent<FastLineRenderer>();
        Tagged("PathLinesManager", "PathLinesManager").AddComponent<PathLinesManager>().PathLineDrawerPrefab =
            drawerPrefab;

        var models = Tagged("ModelManager", "ModelManager").AddComponent<ModelManager>();
        models.ActiveModelsParent = active;
        models.PassiveModelsParent = passive;
        // Every public ModelManager field whose name starts with Initial is set: bools to true,
        // others to 0.3 when the name contains Passive and to 1 otherwise, so each such field must
        // be bool or float for SetValue to accept the value.
        foreach (var field in typeof(ModelManager).GetFields().Where(f => f.Name.StartsWith("Initial")))
        {
            field.SetValue(models,
                field.FieldType == typeof(bool) ? (object)true : field.Name.Contains("Passive") ? 0.3f : 1f);
        }
        Tagged("TimeManager", "TimeManager").AddComponent<TimeManager>();
        var ui = Tagged("InterfaceManager", "InterfaceManager").AddComponent<InterfaceManager>();
        ui.BelleII = scene.BelleII;
        ui.ActiveModelsParent = active;
        ui.PassiveModelsParent = passive;

        // EventCanvas returns the EventSprite child, so these controllers go on the sprite object,
        // not on the canvas.
        EventCanvas("EventCanvasI").AddComponent<CurrentEventTitleSpriteController>();
        EventCanvas("EventCanvasII").AddComponent<CurrentEventFeynmanController>();
        new GameObject("DetectorInfo").AddComponent<TextHandler>();
        new GameObject("Gamepad").AddComponent<XboxControllerInterface>();

        var rig = Tagged("CameraRig", "CameraRig");
        rig.transform.position = camera.transform.position;
        scene.ControllerLeft = Controller(rig, "ControllerLeft", 1);
        scene.ControllerRight = Controller(rig, "ControllerRight", 2);
        scene.ControllerRight.AddComponent<Pointer>().Activated = true;
        // The CDC piece is the 5th section, so its world x is -4.2 + 5 × 0.35 = -2.45; the right
        // controller gets that as local x and, with the rig at (0, 0, -4), ends at world (-2.45,
        // 0, -4).
        var cdc = GameObject.Find("Active_CDC_Piece").transform.position;
        scene.ControllerRight.transform.localPosition = new Vector3(cdc.x, 0, 0);
        var manager = rig.AddComponent<SteamVR_ControllerManager>();
        manager.left = scene.ControllerLeft;
        manager.right = scene.ControllerRight;

        // Parented to the left controller, so the HUD and its indicators move with it.
        var hud = Tagged("CanvasHUD", "CanvasHUD", scene.ControllerLeft);
        Indicator(hud, "TimeSpeedIndicator");
        Indicator(hud, "TimeFlowIndicator");
        scene.Timeboard = Child(hud, "Timeboard").AddComponent<Text>();
        scene.Timeboard.gameObject.AddComponent<TimeboardController>();

        scene.AppController = Tagged("AppController", "AppController");
        scene.AppController.AddComponent<EventController>();
        scene.AppController.AddComponent<DetectorController>();
        var warning = Child(scene.AppController, "WarningMessage");
        warning.AddComponent<TextMesh>();
        scene.AppController.AddComponent<InputHandler>().WarningMessage = warning;
        scene.AppController.AddComponent<ControllManager>();
        return scene;
    }

    /// <summary>
    /// Reads the tracked object's index, which is 1 for the left and 2 for the right controller as
    /// set in Controller.
    /// </summary>
    public static SteamVR_Controller.Device Device(GameObject controller)
    {
        return SteamVR_Controller.Input(controller.GetComponent<SteamVR_TrackedObject>().index);
    }

    /// <summary>
    /// Parenting with worldPositionStays false keeps the new object's local values as made, so it
    /// sits at its parent's origin.
    /// </summary>
    static GameObject Tagged(string name, string tag, GameObject parent = null)
    {
        var go = new GameObject(name) { tag = tag };
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        return go;
    }

    static GameObject Child(GameObject parent, string name)
    {
        return Tagged(name, "Untagged", parent);
    }

    /// <summary>
    /// The primitive's own material is replaced by the shared Standard one, and the 0.3 scale
    /// leaves pieces placed 0.35 apart along x with a gap between them.
    /// </summary>
    static GameObject Piece(GameObject parent, string name, string tag, Vector3 position)
    {
        var piece = GameObject.CreatePrimitive(PrimitiveType.Cube);
        piece.name = name;
        piece.tag = tag;
        piece.transform.SetParent(parent.transform, false);
        piece.transform.localPosition = position;
        piece.transform.localScale = Vector3.one * 0.3f;
        piece.GetComponent<MeshRenderer>().sharedMaterial = Standard;
        return piece;
    }

    static GameObject EventCanvas(string tag)
    {
        // The canvas gets a hidden DetectorText child and an EventSprite child with an Image, and
        // the sprite is returned so the caller adds its controller there.
        var canvas = Tagged(tag, tag);
        canvas.AddComponent<ToggleDisplays>();
        canvas.AddComponent<FaceCamera>();
        var text = Child(canvas, "DetectorText");
        text.AddComponent<TextMeshPro>();
        // Inactive from the start, so GameObject.Find cannot reach DetectorText until something
        // activates it.
        text.SetActive(false);
        var sprite = Child(canvas, "EventSprite");
        sprite.AddComponent<Image>();
        return sprite;
    }

    static GameObject Controller(GameObject rig, string tag, int index)
    {
        var controller = Tagged(tag, tag, rig);
        controller.AddComponent<SteamVR_TrackedObject>().index = index;
        // The tracked object is disabled, so its Start and Update never run; its index is still
        // read by Device.
        controller.GetComponent<SteamVR_TrackedObject>().enabled = false;
        controller.AddComponent<SteamVR_TrackedController>();
        var model = Child(controller, "Model");
        model.AddComponent<SteamVR_RenderModel>().renderModelName = "vr_controller_vive_1_5";
        model.AddComponent<DisableControllerShadows>();
        foreach (var part in new[] { "body", "trigger", "trackpad" })
        {
            Child(model, part).AddComponent<MeshRenderer>();
        }
        return controller;
    }

    static void Indicator(GameObject hud, string tag)
    {
        var indicator = Tagged(tag, tag, hud);
        indicator.AddComponent<Image>();
        // Each indicator gets three 1×1 sprites with a centred pivot, named after the tag plus A,
        // B and C, for example TimeSpeedIndicatorA.
        indicator.AddComponent<SpriteController>().Sprites = new[] { "A", "B", "C" }
            .Select(n => Sprite.Create(
                new Texture2D(1, 1) { name = tag + n }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)))
            .ToArray();
    }
}
