// The scenes and prefabs that the engine would load, built in code with only the components and
// fields that the game's scripts look up or read. Art is left out: renderers, textures and clips
// are blank placeholders.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// For i of 1 and 2, the endless level prefabs get the names LevelEndless_001 and
    /// LevelEndless_002.
    /// </summary>
    public const int NumberOfEndlessLevels = 2;

    public static void Register()
    {
        // Each number maps to a builder method. Program.Start loads one of these numbers after
        // registering them.
        World.RegisterScene(0, Loading);
        World.RegisterScene(1, Game);
        World.RegisterScene(2, DriftTrack);
    }

    /// <summary>
    /// The parent is set before localPosition, so the given coordinates are relative to the parent.
    /// Deactivation comes last, once name, tag, parent and position are in place.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, string tag = "Untagged", bool active = true, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name) { tag = tag };
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, z);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Each component goes on a new child object named for it, so siblings never share an object.
    /// </summary>
    static T Add<T>(string name, GameObject parent) where T : Component => Make(name, parent).AddComponent<T>();

    /// <summary>
    /// The box is lifted by half its height so it rests on the object's origin; a height of 1 spans
    /// y 0 to 1. Each box also gets a Rigidbody without gravity and a renderer with one material
    /// named after the object. The requested component type is returned, not the object.
    /// </summary>
    static T Box<T>(string name, GameObject parent, string tag, float x, float z, Vector3 size) where T : Component
    {
        var go = Make(name, parent, tag, x: x, z: z);
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0, size.y * 0.5f, 0);
        go.AddComponent<Rigidbody>().useGravity = false;
        go.AddComponent<MeshRenderer>().materials = new[] { new Material { name = name } };
        return go.AddComponent<T>();
    }

    // Scene 0: the loading screen, which loads scene 1.
    static void Loading()
    {
        var loading = Make("LoadingCanvas").AddComponent<LoadingScreen>();
        // The slider is created only as a named child; no field keeps it.
        Add<Slider>("ProgressSlider", loading.gameObject);
        loading.rotatingImage = Add<Image>("Spinner", loading.gameObject);
    }

    // Scene 2: a drift track with one ControlCarDrift car.
    static void DriftTrack()
    {
        // The Skidmarks object is built ahead of the car. State reads its marks through
        // SkidMarks.Instance in this scene.
        Make("Skidmarks").AddComponent<SkidMarks>();
        var car = Make("DriftCar").AddComponent<ControlCarDrift>();
        car.carbody = Make("Body", car.gameObject);
        // Wheels sit at x ±1 and z ±1.5 around the car's origin, listed with the +z pair first.
        car.Wheels = new[] { (-1f, 1.5f), (1f, 1.5f), (-1f, -1.5f), (1f, -1.5f) }
            .Select((p, i) => Make("Wheel" + i, car.gameObject, x: p.Item1, z: p.Item2).transform).ToArray();
    }

    // Scene 1: the game, with its camera, GameData, level placeholder and UI canvas.
    static void Game()
    {
        // One 1×1 texture and one effect asset are shared by every level and crate built below.
        var coinTexture = new Texture2D(1, 1);
        var effect = World.Asset(Make("Effect"));
        // The three city levels have 2, 3 and 4 stages. These counts match the Stages2, Stages3
        // and Stages4 groups of the level info UI. Each level is registered as a resource under
        // its own name.
        var levels = new[] { ("LevelCity_001", 2), ("LevelCity_002", 3), ("LevelCity_003", 4) };
        foreach (var (levelName, stages) in levels) World.RegisterResource(levelName, Level(levelName, stages, false, coinTexture, effect));

        // The MainCamera tag is what lets Camera.main find this camera; it sits 10 up and 5 along
        // z.
        var camera = Make("Main Camera", tag: "MainCamera", y: 10, z: 5);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraControl>();

        var gameDataObject = Make("GameData");
        var gameData = gameDataObject.AddComponent<GameData>();
        // One car prefab is built per index from 0 to NumberOfCars − 1, and Car stores that index
        // as myCarIndex.
        gameData.carPrefabs = Enumerable.Range(0, GameData.NumberOfCars).Select(Car).ToArray();
        // Each endless level has 4 stages, which Level grows to 5 stage objects by adding a second
        // stage1.
        gameData.endlessLevelPrefabs = Enumerable.Range(1, NumberOfEndlessLevels)
            .Select(i => Level("LevelEndless_00" + i, 4, true, coinTexture, effect)).ToArray();
        gameData.celebrationStandPrefab = CelebrationStand();
        gameData.previewCarsObject = Make("PreviewCars");
        Sounds(gameDataObject.AddComponent<SoundController>());

        Make("Skidmarks").AddComponent<SkidMarks>();
        // The placeholder carries the "level" tag, like every level prefab's root.
        Make("LevelPlaceholder", Make("Levels"), "level");
        // The canvas is tagged "uicanvas", the tag UIHandler's canvas goes by.
        Canvas(Make("Canvas", tag: "uicanvas").AddComponent<UIHandler>());
    }

    static void Sounds(SoundController sound)
    {
        // Every clip is one second long, so a non-looping AudioSource playing it stops reporting
        // isPlaying one second of World.time later.
        AudioClip Clip(string name) => new AudioClip(name, 1f);
        AudioClip[] Clips(string name, int count) => Enumerable.Range(0, count).Select(i => Clip(name + i)).ToArray();
        sound.engineSFX = Clips("engine", 1);
        sound.engineLowGasSFX = Clips("enginelowgas", 1);
        sound.engineIdleSFX = Clips("engineidle", 1);
        // The arrays hold three car-hit clips, two cone-hit clips and two music clips; the engine
        // clips have one each.
        sound.carhitSFX = Clips("carhit", 3);
        sound.carhitConeSFX = Clips("carhitcone", 2);
        sound.musicSFX = Clips("music", 2);
        sound.skidSFX = Clip("skid");
        sound.explodeSFX = Clip("explode");
        sound.crashSFX = Clip("crash");
        sound.boxShatterSFX = Clip("boxshatter");
        sound.CoinSFX = Clip("coin");
    }

    // Car prefab: body with its collider, four wheels, five upgrade models, fire, tyre smoke and
    // flames.
    static GameObject Car(int index)
    {
        // The car root is tagged "carmain", the same tag as each stage's CarSpawn.
        var car = Make("Car" + index, tag: "carmain");
        var controller = car.AddComponent<CarController3>();
        controller.myCarIndex = index;
        controller.DrawDebug = false;

        // The body box is 2 wide, 1 high and 4 long. Its Rigidbody is frozen on all axes, so
        // forces do not move it.
        var body = Box<CarCollider>("CarBody", car, "car", 0, 0, new Vector3(2, 1, 4)).gameObject;
        body.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        // The smoke effect starts inactive under the body.
        Make("Smoke_FX", body, active: false);
        controller.CarBody = body.transform;

        // The first two wheels are the pair at z −1.5. FrontWheels takes exactly those, which face
        // the way a car spawned facing −z drives.
        controller.Wheels = new[] { (-1f, -1.5f), (1f, -1.5f), (-1f, 1.5f), (1f, 1.5f) }.Select((p, i) =>
        {
            var wheel = Make("Wheel" + i, car, x: p.Item1, z: p.Item2);
            // Each monster wheel sits a tenth of the wheel's x further out, at ±0.1 under its
            // wheel.
            Make("MonsterWheel", wheel, x: p.Item1 * 0.1f);
            Make("WheelExplosion", wheel, active: false);
            return wheel.transform;
        }).ToArray();
        controller.FrontWheels = controller.Wheels.Take(2).ToArray();

        // There are five upgrade models, levels 1 to 5, all active. Each one's frame position
        // rises 0.1 per level, so level 3 sits at 0.3. FrontRight and FrontLeft match the front
        // wheels' x ±1, z −1.5.
        controller.upgradeLevels = Enumerable.Range(1, 5).Select(level =>
        {
            var upgrade = Make("UpgradeLevel" + level, car);
            Make("CarFramePosition", upgrade, y: 0.1f * level);
            Make("FrontRight", upgrade, x: 1, z: -1.5f);
            Make("FrontLeft", upgrade, x: -1, z: -1.5f);
            return upgrade;
        }).ToArray();

        // The car's fire starts inactive.
        controller.carFire = Make("CarFire", car, active: false);
        // Both tyre-smoke objects are tagged "tiresmoke" and stay direct children of the car root.
        Make("TireSmokeLeft", car, "tiresmoke");
        Make("TireSmokeRight", car, "tiresmoke");
        var flames = Make("Flames", car).AddComponent<FlameEffect>();
        flames.ExhaustPipeFlames = new[] { Add<ParticleSystem>("ExhaustLeft", flames.gameObject), Add<ParticleSystem>("ExhaustRight", flames.gameObject) };
        flames.EngineFlames = new[] { Add<ParticleSystem>("EngineFlame", flames.gameObject) };
        return World.Asset(car);
    }

    static GameObject CelebrationStand()
    {
        var stand = Make("CelebrationStand").AddComponent<CelebrationStandHandler>();
        stand.LevelCompleteEffect = Make("LevelCompleteEffect", stand.gameObject);
        // The level-complete effect starts active and the upgrade effect inactive.
        stand.CarUpgradedEffect = Make("CarUpgradedEffect", stand.gameObject, active: false);
        return World.Asset(stand.gameObject);
    }

    // A level: its stages in order, each with its own car spawn facing -z, crates ahead of it on
    // the straight line, and deadly walls on both sides that a turn held from the start reaches.
    // Endless levels tag their stages and have two variants of the first.
    static GameObject Level(string levelName, int stages, bool endless, Texture coinTexture, GameObject effect)
    {
        var level = Make(levelName, tag: "level");
        var stageNames = Enumerable.Range(1, stages).Select(i => "stage" + i).ToList();
        // Inserting at index 1 gives, for 4 stages, stage1, stage1, stage2, stage3, stage4.
        // Endless stages are tagged with their own names, so both first-stage variants share the
        // tag "stage1".
        if (endless) stageNames.Insert(1, "stage1");
        for (int s = 0; s < stageNames.Count; s++)
        {
            var stage = Make(stageNames[s], level, endless ? stageNames[s] : "Untagged");
            var spawn = Make("CarSpawn", stage, "carmain");
            // A 180° turn about y makes the spawn face −z, toward the crates and hazards at
            // negative z.
            spawn.transform.rotation = Quaternion.Euler(0, 180, 0);
            // Only the second stage of LevelCity_001 gets the cone at z −6 and the barrel at z
            // −10. Both lie before that stage's first crate.
            bool hazards = levelName == "LevelCity_001" && s == 1;
            if (hazards)
            {
                // Drag 1 is set on the cone's Rigidbody.
                Box<ConeHitHandler>("Cone", stage, "cone", 0, -6, new Vector3(0.5f, 1, 0.5f)).GetComponent<Rigidbody>().drag = 1f;
                Box<ExplodingBarrel>("ExplodingBarrel", stage, "explodingbarrel", 0, -10, Vector3.one).explodingEffect = effect;
            }
            // The second variant of an endless first stage has one crate fewer.
            int crates = endless && s == 1 ? 2 : 3;
            for (int c = 0; c < crates; c++)
            {
                // Crates stand at z −24, −28 and −32 (−24 − 4c) and are tagged "coin"; the shorter
                // variant stops at −28.
                var crate = Box<BreakingCrate>("BreakingCrate", stage, "coin", 0, -24 - 4 * c, Vector3.one);
                crate.coinSpriteTexture = coinTexture;
                crate.breakingEffect = effect;
            }
            // The walls sit at x ±5 and measure 1 wide, 2 high and 100 long, spanning z −50 to 50.
            // They are built with Make, not Box, so they have no Rigidbody and their collider is
            // centred on the origin.
            foreach (var side in new[] { -5f, 5f })
                Make("Wall", stage, "deadly", x: side).AddComponent<BoxCollider>().size = new Vector3(1, 2, 100);
        }

        // The decorations sit 30 units out on x, beyond the ±5 walls.
        Make("Forklift", level, x: 30).AddComponent<ForkliftMove>();
        Make("Windmill", level, x: -30).AddComponent<Rotate>();
        var fireworks = Make("Fireworks", level, x: -30, z: -30).AddComponent<RotatingParticleEffect>();
        // The fireworks use three particle systems, each on its own child.
        fireworks.particleSystems = Enumerable.Range(0, 3).Select(i => Add<ParticleSystem>("Firework" + i, fireworks.gameObject)).ToArray();
        return World.Asset(level);
    }

    static Text Label(string name, GameObject parent) => Add<Text>(name, parent);

    /// <summary>
    /// The markers start inactive and are named from 0, as in Completed0 to Completed3 for a count
    /// of 4.
    /// </summary>
    static GameObject[] Markers(string name, GameObject parent, int count) =>
        Enumerable.Range(0, count).Select(i => Make(name + i, parent, active: false)).ToArray();

    // The UI canvas: the loading cover and one screen per game state, each with what its script
    // reads.
    static void Canvas(UIHandler ui)
    {
        var canvas = ui.gameObject;
        // The fade screen is the only screen created active. Every game-state screen below starts
        // inactive until UIHandler switches it on.
        var fade = Make("FadeScreen", canvas).AddComponent<FadeOut>();
        fade.BGImg = Add<Image>("Background", fade.gameObject);
        fade.LogoBG = Add<Image>("LogoBackground", fade.gameObject);
        Add<Slider>("ProgressSlider", fade.gameObject);
        ui.mFadeOutScreen = fade.gameObject;

        ui.mMainMenuScreen = Make("MainMenu", canvas, active: false);
        Make("PlayButton", ui.mMainMenuScreen).AddComponent<ThrobbingAnimation>();
        Make("GarageButton", ui.mMainMenuScreen).AddComponent<DelayedVisibleOnEnable>();

        ui.mGarageScreen = Make("Garage", canvas, active: false);
        var garage = ui.mGarageScreen.AddComponent<GarageUI>();
        // The car stand is a root object outside the canvas, so hiding the garage screen does not
        // hide it.
        garage.carStandingBase = Make("CarStand", z: 100);
        garage.cameraposition = Make("GarageCameraPosition", ui.mGarageScreen, y: 3, z: 92);
        garage.monsterCarsLockedText = Label("MonsterCarsLocked", ui.mGarageScreen).gameObject;
        for (int i = 0; i < GameData.NumberOfCars; i++)
        {
            // Car buttons are built with a RectTransform instead of through Make and tagged
            // "garagebutton". They lay out four to a row from x 150 and y 1700 in steps of 250;
            // index 5 gives x 400, y 1450.
            var button = new GameObject("CarButton" + i, typeof(RectTransform)) { tag = "garagebutton" };
            button.transform.parent = ui.mGarageScreen.transform;
            button.transform.localPosition = new Vector3(150 + 250 * (i % 4), 1700 - 250 * (i / 4), 0);
            button.AddComponent<CarPreviewBtn>().carIndex = i;
            button.AddComponent<Image>();
        }

        ui.mGameControlsScreen = Make("GameControls", canvas, active: false);
        var controls = ui.mGameControlsScreen.AddComponent<GameControlUI>();
        // There are two tutorial images, each with its own text label as a child.
        controls.TutorialImg = new[] { "TutorialLeft", "TutorialRight" }.Select(name =>
        {
            var tutorial = Add<Image>(name, ui.mGameControlsScreen).gameObject;
            Label(name + "Text", tutorial);
            return tutorial;
        }).ToArray();
        Label("ObjectiveText", ui.mGameControlsScreen);
        var coins = Make("CoinInfo", ui.mGameControlsScreen);
        coins.AddComponent<CoinInfo>();
        Label("CoinAmount", coins);
        var health = Make("HealthSlider", ui.mGameControlsScreen).AddComponent<HealthSlider>();
        health.shineImage = Add<Image>("Shine", health.gameObject);
        health.healthIndicator = Add<Image>("DamageIndicator", health.gameObject);
        // The damage indicator starts fully transparent, with alpha 0.
        health.healthIndicator.color = new Color(1, 1, 1, 0);
        var info = Make("LevelInfo", ui.mGameControlsScreen).AddComponent<LevelInfoUI>();
        info.LevelNumberText = Label("LevelNumber", info.gameObject);
        info.Stages2 = Make("Stages2", info.gameObject);
        info.Stages3 = Make("Stages3", info.gameObject);
        info.Stages4 = Make("Stages4", info.gameObject);
        // Each group gets as many inactive "Completed" markers as its stage count: 2, 3 and 4.
        info.CompletedStages2 = Markers("Completed", info.Stages2, 2);
        info.CompletedStages3 = Markers("Completed", info.Stages3, 3);
        info.CompletedStages4 = Markers("Completed", info.Stages4, 4);

        ui.mStageSuccessScreen = Make("StageSuccess", canvas, active: false);
        var stageSuccess = ui.mStageSuccessScreen.AddComponent<StageSuccessUI>();
        stageSuccess.stageCompleteTxt = Label("StageCompleteText", ui.mStageSuccessScreen);
        // ShowText, Shadow and Outline share the stage-complete text's object.
        stageSuccess.stageCompleteTxt.gameObject.AddComponent<ShowText>();
        stageSuccess.stageCompleteTxt.gameObject.AddComponent<Shadow>();
        stageSuccess.stageCompleteTxt.gameObject.AddComponent<Outline>();
        stageSuccess.LevelTxt = Label("LevelText", ui.mStageSuccessScreen);
        var flyBy = Make("FlyBy", ui.mStageSuccessScreen, active: false).AddComponent<FlyByEffect>();
        flyBy.flyByImage = Add<Image>("FlyByImage", flyBy.gameObject);
        stageSuccess.flyByEffect = flyBy.gameObject;

        ui.mLevelSuccessScreen = Make("LevelSuccess", canvas, active: false);
        var success = ui.mLevelSuccessScreen.AddComponent<SuccessUI>();
        success.topicItem = Make("Title", ui.mLevelSuccessScreen);
        success.LevelSucceededText = Label("LevelSucceededText", success.topicItem);
        success.UpgradeTheCarOption = Make("UpgradeTheCarOption", ui.mLevelSuccessScreen);
        success.upgradeCarButton = Make("UpgradeCarButton", success.UpgradeTheCarOption);
        success.GetNewCarOption = Make("GetNewCarOption", ui.mLevelSuccessScreen);
        success.NextLevelOption = Make("NextLevelOption", ui.mLevelSuccessScreen);
        success.NoThanks_nextlevel = Make("NoThanks", ui.mLevelSuccessScreen);
        success.carUpgradedView = Make("CarUpgradedView", ui.mLevelSuccessScreen, active: false);
        success.carUpgradeLevelText = Label("CarUpgradeLevelText", success.carUpgradedView);
        // Stars carry indexes 1 to 5, counted from one like the upgrade levels. Each star's filled
        // image starts inactive.
        for (int star = 1; star <= 5; star++)
        {
            var enableStar = Make("Star" + star, success.carUpgradedView).AddComponent<EnableStar>();
            enableStar.thisStarIndex = star;
            enableStar.filledStar = Make("FilledStar", enableStar.gameObject, active: false);
        }
        success.rateMeDialog = Make("RateMeDialog", ui.mLevelSuccessScreen, active: false);

        ui.mCrashScreen = Make("Crash", canvas, active: false);
        var crash = ui.mCrashScreen.AddComponent<CrashUIHandler>();
        // Both crash views start active inside the crash screen, and the countdown label sits in
        // the continue view.
        crash.RestartUI = Make("RestartView", ui.mCrashScreen);
        crash.ContinueUI = Make("ContinueView", ui.mCrashScreen);
        crash.countdownText = Label("Countdown", crash.ContinueUI);
    }
}
