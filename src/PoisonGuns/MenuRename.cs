using System.Collections.Generic;
using HarmonyLib;
using TMPro;

namespace PoisonGuns
{
    /// <summary>
    /// Renames "snake" to "poison" in the weapon menu's labels and gun buttons. It remembers each
    /// rename so that names coming back from the menu can be turned back into the game's own names.
    /// </summary>
    internal static class MenuRename
    {
        // "SNAKES" before "SNAKE": with the plural second, "SNAKES" would leave nothing to replace first.
        private static readonly string[,] s_Pairs =
        {
            {"SNAKES", "POISON"}, {"Snakes", "Poison"}, {"snakes", "poison"},
            {"SNAKE", "POISON"}, {"Snake", "Poison"}, {"snake", "poison"}
        };

        // Renamed text back to the game's own wording, which is what WeaponSelectionHandler matches
        // its lists by; a renamed gun button only turns back into the weapon it stands for here.
        private static readonly Dictionary<string, string> s_Originals =
            new Dictionary<string, string>();

        private static WeaponSelectionHandler s_Handler;

        // Reads WeaponSelectionHandler's m_Weapons, which the game fills while it builds the menu. It
        // has no accessor, and Apply renames the entries in it.
        private static readonly AccessTools.FieldRef<WeaponSelectionHandler, List<WeaponSelectionHandler.SingleWeaponUI>> s_MenuWeapons =
            AccessTools.FieldRefAccess<WeaponSelectionHandler, List<WeaponSelectionHandler.SingleWeaponUI>>("m_Weapons");

        /// <summary>
        /// Text without "snake" in any letter case comes back as it is. For example, "SNAKE GUN"
        /// becomes "POISON GUN", and that pair is stored for Original. Mixed case such as "sNake"
        /// matches no pair, so it is neither changed nor stored.
        /// </summary>
        internal static string Rename(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("snake", System.StringComparison.OrdinalIgnoreCase) < 0)
                return text;

            var renamed = text;
            for (var i = 0; i < s_Pairs.GetLength(0); i++)
                renamed = renamed.Replace(s_Pairs[i, 0], s_Pairs[i, 1]);

            // If two different texts rename to the same result, the later one is the one
            // remembered.
            if (renamed != text) s_Originals[renamed] = text;
            return renamed;
        }

        /// <summary>
        /// Null, and any text that Rename never produced, comes back unchanged.
        /// </summary>
        internal static string Original(string text)
        {
            string original;
            return text != null && s_Originals.TryGetValue(text, out original) ? original : text;
        }

        /// <summary>
        /// Renaming applies only while both settings are on.
        /// </summary>
        private static bool Wanted { get { return Plugin.RenameSnakeToPoison.Value && Plugin.ReplaceSnakeGuns.Value; } }

        private static void Apply(WeaponSelectionHandler handler, bool rename)
        {
            // The labels under the menu and the names in its m_Weapons list change together. The gun
            // buttons are renamed as each one comes up, in GunButtonUI.Init below, and the lists are
            // matched against the game's own names again through Original.
            foreach (var label in handler.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                var shown = Shown(label.text, rename);
                if (shown != label.text) label.text = shown;
            }

            var weapons = s_MenuWeapons(handler);
            if (weapons != null)
                foreach (var weapon in weapons) weapon.WeaponName = Shown(weapon.WeaponName, rename);
        }

        /// <summary>
        /// Always starts from the game's wording. Calling it again with the same flag gives the
        /// same text, and passing false undoes an earlier rename.
        /// </summary>
        private static string Shown(string text, bool rename)
        {
            var original = Original(text);
            return rename ? Rename(original) : original;
        }

        // Applies the settings to a menu that is already open. Without this they only take effect the
        // next time the menu is built, after the next character joins.
        internal static void Relabel()
        {
            // s_Handler is set only by the Start postfix, so nothing happens before the menu has
            // started once.
            if (Plugin.WithFramework || s_Handler == null) return;
            try { Apply(s_Handler, Wanted); }
            catch (System.Exception error) { Plugin.Log.LogError("Failed to rename weapon menu: " + error); }
        }

        [HarmonyPatch(typeof(WeaponSelectionHandler), "Start")]
        private static class WeaponMenuStart
        {
            [HarmonyPostfix]
            private static void Postfix(WeaponSelectionHandler __instance)
            {
                if (Plugin.WithFramework) return;
                // Stored even when renaming is off, so that Relabel can rename this menu later if
                // the setting is turned on.
                s_Handler = __instance;
                if (!Wanted) return;
                try { Apply(__instance, true); }
                catch (System.Exception error) { Plugin.Log.LogError("Failed to rename weapon menu: " + error); }
            }
        }

        // A name the menu doesn't list as it stands is turned back into the game's own name before the
        // menu looks it up.
        [HarmonyPatch(typeof(WeaponSelectionHandler), "ToggleWeaponActive")]
        private static class ToggleWeaponFix
        {
            [HarmonyPrefix]
            private static void Prefix(ref string weaponName, List<WeaponSelectionHandler.SingleWeaponUI> ___m_Weapons)
            {
                // A name that matches a listed entry, ignoring case, is passed through. Only a
                // name the list does not hold is translated back.
                if (___m_Weapons != null)
                    foreach (var weapon in ___m_Weapons)
                        if (string.Equals(weapon.WeaponName, weaponName, System.StringComparison.OrdinalIgnoreCase))
                            return;

                weaponName = Original(weaponName);
            }
        }

        // Category names are looked up by the game's own wording, so a renamed one is turned back first.
        [HarmonyPatch(typeof(WeaponSelectionHandler), "ToggleCategoryActive")]
        private static class ToggleCategoryFix
        {
            [HarmonyPrefix]
            private static void Prefix(ref string categoryName)
            {
                categoryName = Original(categoryName);
            }
        }

        // Each gun button is renamed as it comes up.
        [HarmonyPatch(typeof(GunButtonUI), "Init")]
        private static class GunButtonFix
        {
            [HarmonyPostfix]
            private static void Postfix(GunButtonUI __instance)
            {
                // Same condition as Wanted.
                if (Plugin.WithFramework || !Plugin.RenameSnakeToPoison.Value || !Plugin.ReplaceSnakeGuns.Value) return;
                var label = __instance.GetComponentInChildren<TextMeshProUGUI>();
                // Going through Rename records the pair, so a click that passes this label can be
                // turned back by Original.
                if (label != null) label.text = Rename(label.text);
            }
        }
    }
}
