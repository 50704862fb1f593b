using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine world is shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the player's scenes in a fresh world with an empty data folder, and fails if a
// script threw.
public abstract class GameTest : IDisposable
{
    protected readonly List<string> logs = new List<string>();
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "drift-tests-" + Guid.NewGuid().ToString("N"));

    protected static GameData Data => GameData.data;
    protected static LocalDataManager Save => LocalDataManager.Instance;

    // prepare runs after the world is fresh and before the first frame, e.g. to seed the save.
    protected void Start(int scene = 0, RuntimePlatform platform = RuntimePlatform.LinuxPlayer, Action prepare = null)
    {
        World.log = logs.Add;
        Player.Start(scene, platform, folder);
        prepare?.Invoke();
    }

    // From the loading scene to the main menu, the loading cover gone.
    protected void Boot(Action prepare = null, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
    {
        Start(0, platform, prepare);
        RunUntil(() => Data != null && Data.gameState == GameState.MainMenu && GameObject.Find("FadeScreen") == null);
    }

    protected static void Frames(int count) => World.Frames(count);

    protected static void RunUntil(Func<bool> done, int limit = 3000)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < limit, "timed out");
            World.Frame();
        }
    }

    protected static object Click(string type, string method, params object[] args) =>
        Player.Click(type, method, args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture)).ToArray());

    protected static T Find<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First();

    protected static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    protected static AudioSource Sound(string clip) =>
        Camera.main.GetComponentsInChildren<AudioSource>().First(s => s.clip.name == clip);

    // Readies the loaded stage and taps the left button: the car sets off straight ahead.
    protected static void StartStraight()
    {
        Click("GameData", "ReadyTheGame");
        Click("GameControlUI", "PressedLeftButton");
        Frames(1);
        Click("GameControlUI", "ReleasedLeftButton");
    }

    // Drives straight until the state changes.
    protected static void DriveStraight()
    {
        StartStraight();
        RunUntil(() => Data.gameState != GameState.Playing);
    }

    // Drives every stage of the loaded level until it succeeds.
    protected static void ClearLevel()
    {
        DriveStraight();
        while (Data.gameState == GameState.StageSuccess)
        {
            RunUntil(() => Data.gameState == GameState.ReadyToPlay);
            DriveStraight();
        }
        Assert.Equal(GameState.Success, Data.gameState);
    }

    public void Dispose()
    {
        var thrown = World.exceptions.ToList();
        World.Reset(folder);
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Assert.Empty(thrown);
    }
}
