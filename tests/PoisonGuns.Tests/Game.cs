using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One game launch for the whole run, as the plugin's patches and settings are static: the game folder
// holds a settings file with one edited value and one unreadable colour, then BepInEx loads the plugin.
static class Game
{
    public static readonly StringWriter Log = new StringWriter();
    public static readonly string LoadLog, LoadConfig;
    public static readonly Color Green = new Color(0.33f, 1f, 0.2f, 1f);
    static readonly ConfigFile s_Config;

    static Game()
    {
        // A fresh temporary folder per run, so the settings file written below is the only one
        // BepInEx finds under its relative config path.
        Environment.CurrentDirectory = Directory.CreateTempSubdirectory("poisonguns").FullName;
        var path = Path.Combine("BepInEx", "config", "stickfight.poisonguns.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // One edited value (Speed) and one colour that cannot be parsed; LoadTests expects both
        // kept in the file and a warning for the colour.
        File.WriteAllText(path, "[General]\nColor = green-ish\n\n[PoisonBullet]\nSpeed = 20\n");
        // Redirected before the load so LoadLog holds the plugin's load messages. Log keeps
        // collecting for the whole run, which SwapTests relies on when it counts messages.
        Console.SetOut(Log);
        Chainloader.Start(typeof(PoisonGuns.Plugin).Assembly);
        LoadLog = Log.ToString();
        LoadConfig = File.ReadAllText(path);
        s_Config = Chainloader.PluginInfos["stickfight.poisonguns"].Instance.Config;
    }

    // As a configuration manager sets a setting.
    public static void Set<T>(string section, string key, T value)
    {
        // Fails the test when the section, key or type T does not match a bound setting.
        Assert.True(s_Config.TryGetEntry<T>(section, key, out var entry));
        entry.Value = value;
    }

    // Local play with the settings the tests change back at their defaults, and nothing left in play.
    public static void Reset()
    {
        MatchmakingHandler.IsNetworkMatch = false;
        Set("General", "ReplaceSnakeGuns", true);
        Set("General", "RenameSnakeToPoison", true);
        Set("PoisonRocket", "SameRarityAsRPG", true);
        Set("PoisonEffect", "SelfDamage", true);
        foreach (var t in Object.FindObjectsOfType<Transform>())
            if (t.parent == null && t.name.EndsWith("(Clone)")) Object.Destroy(t.gameObject);
        // So fighters spawned by earlier tests are not counted as alive.
        GameManager.Instance.playersAlive.Clear();
    }

    // Two fighters facing each other on the level's plane, the target ahead, after their first frame.
    public static (Controller shooter, Controller target) Fight(float distance = 5f, float targetHeight = 0f)
    {
        Reset();
        var shooter = GameManager.Instance.SpawnPlayer(Vector3.zero, Quaternion.identity);
        var target = GameManager.Instance.SpawnPlayer(new Vector3(0f, targetHeight, distance), Quaternion.Euler(0f, 180f, 0f));
        // One frame, so the fighters' Start has run before a test fires.
        Run(0.02f);
        return (shooter, target);
    }

    public static Weapon Gun(Controller fighter, string name) => fighter.GetComponentsInChildren<Weapon>(true).Single(w => w.name.EndsWith(" " + name));
    public static GameObject Fire(Controller fighter, string name) => Gun(fighter, name).ActuallyShoot();
    public static float Health(Controller fighter) => fighter.GetComponent<HealthHandler>().health;
    /// <summary>
    /// Rounds to whole 0.02 s steps: 0.3 s gives 15 steps. 0.01 s gives 0 steps, because Math.Round
    /// rounds 0.5 to even.
    /// </summary>
    public static void Run(float seconds) => Engine.Step(0.02f, (int)Math.Round(seconds / 0.02f));

    // The game's own private state, read as the host would show it.
    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
}
