/*
 * Checks the game's weapon menu under the plugin. Menu() builds a fresh handler and steps the game
 * once, and settings are then changed through Game.Set on the same menu object. The tests read the
 * private rarity bag and weapon list by name, then check the labels and the clicked buttons. Every
 * change is expected to show at once, or at the next GetRandomWeaponIndex call.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Entry = WeaponSelectionHandler.SingleWeaponUI;

public class MenuTests
{
    /// <summary>
    /// The labels in menu order. GameWords swaps POISON for SNAKE, so "POISON GUN" becomes "SNAKE
    /// GUN" and "FLYING POISON" becomes "FLYING SNAKE", while "GUNS", "PISTOL", "EXPLOSIVES" and
    /// "RPG" stay as they are.
    /// </summary>
    static readonly string[] Renamed = { "GUNS", "PISTOL", "EXPLOSIVES", "RPG", "POISON", "POISON GUN", "POISON MINIGUN",
        "POISON SHOTGUN", "POISON LAUNCHER", "FLYING POISON", "POISON GRENADE" };
    static readonly string[] GameWords = Renamed.Select(t => t.Replace("POISON", "SNAKE")).ToArray();

    /// <summary>
    /// Any older menu is destroyed so that the lookups by type see only this one; the 0.02 s step
    /// lets the new component start before it is used.
    /// </summary>
    static WeaponSelectionHandler Menu()
    {
        Game.Reset();
        foreach (var old in Object.FindObjectsOfType<WeaponSelectionHandler>()) Object.Destroy(old.gameObject);
        var menu = new GameObject("Menu").AddComponent<WeaponSelectionHandler>();
        Game.Run(0.02f);
        return menu;
    }

    /// <summary>
    /// A weapon's weight is how many times its index appears in the private bag, so a weapon with
    /// 10 entries is drawn five times as often as one with 2.
    /// </summary>
    static int Weight(WeaponSelectionHandler menu, int index) => Game.Field<List<byte>>(menu, "m_WeaponRaritiesArray").Count(b => b == index);
    static (int, int) LauncherAndSeeker(WeaponSelectionHandler menu) => (Weight(menu, 5), Weight(menu, 6));
    static List<Entry> Entries(WeaponSelectionHandler menu) => Game.Field<List<Entry>>(menu, "m_Weapons");
    static string[] Labels(WeaponSelectionHandler menu) => menu.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();
    static GunButtonUI Button(WeaponSelectionHandler menu, string text) =>
        menu.GetComponentsInChildren<GunButtonUI>().Single(b => b.GetComponent<TextMeshProUGUI>().text == text);

    [Fact]
    public void SpawnBag_GivesLauncherAndSeekerTheRpgsWeight_OnlyInLocalPlayWithTheSettingsOn()
    {
        var menu = Menu();
        // With the defaults, indices 0 and 1 hold 10 and 2 entries, and the launcher and seeker
        // (indices 5 and 6) hold 2 each.
        Assert.Equal((10, 2), (Weight(menu, 0), Weight(menu, 1)));
        Assert.Equal((2, 2), LauncherAndSeeker(menu));

        // Turning SameRarityAsRPG off sends only the launcher back to 10 and leaves the seeker at
        // 2, while turning ReplaceSnakeGuns off gives both 10.
        Game.Set("PoisonRocket", "SameRarityAsRPG", false);
        Assert.Equal((10, 2), LauncherAndSeeker(menu));
        Game.Set("PoisonRocket", "SameRarityAsRPG", true);
        Game.Set("General", "ReplaceSnakeGuns", false);
        Assert.Equal((10, 10), LauncherAndSeeker(menu));
        Game.Set("General", "ReplaceSnakeGuns", true);
        Assert.Equal((2, 2), LauncherAndSeeker(menu));

        // Drawing once in network play leaves both weights at 10; the next draw in local play
        // brings back 2 and 2.
        MatchmakingHandler.IsNetworkMatch = true;
        menu.GetRandomWeaponIndex();
        Assert.Equal((10, 10), LauncherAndSeeker(menu));
        MatchmakingHandler.IsNetworkMatch = false;
        menu.GetRandomWeaponIndex();
        Assert.Equal((2, 2), LauncherAndSeeker(menu));

        // Clicking the launcher's renamed button turns it off and removes its entries from the
        // bag, while the seeker keeps 2.
        Button(menu, "POISON LAUNCHER").Click();
        Assert.Equal((0, 2), LauncherAndSeeker(menu));
    }

    [Fact]
    public void Menu_ShowsPoisonForSnake_WhileBothSettingsAreOn_AndTheGamesWordsAtOnceWhenOneGoesOff()
    {
        var menu = Menu();
        Assert.Equal(Renamed, Labels(menu));
        Assert.Contains("FLYING POISON", Entries(menu).Select(e => e.WeaponName));

        // The labels and entry names switch on the live menu as soon as either setting goes off,
        // with no rebuild.
        Game.Set("General", "RenameSnakeToPoison", false);
        Assert.Equal(GameWords, Labels(menu));
        Assert.Contains("FLYING SNAKE", Entries(menu).Select(e => e.WeaponName));
        Game.Set("General", "RenameSnakeToPoison", true);
        Assert.Equal(Renamed, Labels(menu));
        Game.Set("General", "ReplaceSnakeGuns", false);
        Assert.Equal(GameWords, Labels(menu));
    }

    [Fact]
    public void Menu_TogglingARenamedWeaponOrCategory_SwitchesTheGamesOwnEntries()
    {
        var menu = Menu();
        // The entries keep the game's category key "SNAKE" even though their names read POISON, so
        // clicking "POISON GUN" turns off one of them.
        var snakes = Entries(menu).Where(e => e.Category == "SNAKE").ToList();
        Button(menu, "POISON GUN").Click();
        Assert.False(snakes.Single(e => e.WeaponName == "POISON GUN").Active);

        // Toggling by the shown name "POISON" reaches the SNAKE entries. With one entry off, the
        // first toggle turns all of them on and the second turns all of them off.
        menu.ToggleCategoryActive("POISON");
        Assert.All(snakes, e => Assert.True(e.Active));
        menu.ToggleCategoryActive("POISON");
        Assert.All(snakes, e => Assert.False(e.Active));
    }
}
