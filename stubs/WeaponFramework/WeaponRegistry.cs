// Stand-in for the Weapon Framework mod: a BepInEx plugin whose registry holds an entry per game weapon
// (names, categories, spawn tickets) and raises Ready once filled, in its Start after every plugin's
// Awake; written here from what PoisonGuns calls, not the mod's code.
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace WeaponFramework
{
    [BepInPlugin("stickfight.weaponframework", "WeaponFramework", "1.0.0")]
    public class WeaponFrameworkPlugin : BaseUnityPlugin
    {
        private void Start()
        {
            WeaponRegistry.Fill();
        }
    }

    public class WeaponEntry
    {
        public string Name;
        public string Category;
        public int DefaultTickets;
    }

    public static class WeaponRegistry
    {
        static readonly Dictionary<string, WeaponEntry> s_Weapons = new Dictionary<string, WeaponEntry>();
        static readonly Dictionary<string, string> s_CategoryNames = new Dictionary<string, string>();

        public static event Action Ready;

        // One entry per game weapon: id "vanilla." + its name in lower case without spaces.
        internal static void Fill()
        {
            foreach (Transform child in LevelEditor.ResourcesManager.Instance.CharacterObject.transform.Find("Weapons"))
            {
                var weapon = child.GetComponent<Weapon>();
                var name = child.name.Substring(child.name.IndexOf(' ') + 1);
                var category = weapon.category.ToLowerInvariant();
                s_Weapons["vanilla." + name.Replace(" ", string.Empty).ToLowerInvariant()] =
                    new WeaponEntry { Name = name.ToUpperInvariant(), Category = category, DefaultTickets = weapon.Rarity };
                s_CategoryNames[category] = weapon.category;
            }
            Ready?.Invoke();
        }

        public static WeaponEntry Get(string id) => s_Weapons.TryGetValue(id, out var weapon) ? weapon : null;

        public static void SetName(string id, string name)
        {
            var weapon = Get(id);
            if (weapon != null) weapon.Name = name;
        }

        public static void SetDefaultTickets(string id, int tickets)
        {
            var weapon = Get(id);
            if (weapon != null) weapon.DefaultTickets = tickets;
        }

        public static string GetCategoryName(string category) => s_CategoryNames.TryGetValue(category, out var name) ? name : null;

        public static void SetCategoryName(string category, string name) => s_CategoryNames[category] = name;
    }
}
