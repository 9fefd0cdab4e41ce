// The scenes, as Unity would load them from the scene files that are not here: the game's real classes that each
// scene holds, their fields filled with blank placeholders (a cube or sphere mesh, a blank material, an empty clip
// or sprite, a straight curve) and plain values. A scene whose classes the project does not hold loads empty.
using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Root objects of the scene being built, in build order. Build activates them in this order,
    /// so it is the order their Awakes run in; Off takes an object out so it stays inactive.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Every component Add has configured during this build, prefab parts included; Wire goes over
    /// them after the build.
    /// </summary>
    static readonly List<Component> made = new List<Component>();
    /// <summary>
    /// One mixer shared by every AudioMixerGroup that Blank makes.
    /// </summary>
    static readonly AudioMixer mixer = new AudioMixer();
    /// <summary>
    /// Built on the first Build and kept across scene loads; only the planets use it.
    /// </summary>
    static Mesh sphere;
    /// <summary>
    /// Layer 8 holds the robot's parts and layer 9 the planets, so planet masks are 1 &lt;&lt; 9 =
    /// 512.
    /// </summary>
    const int PlayerLayer = 8, PlanetLayer = 9;

    // SceneManager's hook: builds the scene with every object inactive, then wakes them in order.
    public static void Build(string scene)
    {
        // Without clearing, a previous scene's roots and components would be activated and wired
        // again.
        roots.Clear();
        made.Clear();
        // With 16 rings and 24 segments the sphere has 17 × 25 = 425 vertices and 16 × 24 × 2 =
        // 768 triangles.
        sphere = sphere ?? Sphere(16, 24);
        if (scene == "TitleScreen") Title();
        if (scene == "MainGameScene") MainGame();
        // A snapshot, because Wire creates children through Go and Add, which append to made while
        // it runs; the children it creates are not wired in turn.
        foreach (Component c in made.ToArray()) Wire(c);
        // A manager's Awake sees only the roots activated before it, so moving a Go call changes
        // what each Awake finds.
        foreach (GameObject g in roots) g.SetActive(true);
        if (scene == "MainGameScene")
        {
            // Unity wakes a scene's scripts once all its objects are active; here each root wakes as it comes alive,
            // so the camera's one script that asks for the robot in its Awake joins once the robot is awake
            Camera.main.gameObject.AddComponent<DeathCamera>().enabled = false;
        }
    }

    /// <summary>
    /// The title scene holds only what TitleScreen touches: a tagged main camera, the background
    /// camera, the controller object, and the wait screen with its loading text on a canvas.
    /// </summary>
    static void Title()
    {
        Camera cam = Go("Main Camera", null, typeof(Camera), typeof(Skybox)).GetComponent<Camera>();
        // Camera.main finds the camera by this tag.
        cam.tag = "MainCamera";
        cam.GetComponent<Skybox>().material = new Material((Shader)null);
        Background();
        Go("SteamController", null, typeof(SteamController));
        TitleScreen title = Make<TitleScreen>("TitleScreen", null);
        GameObject canvas = Go("Canvas", null);
        // Go gives a CanvasGroup's object a RectTransform from the start, as it does for UI
        // components.
        title.waitScreen = Make<CanvasGroup>("WaitScreen", canvas);
        title.loadingText = Go("LoadingText", title.waitScreen, typeof(Text));
    }

    static void MainGame()
    {
        // the managers, in the order their Awakes lean on each other
        PlatformManager platform = Make<PlatformManager>("PlatformManager", null);
        // Each manager gets its own root, named after its type. The array's order is the order
        // their Awakes run in when Build activates the roots.
        foreach (Type t in new[] { typeof(SaveGameManager), typeof(Localization), typeof(AudioManager),
            typeof(StatsManager), typeof(MilestoneManager), typeof(ResourceManager), typeof(SpaceshipGenerator),
            typeof(CrystalGenerator), typeof(FoliageGenerator), typeof(BuildingManager), typeof(TrainManager),
            typeof(MonsterGenerator), typeof(EndGameManager), typeof(SteamController), typeof(CustomizationManager) })
        {
            Go(t.Name, null, t);
        }
        // The last root is CustomizationManager's only because it closes the array above;
        // reordering the array changes what this picks.
        CustomizationManager custom = roots[roots.Count - 1].GetComponent<CustomizationManager>();
        custom.discoveredString = Tag("parts_discovered");
        custom.secretPartStrings = Tags("secret_part_head", "secret_part_chest", "secret_part_hand", "secret_part_foot");
        platform.platformSprites = new PlatformManager.ButtonSprites[3];
        // One sprite set for each of the first three Platform values. Each sprite is named after
        // its platform and button, one sprite per enum member.
        for (int i = 0; i < 3; i++)
        {
            platform.platformSprites[i] = new PlatformManager.ButtonSprites
            {
                buttons = Sprites(((PlatformManager.Platform)i) + "_", typeof(PlatformManager.GenericButtonType)),
                challenges = Sprites(((PlatformManager.Platform)i) + "_", typeof(ConflictManager.ChallengeButtons))
            };
        }
        // the cameras before the robot: its Awake asks for the main camera
        GameObject cam = Go("Main Camera", null, typeof(Camera), typeof(Skybox), typeof(UnityStandardAssets.ImageEffects.EdgeDraw),
            typeof(SteadyCam), typeof(CinemaCamera));
        cam.tag = "MainCamera";
        CameraFollow follow = Make<CameraFollow>("CameraFollow", null);
        // Both start 20 units up and 15 units short of the first planet's centre at (0, 0, 600).
        follow.transform.position = cam.transform.position = new Vector3(0f, 20f, 585f);
        MusicManager music = Make<MusicManager>("MusicManager", null);
        music.musicTracks = new[] { "" };
        // Each public AudioSource field of MusicManager gets its own child source, named after the
        // field. Its clip holds 44100 mono samples at 44100 Hz, so it lasts one second.
        foreach (FieldInfo f in typeof(MusicManager).GetFields())
        {
            if (f.FieldType != typeof(AudioSource)) continue;
            AudioSource source = Make<AudioSource>(f.Name, music);
            source.clip = AudioClip.Create(f.Name, 44100, 1, 44100, false);
            source.loop = true; // the tracks loop; the game starts them itself, but for the first planet's (MusicManager skips it)
            source.playOnAwake = f.Name == "planetMusic";
            f.SetValue(music, source);
        }
        Go("VocalizationManager", null, typeof(AudioSource), typeof(VocalizationManager)).GetComponent<VocalizationManager>().voxSets =
            new[] { New<VocalizationManager.VocalizationSet>() };
        ParticleManager particles = Make<ParticleManager>("ParticleManager", null);
        // Each public GameObject field of ParticleManager gets a prefab of the same name holding a
        // ParticleSystem; fields of other types are left to Fill.
        foreach (FieldInfo f in typeof(ParticleManager).GetFields())
        {
            if (f.FieldType == typeof(GameObject)) f.SetValue(particles, Prefab(f.Name, typeof(ParticleSystem)));
        }
        Background();
        TextureGenerator textures = Make<TextureGenerator>("TextureGenerator", null);
        Add(textures.gameObject, typeof(Camera));
        Go("Quad", textures, typeof(MeshFilter), typeof(MeshRenderer));
        // Off on a child only deactivates it; the root list is unchanged.
        Off(Go("Noise", textures, typeof(ParticleSystem)));

        GameObject eventSystem = Go("EventSystem", null, typeof(EventSystem), typeof(RewiredStandaloneInputModule));
        GameObject canvas = Go("Canvas", null);
        Transform ui = Go("UI", canvas).transform;

        // the system: its sun, the first planet and a wormhole
        SystemManager system = Make<SystemManager>("System", null);
        // The sun has no Rigidbody, so Trigger only makes its SphereCollider a trigger.
        system.sun = Trigger(Go("Sun", system, typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(SunControl)));
        // The mesh is the cube Add gives every MeshFilter; the collider's default radius of 0.5
        // scales to 250.
        system.sun.transform.localScale = Vector3.one * 500f;
        SunControl sun = system.sun.GetComponent<SunControl>();
        Make<ParticleSystem>("Tendrils", sun);
        Make<ParticleSystem>("SunCrackle", sun);
        sun.directionalLight = Make<Light>("DirectionalLight", sun);
        sun.ambiencePivot = Go("AmbiencePivot", sun).transform;
        Go("Ambience", sun.ambiencePivot);
        system.sunLight = sun.directionalLight;
        // Kept out of the roots, so Build leaves it asleep until the game activates it.
        system.systemX = Off(Go("SystemX", null, typeof(SystemX)));
        system.systemXLight = Make<Light>("SystemXLight", system.systemX);
        system.enemyHomeworld = Off(Go("EnemyHomeworld", null, typeof(EnemyHomeworld))).GetComponent<EnemyHomeworld>();
        system.warpParticles = Make<ParticleSystem>("WarpParticles", null);
        system.tunnelParticles = Make<ParticleSystem>("TunnelParticles", null);
        system.ambientParticles = Make<ParticleSystem>("AmbientParticles", null);
        system.warpCamera = Go("WarpCamera", null, typeof(Camera), typeof(Light)).GetComponent<Camera>();
        // The warp camera does not render until the warp turns it on.
        system.warpCamera.enabled = false;
        system.outerFrame = Go("OuterFrame", ui, typeof(UIAnimator));
        system.titleOverlay = Go("TitleOverlay", ui, typeof(UIAnimator));
        Go("TitleImage", system.titleOverlay, typeof(Image));
        system.warpScreenText = Make<Text>("WarpScreenText", system.titleOverlay);
        system.blackLoad = Go("BlackLoad", ui, typeof(Image));
        system.blackholePrefab = Trigger(Prefab("Wormhole", typeof(Wormhole), typeof(SphereCollider)));
        system.blackholePrefab.transform.localScale = Vector3.one * 20f; // about a planet's size, for a flight to meet
        // The scene's own wormhole sits 300 units along x from the first planet, at the prefab's
        // scale of 20.
        Transform wormhole = Trigger(Go("Wormhole", system, typeof(Wormhole), typeof(SphereCollider))).transform;
        wormhole.position = new Vector3(300f, 0f, 600f);
        wormhole.localScale = system.blackholePrefab.transform.localScale;

        PlanetoidSetup planet = Planet(Go("Planet", system));
        system.initPlanet = planet;
        // This is the same PlanetType object whose fields the loop below sets, so those values
        // reach this planet too.
        planet.planetType = system.nonCombatPlanet;
        planet.transform.position = new Vector3(0f, 0f, 600f);

        // The robot comes after the planet because it is placed relative to the planet's position.
        WalkControl robot = Robot(planet);
        system.player = robot.gameObject;

        // The follow camera's raycasts hit only layer 9, the planets.
        follow.raycastMask = 1 << PlanetLayer;
        follow.target = robot.cameraPivotGround;
        follow.flightTarget = robot.cameraPivot.GetChild(0);
        follow.lookat = robot.hips.transform;
        cam.GetComponent<Skybox>().material = robot.skyboxMaterial;
        SteadyCam steady = cam.GetComponent<SteadyCam>();
        steady.cameraFollow = follow.transform;
        // The three overlays are closed, inactive menus under the UI, each with a default button.
        steady.pauseOverlay = Menu("PauseMenu", ui);
        steady.storyOverlay = Menu("StoryMenu", ui);
        steady.partsOverlay = Menu("PartsMenu", ui);
        CinemaCamera cinema = cam.GetComponent<CinemaCamera>();
        // Each filter gets a localized name tag and a new shader.
        cinema.filters = Array.ConvertAll(new[] { "filter_none", "filter_sketch", "filter_ink" }, t => new CinemaCamera.PostFilter { filterNameLoc = Tag(t), shader = new Shader() });
        Go("BubbleCamera", cam, typeof(Camera));
        cinema.filter = cam.GetComponent<UnityStandardAssets.ImageEffects.EdgeDraw>();

        // the generators
        AsteroidGenerator asteroids = Make<AsteroidGenerator>("AsteroidGenerator", null);
        asteroids.asteroidPrefab = Prefab("Asteroid", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(Rigidbody));
        asteroids.cometPrefab = Prefab("Comet", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(Rigidbody), typeof(Satelite));
        // Satelite's push (100) makes it a tenth as fast, under the orbital speed (about the square root of the sun's scale
        // 300 to 500, at that mass): it falls to the sun
        asteroids.cometPrefab.GetComponent<Rigidbody>().mass = 10f;
        asteroids.stardust = Make<ParticleSystem>("Stardust", null);
        asteroids.stormCloudPrefab = Trigger(Prefab("StormCloud", typeof(SphereCollider), typeof(ScaleTransition), typeof(StormCloud)));
        asteroids.stormCloudPrefab.GetComponent<ScaleTransition>().targetScale = Vector3.one * 20f;
        // The arc's line renderer has four points.
        Transform arc = asteroids.stormCloudPrefab.GetComponent<StormCloud>().arc = Go("Arc", asteroids.stormCloudPrefab, typeof(LineRenderer)).transform;
        arc.GetComponent<LineRenderer>().SetVertexCount(4);
        Make<Light>("Lightning", asteroids.stormCloudPrefab);
        // Props needs the robot's hips and the BuildingManager, MonsterGenerator and TrainManager
        // roots, all of which exist by now.
        Props(Make<PlanetGenerator>("PlanetGenerator", null), robot);
        // A fresh list, so adding the peaceful type leaves system.planetTypes itself unchanged.
        foreach (PlanetType type in new List<PlanetType>(system.planetTypes) { system.nonCombatPlanet })
        {
            foreach (FieldInfo f in typeof(PlanetType).GetFields())
            {
                // Every int field whose name contains "Max" gets 3 and every other int gets 1, so
                // each min to max range becomes 1 to 3; every float gets 1. The building range is
                // then raised below.
                if (f.FieldType == typeof(int)) f.SetValue(type, f.Name.Contains("Max") ? 3 : 1);
                if (f.FieldType == typeof(float)) f.SetValue(type, 1f);
            }
            type.name = type == system.nonCombatPlanet ? "Peaceful planet" : "Defended planet";
            type.buildingMin = 10; type.buildingMax = 20; // an escape pod a ten buildings (PlanetoidSetup)
            // Only the defended types get a train.
            type.hasTrain = type != system.nonCombatPlanet;
        }
        WorldSpaceUIManager labels = Make<WorldSpaceUIManager>("WorldSpaceUI", null);
        labels.scanWave = Make<ParticleSystem>("ScanWave", labels);
        ParticleSystem.MainModule wave = labels.scanWave.main; // a one-shot wave that the scan plays
        wave.playOnAwake = wave.loop = false;
        wave.duration = 2f;
        // WorldSpaceUIManager looks up the Text in the label's children, which is the Label made
        // on the next line.
        labels.planetLabelPrefab = Prefab("PlanetLabel");
        Make<Text>("Label", labels.planetLabelPrefab);

        // the UI
        NotificationUIManager notes = Make<NotificationUIManager>("NotificationUI", ui);
        notes.tutStrings = Tags("tut_walk", "tut_explore", "tut_turn", "tut_zoom_in", "tut_zoom_out", "tut_collect_fuel",
            "tut_launch", "tut_space", "tut_look", "tut_scan", "tut_fly", "tut_land");
        LocalizedString[] noteTags = Tags("tut_stomp_part", "tut_find_wormhole", "tut_find_closest", "note_parts", "note_conflict",
            "note_conflict_lost", "note_decoder", "note_controller");
        // The indexes follow the tag order in the Tags call above; inserting a tag shifts every
        // later assignment.
        notes.stompPartTut = noteTags[0]; notes.findWormholeTut = noteTags[1]; notes.findClosestTut = noteTags[2];
        notes.partsNote = noteTags[3]; notes.conflictNote = noteTags[4]; notes.conflictLostNote = noteTags[5];
        notes.decoderNote = noteTags[6]; notes.controllerWarningNote = noteTags[7];
        notes.notificationParent = Add(notes.gameObject, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        notes.notificationPopup = Make<UIAnimator>("NotificationPopup", notes);
        Make<Text>("NotificationText", notes.notificationPopup);
        notes.notificationButtonIcon = Make<Image>("ButtonIcon", notes.notificationPopup);
        notes.fullscreenNotification = Make<CanvasGroup>("FullscreenNotification", ui); // over the notes, which fade out in a pause
        // Hidden at start. A text under a canvas group at alpha 0 also counts as off screen when
        // the screen is printed.
        notes.fullscreenNotification.alpha = 0f;
        notes.fullscreenText = Make<Text>("FullscreenText", notes.fullscreenNotification);
        notes.quitPrompt = Off(Go("QuitPrompt", ui)); // over the pause menu, which fades the notes out
        Make<Text>("Text", notes.quitPrompt).text = Localization.GetString("quit_prompt");
        notes.uiInputModule = eventSystem.GetComponent<RewiredStandaloneInputModule>();

        SettingsManager settings = Make<SettingsManager>("Settings", ui);
        settings.uiParent = ui;
        settings.difficultyStrings = Tags("difficulty_basic", "difficulty_involved");
        settings.volumeStrings = Tags("volume_off", "volume_quiet", "volume_normal");
        GameObject menu = Off(Go("SettingsMenu", settings)); // opened from the pause menu
        settings.invertFlightCamYToggle = Make<Toggle>("InvertFlightCamY", menu);
        settings.invertFlightCamXToggle = Make<Toggle>("InvertFlightCamX", menu);
        settings.invertFlightYToggle = Make<Toggle>("InvertFlightY", menu);
        settings.invertFlightXToggle = Make<Toggle>("InvertFlightX", menu);
        settings.invertPlanetXToggle = Make<Toggle>("InvertPlanetX", menu);
        settings.difficultyButton = Make<Button>("Difficulty", menu);
        settings.difficultyDisplay = Make<Text>("DifficultyDisplay", settings.difficultyButton);
        settings.musicDisplay = Make<Text>("MusicDisplay", menu);
        settings.sfxDisplay = Make<Text>("SFXDisplay", menu);
        UIScaler scaler = Make<UIScaler>("ScalingUI", canvas);
        settings.scalingUI = scaler.gameObject;
        scaler.thisSelect = Go("ScaleSelect", scaler, typeof(Button));
        // The select button is made first; Off then deactivates the scaler with it.
        Off(scaler.gameObject);

        StartGameManager start = Make<StartGameManager>("StartGameManager", null);
        start.introScreen = Make<CanvasGroup>("IntroScreen", canvas);
        // StoryIntro's first fade runs from 0, so the card starts hidden.
        start.introScreen.alpha = 0f;

        StoryManager story = Make<StoryManager>("StoryManager", ui);
        story.newString = Tag("story_new"); story.lockedString = Tag("story_locked");
        story.continueString = Tag("story_continue"); story.returnString = Tag("story_return");
        story.archiveWarningLanding = Tag("archive_warning_landing"); story.archiveWarningPrevious = Tag("archive_warning_previous");
        // An inactive template under the story overlay, holding BackIssueButton and the two texts
        // it fills.
        story.archivePrefab = Off(Go("Archive", steady.storyOverlay, typeof(BackIssueButton)));
        BackIssueButton issue = story.archivePrefab.GetComponent<BackIssueButton>();
        issue.issueNumberText = Make<Text>("IssueNumber", issue);
        issue.titleText = Make<Text>("Title", issue);
        // Ten warp titles, tags 0 to 9, and nine archives, 0 to 8. Fill left archives an empty
        // list, so Add works on it.
        story.warpTitles = new LocalizedString[10];
        for (int i = 0; i < 10; i++)
        {
            story.warpTitles[i] = Tag("warp_title_" + i);
            if (i < 9) story.archives.Add(new StoryManager.Archive { title = Tag("issue_title_" + i), content = Tags("issue_text_" + i) });
        }

        RobotThoughts thoughts = Make<RobotThoughts>("RobotThoughts", null);
        // The bubble's text and button prompt are set here, so WordBubble finds both when it
        // initializes.
        thoughts.wordBubblePrefab = Prefab("WordBubble", typeof(WordBubble));
        WordBubble bubble = thoughts.wordBubblePrefab.GetComponent<WordBubble>();
        bubble.text = Make<Text>("BubbleText", bubble);
        bubble.buttonPrompt = Make<Image>("ButtonPrompt", bubble);
        thoughts.emptyCanvasPrefab = Prefab("EmptyCanvas");

        CollectionManager collection = Make<CollectionManager>("CollectionManager", ui);
        collection.newPartStrings = Tags("new_part_head", "new_part_chest", "new_part_hand", "new_part_foot");
        collection.notificationUI = Go("CollectionNotification", collection, typeof(UIAnimator));
        // Each NarrativeThoughtList field of RobotThoughts gets a one-line list.
        Lists(thoughts);
        // EndGameManager is found among the roots by its object's name, which Go set from the type
        // name.
        Lists(roots.Find(g => g.name == "EndGameManager").GetComponent<EndGameManager>());
        Menus(ui, steady, settings, story, custom, robot);
        Warp(system, robot, ui);
        ConflictManager conflict = Make<ConflictManager>("ConflictManager", ui);
        conflict.eyesLazerPrefab = Prefab("EyesLazer", typeof(LineRenderer), typeof(LazerLightning));
        conflict.lazerSparksPrefab = robot.lazerSparksPrefab;
        conflict.lazerExplosionPrefab = Prefab("LazerExplosion", typeof(ParticleSystem));
        conflict.eyeGlowPrefab = Prefab("EyeGlow", typeof(ParticleSystem));
        conflict.isolator = Prefab("Isolator", typeof(ConflictIsolator));
        Go("Isolator", conflict.isolator, typeof(MeshFilter), typeof(MeshRenderer), typeof(Light));
        conflict.monsterTitlePrefab = Prefab("MonsterTitle");
        Make<Text>("Name", conflict.monsterTitlePrefab);
        conflict.tankShellPrefab = Prefab("TankShell", typeof(SphereCollider), typeof(Rigidbody), typeof(TankShell));
        Go("Trail", conflict.tankShellPrefab, typeof(TrailRenderer));
        conflict.challengePromptParent = Go("ChallengePrompt", conflict, typeof(Animator));
        // Four challenge button images, each with a Pressed image child.
        conflict.challengeButtonDisplay = Array.ConvertAll(new int[4], i => Make<Image>("Button", conflict.challengePromptParent));
        foreach (Image button in conflict.challengeButtonDisplay) Make<Image>("Pressed", button);
        foreach (string side in new[] { "Left", "Right" })
        {
            Transform display = Go("Challenger" + side, conflict).transform;
            Go("Name", display, typeof(Text));
            Go("Portrait", display, typeof(Image));
            // The field is found by name; if either field is renamed, GetField returns null and
            // this line throws.
            typeof(ConflictManager).GetField("challengerDisplay" + side).SetValue(conflict, display);
        }
        steady.monsterText = Off(Go("MonsterText", ui));
        Make<Text>("Text", steady.monsterText);
        steady.monsterBackdropPrefab = Prefab("MonsterBackdrop", typeof(MeshFilter), typeof(MeshRenderer), typeof(MonsterBackdrop));
        steady.waypointTrailPrefab = Prefab("WaypointTrail", typeof(TrailRenderer), typeof(WaypointTrail));
        cinema.photoModeUI = Go("PhotoModeUI", ui, typeof(Animator), typeof(CanvasGroup), typeof(FadeClips)); // its animations fade it in and out
        // Hidden at start; its fade clips bring it in.
        cinema.photoModeUI.GetComponent<CanvasGroup>().alpha = 0f;
        cinema.filterDisplay = Make<Text>("FilterDisplay", cinema.photoModeUI);
        thoughts.lightningPrefab = Prefab("Lightning", typeof(LineRenderer), typeof(LightningBolt));
        story.watcherPrefab = Prefab("Watcher");
        // The Watcher script sits on a child, and its root climb reaches the clone's top object
        // and destroys it.
        Go("Watcher", story.watcherPrefab, typeof(MeshFilter), typeof(MeshRenderer), typeof(Watcher));
        collection.storyNotificationUI = Go("StoryNotification", collection, typeof(UIAnimator));
        collection.newPartParticles = Prefab("NewPart", typeof(ParticleSystem));
        // Reference models for the head and torso, each with a cube mesh.
        collection.headRef = Prefab("HeadRef", typeof(MeshFilter), typeof(MeshRenderer));
        collection.torsoRef = Prefab("TorsoRef", typeof(MeshFilter), typeof(MeshRenderer));
    }

    // A planet: the first one in the scene, the others cloned from the planet prefab
    static PlanetoidSetup Planet(GameObject g)
    {
        // The sphere's radius of 0.5 at scale 22 gives a planet 11 units in radius, and the
        // atmosphere's 0.75 gives a trigger 16.5 units in radius.
        g.transform.localScale = Vector3.one * 22f;
        g.layer = PlanetLayer;
        g.tag = "Planet";
        // The filter must hold the sphere before the MeshCollider is added in the loop below,
        // because Add gives a MeshCollider whatever mesh the filter holds at that moment.
        Add(g, typeof(MeshFilter)).GetComponent<MeshFilter>().sharedMesh = sphere;
        foreach (Type t in new[] { typeof(MeshRenderer), typeof(MeshCollider), typeof(TerrainDeformation), typeof(PlanetUpdateManager),
            typeof(PlanetContext), typeof(PlanetoidSetup) })
        {
            Add(g, t);
        }
        PlanetoidSetup planet = g.GetComponent<PlanetoidSetup>();
        g.GetComponent<PlanetUpdateManager>().enabled = false; // the planet turns it on when the robot comes near
        planet.waterBody = Go("Water", planet, typeof(MeshFilter), typeof(MeshRenderer));
        // The gas ring starts hidden.
        planet.gasRing = Off(Go("GasRing", planet, typeof(MeshFilter), typeof(MeshRenderer)));
        planet.atmosphereRotator = Go("AtmosphereRotator", planet).transform;
        Go("AtmosphereShell", planet.atmosphereRotator, typeof(MeshFilter), typeof(MeshRenderer));
        planet.alwaysEnabledParent = Go("AlwaysEnabled", planet);
        // The atmosphere sits under the always-enabled parent rather than directly on the planet.
        SphereCollider atmosphere = Go("Atmosphere", planet.alwaysEnabledParent, typeof(SphereCollider), typeof(AtmosphereTrigger)).GetComponent<SphereCollider>();
        atmosphere.isTrigger = true;
        atmosphere.tag = "Planet"; // props may stand in it
        atmosphere.radius = 0.75f;

        return planet;
    }

    // Parts written beside this file (Menus.cs: the pause menus; Warp.cs: SystemX, the enemy homeworld, the ending)
    static partial void Menus(Transform ui, SteadyCam steady, SettingsManager settings, StoryManager story, CustomizationManager custom, WalkControl robot);
    static partial void Warp(SystemManager system, WalkControl robot, Transform ui);

    // The planets' props: what a new planet is built of after a warp
    static void Props(PlanetGenerator planets, WalkControl robot)
    {
        // Shared by the four plain buildings and the human: a cube with a box collider and a body.
        Type[] solid = { typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody) };
        planets.player = robot.hips.transform;
        // The prefab planet is built the same way as the scene's first planet, then gets the
        // checkpoints below.
        planets.planetPrefab = Planet(Prefab("Planet")).gameObject;
        foreach (Vector3 side in new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back })
        {
            // six areas round its surface, half the planet across, four of them walked into: the planet explored
            // (PlanetoidSetup.HitCheckpoint); out of the raycasts, as its bubbles
            GameObject checkpoint = Trigger(Go("Checkpoint", planets.planetPrefab, typeof(SphereCollider), typeof(PlanetCheckpoint)));
            // At ±0.5 on each axis, the checkpoints sit on the sphere's surface, 11 units from the
            // centre at scale 22, each with a radius of 0.25, or 5.5 units.
            checkpoint.transform.localPosition = side * 0.5f;
            checkpoint.GetComponent<SphereCollider>().radius = 0.25f;
            checkpoint.layer = 2;
        }
        planets.craterPrefab = Trigger(Prefab("Crater", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(Rigidbody), typeof(Crater)));
        planets.craterPrefab.GetComponent<SphereCollider>().radius = 5f; // as far as the ground caves in (TerrainDeformation's craterSize)
        planets.fuelPrefab = Prefab("Fuel", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(FuelCell));
        // A fuel cell is a trigger, so the robot passes through it.
        planets.fuelPrefab.GetComponent<SphereCollider>().isTrigger = true;
        planets.treePrefab = Prefab("Tree", typeof(CapsuleCollider), typeof(Rigidbody), typeof(HingeJoint), typeof(Tree));
        Go("Trunk", planets.treePrefab);
        // One boulder variant; its MeshFilter comes before the MeshCollider, as Add requires.
        planets.boulderPrefabs = new[] { Prefab("Boulder", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(Rigidbody), typeof(BoulderBall)) };
        planets.crystalPrefab = Prefab("Crystal", typeof(BoxCollider), typeof(Rigidbody), typeof(Crystal));
        Go("CrystalModel", planets.crystalPrefab, typeof(MeshFilter), typeof(MeshRenderer));
        Make<ParticleSystem>("Crumble", planets.crystalPrefab); // what a struck crystal crumbles into (Crystal)
        planets.partLocatorPrefab = Prefab("PartLocator", typeof(SphereCollider), typeof(PartLocator));
        Go("Model", planets.partLocatorPrefab, typeof(MeshFilter), typeof(MeshRenderer));
        planets.towerPrefab = Prefab("Tower", solid);
        planets.reactorPrefab = Prefab("Reactor", solid);
        planets.turretPrefab = Prefab("Turret", solid);
        planets.lightTowerPrefab = Prefab("LightTower", solid);
        planets.observatoryPrefab = Prefab("Observatory", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(DomeBuilding));
        // The dome building's base is a separate child mesh.
        planets.observatoryPrefab.GetComponent<DomeBuilding>().domeBase = Go("Base", planets.observatoryPrefab, typeof(MeshFilter), typeof(MeshRenderer));
        planets.moonPrefab = Prefab("Moon", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(Rigidbody), typeof(Moon));
        planets.moonPrefab.GetComponent<Moon>().shatterPrefab = Prefab("MoonShatter", typeof(ParticleSystem));
        planets.volcanoPrefab = Prefab("Volcano", typeof(MeshFilter), typeof(MeshRenderer), typeof(Volcano));
        planets.cloudPrefab = Prefab("Cloud", typeof(SphereCollider), typeof(ScaleTransition), typeof(PlanetCloud));
        planets.cloudBlobPrefab = Prefab("CloudBlob", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(Rigidbody), typeof(CloudBlob));
        planets.snarePrefab = Prefab("Snare", typeof(MeshFilter), typeof(MeshRenderer));
        // SnareTurret sits on a child of the snare, and its Turret child is what it rotates toward
        // the robot.
        SnareTurret snare = Make<SnareTurret>("SnareTurret", planets.snarePrefab);
        snare.turret = Go("Turret", snare, typeof(MeshFilter), typeof(MeshRenderer));
        // SnareTurret looks up MagnetSapper in the clone's children, and the root holds it.
        planets.magnetSapperPrefab = Prefab("MagnetSapper", typeof(SphereCollider), typeof(MagnetSapper));
        planets.magnetSapperPrefab.GetComponent<SphereCollider>().isTrigger = true;
        Go("Model", planets.magnetSapperPrefab, typeof(MeshFilter), typeof(MeshRenderer));
        planets.tankPrefab = Prefab("Tank", typeof(BoxCollider), typeof(Rigidbody), typeof(Tank));
        planets.tankPrefab.GetComponent<Rigidbody>().isKinematic = true; // held until it engages the robot (Tank)
        Tank tank = planets.tankPrefab.GetComponent<Tank>();
        Go("TankBody", tank, typeof(MeshFilter), typeof(MeshRenderer));
        tank.gun = Go("TankHead", tank, typeof(MeshFilter), typeof(MeshRenderer)).transform;
        tank.gunTip = Go("GunTip", tank.gun).transform;
        Go("MuzzleFlash", tank.gunTip, typeof(ParticleSystem)); // played as it fires
        planets.boatPrefab = Prefab("Boat", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(Boat));
        Boat boat = planets.boatPrefab.GetComponent<Boat>();
        boat.turret = Go("Turret", boat, typeof(MeshFilter), typeof(MeshRenderer));
        boat.gunTip = Go("GunTip", boat.turret).transform;
        planets.dronePrefab = Prefab("Drone", typeof(SphereCollider), typeof(Rigidbody), typeof(Drone));
        Go("Model", planets.dronePrefab, typeof(MeshFilter), typeof(MeshRenderer));
        // Trigger makes the lazer's collider a trigger and its body kinematic.
        planets.dronePrefab.GetComponent<Drone>().lazerPrefab = Trigger(Prefab("DroneLazer", typeof(LineRenderer), typeof(SphereCollider), typeof(Rigidbody), typeof(DroneLazer)));
        planets.defensiveShipPrefab = Prefab("DefenseShip", typeof(BoxCollider), typeof(Rigidbody), typeof(PlanetaryShip));
        PlanetaryShip ship = planets.defensiveShipPrefab.GetComponent<PlanetaryShip>();
        // A drag of 2 damps the defense ship's motion.
        planets.defensiveShipPrefab.GetComponent<Rigidbody>().drag = 2f;
        ship.missilePrefab = Prefab("Missile", typeof(MeshFilter), typeof(MeshRenderer), typeof(CapsuleCollider), typeof(Rigidbody), typeof(MissileRocket));
        ship.shipLazerPrefab = Prefab("ShipLazer", typeof(LineRenderer));
        planets.escapePodPrefab = Prefab("EscapePod", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(EscapePod));
        planets.escapePodPrefab.GetComponent<Rigidbody>().isKinematic = true; // held until it launches (EscapePod)
        planets.escapePodPrefab.GetComponent<EscapePod>().proxToLaunch = 5f; // from the hips (feetCenter), 3.5 over the feet
        planets.planetShatterPrefab = Prefab("PlanetShatter", typeof(ParticleSystem));
        planets.humanPrefab = Prefab("Human", solid);
        GameObject pile = Trigger(Prefab("BoulderPile", typeof(SphereCollider), typeof(HO_BoulderPile)));
        pile.GetComponent<SphereCollider>().radius = 2f; // the ground it takes, the room it is set in (HO_BoulderPile)
        pile.GetComponent<HO_BoulderPile>().centerCollider = Solid(pile, 1.5f); // its heap of boulders, in that room
        Go("Boulder", pile, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(Rigidbody), typeof(BoulderBall)).GetComponent<Rigidbody>().isKinematic = true;
        GameObject fire = Trigger(Prefab("BuildingFire", typeof(SphereCollider), typeof(HO_BuildingFire)));
        fire.GetComponent<SphereCollider>().radius = 0.75f; // its building's plot, the room a building is set in (PlanetoidSetup)
        fire.GetComponent<HO_BuildingFire>().flameParticles = Prefab("Flames", typeof(ParticleSystem));
        GameObject forest = Trigger(Prefab("ForestFire", typeof(SphereCollider), typeof(HO_ForestFire)));
        forest.GetComponent<SphereCollider>().radius = 10f; // its forest's bubble, where it is set (PlanetoidSetup)
        forest.GetComponent<HO_ForestFire>().fireParticle = Prefab("Fire", typeof(ParticleSystem), typeof(BurningTree));
        GameObject storm = Trigger(Prefab("LightningStorm", typeof(SphereCollider), typeof(HO_LightningStorm)));
        storm.GetComponent<SphereCollider>().radius = 4f; // its cloud's spread, down to the ground under it (PlanetCloud, SpawnClouds)
        storm.GetComponent<HO_LightningStorm>().hardCollider = Solid(storm, 2f); // its cloud's core: a storm's cloud is over 10 across, its blobs within a fifth of that
        // The order matches the names below: index i pairs a prefab with its tag prefix.
        planets.heroOpportunityPrefabs = new[] { pile, fire, forest, storm };
        string[] names = { "ho_boulder", "ho_building", "ho_forest", "ho_storm" };
        for (int i = 0; i < 4; i++)
        {
            // Each HO_ class must derive from HeroOpportunity; otherwise GetComponent returns null
            // and the next line throws.
            HeroOpportunity opportunity = planets.heroOpportunityPrefabs[i].GetComponent<HeroOpportunity>();
            opportunity.introThought = Tag(names[i] + "_intro");
            opportunity.completedThought = Tag(names[i] + "_done");
        }
        BuildingManager.BuildingParts parts = New<BuildingManager.BuildingParts>();
        // Each of the three lists gets its own Floor prefab, since Prefab makes a new one on each
        // pass.
        foreach (List<GameObject> list in new[] { parts.buildingBases, parts.buildingMiddles, parts.buildingToppers })
        {
            list.Add(Prefab("Floor", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(BuildingPart)));
        }
        roots.Find(g => g.name == "BuildingManager").GetComponent<BuildingManager>().buildingParts.Add(parts);
        MonsterGenerator monsters = roots.Find(g => g.name == "MonsterGenerator").GetComponent<MonsterGenerator>();
        monsters.planetLayer = 1 << PlanetLayer; // the planets a leaned monster is stood up on (Monster.RecoverRig)
        MonsterKit(monsters);
        TrainManager trains = roots.Find(g => g.name == "TrainManager").GetComponent<TrainManager>();
        trains.trackPrefab = Trigger(Prefab("Track", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(TrainTrackSegment)));
        BoxCollider rail = trains.trackPrefab.GetComponent<BoxCollider>(); // a segment 3.5 units long (TrainManager)
        rail.center = new Vector3(0f, 0f, 1.75f);
        rail.size = new Vector3(1f, 1f, 3.5f);
        Go("Next", trains.trackPrefab).transform.localPosition = Vector3.forward * 3.5f; // where the next segment joins
        // Train cars are triggers with kinematic bodies, like the track.
        trains.trainCarPrefab = Trigger(Prefab("TrainCar", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(TrainCar)));
    }

    // One kit of monster parts: each part holds the points its child parts attach at
    static void MonsterKit(MonsterGenerator monsters)
    {
        // The kit stays inactive under MonsterGenerator; Wire skips MonsterGenerator, so nothing
        // is added to it.
        GameObject kit = Off(Go("Kit", monsters));
        monsters.jointPrefab = Prefab("Joints");
        // Each of the 14 names gets a mesh part in the kit and a CharacterJoint object in the
        // joint prefab.
        foreach (string name in new[] { "UpperBody", "LowerBody", "Head", "HeadLower", "ArmUpperRight", "ArmUpperLeft", "ArmRight", "ArmLeft",
            "LegUpperLeft", "LegUpperRight", "LegLeft", "LegRight", "FootLeft", "FootRight" })
        {
            Go(name, kit, typeof(MeshFilter), typeof(MeshRenderer));
            Go(name, monsters.jointPrefab, typeof(CharacterJoint));
        }
        // where each part attaches on its parent (else a unit under it): a body on two legs, its feet 3 under its hips
        Dictionary<string, Vector3> at = new Dictionary<string, Vector3> { { "ArmUpperRight", new Vector3(1f, 0.5f, 0f) },
            { "ArmUpperLeft", new Vector3(-1f, 0.5f, 0f) }, { "Head", Vector3.up }, { "LegUpperLeft", new Vector3(-0.5f, -0.5f, 0f) },
            { "LegUpperRight", new Vector3(0.5f, -0.5f, 0f) }, { "FootLeft", Vector3.down * 1.5f }, { "FootRight", Vector3.down * 1.5f } };
        foreach (MonsterGenerator.MonsterPart part in MonsterGenerator.monsterParts)
        {
            // Transform.Find with a plain name looks only at the kit's direct children, so each
            // attach point hangs under one of the 14 top-level parts, never under another attach
            // point.
            Go(part.partName, kit.transform.Find(part.parentName)).transform.localPosition = at.ContainsKey(part.partName) ? at[part.partName] : Vector3.down;
        }
    }

    // The robot, standing over the first planet's atmosphere
    static WalkControl Robot(PlanetoidSetup planet)
    {
        WalkControl robot = Make<WalkControl>("Robot", null);
        robot.tag = "Player";
        // The hips start 15 units above the first planet's centre, 4 above its 11-unit surface.
        robot.transform.position = planet.transform.position + Vector3.up * 15f;
        Add(robot.gameObject, typeof(PlayerColour));
        Add(robot.gameObject, typeof(PoseController));
        // With no landed planet, each RoboFoot takes its own up as localUp when enabled.
        robot.landedPlanet = null;
        robot.planetLayer = 1 << PlanetLayer;
        robot.hips = Part(robot, "LowerBody", Vector3.zero);
        BoxCollider legs = robot.hips.GetComponent<BoxCollider>(); // the lower body down its legs, to where the feet stand
        legs.center = Vector3.down * 1.5f;
        // With a centre of -1.5 and a height of 4, the box runs from 0.5 above the hips down to
        // -3.5, where the feet are placed.
        legs.size = new Vector3(1f, 4f, 1f);
        // The upper body and the body are the same object.
        robot.upperBody = robot.body = Part(robot, "UpperBody", Vector3.up);
        robot.head = Part(robot, "Head", Vector3.up * 2f);
        Add(robot.head, typeof(RoboHead)).GetComponent<RoboHead>().sleepTarget = robot.hips.transform;
        robot.leftArm = Part(robot, "ArmLeft", new Vector3(-1f, 1f, 0f));
        robot.rightArm = Part(robot, "ArmRight", new Vector3(1f, 1f, 0f));
        robot.arms = new[] { robot.leftArm, robot.rightArm };
        robot.feet = new[] { Part(robot, "FootLeft", new Vector3(-0.5f, -3.5f, 0f)), Part(robot, "FootRight", new Vector3(0.5f, -3.5f, 0f)) };
        // Part gave each foot a Rigidbody, which RoboFoot reads in Awake.
        foreach (GameObject foot in robot.feet) Add(foot, typeof(RoboFoot));
        // the skeleton its prefab holds: the upper body on the hips, the head and arms on the upper body, the feet on the hips
        foreach (GameObject part in new[] { robot.upperBody, robot.head, robot.leftArm, robot.rightArm, robot.feet[0], robot.feet[1] })
        {
            GameObject to = part == robot.upperBody || Array.IndexOf(robot.feet, part) >= 0 ? robot.hips : robot.upperBody;
            // Part gave every part a Rigidbody, so each joint has a body to connect to.
            part.AddComponent<CharacterJoint>().connectedBody = to.GetComponent<Rigidbody>();
        }
        robot.eyes = new[] { Go("EyeLeft", robot.head, typeof(ParticleSystem)).transform, Go("EyeRight", robot.head, typeof(ParticleSystem)).transform };
        BoxCollider spine = Trigger(Go("SpineCollider", robot.upperBody, typeof(BoxCollider))).GetComponent<BoxCollider>();
        spine.center = Vector3.down * 2.25f; // from the upper body down to where the feet stand, 4.5 under it
        // Centred at -2.25 with a height of 5.5, the box runs from 0.5 above the upper body to 5
        // below it, half a unit past the feet.
        spine.size = new Vector3(1f, 5.5f, 1f);
        // The sensor is a trigger sphere of radius 8 around the hips.
        Trigger(Go("Sensor", robot.hips, typeof(SphereCollider), typeof(CharacterSensor))).GetComponent<SphereCollider>().radius = 8f;
        robot.mouth = Go("Mouth", robot.head).transform;
        robot.cameraPivot = Go("CameraPivot", robot, typeof(FlightCameraPivot)).transform;
        Go("FlightTarget", robot.cameraPivot).transform.localRotation = Quaternion.Euler(0f, 180f, 0f); // looks back through the pivot, the way a boost flies
        // The flight target sits 15 units out along the pivot's z.
        robot.cameraPivot.GetChild(0).localPosition = new Vector3(0f, 0f, 15f);
        robot.cameraPivotGround = Go("CameraPivotGround", robot).transform;
        robot.spotLight = Go("SpotLight", robot).transform;
        robot.splashParticles = Go("Splash", robot, typeof(ParticleSystem));
        robot.miniShockwavePrefab = Trigger(Prefab("MiniShockwave", typeof(ParticleSystem), typeof(SphereCollider), typeof(Rigidbody), typeof(Shockwave)));
        robot.miniShockwavePrefab.GetComponent<Shockwave>().maxSize = 8f; // as far as a footstep's wave spreads on water (WaterWave)
        robot.landingExplosionPrefab = Prefab("LandingExplosion", typeof(ParticleSystem));
        Go("Rubble", robot.landingExplosionPrefab, typeof(MeshRenderer));
        robot.takeoffExplosionPrefab = Prefab("TakeoffExplosion", typeof(ParticleSystem));
        robot.takeoffExplosionForcedPrefab = Prefab("TakeoffExplosionForced", typeof(ParticleSystem));
        robot.feetTrailPrefab = Prefab("FeetTrail", typeof(TrailRenderer));
        robot.footprintDecal = Prefab("Footprint", typeof(MeshFilter), typeof(MeshRenderer));
        robot.wavePrefab = Prefab("Wave", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(WaterWave));
        robot.wavePrefab.GetComponent<Collider>().isTrigger = true;
        robot.eyeLazerPrefab = Prefab("EyeLazer", typeof(SphereCollider), typeof(Rigidbody), typeof(EyeLazerBlast));
        robot.lazerSparksPrefab = Prefab("LazerSparks", typeof(ParticleSystem));
        return robot;
    }

    static GameObject Part(WalkControl robot, string name, Vector3 at)
    {
        // Each part is a Rigidbody and BoxCollider child of the robot, tagged Player and on layer
        // 8, which keeps it out of the planet mask.
        GameObject g = Go(name, robot, typeof(Rigidbody), typeof(BoxCollider));
        g.transform.localPosition = at;
        g.tag = "Player";
        g.layer = PlayerLayer;
        return g;
    }

    // The background camera that renders the sky and the stars, in both scenes
    static void Background()
    {
        // The same set is built for both scenes: a camera, cloud particles with near and far
        // layers, and a backdrop mesh.
        BackgroundCamera bg = Make<BackgroundCamera>("BackgroundCamera", null);
        Add(bg.gameObject, typeof(Camera));
        bg.cloudParticles = Make<ParticleSystem>("Clouds", bg);
        Make<ParticleSystem>("CloudsNear", bg.cloudParticles);
        Make<ParticleSystem>("CloudsFar", bg.cloudParticles);
        bg.backdrop = Go("Backdrop", bg, typeof(MeshFilter), typeof(MeshRenderer));
    }

    // ---- objects and placeholders ----

    // A scene object (a root is built inactive) or, under a prefab, a part of the prefab
    static GameObject Go(string name, object parent, params Type[] types)
    {
        // Any UI component, or a CanvasGroup, needs a RectTransform, so the object is created with
        // one.
        bool ui = Array.Exists(types, t => t.Namespace == "UnityEngine.UI" || t == typeof(CanvasGroup));
        GameObject g = new GameObject(name, ui ? new[] { typeof(RectTransform) } : new Type[0]);
        // The parent may be any Component, including a Transform, or a GameObject; anything else,
        // null included, makes a root.
        Transform p = parent is Component ? ((Component)parent).transform : parent is GameObject ? ((GameObject)parent).transform : null;
        if (p == null)
        {
            // Roots are built inactive, so adding components does not wake them; Build activates
            // them once everything is set.
            g.SetActive(false);
            roots.Add(g);
        }
        else
        {
            // With worldPositionStays false, the child keeps a zero local position under its
            // parent.
            g.transform.SetParent(p, false);
        }
        foreach (Type t in types) Add(g, t);
        return g;
    }

    // A menu of the pause screen, closed
    static GameObject Menu(string name, Transform ui)
    {
        // A closed menu: inactive, with a Default button as its first selection.
        GameObject menu = Off(Go(name, ui, typeof(UIAnimator), typeof(UIControlHandler)));
        menu.GetComponent<UIControlHandler>().defaultSelection = Make<Button>("Default", menu);
        return menu;
    }

    // The object's collider made a trigger; a kinematic body, if it has one
    static GameObject Trigger(GameObject g)
    {
        // Only the first collider is changed, so Solid must be called after this to keep the added
        // collider solid.
        g.GetComponent<Collider>().isTrigger = true;
        // A trigger with a body is made kinematic, so physics does not move it.
        if (g.GetComponent<Rigidbody>() != null) g.GetComponent<Rigidbody>().isKinematic = true;
        return g;
    }

    // A second, solid collider on an object whose first is its trigger
    static Collider Solid(GameObject g, float radius)
    {
        // The added sphere is not a trigger, so the object blocks as well as detects.
        SphereCollider c = g.AddComponent<SphereCollider>();
        c.radius = radius;
        return c;
    }

    // What the robot says: each list of thoughts holds one, its tag the list's name; an array of lists holds as many as
    // the game reads: three clones' defeats (SystemManager opens the homeworld at three), the watcher's five closing
    // lines (EnemyHomeworld), otherwise one a story chapter (storyResponses)
    static void Lists(object o)
    {
        // Only public fields are read. Every array entry gets its own list, each tagged with the
        // field's name.
        foreach (FieldInfo f in o.GetType().GetFields())
        {
            // The count only matters for array fields; a single list ignores it.
            int count = f.Name == "cloneDefeatedDialog" ? 3 : f.Name == "finalWatcherDialog" ? 5 : StoryManager.chapterCount;
            if (f.FieldType == typeof(NarrativeThoughtList)) f.SetValue(o, List(f.Name));
            if (f.FieldType == typeof(NarrativeThoughtList[])) f.SetValue(o, Array.ConvertAll(new int[count], i => List(f.Name)));
        }
    }

    static NarrativeThoughtList List(string tag)
    {
        NarrativeThoughtList list = ScriptableObject.CreateInstance<NarrativeThoughtList>();
        // One thought with no pose and empty text, in the Thinking voice; its tag is the field's
        // name.
        list.thoughts = new[] { new RobotThoughts.NarrativeThought(PoseController.PoseType.None, "", VocalizationManager.VocalizationType.Thinking) { locTag = tag } };
        return list;
    }

    // An object the scene holds inactive
    static GameObject Off(GameObject g)
    {
        g.SetActive(false);
        // For a child this removes nothing; for a root it keeps Build from activating the object.
        roots.Remove(g);
        return g;
    }

    /// <summary>
    /// Make returns the new object's component of type T.
    /// </summary>
    static T Make<T>(string name, object parent) where T : Component { return (T)Go(name, parent, typeof(T)).GetComponent(typeof(T)); }

    // A prefab: outside the scene, to be cloned
    static GameObject Prefab(string name, params Type[] types)
    {
        // A prefab is never added to roots, so Build never activates it.
        GameObject g = Engine.Prefab(name);
        foreach (Type t in types) Add(g, t);
        return g;
    }

    static GameObject Add(GameObject g, Type t)
    {
        // A type that is already present is reused rather than added twice; it is filled and added
        // to made again, and Wire's null check makes the second pass do nothing.
        Component c = g.GetComponent(t) ?? g.AddComponent(t);
        if (c is Renderer) ((Renderer)c).sharedMaterial = new Material((Shader)null);
        if (c is MeshFilter) ((MeshFilter)c).sharedMesh = Cube();
        // This reads the MeshFilter, so a MeshFilter must be added first; every caller here adds
        // one first, and otherwise GetComponent returns null and this throws.
        if (c is MeshCollider) ((MeshCollider)c).sharedMesh = g.GetComponent<MeshFilter>().sharedMesh;
        // A particle system gets a ParticleSystemRenderer beside it.
        if (c is ParticleSystem) Add(g, typeof(ParticleSystemRenderer));
        Fill(c, 0);
        made.Add(c);
        return g;
    }

    // The scene objects that a script's fields point at and that the build left unset: a child named after the field
    static void Wire(Component c)
    {
        if (c is MonsterGenerator) return; // its children are its kits of parts; its two debug texts are never read
        foreach (FieldInfo f in c.GetType().GetFields())
        {
            // Only fields of these eight types that are still null, and only on components outside
            // the UnityEngine assembly, get a child named after the field. Blank returns null for
            // these types, so Fill leaves them for this step.
            if (Array.IndexOf(new[] { typeof(ParticleSystem), typeof(AudioSource), typeof(Light), typeof(Text), typeof(Image), typeof(CanvasGroup),
                typeof(Animator), typeof(LineRenderer) }, f.FieldType) >= 0 && f.GetValue(c) == null && c.GetType().Assembly != typeof(GameObject).Assembly)
            {
                f.SetValue(c, Go(f.Name, c, f.FieldType).GetComponent(f.FieldType));
            }
        }
    }

    // Unity's serializer: a script's serialized fields are never null but for object references (strings empty,
    // arrays and lists empty, serializable classes made); asset references get blank placeholders here.
    static void Fill(object o, int depth)
    {
        // The loop walks the type and its base types down to the first engine type. Depth counts
        // nested serializable classes and stops at 7, so classes that contain themselves end.
        for (Type t = o.GetType(); depth < 7 && t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Fields with initializers keep their values; value-type fields are never null, so
                // only their defaults remain.
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && f.GetValue(o) == null)
                {
                    f.SetValue(o, Blank(f.FieldType, depth + 1));
                }
            }
        }
    }

    static object Blank(Type t, int depth)
    {
        if (t == typeof(string)) return "";
        if (t.IsArray)
        {
            // An array of Unity objects gets one blank element, so a Mesh[] holds one cube and
            // Random.Range(0, 1) picks index 0. Any other element type, GameObject included, gives
            // an empty array.
            object one = typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType()) ? Blank(t.GetElementType(), depth) : null;
            Array a = Array.CreateInstance(t.GetElementType(), one == null ? 0 : 1);
            if (one != null) a.SetValue(one, 0);
            return a;
        }
        // A List<> field gets an empty list, so code can Add to it at once.
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
        if (t == typeof(Mesh)) return Cube();
        if (t == typeof(Material)) return new Material((Shader)null);
        if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(4, 4);
        if (t == typeof(RenderTexture)) return new RenderTexture(64, 64, 24);
        if (t == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        if (t == typeof(AudioClip)) return AudioClip.Create("", 44100, 1, 44100, false);
        if (t == typeof(Font)) return new Font("");
        if (t == typeof(Shader)) return new Shader();
        if (t == typeof(AudioMixerGroup)) return new AudioMixerGroup { audioMixer = mixer };
        // Two keys with slope 1 at both ends make Evaluate(t) equal t from 0 to 1.
        if (t == typeof(AnimationCurve)) return new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        if (typeof(ScriptableObject).IsAssignableFrom(t) || !typeof(UnityEngine.Object).IsAssignableFrom(t) && t.IsClass && t.IsDefined(typeof(SerializableAttribute), false))
        {
            // The true argument lets Activator use a non-public constructor; the new object is
            // then filled one level deeper.
            object x = typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : Activator.CreateInstance(t, true);
            Fill(x, depth);
            return x;
        }
        // GameObjects, components and other engine objects stay null here for the build or Wire to
        // set.
        return null;
    }

    /// <summary>
    /// New starts at depth 1, as if the object were a field.
    /// </summary>
    static T New<T>() { return (T)Blank(typeof(T), 1); }

    static LocalizedString Tag(string tag) { return new LocalizedString { tag = tag }; }
    static LocalizedString[] Tags(params string[] tags) { return Array.ConvertAll(tags, Tag); }

    // One blank sprite per button of a pad, named after it
    static Sprite[] Sprites(string pad, Type buttons)
    {
        // For the Cross button, the texture is named pad + "Cross"; the sprites follow the enum's
        // order.
        return Array.ConvertAll(Enum.GetNames(buttons), b =>
        {
            Texture2D tex = new Texture2D(4, 4);
            tex.name = pad + b;
            return Sprite.Create(tex, new Rect(0, 0, 4, 4), Vector2.zero);
        });
    }

    static Mesh Cube()
    {
        Mesh m = new Mesh();
        m.name = "Cube";
        Vector3[] v = new Vector3[8];
        // Bit 0 of i sets x, bit 1 sets y and bit 2 sets z, each to ±0.5; i = 5 (binary 101) gives
        // (0.5, -0.5, 0.5).
        for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f);
        m.vertices = v;
        // Twelve triangles, two for each of the six faces.
        m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }

    // A sphere of radius 0.5, as Unity's sphere primitive
    static Mesh Sphere(int rings, int segments)
    {
        Mesh m = new Mesh();
        m.name = "Sphere";
        List<Vector3> v = new List<Vector3>();
        List<int> tri = new List<int>();
        for (int r = 0; r <= rings; r++)
        {
            for (int s = 0; s <= segments; s++)
            {
                // a runs from 0 at the top pole to π at the bottom, and b once around the axis.
                float a = Mathf.PI * r / rings, b = 2f * Mathf.PI * s / segments;
                // Ring 0 puts every vertex at (0, 0.5, 0), and the column at s = segments repeats
                // s = 0.
                v.Add(new Vector3(Mathf.Sin(a) * Mathf.Cos(b), Mathf.Cos(a), Mathf.Sin(a) * Mathf.Sin(b)) * 0.5f);
                if (r < rings && s < segments)
                {
                    // i is the current vertex and j the same column one ring down; each grid cell
                    // becomes two triangles.
                    int i = r * (segments + 1) + s, j = i + segments + 1;
                    tri.AddRange(new[] { i, i + 1, j, i + 1, j + 1, j });
                }
            }
        }
        m.vertices = v.ToArray();
        m.triangles = tri.ToArray();
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }
}
