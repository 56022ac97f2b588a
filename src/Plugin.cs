using HarmonyLib;
using LevelEditor;
using UnityEngine;

namespace PoisonGuns
{
    public class PoisonEffect : MonoBehaviour
    {
        private HealthHandler m_Health;
        private Controller m_Damager;
        private ParticleSystem m_Particles;
        private Transform m_Torso;
        private float m_Remaining;
        private float m_TimeLeft;
        private float m_TickTimer;
        private float m_LastSinceSpawn;

        public static void Apply(HealthHandler health, Controller damager, float amount)
        {
            if (health == null || amount <= 0f) return;

            PoisonEffect effect = health.GetComponent<PoisonEffect>();
            if (effect == null) effect = health.gameObject.AddComponent<PoisonEffect>();
            effect.Add(health, damager, amount);
        }

        private void Add(HealthHandler health, Controller damager, float amount)
        {
            if (m_Health == null)
            {
                m_Health = health;

                DamageParticle particle = health.GetComponentInChildren<DamageParticle>();
                if (particle != null) m_Particles = particle.GetComponent<ParticleSystem>();

                Torso torso = health.GetComponentInChildren<Torso>();
                m_Torso = torso != null ? torso.transform : health.transform;
            }

            if (damager != null) m_Damager = damager;

            float cap = Mathf.Max(amount * Mathf.Max(1, Plugin.MaxStackedDoses.Value), m_Remaining);
            m_Remaining = Mathf.Min(m_Remaining + amount, cap);
            m_TimeLeft = Mathf.Max(0.05f, Plugin.PoisonDuration.Value);
            m_LastSinceSpawn = health.sinceSpawn;
        }

        private void Clear()
        {
            m_Remaining = 0f;
            m_TimeLeft = 0f;
            m_TickTimer = 0f;
        }

        private void Update()
        {
            if (m_Health == null || m_Remaining <= 0f) return;

            // The character timer resets when the level reloads. This keeps poison from carrying over.
            if (m_Health.sinceSpawn < m_LastSinceSpawn || m_Health.health <= 0f)
            {
                Clear();
                return;
            }
            m_LastSinceSpawn = m_Health.sinceSpawn;

            float interval = Mathf.Max(0.05f, Plugin.PoisonTickInterval.Value);
            m_TickTimer += Time.deltaTime;
            if (m_TickTimer < interval) return;

            m_TickTimer -= interval;
            int ticks = Mathf.Max(1, Mathf.CeilToInt(m_TimeLeft / interval));
            float damage = m_Remaining / ticks;
            m_Remaining -= damage;
            m_TimeLeft -= interval;
            if (m_TimeLeft <= 0f) m_Remaining = 0f;

            Controller damager = m_Damager;
            if (damager != null && !damager.HasControl) damager = null;

            if (m_Health.TakeDamage(damage, damager, DamageType.Poison, false, default(Vector3), default(Vector3)))
                if (Plugin.PoisonParticles.Value) Puff();
        }

        private void Puff()
        {
            if (m_Particles == null || m_Torso == null) return;

            Color tint = Plugin.ParsedColor;
            for (int i = 0; i < 6; ++i)
            {
                ParticleSystem.EmitParams emit = new ParticleSystem.EmitParams();
                emit.position = m_Torso.position + (Vector3)(Random.insideUnitCircle * 0.4f);
                emit.velocity = new Vector3(0f, Random.Range(1f, 4f), Random.Range(-2f, 2f));
                emit.startColor = tint;
                emit.applyShapeToPosition = false;
                m_Particles.Emit(emit, 1);
            }
        }
    }

    internal static class RarityFix
    {
        private static readonly AccessTools.FieldRef<WeaponSelectionHandler, System.Collections.Generic.List<byte>> s_Bag = AccessTools.FieldRefAccess<WeaponSelectionHandler, System.Collections.Generic.List<byte>>("m_WeaponRaritiesArray");
        private static readonly System.Reflection.MethodInfo s_Generate = AccessTools.Method(typeof(WeaponSelectionHandler), "GenerateWeaponRarityArray");

        private static WeaponSelectionHandler s_Handler;
        private static bool s_LastBuiltOnline;
        private static int s_LauncherIndex = -2, s_SeekerIndex = -1, s_RpgRarity = -1;

        private static void FindWeapons()
        {
            if (s_LauncherIndex != -2) return;
            s_LauncherIndex = -1;
            ResourcesManager resources = ResourcesManager.Instance;
            if (resources == null || resources.CharacterObject == null) { s_LauncherIndex = -2; return; }
            Transform weapons = resources.CharacterObject.transform.Find("Weapons");
            if (weapons == null) return;

            for (int i = 0; i < weapons.childCount; ++i)
            {
                Transform child = weapons.GetChild(i);
                Weapon weapon = child.GetComponent<Weapon>();
                if (weapon == null || weapon.projectile == null) continue;
                string[] prefix = child.name.Split(' ');
                byte index;
                if (prefix.Length == 0 || !byte.TryParse(prefix[0], out index)) continue;

                if (weapon.projectile.name == "SnakeBulletBig") s_LauncherIndex = index;
                else if (weapon.projectile.name == "SnakeBulletBigFly") s_SeekerIndex = index;
                else if (weapon.projectile.name == "Rocket" && weapon.isGun) s_RpgRarity = weapon.Rarity;
            }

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

        private static void SetWeight(System.Collections.Generic.List<byte> bag, int index, int weight)
        {
            if (index < 0) return;
            if (bag.RemoveAll(delegate (byte b) { return b == index; }) == 0) return;
            for (int i = 0; i < weight; ++i) bag.Add((byte)index);
        }

        internal static void Rebuild()
        {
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
                s_LastBuiltOnline = MatchmakingHandler.IsNetworkMatch;
                if (Plugin.WithFramework) return;
                if (s_LastBuiltOnline || !Plugin.ReplaceSnakeGuns.Value) return;
                try
                {
                    FindWeapons();
                    System.Collections.Generic.List<byte> bag = s_Bag.Invoke(__instance);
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
                if (s_LastBuiltOnline != MatchmakingHandler.IsNetworkMatch && s_Generate != null)
                    s_Generate.Invoke(__instance, null);
            }
        }
    }
}
