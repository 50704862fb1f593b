/*
 * Checks the game's rules for car prices, random car unlocks, save loading, ad pacing,
 * rewarded-video analytics, hazards, level loading, and the crash, success and sound screens. Each
 * case sets up the game through GameTest's helpers, then changes state by direct calls, by
 * clicking methods by name or by advancing frames. It then asserts on the save, the game data, UI
 * objects and the captured log lines. Order matters in several cases: log counts are taken before
 * a call, and frames are run so that timers and delayed UI cross their thresholds.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The rules, branches and error paths that the jobs rest on, related cases grouped.
public class RuleTests : GameTest
{
    [Fact]
    public void CarPricesRiseBy250UpTo1000AndTooFewCoinsChangeNothing()
    {
        // The 3500 coins pay for exactly five purchases at the prices before each one,
        // 250+500+750+1000+1000, so the sixth car opens and the coins reach zero.
        Boot(() => Save.Coins = 3500);
        // Each element is the price quoted after a purchase, so the array shows the step of 250
        // and the cap at 1000.
        var costs = Enumerable.Range(0, 5).Select(_ => { Data.PurchaseCar(); return Save.CurrentCarCost; }).ToArray();
        Assert.Equal(new[] { 500, 750, 1000, 1000, 1000 }, costs);
        Assert.Equal((0, 0, 6), (Data.coins, Save.Coins, Save.NumberOfCarsOpen));
        // With zero coins the purchase returns 0 and leaves the coins, open-car count and price as
        // they were.
        Assert.Equal(0, Data.PurchaseCar());
        Assert.Equal((0, 6, 1000), (Data.coins, Save.NumberOfCarsOpen, Save.CurrentCarCost));

        // The garage's random unlock is reached through the UI with no coins, and after 90 frames
        // the count is still 6, so that path changes nothing either.
        Click("GameData", "SetTheNextLevelAndGoToGarage");
        Click("GarageUI", "UnlockRandomCar");
        Frames(90);
        Assert.Equal(6, Save.NumberOfCarsOpen);
    }

    [Fact]
    public void RandomLockedCarComesFromNineThenTwelveThenAllCars()
    {
        Start();
        // Cars 1 and 2 are opened here; car 0 counts as open from the start, since a fresh save
        // reports one open car.
        for (int i = 1; i < 3; i++) Save.SetCarOpen(i);
        // While some of the first nine cars are locked, every pick lands in 3..8.
        Assert.All(Enumerable.Range(0, 40).Select(_ => Save.GetRandomLockedCarIndex()), i => Assert.InRange(i, 3, 8));
        Save.SetCarOpen(3);
        // Sixty draws are taken so that the assertion below can see at least one index from the
        // widened range 9..11.
        var picks = Enumerable.Range(0, 60).Select(_ => Save.GetRandomLockedCarIndex()).ToList();
        Assert.All(picks, i => Assert.InRange(i, 4, 11));
        Assert.Contains(picks, i => i >= 9);
        // Opening 4..10 leaves 11 as the only locked car among the first twelve, so the pick is
        // fixed.
        for (int i = 4; i < 11; i++) Save.SetCarOpen(i);
        Assert.Equal(11, Save.GetRandomLockedCarIndex());
        Save.SetCarOpen(11);
        // Once the first twelve are open, picks come from 12..23, the rest of the 24 cars.
        Assert.All(Enumerable.Range(0, 40).Select(_ => Save.GetRandomLockedCarIndex()), i => Assert.InRange(i, 12, 23));
        for (int i = 12; i < 24; i++) Save.SetCarOpen(i);
        Assert.False(Save.AreThereCarLeftToOpen);
        // With every car open the call returns 0 and writes an error line to the log instead of
        // throwing.
        Assert.Equal(0, Save.GetRandomLockedCarIndex());
        Assert.Contains("Error: No locked cars left", logs);
    }

    [Fact]
    public void ShortSavedCarListIsPaddedAndAnUnreadableSaveGivesDefaults()
    {
        Directory.CreateDirectory(folder);
        // The saved list holds three car levels and the coins are stored as the string "7"; the
        // save is written before Start so that the game loads it.
        File.WriteAllText(Path.Combine(folder, "data.dat"), "{\"Keys\":[\"cars\",\"coins\"],\"Values\":[\"{\\\"array\\\":[0,2,-1]}\",\"7\"]}");
        Start();
        // Index 20 lies past the three saved entries and reads as -1, the locked value. Entries 0
        // and 2 count as open, giving 2 open cars.
        Assert.Equal((2, -1, 2, 7), (Save.GetCarLevel(1), Save.GetCarLevel(20), Save.NumberOfCarsOpen, Save.Coins));

        File.WriteAllText(Path.Combine(folder, "data.dat"), "not a save file");
        Start();
        // The unreadable file gives the same values as a new save: no coins, level 0, a 250 price
        // and only car 0 open.
        Assert.Equal((0, 0, 250, 1, -1), (Save.Coins, Save.CurrentLevel, Save.CurrentCarCost, Save.NumberOfCarsOpen, Save.GetCarLevel(1)));
        Assert.True(Save.SoundOn && Save.MusicOn && Save.HapticOn && !Save.ShadowsAndroidOn);
    }

    [Fact]
    public void InterstitialsStartOnTheSecondLevelThenWait120Seconds()
    {
        Boot();
        int Shown() => logs.Count(l => l == "IronSource showInterstitial");
        // Level 0, the first level, shows no interstitial.
        Data.ShowInterstitialAd();
        Assert.Equal(0, Shown());
        Data.currentLevel = 1;
        // Loads are counted first so that the next assertion can prove that showing an
        // interstitial also requests the next one.
        int loads = logs.Count(l => l == "IronSource loadInterstitial");
        Data.ShowInterstitialAd();
        Assert.Equal(1, Shown());
        Assert.Equal(loads + 1, logs.Count(l => l == "IronSource loadInterstitial"));
        // Sixty frames later the 120-second wait still blocks a second show.
        Frames(60);
        Data.ShowInterstitialAd();
        Assert.Equal(1, Shown());
        // Setting the timer just under 120 keeps the call blocked; the seven frames after it carry
        // the timer past the threshold.
        Data.AdShownTimer = 119.9f;
        Data.ShowInterstitialAd();
        Assert.Equal(1, Shown());
        Frames(7);
        Data.ShowInterstitialAd();
        Assert.Equal(2, Shown());
    }

    [Fact]
    public void RewardedVideosLogLifetimeAndSessionMilestonesAndMapPlacements()
    {
        Boot(() => Save.RewardedShownLifetime = 9);
        // The analytics lines below are checked only after Firebase reports ready, with a wait of
        // up to five seconds.
        Assert.True(SpinWait.SpinUntil(() => Data.isFirebaseAvailable, 5000));
        // With 9 stored, this view makes the lifetime count 10, which is logged as a milestone,
        // and the placement is logged under the name CoinReward.
        Data.ShowRewardedVideoAd(RewardedPlacement.RewardedCoins);
        Assert.Contains("Analytics Rewarded_lifetime_10", logs);
        Assert.Contains("Analytics Rewarded_video placements=CoinReward", logs);
        // Four more views make five in this session, which logs the session milestone; the five
        // coin rewards add up to 500 coins.
        for (int i = 0; i < 4; i++) Data.ShowRewardedVideoAd(RewardedPlacement.RewardedCoins);
        Assert.Contains("Analytics Rewarded_started_5", logs);
        Assert.Equal(500, Data.coins);

        Save.RewardedShownLifetime = 99;
        // The void placement is shown as NONE and grants no coins, while still counting toward the
        // lifetime milestone 100.
        Data.ShowRewardedVideoAd(RewardedPlacement.RewardedVoid);
        Assert.Contains("Analytics Rewarded_lifetime_100", logs);
        Assert.Contains("IronSource showRewardedVideo NONE", logs);
        Assert.Equal(500, Data.coins);
        Save.RewardedShownLifetime = 149;
        Data.ShowRewardedVideoAd(RewardedPlacement.RewardedCoins);
        // A lifetime count of 150 is not a milestone, so nothing is logged for it.
        Assert.DoesNotContain(logs, l => l.StartsWith("Analytics Rewarded_lifetime_150"));
    }

    [Fact]
    public void AnUpgradeRewardIsGrantedOnceInEitherCallbackOrder()
    {
        Boot();
        // Closed fires both before and after the reward callback, yet the car's level rises by
        // exactly one.
        IronSourceEvents.onRewardedVideoAdClosedEvent();
        IronSourceEvents.onRewardedVideoAdRewardedEvent(new IronSourcePlacement("UpgradeCar"));
        IronSourceEvents.onRewardedVideoAdClosedEvent();
        Frames(160);
        Assert.Equal((1, 1), (Data.currentCarUpgradeStatus, Save.GetCarLevel(0)));
    }

    [Fact]
    public void ConesTakeHealthFireDrainsWhilePlayingAndWonStagesIgnoreHazards()
    {
        Boot();
        Click("GameData", "ReadyTheGame");
        var car = Data.currentCar.GetComponent<CarController3>();
        car.CollideWithTag("cone", null);
        car.CollideWithTag("explodingbarrel", null);
        Frames(10);
        // The cone takes 0.05. The barrel sets the car on fire, but before the game starts the
        // fire drains nothing.
        Assert.Equal(0.95f, Data.carHealth, 4);
        Assert.True(car.amIOnFire && car.carFire.activeSelf);
        Data.StartTheGame();
        Frames(10);
        // Ten frames of play with the car on fire drain 0.01.
        Assert.Equal(0.94f, Data.carHealth, 4);

        Data.ChangeGameState(GameState.StageSuccess);
        car.CollideWithTag("cone", null);
        car.CollideWithTag("deadly", null);
        // After a stage is won, neither a cone nor a deadly hit changes health.
        Assert.Equal(0.94f, Data.carHealth, 4);

        Data.StartTheGame();
        Data.carHealth = 0.04f;
        car.CollideWithTag("cone", null);
        // A cone taking 0.05 from 0.04 stops at 0 rather than going negative, and it ends the
        // game.
        Assert.Equal((0f, GameState.GameOver), (Data.carHealth, Data.gameState));
    }

    [Fact]
    public void LeavingPlayClearsAHeldTurn()
    {
        Boot();
        Click("GameData", "ReadyTheGame");
        Click("GameControlUI", "PressedLeftButton");
        Data.ChangeGameState(GameState.MainMenu);
        Assert.False(Data.isPressingLeft || Data.isPressingRight);
    }

    [Fact]
    public void StagesAreCountedAndCoinTargetsSetPerLevelKind()
    {
        Boot(() => Save.CurrentLevel = 5);
        // Saved level 5 loads the city level with two stages.
        Assert.Equal(("LevelCity_001", 5, 2), (GameObject.FindGameObjectWithTag("level").name, Data.currentLevel, Data.currentStages.Length));

        Data.mVideoRecordingMode = true;
        Data.currentLevel = 1;
        // In video recording mode, restarting level 1 loads the second endless level one frame
        // later.
        Click("GameData", "RestartTheLevel");
        Frames(1);
        Assert.Equal("LevelEndless_002", GameObject.FindGameObjectWithTag("level").name);

        // With the only coin-bearing stage switched off, the target falls to 0, and a zero target
        // counts as complete.
        Data.currentStages[0].SetActive(false);
        Data.SetCoinTargets();
        Assert.Equal(0, Data.currentStageCoinTarget);
        Assert.True(Data.IsLoadedStageComplete());
    }

    [Fact]
    public void CrashOnTheFirstStageOrWithoutAVideoOffersOnlyARestart()
    {
        Boot();
        Click("GameData", "ReadyTheGame");
        Click("GameControlUI", "PressedLeftButton");
        // Holding left steers the car into a crash; on the first stage only a restart is offered.
        RunUntil(() => Data.gameState == GameState.GameOver);
        var crash = Find<CrashUIHandler>();
        Assert.True(crash.RestartUI.activeSelf && !crash.ContinueUI.activeSelf);

        Click("GameData", "RestartTheStage");
        // A stage restart returns to the ready state with full health.
        Assert.Equal((GameState.ReadyToPlay, 1f), (Data.gameState, Data.carHealth));
        DriveStraight();
        // Driving straight clears the stage and the game returns to ready for the next one, so the
        // second crash is no longer on the first stage.
        RunUntil(() => Data.gameState == GameState.ReadyToPlay);
        IronSource.Agent.SetRewardedVideoAvailable(false);
        Click("GameControlUI", "PressedLeftButton");
        RunUntil(() => Data.gameState == GameState.GameOver);
        Assert.True(crash.RestartUI.activeSelf && !crash.ContinueUI.activeSelf);
        // With the continue option hidden, pressing continue leaves the game over.
        Click("CrashUIHandler", "ContinueButtonPressed");
        Assert.Equal(GameState.GameOver, Data.gameState);
    }

    [Fact]
    public void LevelSuccessOffersFollowLevelUpgradeAndVideoAndRateMeAsksByItsRules()
    {
        Boot();
        var success = Data.uiHandler.GetSuccessUIScript();
        // Passing through the main menu each time makes the success screen rebuild its options on
        // every call.
        void ShowSuccess() { Data.ChangeGameState(GameState.MainMenu); Data.ChangeGameState(GameState.Success); }

        Data.currentLevel = 1;
        ShowSuccess();
        Assert.True(success.NextLevelOption.activeSelf && !success.UpgradeTheCarOption.activeSelf);
        Data.currentLevel = 2;
        Data.currentCarUpgradeStatus = 5;
        ShowSuccess();
        // At upgrade status 5 the upgrade offer is replaced by the new-car offer.
        Assert.True(success.GetNewCarOption.activeSelf && !success.UpgradeTheCarOption.activeSelf);
        Data.currentCarUpgradeStatus = 0;
        ShowSuccess();
        IronSource.Agent.SetRewardedVideoAvailable(false);
        Click("SuccessUI", "UpgradeCarPressed");
        IronSource.Agent.SetRewardedVideoAvailable(true);
        ShowSuccess();
        // After 121 frames the upgrade offer and its no-thanks button are both visible, because a
        // video is available.
        Frames(121);
        Assert.True(success.UpgradeTheCarOption.activeSelf && success.NoThanks_nextlevel.activeSelf);
        IronSource.Agent.SetRewardedVideoAvailable(false);
        ShowSuccess();
        Assert.True(success.NextLevelOption.activeSelf);
        Assert.False(success.rateMeDialog.activeSelf);

        Data.currentLevel = 4;
        ShowSuccess();
        // Level 4 is the first to ask for a rating.
        Assert.True(success.rateMeDialog.activeSelf);
        Click("SuccessUI", "RateMeNo");
        Assert.False(success.rateMeDialog.activeSelf);
        // Twenty more successes after a refusal stay silent, and the twenty-first asks again, the
        // second time in all.
        for (int i = 0; i < 20; i++) ShowSuccess();
        Assert.False(success.rateMeDialog.activeSelf);
        ShowSuccess();
        Assert.True(success.rateMeDialog.activeSelf);
        Assert.Equal(2, Save.RateMeAsked);
        Click("SuccessUI", "RateMeYes");
        Assert.True(Save.RateMeClicked);
        // After the player agrees to rate, no later success asks again.
        for (int i = 0; i < 22; i++) ShowSuccess();
        Assert.False(success.rateMeDialog.activeSelf);
    }

    [Fact]
    public void SoundsFollowTheirSettingsAndLayers()
    {
        Boot();
        var sound = Data.SoundController;
        sound.PlayCrashSound();
        Frames(30);
        sound.PlayCrashSound();
        // Two crash sounds within 30 frames still end 31 frames after the second one.
        Frames(31);
        Assert.False(Sound("crash").isPlaying);
        sound.PlaySkidSound();
        Frames(120);
        Assert.True(Sound("skid").isPlaying);

        sound.PlayEngineSound();
        // The engine layers exclude each other: starting one stops the others.
        sound.PlayEngineLowGasSound();
        Assert.True(Sound("enginelowgas0").isPlaying && !Sound("engine0").isPlaying);
        sound.PlayEngineIdleSound();
        Assert.True(Sound("engineidle0").isPlaying && !Sound("enginelowgas0").isPlaying);
        sound.PlayEngineSound();
        Assert.True(Sound("engine0").isPlaying && !Sound("engineidle0").isPlaying && !Sound("enginelowgas0").isPlaying);
        sound.PlayCarhitSound();
        // Each car-hit sound takes the next slot, so two hits fill slots 0 and 1.
        sound.PlayCarhitSound();
        Assert.True(Sound("carhit0").isPlaying && Sound("carhit1").isPlaying && !Sound("carhit2").isPlaying);
        // An idle slot past the other layers' clips still plays: each layer is checked by its own count.
        var layers = new GameObject("layers").AddComponent<SoundController>();
        layers.engineIdleSFX = new[] { new AudioClip("idleA", 1f), new AudioClip("idleB", 1f) };
        layers.engineSFX = new[] { new AudioClip("engineA", 1f) };
        layers.engineLowGasSFX = new[] { new AudioClip("lowgasA", 1f) };
        Frames(1);
        // Slot 1 exists only in the idle clips, and it plays.
        layers.PlayEngineIdleSound(1);
        Assert.True(Sound("idleB").isPlaying);

        // The setting is turned off through its property setter, and later effects stay silent.
        Click("LocalDataManager", "set_SoundOn", false);
        sound.PlayBoxShatterSound();
        Assert.False(Sound("boxshatter").isPlaying);
        sound.StopMusic();
        Click("LocalDataManager", "set_MusicOn", false);
        sound.PlayMusic();
        // With music off, neither the level music nor the win music plays.
        sound.PlayWinMusic();
        Assert.False(Sound("music0").isPlaying || Sound("music1").isPlaying);
        Click("LocalDataManager", "set_MusicOn", true);
        // Turning music back on lets the win music play on its own slot, music1.
        sound.PlayWinMusic();
        Assert.True(Sound("music1").isPlaying);
    }
}
