using System;
using System.Collections.Generic;
using WeaponFramework;

namespace PoisonGuns
{
    /// <summary>
    /// Talks to Weapon Framework through its event interface: the renames and ticket counts PoisonGuns
    /// forced on the weapon menu used to apply themselves, and now reach the menu's actual source.
    /// </summary>
    internal static class FrameworkBridge
    {
        /// <summary>
        /// Each row holds a weapon id, the game's own label and the label used while renaming is
        /// on. The middle column is what gets written back when renaming is off.
        /// </summary>
        private static readonly string[,] names =
        {
            { "vanilla.snakegun", "SNAKE GUN", "POISON GUN" },
            { "vanilla.snakeshotgun", "SNAKE SHOTGUN", "POISON SHOTGUN" },
            { "vanilla.snakegrenade", "SNAKE GRENADE", "POISON GRENADE" },
            { "vanilla.snakelauncher", "SNAKE LAUNCHER", "POISON LAUNCHER" },
            { "vanilla.snakeminigun", "SNAKE MINIGUN", "POISON MINIGUN" },
            { "vanilla.flyingsnake", "FLYING SNAKE", "FLYING POISON" }
        };

        /// <summary>
        /// Holds each weapon's ticket count from the first time it was touched, keyed by id. It is
        /// never overwritten, so a count copied from RPG never becomes the one restored later.
        /// </summary>
        private static readonly Dictionary<string, int> gameTickets = new Dictionary<string, int>();

        public static void Start()
        {
            // Names and tickets live on the weapon, so a build with the framework has nothing of its own
            // to rename once the loader reports WeaponRegistry.Ready.
            WeaponRegistry.Ready += Apply;
            // Any of the four settings changing reruns the whole of Apply, which sets every name
            // and ticket count from the current values.
            EventHandler apply = (_, __) => Apply();
            Plugin.ReplaceSnakeGuns.SettingChanged += apply;
            Plugin.RenameSnakeToPoison.SettingChanged += apply;
            Plugin.LauncherMatchesRpgRarity.SettingChanged += apply;
            Plugin.SeekerMatchesRpgRarity.SettingChanged += apply;
        }

        private static void Apply()
        {
            try
            {
                // A replaced weapon is a different weapon as far as the menu is concerned, so its old
                // name, ticket setting and category toggle mean nothing; PoisonGuns takes its place.
                var replace = Plugin.ReplaceSnakeGuns.Value;
                // Poison labels apply only while the snake guns are being replaced.
                var poisonLabels = replace && Plugin.RenameSnakeToPoison.Value;
                for (var i = 0; i < names.GetLength(0); i++)
                    WeaponRegistry.SetName(names[i, 0], poisonLabels ? names[i, 2] : names[i, 1]);
                WeaponRegistry.SetCategoryName("snake", poisonLabels ? "POISON" : "SNAKE");

                // Follow RPG's ticket count while the rarity setting is on. Backed up first, so turning
                // it off puts back whatever was there rather than a number of our own.
                var rpg = WeaponRegistry.Get("vanilla.rpg");
                // Falls back to 2 when no RPG is registered.
                var rpgTickets = rpg != null ? rpg.DefaultTickets : 2;
                Tickets("vanilla.snakelauncher", replace && Plugin.LauncherMatchesRpgRarity.Value, rpgTickets);
                Tickets("vanilla.flyingsnake", replace && Plugin.SeekerMatchesRpgRarity.Value, rpgTickets);
            }
            catch (Exception error)
            {
                // The error is logged rather than thrown, so it never escapes into the Ready or
                // SettingChanged handlers.
                Plugin.Log.LogError("Couldn't update Weapon Framework's weapon list: " + error);
            }
        }

        private static void Tickets(string id, bool rpgRare, int rpgTickets)
        {
            var weapon = WeaponRegistry.Get(id);
            if (weapon == null) return;

            int original;
            // On the first call the weapon's current count is taken as its original, before
            // anything here has changed it.
            if (!gameTickets.TryGetValue(id, out original))
                gameTickets[id] = original = weapon.DefaultTickets;

            WeaponRegistry.SetDefaultTickets(id, rpgRare ? rpgTickets : original);
        }
    }
}
