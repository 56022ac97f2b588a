/*
 * Reweights two weapons in the game's weapon spawn bag so each appears as often as the RPG, in
 * local play only. After the game builds the bag, a postfix swaps every entry of the launcher and
 * seeker indices for as many entries as the RPG's rarity. The weapon indices and the RPG rarity
 * are searched for once and cached in static fields. Before each draw, a prefix rebuilds the bag
 * if the match has switched between online and local since the last build, so the change is added
 * or dropped.
 */
using System.Collections.Generic;
using HarmonyLib;
using LevelEditor;
using UnityEngine;

namespace PoisonGuns
{
    internal static class RarityFix
    {
        /// <summary>
        /// Private list that SetWeight treats as weights: how many entries an index has is that
        /// weapon's weight.
        /// </summary>
        private static readonly AccessTools.FieldRef<WeaponSelectionHandler, List<byte>> s_Bag = AccessTools.FieldRefAccess<WeaponSelectionHandler, List<byte>>("m_WeaponRaritiesArray");
        private static readonly System.Reflection.MethodInfo s_Generate = AccessTools.Method(typeof(WeaponSelectionHandler), "GenerateWeaponRarityArray");

        private static WeaponSelectionHandler s_Handler;
        private static bool s_LastBuiltOnline;
        /// <summary>
        /// A launcher index of -2 means the search has not run yet; -1 means it ran and found
        /// nothing.
        /// </summary>
        private static int s_LauncherIndex = -2, s_SeekerIndex = -1, s_RpgRarity = -1;

        private static void FindWeapons()
        {
            if (s_LauncherIndex != -2) return;
            s_LauncherIndex = -1;
            ResourcesManager resources = ResourcesManager.Instance;
            // Resetting to -2 lets a later build retry once the character object exists.
            if (resources == null || resources.CharacterObject == null) { s_LauncherIndex = -2; return; }
            Transform weapons = resources.CharacterObject.transform.Find("Weapons");
            if (weapons == null) return;

            for (int i = 0; i < weapons.childCount; ++i)
            {
                Transform child = weapons.GetChild(i);
                Weapon weapon = child.GetComponent<Weapon>();
                if (weapon == null || weapon.projectile == null) continue;
                string[] words = child.name.Split(' ');
                byte index;
                // Child names start with the weapon's index, so a child named "12 Something" gives
                // 12; other names are skipped.
                if (words.Length == 0 || !byte.TryParse(words[0], out index)) continue;

                if (weapon.projectile.name == "SnakeBulletBig") s_LauncherIndex = index;
                else if (weapon.projectile.name == "SnakeBulletBigFly") s_SeekerIndex = index;
                else if (weapon.projectile.name == "Rocket" && weapon.isGun) s_RpgRarity = weapon.Rarity;
            }

            // With no RPG there is no target weight, so both indices are cleared and the postfix
            // leaves the bag as it is.
            if (s_RpgRarity < 0)
            {
                Plugin.Log.LogWarning("Could not find the RPG; launcher and seeker rarity left unchanged.");
                s_LauncherIndex = -1;
                s_SeekerIndex = -1;
                return;
            }
            Plugin.Log.LogInfo("Poison Launcher / Flying Poison spawn weight set to the RPG's (" +
                s_RpgRarity + ") in local play.");
        }

        private static void SetWeight(List<byte> bag, int index, int weight)
        {
            if (index < 0) return;
            // Weapons missing from the bag are never added. If index 7 appears 3 times and the
            // weight is 5, the three entries are removed and five are added at the end.
            if (bag.RemoveAll(delegate (byte b) { return b == index; }) == 0) return;
            for (int i = 0; i < weight; ++i) bag.Add((byte)index);
        }

        internal static void Rebuild()
        {
            // The handler is only known once the game has built the bag at least once.
            if (s_Handler == null || s_Generate == null) return;
            try { s_Generate.Invoke(s_Handler, null); }
            catch (System.Exception e) { Plugin.Log.LogError("Failed to rebuild the spawn bag: " + e); }
        }

        [HarmonyPatch(typeof(WeaponSelectionHandler), "GenerateWeaponRarityArray")]
        private static class AfterBagBuilt
        {
            [HarmonyPostfix]
            private static void Postfix(WeaponSelectionHandler __instance)
            {
                s_Handler = __instance;
                // This is recorded even when the change is skipped, so the draw prefix can tell
                // that the mode has switched.
                s_LastBuiltOnline = MatchmakingHandler.IsNetworkMatch;
                if (Plugin.WithFramework) return;
                if (s_LastBuiltOnline || !Plugin.ReplaceSnakeGuns.Value) return;
                try
                {
                    FindWeapons();
                    List<byte> bag = s_Bag.Invoke(__instance);
                    if (bag == null || s_RpgRarity < 0) return;
                    if (Plugin.LauncherMatchesRpgRarity.Value) SetWeight(bag, s_LauncherIndex, s_RpgRarity);
                    if (Plugin.SeekerMatchesRpgRarity.Value) SetWeight(bag, s_SeekerIndex, s_RpgRarity);
                }
                catch (System.Exception e) { Plugin.Log.LogError("Failed to adjust launcher rarity: " + e); }
            }
        }

        [HarmonyPatch(typeof(WeaponSelectionHandler), "GetRandomWeaponIndex")]
        private static class BeforeDraw
        {
            [HarmonyPrefix]
            private static void Prefix(WeaponSelectionHandler __instance)
            {
                // If the bag was built in local play and a network match then starts, the first
                // draw rebuilds the game's bag and the postfix leaves it unchanged.
                if (s_LastBuiltOnline != MatchmakingHandler.IsNetworkMatch && s_Generate != null)
                    s_Generate.Invoke(__instance, null);
            }
        }
    }
}
