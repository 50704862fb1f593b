// The start: does the engine's part for the game's scripts, through the stand-in in stubs/. It
// builds the scenes (Scenes.cs), runs the frames and takes typed commands on standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Player
{
    /// <summary>
    /// Last game state that Report printed. It starts null, so the first state seen after GameData
    /// exists is printed once, and later only changes are printed.
    /// </summary>
    static GameState? reported;

    // A fresh world started at the scene, on the platform, with its data folder.
    public static void Start(int scene, RuntimePlatform platform, string dataFolder)
    {
        World.Reset(dataFolder);
        // Taptic and IronSource live in static fields that outlive a world. Turning haptics off
        // and making a new agent, whose rewarded videos start available again, keeps one start
        // from carrying state into the next.
        Taptic.tapticOn = false;
        IronSource.Agent = new IronSource();
        Application.platform = platform;
        // Scenes must be registered before the load. The scene number has to be one of those
        // Scenes.Register gives (0, 1 or 2).
        Scenes.Register();
        World.LoadScene(scene);
    }

    // What a UI button does: calls a public method, a property setter included, on the first
    // active component of the type.
    public static object Click(string typeName, string methodName, params string[] args)
    {
        // Matches on the runtime type's simple name only, so the namespace is ignored and the
        // first match wins. With no match, the ArgumentException's message is what Main prints.
        var target = UnityEngine.Object.FindObjectsOfType<Component>().FirstOrDefault(c => c.GetType().Name == typeName)
            ?? throw new ArgumentException("no active " + typeName);
        // The method is picked by name and argument count alone. A setter is reached through its
        // public accessor name, as in "click Type.set_Name value". Overloads with the same count
        // leave the choice to the order GetMethods returns.
        var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
            ?? throw new ArgumentException(typeName + " has no public " + methodName + " taking " + args.Length + " arguments");
        // Enum arguments are parsed by member name, ignoring case. Others go through
        // Convert.ChangeType with the invariant culture, so "1.5" reads as one and a half on any
        // machine. A type that cannot convert throws, and Main reports it.
        var values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum
            ? Enum.Parse(p.ParameterType, args[i], true)
            : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        // Unwrapping the invocation exception makes Main print the game's own message rather than
        // the reflection wrapper's.
        try { return method.Invoke(target, values); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    public static string State()
    {
        var data = GameData.data;
        var drift = UnityEngine.Object.FindObjectsOfType<ControlCarDrift>().FirstOrDefault();
        // When any ControlCarDrift exists, as in scene 2, only the drift car is described. This
        // line reads SkidMarks.Instance, which that scene's Skidmarks object provides.
        if (drift != null)
            return $"scene {World.scene}, frame {World.frameCount}, drift car speed {drift.currentCarSpeed:F2}, turning {drift.currentCarTurningSpeed:F1}, " +
                $"drift angle {drift.currentDriftAngle:F1}, position {drift.transform.position}, skid marks {SkidMarks.Instance.marks.Count}";
        if (data == null) return $"scene {World.scene}, frame {World.frameCount}, no GameData yet";
        // A GameData without stages yet reports "of 0" instead of failing.
        int stages = data.currentStages?.Length ?? 0;
        string position = data.currentCar != null ? data.currentCar.transform.position.ToString() : "none";
        // Level and stage are shown counted from one, so currentLevel 0 prints "level 1".
        return $"scene {World.scene}, frame {World.frameCount}, state {data.gameState}, level {data.currentLevel + 1}, " +
            $"stage {data.currentStage + 1} of {stages}, coins {data.coins}, crates {data.collectedCoinsInStage} of {data.currentStageCoinTarget}, " +
            $"health {data.carHealth:F2}, car {data.currentCarIndex} upgrade {data.currentCarUpgradeStatus}, car position {position}";
    }

    static void Report()
    {
        if (GameData.data == null || GameData.data.gameState == reported) return;
        reported = GameData.data.gameState;
        Console.WriteLine($"[frame {World.frameCount}] game state {reported}");
    }

    public static int Main(string[] args)
    {
        // Bad arguments throw here, before the command loop and outside its error handling, so the
        // program stops. Missing arguments give scene 0 on LinuxPlayer; the platform name is
        // matched ignoring case.
        int scene = args.Length > 0 ? int.Parse(args[0]) : 0;
        var platform = args.Length > 1 ? Enum.Parse<RuntimePlatform>(args[1], true) : RuntimePlatform.LinuxPlayer;
        Start(scene, platform, Path.Combine(Directory.GetCurrentDirectory(), "save"));
        Console.WriteLine($"Started scene {scene} on {platform}. Commands: frames N, hold a|d, release a|d, click Type.Method [args], state, pause true|false, quit");
        string line;
        // The end of standard input ends the loop with the same exit code as quit.
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces are dropped, so "frames    5" is the same as "frames 5".
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try
            {
                switch (words[0])
                {
                    case "quit": return 0;
                    case "frames":
                        // "frames" alone steps one frame, and zero or a negative count steps none.
                        // Reporting after each frame prints a state change with the frame it
                        // happened in.
                        for (int i = words.Length > 1 ? int.Parse(words[1]) : 1; i > 0; i--) { World.Frame(); Report(); }
                        break;
                    // A missing key argument throws an index error, which the catch below prints
                    // as an error line.
                    case "hold": World.Hold(words[1]); break;
                    case "release": World.Release(words[1]); break;
                    case "state": Console.WriteLine(State()); break;
                    case "pause": World.Pause(bool.Parse(words[1])); break;
                    case "click":
                        // Words after the first split on dots; "click GarageUI" with no dot fails
                        // with an index error. Later words become the method's arguments.
                        var name = words[1].Split('.');
                        var result = Click(name[0], name[1], words.Skip(2).ToArray());
                        // Void methods and setters return null, so they print nothing.
                        if (result != null) Console.WriteLine("-> " + result);
                        Report();
                        break;
                    default: Console.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e)
            {
                // An error only ends the current command. Whatever the command changed before it
                // threw stays changed.
                Console.WriteLine("error: " + e.Message);
            }
        }
        return 0;
    }
}
