/*
 * Starts the plugin with Weapon Framework through the chainloader, in a new temp working
 * directory, with console output captured. It then checks the names, category and default tickets
 * the plugin gives the framework's registry, and that these follow the settings as they change. A
 * menu opened afterward keeps the game's own labels and the launcher's weight of 10 in its private
 * bag, even with both settings on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using WeaponFramework;
using Xunit;
using Object = UnityEngine.Object;

// A launch with Weapon Framework: a process of its own, as the plugin's patches and settings are static.
public class FrameworkTests
{
    /// <summary>
    /// The registry ids are listed in the same order as the expected names below.
    /// </summary>
    static readonly string[] Ids = { "vanilla.snakegun", "vanilla.snakeshotgun", "vanilla.snakegrenade", "vanilla.snakelauncher", "vanilla.snakeminigun", "vanilla.flyingsnake" };

    [Fact]
    public void WithWeaponFramework_TheRegistryCarriesNamesCategoryAndTickets_AndTheGamesMenuIsLeftAlone()
    {
        // The config is written into the temp folder, and the console is redirected so that the
        // load message can be read back.
        Environment.CurrentDirectory = Directory.CreateTempSubdirectory("poisonguns").FullName;
        var log = new StringWriter();
        Console.SetOut(log);
        Chainloader.Start(typeof(PoisonGuns.Plugin).Assembly, typeof(WeaponRegistry).Assembly);
        Engine.Step(0.02f);
        var config = Chainloader.PluginInfos["stickfight.poisonguns"].Instance.Config;
        // Fails if the bool entry is missing. The assertions read the registry right after the
        // set, so a new Value must apply at once.
        void Set(string section, string key, bool value)
        {
            Assert.True(config.TryGetEntry<bool>(section, key, out var entry));
            entry.Value = value;
        }

        Assert.Contains("PoisonGuns 1.1.2 loaded (with Weapon Framework).", log.ToString());
        Assert.Equal(new[] { "POISON GUN", "POISON SHOTGUN", "POISON GRENADE", "POISON LAUNCHER", "POISON MINIGUN", "FLYING POISON" },
            Ids.Select(id => WeaponRegistry.Get(id).Name));
        Assert.Equal("POISON", WeaponRegistry.GetCategoryName("snake"));
        // With both settings on, the launcher and seeker default to 2 tickets each.
        Assert.Equal((2, 2), (WeaponRegistry.Get("vanilla.snakelauncher").DefaultTickets, WeaponRegistry.Get("vanilla.flyingsnake").DefaultTickets));

        Set("General", "RenameSnakeToPoison", false);
        Assert.Equal(new[] { "SNAKE GUN", "SNAKE SHOTGUN", "SNAKE GRENADE", "SNAKE LAUNCHER", "SNAKE MINIGUN", "FLYING SNAKE" },
            Ids.Select(id => WeaponRegistry.Get(id).Name));
        Assert.Equal("SNAKE", WeaponRegistry.GetCategoryName("snake"));
        // Turning SameRarityAsRPG off puts the launcher back to 10 while the seeker stays at 2.
        Set("PoisonRocket", "SameRarityAsRPG", false);
        Assert.Equal((10, 2), (WeaponRegistry.Get("vanilla.snakelauncher").DefaultTickets, WeaponRegistry.Get("vanilla.flyingsnake").DefaultTickets));

        Set("PoisonRocket", "SameRarityAsRPG", true);
        Set("General", "RenameSnakeToPoison", true);
        var menu = new GameObject("Menu").AddComponent<WeaponSelectionHandler>();
        Engine.Step(0.02f);
        Assert.Contains("SNAKE GUN", menu.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
        menu.GetRandomWeaponIndex();
        // The bag is private, so reflection reads it; index 5 is the launcher.
        var bag = (List<byte>)typeof(WeaponSelectionHandler).GetField("m_WeaponRaritiesArray", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
        Assert.Equal(10, bag.Count(b => b == 5)); // the launcher's own weight
    }
}
