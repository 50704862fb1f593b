/*
 * Drives the player's scenes through GameTest's helpers, one test per job, each checking what a
 * player action leads to, frame by frame. Every test starts a fresh world with Start or Boot,
 * sometimes seeding the save in a prepare callback, then advances time with Frames or RunUntil and
 * calls game methods by name through Click, as a button would. Assertions read live state through
 * Data and Save and through scene objects found by type, tag or name. Dispose then fails any test
 * whose scripts threw, even when all its assertions passed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test per job in the jobs table, through the player's scenes.
public class JobTests : GameTest
{
    /// <summary>
    /// Checks the loading scene's bar and spinner, the fade cover, and that the seeded save shapes
    /// the main menu's car, coins and level.
    /// </summary>
    [Fact]
    public void Job01_BootLoadsTheSavedGameIntoTheMainMenu()
    {
        // The save is seeded before the loading scene's first frame, so the coin, car and upgrade
        // values asserted after boot can only come from reading it.
        Start(prepare: () =>
        {
            Save.Coins = 40;
            Save.SetCarOpen(2);
            Save.SetCarLevel(2, 3);
            Save.CurrentCar = 2;
        });
        var loading = Find<LoadingScreen>();
        var progress = new List<float>();
        // Steps one frame at a time and samples the slider only on frames that end still in scene
        // 0, so the frame that switches scenes adds no sample.
        while (World.scene == 0)
        {
            World.Frame();
            if (World.scene == 0) progress.Add(loading.progressSlider.value);
        }
        // The bar must peak at exactly 0.9 and never go back: comparing the samples with their
        // sorted copy fails on any drop.
        Assert.Equal(0.9f, progress.Max());
        Assert.Equal(progress.OrderBy(p => p), progress);
        Assert.NotEqual(0f, loading.rotatingImage.transform.localEulerAngles.z);

        var fade = Find<FadeOut>();
        float fadeProgress = 0f;
        // A destroyed Unity object converts to false, so this keeps the last slider value read
        // before the cover is gone; that value must be a full bar.
        RunUntil(() => { if (fade) fadeProgress = fade.progressSlider.value; return !fade; });
        Assert.Equal(1f, fadeProgress);
        Assert.Equal(GameState.MainMenu, Data.gameState);
        // Exactly one GameData may exist once the menu is up, even after the scene change.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<GameData>());
        Assert.Equal((40, 2, 3, 250), (Data.coins, Data.currentCarIndex, Data.currentCarUpgradeStatus, Data.carCost));
        Assert.Equal("LevelCity_001", GameObject.FindGameObjectWithTag("level").name);
        Assert.Equal(2, Data.currentCar.GetComponent<CarController3>().myCarIndex);
        Assert.Equal(Vector3.zero, Data.currentCar.transform.position);
        // The last argument compares to three decimal places, so float noise in the Euler angle
        // does not fail the check.
        Assert.Equal(180f, Data.currentCar.transform.eulerAngles.y, 3);
        Assert.Same(GameObject.FindGameObjectWithTag("uicanvas").GetComponent<UIHandler>(), Data.uiHandler);
        Assert.All(Data.previewCarObjects, car => Assert.Same(Data.previewCarsObject.transform, car.transform.parent));
        Assert.Contains(logs, l => l.StartsWith("IronSource setUserId"));
        Assert.Contains("IronSource loadInterstitial", logs);
        Assert.True(Data.rewardedVideoAvailability);
        // SpinUntil waits in real time, up to five seconds, without advancing any frame, so the
        // flag must be set off the frame loop; a timeout returns false and fails the assert.
        Assert.True(SpinWait.SpinUntil(() => Data.isFirebaseAvailable, 5000));
    }

    /// <summary>
    /// Holding a turn must tilt the body, steer the wheels, swap engine sounds and lay linked skid
    /// marks; releasing must straighten the car.
    /// </summary>
    [Fact]
    public void Job02_TheCarDriftsWhileATurnIsHeldAndStraightensWhenReleased()
    {
        Boot();
        Click("GameData", "ReadyTheGame");
        Frames(1);
        var controls = Find<GameControlUI>();
        Assert.Equal("Break all the\nboxes!", controls.objectiveText.text);
        Click("GameControlUI", "PressedLeftButton");
        Frames(1);
        Assert.Equal(GameState.Playing, Data.gameState);
        var car = Data.currentCar.GetComponent<CarController3>();
        var flames = car.GetComponentInChildren<FlameEffect>();
        // Exhaust flames burn at 300 while the button is held and drop to zero once it has been
        // released for 45 frames.
        Assert.Equal(300f, flames.ExhaustPipeFlames[0].emission.rateOverTime);
        Click("GameControlUI", "ReleasedLeftButton");
        Frames(45);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("tiresmoke").Length);
        Assert.Equal(0f, flames.ExhaustPipeFlames[0].emission.rateOverTime);

        Click("GameControlUI", "PressedLeftButton");
        Frames(40);
        Assert.True(car.transform.position.x > 0.01f);
        Assert.NotEqual(180f, car.transform.eulerAngles.y, 1);
        // Body roll of 10 degrees and front-wheel steer of 35 degrees are checked to two decimals
        // after 40 frames of holding left.
        Assert.Equal(10f, car.CarBody.localEulerAngles.z, 2);
        Assert.Equal(35f, car.FrontWheels[0].localEulerAngles.y, 2);
        Assert.True(Sound("engine0").isPlaying && Sound("skid").isPlaying && !Sound("enginelowgas0").isPlaying);
        // Each new skid mark links back one wheel count earlier, to the same wheel's previous
        // mark: with four wheels and 20 marks, the last (index 19) must point to 15.
        var marks = SkidMarks.Instance.marks;
        Assert.Equal(marks.Count - 1 - car.Wheels.Length, marks[marks.Count - 1].lastIndex);

        // Right pressed while left is held takes over; releasing right hands control back to the
        // left button still held, with no new press.
        Click("GameControlUI", "PressedRightButton");
        Assert.True(Data.isPressingRight && !Data.isPressingLeft);
        Click("GameControlUI", "ReleasedRightButton");
        Assert.True(Data.isPressingLeft);
        Click("GameControlUI", "ReleasedLeftButton");
        // Twenty frames let the car settle, then its movement over five more frames must lie
        // within half a degree of its heading, showing it drives straight.
        Frames(20);
        var heading = car.transform.forward;
        var before = car.transform.position;
        Frames(5);
        Assert.Equal(GameState.Playing, Data.gameState);
        Assert.True(Vector3.Angle(heading, car.transform.position - before) < 0.5f);
        Assert.Equal(0f, car.CarBody.localEulerAngles.z, 2);
        Assert.True(Sound("enginelowgas0").isPlaying && !Sound("skid").isPlaying && !Sound("engine0").isPlaying);
        Frames(15);
        Assert.InRange(controls.objectiveText.color.a, 0f, 0.95f);
        // The camera must trail the car by the CameraControl offset, within three units.
        Assert.True(Vector3.Distance(Camera.main.transform.position, car.transform.position + Find<CameraControl>().offset) < 3f);
    }

    /// <summary>
    /// Breaking a crate must add exactly one coin, with a shatter sound and effect; the third crate
    /// ends the stage.
    /// </summary>
    [Fact]
    public void Job03_EachCrateGivesOneCoinOnceAndTheLastEndsTheStage()
    {
        Boot();
        StartStraight();
        RunUntil(() => Data.coins == 1);
        Assert.Equal(1, Data.collectedCoinsInStage);
        Assert.True(Sound("boxshatter").isPlaying);
        Assert.NotNull(GameObject.Find("Effect"));
        Frames(1);
        // One more frame lets the coin counter show the new total; a scale above 1 shows it is
        // mid-punch.
        var coinInfo = Find<CoinInfo>();
        Assert.Equal("1", coinInfo.amountText.text);
        Assert.True(coinInfo.transform.localScale.x > 1f);

        RunUntil(() => Data.gameState != GameState.Playing);
        Assert.Equal(GameState.StageSuccess, Data.gameState);
        Assert.Equal((3, 3), (Data.coins, Data.collectedCoinsInStage));
        // After 60 frames no coin object or breaking crate may be left in the scene.
        Frames(60);
        Assert.Empty(GameObject.FindGameObjectsWithTag("coin"));
        Assert.Null(GameObject.Find("BreakingCrate"));
    }

    /// <summary>
    /// With the saved level at 1, stage success must show its texts, pause camera following for a
    /// while, then ready stage two with a clean track.
    /// </summary>
    [Fact]
    public void Job04_StageSuccessFliesByAndReadiesTheNextStage()
    {
        Boot(() => Save.CurrentLevel = 1);
        DriveStraight();
        var camera = Find<CameraControl>();
        var text = Find<StageSuccessUI>().stageCompleteTxt;
        Frames(1);
        Assert.Equal("STAGE 1\nCOMPLETE", text.text);
        // Three ShowText objects run at first; after 20 frames one remains and the completion text
        // is partway faded in.
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<ShowText>().Length);
        Assert.Equal(0f, text.color.a);
        Frames(20);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ShowText>());
        Assert.InRange(text.color.a, 0.5f, 0.99f);
        bool pushed = false;
        // RunUntil tests the predicate before each frame, so OR-ing into pushed records whether
        // following was paused on any checked frame before the state became ReadyToPlay.
        RunUntil(() => { pushed |= camera.pauseFollowing; return Data.gameState == GameState.ReadyToPlay; });
        Assert.True(pushed);
        Assert.False(camera.pauseFollowing);
        Assert.Equal("STAGE 2", text.text);
        // currentStage counts from zero: 1 is the second stage, matching the "STAGE 2" text.
        Assert.Equal((1, 0, 3), (Data.currentStage, Data.collectedCoinsInStage, Data.currentStageCoinTarget));
        Assert.False(Data.currentStages[0].activeSelf);
        Assert.Empty(SkidMarks.Instance.marks);
        Assert.Equal(Vector3.zero, Data.currentCar.transform.position);
        var info = Find<LevelInfoUI>();
        Assert.Equal("LEVEL 2", info.LevelNumberText.text);
        Assert.True(info.Stages3.activeSelf && info.CompletedStages3[1].activeSelf && !info.CompletedStages3[2].activeSelf);
        // Exactly one interstitial is shown across this stage change.
        Assert.Equal(1, logs.Count(l => l == "IronSource showInterstitial"));
    }

    /// <summary>
    /// Clearing level one must show the success panel, save the progress, raise the car on a stand,
    /// and build the next level on request.
    /// </summary>
    [Fact]
    public void Job05_LevelSuccessCelebratesSavesAndBuildsTheNextLevel()
    {
        Boot();
        // Firebase must be available before driving so the level-start analytics event is logged,
        // and logged exactly once.
        Assert.True(SpinWait.SpinUntil(() => Data.isFirebaseAvailable, 5000));
        ClearLevel();
        Assert.Equal(1, logs.Count(l => l == "Analytics Level_started level=level_1"));
        var success = Find<SuccessUI>();
        Assert.Equal("LEVEL 1\nSUCCESSFUL!", success.LevelSucceededText.text);
        Assert.Equal(1, Save.CurrentLevel);
        Assert.True(success.NextLevelOption.activeSelf && !success.UpgradeTheCarOption.activeSelf);
        Assert.Equal(6, Save.Coins);
        RunUntil(() => Data.celebrationStandHasRisen);
        var stand = Find<CelebrationStandHandler>();
        Assert.Same(stand.transform, Data.currentCar.transform.parent);
        // While the car sits on the stand, 30 frames must add no skid marks.
        int marks = SkidMarks.Instance.marks.Count;
        Frames(30);
        Assert.Equal(marks, SkidMarks.Instance.marks.Count);
        Assert.True(stand.transform.position.y >= 2.5f);

        Click("GameData", "SetTheNextLevel");
        Assert.Equal(GameState.MainMenu, Data.gameState);
        Frames(1);
        // The stand must be destroyed one frame after the next level is set; a destroyed Unity
        // object compares as false.
        Assert.False(stand);
        Assert.Equal("LevelCity_002", GameObject.FindGameObjectWithTag("level").name);
        Assert.Equal(3, Data.currentStages.Length);
    }

    /// <summary>
    /// With saved level 2 the success panel offers a car upgrade; a rewarded video raises the car's
    /// level, stars and effects.
    /// </summary>
    [Fact]
    public void Job06_UpgradeForAVideoRaisesTheCarLevel()
    {
        Boot(() => Save.CurrentLevel = 2);
        ClearLevel();
        var success = Find<SuccessUI>();
        Assert.True(success.UpgradeTheCarOption.activeSelf && !success.NoThanks_nextlevel.activeSelf);
        // The "no thanks" option must stay hidden at first and appear once 121 frames have passed.
        Frames(121);
        Assert.True(success.NoThanks_nextlevel.activeSelf);
        RunUntil(() => Data.celebrationStandHasRisen);

        Click("SuccessUI", "UpgradeCarPressed");
        Assert.Contains("IronSource showRewardedVideo UpgradeCar", logs);
        var car = Data.currentCar.GetComponent<CarController3>();
        // iTween scale tweens reuse the base scale of any scale tween already running and restore
        // it when they end, so after 151 frames the car must be back to its exact starting scale.
        var scale = car.transform.localScale;
        Frames(60);
        Assert.NotEqual(scale, car.transform.localScale);
        Frames(91);
        Assert.Equal(scale, car.transform.localScale);
        Assert.Equal((1, 1), (Data.currentCarUpgradeStatus, Save.GetCarLevel(0)));
        Assert.True(car.upgradeLevels[0].activeSelf && !car.upgradeLevels[1].activeSelf);
        Assert.True(Find<CelebrationStandHandler>().CarUpgradedEffect.activeSelf);
        Assert.Equal("UPGRADE LEVEL 1", success.carUpgradeLevelText.text);
        Frames(1);
        var stars = UnityEngine.Object.FindObjectsOfType<EnableStar>().OrderBy(s => s.thisStarIndex);
        // Stars are sorted by index so the filled pattern reads left to right: only the first of
        // five is filled at upgrade level 1.
        Assert.Equal(new[] { true, false, false, false, false }, stars.Select(s => s.filledStar.activeSelf));
    }

    /// <summary>
    /// On Android, a cone must cost health and fly off, a barrel must set the car burning, and a
    /// deadly wall in a restarted stage must wreck it.
    /// </summary>
    [Fact]
    public void Job07_HazardsHurtTheCarAndADeadlyWallWrecksIt()
    {
        Boot(platform: RuntimePlatform.Android);
        DriveStraight();
        RunUntil(() => Data.gameState == GameState.ReadyToPlay);
        var cone = GameObject.FindGameObjectWithTag("cone");
        StartStraight();
        RunUntil(() => Data.carHealth < 1f);
        // One cone hit takes health from 1 to 0.95, checked to three decimals.
        Assert.Equal(0.95f, Data.carHealth, 3);
        Assert.NotEqual(Vector3.zero, cone.GetComponent<Rigidbody>().velocity);
        Frames(1);
        Assert.True(Find<HealthSlider>().transform.localScale.x > 1f && Sound("carhitcone0").isPlaying);
        var car = Data.currentCar.GetComponent<CarController3>();
        RunUntil(() => car.amIOnFire);
        Frames(1);
        Assert.Null(GameObject.FindGameObjectWithTag("explodingbarrel"));
        Assert.True(car.carFire.activeSelf && Sound("explode").isPlaying);
        Assert.Contains("Taptic Heavy", logs);
        // Burning drains health: ten frames must cost exactly 0.01 more.
        float health = Data.carHealth;
        Frames(10);
        Assert.Equal(health - 0.01f, Data.carHealth, 3);

        Click("GameData", "RestartTheStage");
        Click("GameControlUI", "PressedLeftButton");
        RunUntil(() => Data.gameState == GameState.GameOver);
        // The car is read again from Data after the restart, so the checks use whatever car is
        // current then.
        car = Data.currentCar.GetComponent<CarController3>();
        Assert.Equal(0f, Data.carHealth);
        Assert.True(Sound("crash").isPlaying);
        Assert.True(car.CarBody.Find("Smoke_FX").gameObject.activeSelf);
        // A wrecked car's wheels each carry a Rigidbody, and all tire smoke is gone.
        Assert.All(car.Wheels, w => Assert.NotNull(w.GetComponent<Rigidbody>()));
        Assert.Empty(GameObject.FindGameObjectsWithTag("tiresmoke"));
        var body = car.CarBody.position;
        Frames(30);
        Assert.True(car.CarBody.position.y > body.y);
    }

    /// <summary>
    /// A crash after a cleared stage starts a countdown; a video continues the same stage once, and
    /// a second crash offers only a restart.
    /// </summary>
    [Fact]
    public void Job08_CrashAfterAStageCountsDownAndAVideoContinuesTheStage()
    {
        Boot();
        DriveStraight();
        RunUntil(() => Data.gameState == GameState.ReadyToPlay);
        Click("GameControlUI", "PressedLeftButton");
        RunUntil(() => Data.gameState == GameState.GameOver);
        var crash = Find<CrashUIHandler>();
        Assert.True(crash.ContinueUI.activeSelf && !crash.RestartUI.activeSelf);
        // The countdown shows 5 on the crash frame and 4 after 61 more frames.
        Assert.Equal("5", crash.countdownText.text);
        Frames(61);
        Assert.Equal("4", crash.countdownText.text);
        Click("CrashUIHandler", "ContinueButtonPressed");
        Assert.Contains("IronSource showRewardedVideo ContinueLevel", logs);
        // Continuing keeps stage index 1, refills health to 1 and readies play again, all checked
        // in one tuple.
        Assert.Equal((GameState.ReadyToPlay, 1f, 1), (Data.gameState, Data.carHealth, Data.currentStage));
        Frames(1);
        Assert.Equal(Vector3.zero, Data.currentCar.transform.position);

        Click("GameControlUI", "PressedLeftButton");
        RunUntil(() => Data.gameState == GameState.GameOver);
        // Six times 60 frames runs the second countdown down to 0, and this time the restart panel
        // replaces the continue panel.
        Frames(6 * 60);
        Assert.Equal("0", crash.countdownText.text);
        Assert.True(crash.RestartUI.activeSelf && !crash.ContinueUI.activeSelf);
        Click("GameData", "RestartTheLevel");
        // Restarting the level goes back to stage index 0 with a coin target of 3.
        Assert.Equal((GameState.ReadyToPlay, 0, 3), (Data.gameState, Data.currentStage, Data.currentStageCoinTarget));
    }

    /// <summary>
    /// The garage must shade locked cars, preview any car on the stand, but save only an open car
    /// as the current one.
    /// </summary>
    [Fact]
    public void Job09_GaragePreviewsCarsAndKeepsOnlyAnOpenChoice()
    {
        // Opens cars 1 through 11 so car 3 is open while car 20 stays locked.
        Boot(() => { for (int i = 1; i < 12; i++) Save.SetCarOpen(i); });
        Click("GameData", "SetTheNextLevelAndGoToGarage");
        var garage = Find<GarageUI>();
        Assert.True(Data.previewCarsObject.activeSelf);
        Assert.False(garage.monsterCarsLockedText.activeSelf);
        var lockedButton = UnityEngine.Object.FindObjectsOfType<CarPreviewBtn>().First(b => b.carIndex == 20);
        lockedButton.backgroundColor = Color.white;
        Frames(3);
        // Field reads the private shadow texture by reflection: the locked button's must be
        // half-transparent black, and the open car's must be null.
        Assert.Equal(new Color(0f, 0f, 0f, 0.5f), Field<Texture2D>(lockedButton, "black_shadow").GetPixel(0, 0));
        Assert.Null(Field<Texture2D>(UnityEngine.Object.FindObjectsOfType<CarPreviewBtn>().First(b => b.carIndex == 3), "black_shadow"));
        var lockedCar = Data.GetPreviewCar(20).GetComponentsInChildren<MeshRenderer>().Single();
        Assert.Equal(Color.black, lockedCar.materials[0].GetColor("_Color"));

        // Click turns the 3 into an invariant-culture string before passing it to the game method.
        Click("GarageUI", "SelectCarPreview", 3);
        Assert.Same(garage.carStandingBase.transform, Data.GetPreviewCar(3).transform.parent);
        Assert.Equal(3, Save.CurrentCar);
        // Selecting locked car 20 still puts it on the stand, but the saved current car stays 3.
        Click("GarageUI", "SelectCarPreview", 20);
        Assert.Same(garage.carStandingBase.transform, Data.GetPreviewCar(20).transform.parent);
        Assert.Equal(3, Save.CurrentCar);
        Click("GameData", "ReadyTheGame");
        Assert.False(Data.previewCarsObject.activeSelf);
        Assert.Equal(3, Data.currentCarIndex);
        Assert.Equal(3, Data.currentCar.GetComponent<CarController3>().myCarIndex);
    }

    /// <summary>
    /// With 300 coins, unlocking must spin for a while, then charge the cost and open one random
    /// locked car.
    /// </summary>
    [Fact]
    public void Job10_UnlockingSpinsTheRouletteAndOpensARandomLockedCar()
    {
        Boot(() => Save.Coins = 300);
        Click("GameData", "SetTheNextLevelAndGoToGarage");
        Frames(1);
        Click("GarageUI", "UnlockRandomCar");
        // After 60 frames the roulette has opened nothing yet; 20 frames later 250 is paid (300 -
        // 250 = 50), the next cost is 500 and two cars are open.
        Frames(60);
        Assert.Equal(1, Save.NumberOfCarsOpen);
        Frames(20);
        Assert.Equal((50, 50, 500, 2), (Data.coins, Save.Coins, Save.CurrentCarCost, Save.NumberOfCarsOpen));
        int opened = Data.currentCarIndex;
        // The opened car must have an index from 1 to 8, be saved as open and current, and show
        // its body in the preview.
        Assert.InRange(opened, 1, 8);
        Assert.True(Save.IsCarOpen(opened) && Save.CurrentCar == opened);
        Assert.True(Data.GetPreviewCar(opened).GetComponent<CarController3>().CarBody.gameObject.activeSelf);
    }

    /// <summary>
    /// A rewarded video adds 100 coins; once the video is reported unavailable, asking again must
    /// leave coins unchanged.
    /// </summary>
    [Fact]
    public void Job11_AVideoGivesOneHundredCoinsOnlyWhenReady()
    {
        Boot();
        Click("GameData", "SetTheNextLevelAndGoToGarage");
        Click("GarageUI", "WatchAdForCoins");
        Assert.Equal((100, 100), (Data.coins, Save.Coins));
        IronSource.Agent.SetRewardedVideoAvailable(false);
        Click("GarageUI", "WatchAdForCoins");
        Assert.Equal((100, 100), (Data.coins, Save.Coins));
    }

    /// <summary>
    /// Every saved setting must reach the JSON file, be read back on a fresh start in the same
    /// folder, and return to defaults after ClearData.
    /// </summary>
    [Fact]
    public void Job12_ProgressIsSavedAsJsonAndReadOnTheNextStart()
    {
        // Start without Boot runs no frame, so each setter here must write the file at once for
        // the "Keys" check to pass.
        Start();
        Save.Coins = 120; Save.CurrentLevel = 4; Save.SetCarOpen(5); Save.SetCarLevel(5, 2); Save.CurrentCar = 5;
        Save.CurrentCarCost = 750; Save.SoundOn = false; Save.MusicOn = false; Save.HapticOn = false;
        Save.ShadowsAndroidOn = true; Save.RateMeClicked = true; Save.RateMeAsked = 2; Save.RewardedShownLifetime = 11; Save.GDPRAsked = true;
        Assert.Contains("\"Keys\"", File.ReadAllText(Path.Combine(folder, "data.dat")));

        Start();
        Assert.Equal((120, 4, 5, 2, 750, 11), (Save.Coins, Save.CurrentLevel, Save.CurrentCar, Save.GetCarLevel(5), Save.CurrentCarCost, Save.RewardedShownLifetime));
        Assert.Equal((false, false, false, true, true, 2, true),
            (Save.SoundOn, Save.MusicOn, Save.HapticOn, Save.ShadowsAndroidOn, Save.RateMeClicked, Save.RateMeAsked, Save.GDPRAsked));
        // Two cars are open: one more than the single car open on a clean save.
        Assert.Equal(2, Save.NumberOfCarsOpen);

        Save.ClearData();
        Start();
        // After ClearData a new start must see defaults: no coins, level 0, cost 250, one car open
        // and sound on.
        Assert.Equal((0, 0, 250, 1, true), (Save.Coins, Save.CurrentLevel, Save.CurrentCarCost, Save.NumberOfCarsOpen, Save.SoundOn));
    }

    /// <summary>
    /// On Android, saved shadows and haptics settings must shape quality, sounds and the light
    /// haptic each crate gives.
    /// </summary>
    [Fact]
    public void Job13_AndroidBootAppliesShadowsAndCratesGiveALightHaptic()
    {
        Boot(() => Save.ShadowsAndroidOn = true, RuntimePlatform.Android);
        Assert.Equal((1, 90f), (QualitySettings.GetQualityLevel(), QualitySettings.shadowDistance));
        Assert.True(Taptic.tapticOn);
        Assert.Equal(15, Camera.main.GetComponentsInChildren<AudioSource>().Length);
        Assert.True(Sound("music0").isPlaying);
        DriveStraight();
        // Three light haptics are logged while driving stage one, one per crate broken.
        Assert.Equal(3, logs.Count(l => l == "Taptic Light"));

        // Click can call a property setter by its accessor name, so the save is changed here as
        // from the settings UI.
        Click("LocalDataManager", "set_HapticOn", false);
        Click("LocalDataManager", "set_ShadowsAndroidOn", false);
        // Boot reuses the same data folder, so the settings just turned off are read on this
        // second start.
        Boot(platform: RuntimePlatform.Android);
        Assert.Equal((0, 0f), (QualitySettings.GetQualityLevel(), QualitySettings.shadowDistance));
        logs.Clear();
        DriveStraight();
        Assert.DoesNotContain("Taptic Light", logs);
    }

    /// <summary>
    /// Pausing must reach the ad SDK both in the loading scene and after boot, and the consent flag
    /// must be passed on.
    /// </summary>
    [Fact]
    public void Job14_PauseReachesTheAdSdkFromBothScenesAndConsentIsPassed()
    {
        Start();
        World.Pause(true);
        Assert.Contains("IronSource onApplicationPause True", logs);
        Boot();
        logs.Clear();
        World.Pause(false);
        Assert.Contains("OnApplicationPause: False", logs);
        Assert.Contains("IronSource onApplicationPause False", logs);
        Click("GameData", "SetGDPRAskedToAdComponent", true);
        Assert.Contains("IronSource setConsent True", logs);
    }

    /// <summary>
    /// Level 82 lies past the named levels and must load the first endless prefab, with four
    /// stages, one stage1 object and a coin target of 2.
    /// </summary>
    [Fact]
    public void Job15_LevelsPastTheNamedOnesCycleTheEndlessPrefabsAndVariants()
    {
        Boot(() => Save.CurrentLevel = 82);
        Assert.Equal("LevelEndless_001", GameObject.FindGameObjectWithTag("level").name);
        Assert.Equal(4, Data.currentStages.Length);
        Assert.Single(GameObject.FindGameObjectsWithTag("stage1"));
        Assert.Equal(2, Data.currentStageCoinTarget);
    }

    /// <summary>
    /// Menu props and UI effects must animate: a delayed button slides in, particle systems start
    /// staggered, and the forklift and windmill move.
    /// </summary>
    [Fact]
    public void Job16_PropsAndUiEffectsAnimate()
    {
        Start();
        // Waits only for the main menu state, not for the fade, so the delayed button is caught
        // before it starts moving.
        RunUntil(() => Data != null && Data.gameState == GameState.MainMenu);
        Frames(1);
        var delayed = GameObject.Find("GarageButton").transform;
        Assert.Equal(new Vector3(0f, Screen.height, 0f), delayed.position);
        RunUntil(() => GameObject.Find("FadeScreen") == null);
        var pulse = GameObject.Find("PlayButton").transform;
        var forklift = Find<ForkliftMove>().transform;
        var windmill = Find<Rotate>().transform;
        var fireworks = Find<RotatingParticleEffect>().particleSystems;
        Frames(40);
        var playing = fireworks.Select(f => f.time).OrderBy(t => t).ToArray();
        // The sorted particle times must differ by 0.2 seconds each, checked to one decimal.
        Assert.Equal(0.2f, playing[1] - playing[0], 1);
        Assert.Equal(0.2f, playing[2] - playing[1], 1);
        Assert.NotEqual(Vector3.one, pulse.localScale);
        // iTween adds one component per tween launched, so a single component shows the pulse is
        // not stacking tweens.
        Assert.Single(pulse.gameObject.GetComponents<iTween>());
        Assert.NotEqual(0f, windmill.eulerAngles.y);
        Frames(30);
        Assert.Equal(Vector3.zero, delayed.position);
        // The forklift must hold its z position while turning and move again once the turn to 180
        // degrees is done.
        RunUntil(() => forklift.eulerAngles.y != 0f);
        float turnStart = forklift.localPosition.z;
        RunUntil(() => Mathf.Abs(forklift.eulerAngles.y - 180f) < 0.01f);
        Assert.Equal(turnStart, forklift.localPosition.z);
        Frames(30);
        Assert.True(forklift.localPosition.z < turnStart);
        // Setting the heading to 270 by hand checks that the forklift turns on to reach 90.
        forklift.eulerAngles = new Vector3(0f, 270f, 0f);
        RunUntil(() => Mathf.Abs(forklift.eulerAngles.y - 90f) < 0.01f);
    }

    /// <summary>
    /// In scene 2 the drift car, driven by the "a" key, must hit its speed, turning and drift-angle
    /// limits, recover when released, and chain skid marks.
    /// </summary>
    [Fact]
    public void Job17_DriftCarTurnsAtItsLimitsAndChainsSkidMarks()
    {
        Start(2);
        var car = Find<ControlCarDrift>();
        World.Hold("a");
        Frames(60);
        Assert.True(car.pressingLeft);
        Assert.Equal(12f, car.currentCarSpeed);
        Assert.Equal(220f, car.currentCarTurningSpeed);
        Assert.Equal(-50f, car.currentDriftAngle);
        Assert.NotEqual(0f, car.transform.eulerAngles.y);
        World.Release("a");
        Frames(90);
        Assert.Equal(25f, car.currentCarSpeed);
        Assert.True(Mathf.Abs(car.currentDriftAngle) < 0.5f);
        var marks = GameObject.Find("Skidmarks").GetComponent<SkidMarks>().marks;
        // The first four marks start chains (-1), then marks 4 and 5 link back four places to
        // marks 0 and 1.
        Assert.Equal(new[] { -1, -1, -1, -1, 0, 1 }, marks.Take(6).Select(m => m.lastIndex));
    }
}
