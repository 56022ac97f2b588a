/*
 * Loads PoisonGuns as a BepInEx plugin. Awake binds every setting into a static ConfigEntry field
 * that the rest of the mod reads directly, parses the colour once into ParsedColor, and hooks
 * setting changes to RarityFix.Rebuild and MenuRename.Relabel. It then applies every Harmony patch
 * in the assembly, checks whether Weapon Framework is loaded, and starts FrameworkBridge in that
 * case. The fields are static and stay null until Awake has bound them, so the patches and
 * components that read them rely on Awake having run.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace PoisonGuns
{
    /// <summary>
    /// Guid doubles as the Harmony instance id in Awake, so the patches are registered under the
    /// same string as the plugin.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    // Runs on its own; with Weapon Framework loaded, the framework owns the weapon list.
    [BepInDependency(FrameworkGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "stickfight.poisonguns";
        public const string Name = "PoisonGuns";
        public const string Version = "1.1.2";
        /// <summary>
        /// Used by the soft dependency, which makes BepInEx load Weapon Framework first when it is
        /// installed without requiring it. The Chainloader lookup that sets WithFramework uses it
        /// too.
        /// </summary>
        private const string FrameworkGuid = "stickfight.weaponframework";

        /// <summary>True when Weapon Framework is loaded, in which case it owns the weapon list.</summary>
        internal static bool WithFramework;

        /// <summary>
        /// Assigned from the plugin's Logger at the start of Awake, so static classes such as
        /// FrameworkBridge and MenuRename can log without a plugin instance.
        /// </summary>
        internal static ManualLogSource Log;


        /// <summary>
        /// MenuRename and FrameworkBridge read this together with RenameSnakeToPoison: poison names
        /// appear only while both are true, and the RPG rarity switches also count only while this
        /// one is on.
        /// </summary>
        internal static ConfigEntry<bool> ReplaceSnakeGuns;
        internal static ConfigEntry<bool> RenameSnakeToPoison;
        internal static ConfigEntry<string> TemplateWeapon;
        internal static ConfigEntry<bool> LogWeaponList;

        internal static ConfigEntry<string> BulletColor;
        internal static ConfigEntry<float> BulletSpeed;
        internal static ConfigEntry<float> BulletOrbSize;
        internal static ConfigEntry<float> BulletLifetime;
        internal static ConfigEntry<float> ImpactDamageMultiplier;
        internal static ConfigEntry<float> PoisonDamageMultiplier;
        internal static ConfigEntry<float> MinigunRecoilMultiplier;
        internal static ConfigEntry<float> ShotgunPelletSpread;

        internal static ConfigEntry<float> RocketModelScale;
        internal static ConfigEntry<float> RocketSpinSpeed;
        /// <summary>
        /// With Weapon Framework, these two feed FrameworkBridge.Tickets. It copies vanilla.rpg's
        /// DefaultTickets onto the launcher or seeker, or uses 2 when no RPG entry is found, and
        /// puts back the weapon's first recorded count when switched off.
        /// </summary>
        internal static ConfigEntry<bool> LauncherMatchesRpgRarity;
        internal static ConfigEntry<bool> SeekerMatchesRpgRarity;

        internal static ConfigEntry<float> RocketSpeed;
        internal static ConfigEntry<float> RocketOrbSize;
        internal static ConfigEntry<float> RocketImpactDamage;
        internal static ConfigEntry<float> RocketBlastPoison;
        internal static ConfigEntry<float> RocketBlastRadius;

        internal static ConfigEntry<float> SeekerSpeed;
        internal static ConfigEntry<float> SeekerOrbSize;
        internal static ConfigEntry<float> SeekerImpactDamage;
        internal static ConfigEntry<float> SeekerBlastPoison;
        internal static ConfigEntry<float> SeekerBlastRadius;
        internal static ConfigEntry<float> SeekerTurnRate;
        internal static ConfigEntry<float> SeekerRange;

        internal static ConfigEntry<float> GrenadeBlastPoison;
        internal static ConfigEntry<float> GrenadeBlastRadius;
        internal static ConfigEntry<bool> BlastHitsShooter;

        internal static ConfigEntry<float> PoisonDuration;
        internal static ConfigEntry<float> PoisonTickInterval;
        internal static ConfigEntry<int> MaxStackedDoses;
        internal static ConfigEntry<bool> PoisonParticles;

        /// <summary>
        /// Matches the "#55FF33" default of the Color setting: 0x55/255 is about 0.33, 0xFF gives 1
        /// and 0x33/255 is 0.2. It keeps this value when the setting can't be parsed, and nothing
        /// parses it again when Color changes while the game runs.
        /// </summary>
        internal static Color ParsedColor = new Color(0.33f, 1f, 0.2f, 1f);

        private void Awake()
        {
            Log = Logger;

            // The switch between the game's snakes and PoisonGuns'. Leave it on and the names in the
            // weapon menus follow it.
            ReplaceSnakeGuns = Config.Bind("General", "ReplaceSnakeGuns", true,
                "Replace the snakes fired by snake weapons with poison projectiles. Snakes spawned by maps are never touched.");

            RenameSnakeToPoison = Config.Bind("General", "RenameSnakeToPoison", true,
                "Show 'Poison' instead of 'Snake' in the weapon menus (only while ReplaceSnakeGuns is on).");

            TemplateWeapon = Config.Bind("General", "TemplateWeapon", "Pistol",
                "Name (or part of the name) of the gun whose bullet is copied to make poison bullets.");

            LogWeaponList = Config.Bind("General", "LogWeaponList", true,
                "Write every weapon and what it fires to the BepInEx log once per launch.");

            BulletColor = Config.Bind("General", "Color", "#55FF33",
                "Colour of all poison projectiles and effects, as an HTML hex colour.");

            // Entries are keyed by section and key together, so "Speed" and "OrbSize" here, under
            // PoisonRocket and under PoisonSeeker are separate settings.
            BulletSpeed = Config.Bind("PoisonBullet", "Speed", 14f,
                "Used by the Poison Gun, Poison Minigun and each Poison Shotgun pellet. A normal pistol bullet is 120.");
            BulletOrbSize = Config.Bind("PoisonBullet", "OrbSize", 0.35f,
                "Diameter of the glowing ball at the front of the bullet.");
            BulletLifetime = Config.Bind("PoisonBullet", "Lifetime", 10f,
                "Seconds before a poison projectile that hit nothing disappears.");
            ImpactDamageMultiplier = Config.Bind("PoisonBullet", "ImpactDamage", 0.50f,
                "Damage dealt instantly on hit. Damage values are multiples of one normal pistol bullet.");
            PoisonDamageMultiplier = Config.Bind("PoisonBullet", "PoisonDamage", 1.00f,
                "Damage dealt over time after a hit. Damage values are multiples of one normal pistol bullet.");
            MinigunRecoilMultiplier = Config.Bind("PoisonBullet", "MinigunRecoilMultiplier", 1.6f,
                "Recoil of the Poison Minigun compared to the original Snake Minigun.");
            ShotgunPelletSpread = Config.Bind("PoisonBullet", "ShotgunPelletSpread", 7f,
                "Random spread, in degrees, added to each Poison Shotgun pellet. The game's normal shotguns use 7.");

            RocketSpeed = Config.Bind("PoisonRocket", "Speed", 7f,
                "Poison Launcher projectile speed.");
            // The config file stores this under the key SizeVsRPG, not under the field's name.
            RocketModelScale = Config.Bind("PoisonRocket", "SizeVsRPG", 1f,
                "Size of the poison rocket compared to the RPG's rocket. 1 = identical.");
            LauncherMatchesRpgRarity = Config.Bind("PoisonRocket", "SameRarityAsRPG", true,
                "Make the Poison Launcher spawn as rarely as the RPG (the Snake Launcher is normally as common as the pistol). Local play only.");
            RocketSpinSpeed = Config.Bind("PoisonRocket", "SpinSpeed", 401f,
                "How fast the rocket rolls, in degrees per second. 401 matches the RPG rocket.");
            RocketOrbSize = Config.Bind("PoisonRocket", "OrbSize", 1f,
                "Diameter of the fallback ball, only used if the RPG rocket model can't be found.");
            RocketImpactDamage = Config.Bind("PoisonRocket", "ImpactDamage", 1.00f,
                "Instant damage to a player hit directly. Damage values are multiples of one normal pistol bullet.");
            RocketBlastPoison = Config.Bind("PoisonRocket", "BlastPoison", 2.00f,
                "Poison given to everyone in the blast (half at the edge). Damage values are multiples of one normal pistol bullet.");
            RocketBlastRadius = Config.Bind("PoisonRocket", "BlastRadius", 4.0f,
                "Blast radius.");

            SeekerSpeed = Config.Bind("PoisonSeeker", "Speed", 8f,
                "Flying Poison projectile speed.");
            SeekerOrbSize = Config.Bind("PoisonSeeker", "OrbSize", 0.8f,
                "Diameter of the seeker's ball.");
            SeekerImpactDamage = Config.Bind("PoisonSeeker", "ImpactDamage", 0.75f,
                "Instant damage to a player hit directly. Damage values are multiples of one normal pistol bullet.");
            SeekerBlastPoison = Config.Bind("PoisonSeeker", "BlastPoison", 1.50f,
                "Poison given to everyone in the blast (half at the edge). Damage values are multiples of one normal pistol bullet.");
            SeekerBlastRadius = Config.Bind("PoisonSeeker", "BlastRadius", 3.0f,
                "Blast radius.");
            SeekerMatchesRpgRarity = Config.Bind("PoisonSeeker", "SameRarityAsRPG", true,
                "Make the Flying Poison spawn as rarely as the RPG (the Flying Snake is normally as common as the pistol). Local play only.");

            SeekerTurnRate = Config.Bind("PoisonSeeker", "TurnRate", 45f,
                "How hard it homes, in degrees per second. Higher = sharper turns.");
            SeekerRange = Config.Bind("PoisonSeeker", "HomingRange", 40f,
                "Only players closer than this are chased.");

            // Binds the PoisonGrenade section; like the other Bind calls it runs in Awake, before
            // anything reads GrenadeBlastPoison or GrenadeBlastRadius.
            BindGrenadeSettings();

            BlastHitsShooter = Config.Bind("PoisonEffect", "SelfDamage", true,
                "Whether your own poison blasts (launcher, seeker, grenade) poison you too, like normal explosions do.");
            PoisonDuration = Config.Bind("PoisonEffect", "Duration", 3f,
                "Seconds the poison takes to deal its damage. Another hit adds more poison and restarts the timer.");
            PoisonTickInterval = Config.Bind("PoisonEffect", "TickInterval", 0.5f,
                "Seconds between poison damage ticks.");
            MaxStackedDoses = Config.Bind("PoisonEffect", "MaxStackedDoses", 3,
                "Most hits' worth of poison a player can have stored at once.");
            PoisonParticles = Config.Bind("PoisonEffect", "Particles", true,
                "Puff green particles from a poisoned player on every tick.");

            // ColorUtility accepts HTML forms such as "#RRGGBB". On failure, ParsedColor keeps its
            // initial green and only a warning is logged.
            if (ColorUtility.TryParseHtmlString(BulletColor.Value, out var parsed))
                ParsedColor = parsed;
            else
                Log.LogWarning("Could not read Color '" + BulletColor.Value + "', using default green.");

            // RenameSnakeToPoison does not trigger a rarity rebuild; it only reaches the menu
            // handler below.
            System.EventHandler applyRarity = (_, __) => RarityFix.Rebuild();
            ReplaceSnakeGuns.SettingChanged += applyRarity;
            LauncherMatchesRpgRarity.SettingChanged += applyRarity;
            SeekerMatchesRpgRarity.SettingChanged += applyRarity;
            // The weapon list shows different names depending on the setting, and nothing else should
            // have to be rebuilt to make that change appear.
            System.EventHandler applyMenus = (_, __) => MenuRename.Relabel();
            // ReplaceSnakeGuns carries both handlers, so one toggle runs the rarity rebuild first
            // and then relabels an open menu, in the order they were added. Relabel returns at
            // once with Weapon Framework or before any menu has started.
            ReplaceSnakeGuns.SettingChanged += applyMenus;
            RenameSnakeToPoison.SettingChanged += applyMenus;

            // Patches every [HarmonyPatch] class in the assembly, including the nested ones in
            // MenuRename; those check WithFramework each time they run.
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

            // PluginInfos is keyed by plugin GUID, so this is true only when a plugin with
            // FrameworkGuid is loaded.
            WithFramework = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(FrameworkGuid);
            // FrameworkBridge subscribes to some of the same settings. In framework mode a change
            // therefore reaches RarityFix, MenuRename.Relabel (which returns at once) and
            // FrameworkBridge's Apply.
            if (WithFramework) FrameworkBridge.Start();
            Log.LogInfo(Name + " " + Version + " loaded" + (WithFramework ? " (with Weapon Framework)." : "."));
        }

        private void BindGrenadeSettings()
        {
            GrenadeBlastPoison = Config.Bind("PoisonGrenade", "BlastPoison", 2.00f,
                "Poison given to everyone in the blast (half at the edge). Damage values are multiples of one normal pistol bullet.");
            GrenadeBlastRadius = Config.Bind("PoisonGrenade", "BlastRadius", 4.5f,
                "Blast radius.");
        }
    }
}
