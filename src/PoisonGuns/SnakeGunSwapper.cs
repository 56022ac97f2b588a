/*
 * Finds each character's weapons whose projectile spawns snakes and gives them a poison
 * projectile, while keeping the snake one for when poison is off. The Fighting.Start postfix
 * builds the shared parts once from the weapons it sees: a plain bullet, the snake grenade's ball
 * and blast, and the rocket. It then maps each snake projectile through KindOf and GetReplacement
 * to a cached poison template under a hidden holder, and records a WeaponState holding both
 * projectiles and both recoils. The ActuallyShoot prefix calls ApplyMode to pick between them.
 * BuildSharedParts must run before any GetReplacement, because every copy needs s_PlainBullet,
 * s_BaseDamage and s_Holder.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace PoisonGuns
{
    // Fighting.Start builds the character's weapons, so by the time it returns every
    // one knows its projectile. Every gun that feeds snakes is replaced by a matching
    // poison one; everything else is left alone. Online matches keep the original snakes.
    [HarmonyPatch(typeof(Fighting), "Start")]
    internal static class SnakeGunSwapper
    {
        // Holds the hidden templates we build copies from.
        static GameObject s_Holder;

        // The shape of the projectile that would have fired: which of ours replaces it.
        // The same projectile always gets the same replacement. Whether a gun fires poison
        // or snakes is decided again right before every shot.
        enum Kind { None, Bullet, Shotgun, Rocket, Seeker, Grenade }
        /// <summary>
        /// Maps each snake projectile to its poison template. A null value means the projectile was
        /// already checked and has no replacement, so it is never checked again.
        /// </summary>
        static readonly Dictionary<GameObject, GameObject> s_Replacements = new Dictionary<GameObject, GameObject>();
        /// <summary>
        /// Every template GetReplacement has built, so a weapon already firing one of them is not
        /// swapped a second time.
        /// </summary>
        static readonly HashSet<GameObject> s_PoisonProjectiles = new HashSet<GameObject>();
        /// <summary>
        /// Top-level SpawnsSnakes answers, keyed by projectile.
        /// </summary>
        static readonly Dictionary<GameObject, bool> s_SnakeCache = new Dictionary<GameObject, bool>();
        /// <summary>
        /// One entry per swapped weapon. Destroyed weapons stay in the map until PruneStates
        /// removes them.
        /// </summary>
        static readonly Dictionary<Weapon, WeaponState> s_States = new Dictionary<Weapon, WeaponState>();
        /// <summary>
        /// Child count of the character prefab's "Weapons" holder; -1 until it has been read.
        /// </summary>
        static int s_GameWeaponCount = -1;
        // The gun's own damage property, read once off a normal gun's bullet. Hit damage is
        // this times a configured fraction.
        static float s_BaseDamage = 32f;

        /// <summary>
        /// Set before BuildSharedParts runs, so a build that finds no plain gun is not attempted
        /// again.
        /// </summary>
        static bool s_Built;
        /// <summary>
        /// Keeps the weapon list from being logged more than once per session.
        /// </summary>
        static bool s_Logged;

        // The bullet everything else is made from, and the snake-shaped shapes to take from.
        static GameObject s_PlainBullet;
        /// <summary>
        /// The grenade's "Sphere" child, which is copied into each flying projectile as its visible
        /// orb.
        /// </summary>
        static GameObject s_OrbSource;
        /// <summary>
        /// A tinted copy of the snake bomb's smaller explosion, shared by every poison blast.
        /// </summary>
        static GameObject s_BlastVisual;
        /// <summary>
        /// The last projectile named "Rocket" that BuildSharedParts saw, used as the source for the
        /// rocket model.
        /// </summary>
        static GameObject s_RocketSource;

        // Tinted materials are cached and shared, so nothing changes a renderer's original material.
        static readonly Dictionary<Material, Material> s_Tinted = new Dictionary<Material, Material>();

        /// <summary>
        /// Both sets of values are kept, so ApplyMode can switch either way at any time without
        /// reading the weapon again. The snake values are the weapon's own values from the moment
        /// it was swapped.
        /// </summary>
        class WeaponState
        {
            public GameObject snakeProjectile, poisonProjectile;
            public float snakeRecoil, snakeTorsoRecoil;
            public float poisonRecoil, poisonTorsoRecoil;
        }

        // Right before a swapped gun fires, its projectile and recoil follow the current mode.
        [HarmonyPatch(typeof(Weapon), "ActuallyShoot")]
        static class BeforeShot
        {
            [HarmonyPrefix]
            static void Prefix(Weapon __instance)
            {
                WeaponState state;
                // Weapons with no state were never swapped and fire as they are.
                if (s_States.TryGetValue(__instance, out state))
                {
                    ApplyMode(__instance, state);
                }
            }
        }

        /// <summary>
        /// Mode is read on every call, so changing the config or entering a network match takes
        /// effect at the next shot.
        /// </summary>
        static void ApplyMode(Weapon w, WeaponState st)
        {
            // Poison needs both conditions; for example, with the config on but a network match
            // running, the weapon gets its snake projectile and snake recoil back.
            bool poison = Plugin.ReplaceSnakeGuns.Value && !MatchmakingHandler.IsNetworkMatch;
            w.projectile = poison ? st.poisonProjectile : st.snakeProjectile;
            w.recoil = poison ? st.poisonRecoil : st.snakeRecoil;
            w.torsoRecoil = poison ? st.poisonTorsoRecoil : st.snakeTorsoRecoil;
        }

        static void PruneStates()
        {
            if (s_States.Count < 400)
            {
                return;
            }
            var dead = new List<Weapon>();
            foreach (var kvp in s_States)
            {
                if (kvp.Key == null)
                {
                    dead.Add(kvp.Key);
                }
            }
            foreach (var weapon in dead)
            {
                s_States.Remove(weapon);
            }
        }

        [HarmonyPostfix]
        static void Postfix(Fighting __instance)
        {
            // An exception is logged here rather than thrown out of Fighting.Start.
            try
            {
                // Includes inactive weapons, so guns not currently equipped are swapped as well.
                Weapon[] weapons = __instance.GetComponentsInChildren<Weapon>(true);
                if (weapons.Length == 0)
                {
                    return;
                }

                if (!s_Built)
                {
                    s_Built = true;
                    BuildSharedParts(weapons);
                }

                foreach (Weapon weapon in weapons)
                {
                    // The poison check matters for the grenade: its copy keeps the disabled snake
                    // SpawnObjectAfterDelay, so SpawnsSnakes would still answer yes for it and it
                    // would be replaced again.
                    if (weapon.projectile == null
                        || s_States.ContainsKey(weapon)
                        || s_PoisonProjectiles.Contains(weapon.projectile)
                        || !IsGameWeapon(weapon))
                    {
                        continue;
                    }

                    // Used only for the minigun check below; GetReplacement works out the kind
                    // again on its own.
                    Kind kind = KindOf(weapon.projectile);
                    GameObject replacement = GetReplacement(weapon.projectile);
                    // Null for a projectile that spawns no snakes, or when no plain bullet was
                    // found, so the weapon keeps its own projectile.
                    if (replacement == null)
                    {
                        continue;
                    }

                    // Poison recoil starts equal to the weapon's own recoil and changes only for
                    // the minigun.
                    var state = new WeaponState
                    {
                        snakeProjectile = weapon.projectile,
                        poisonProjectile = replacement,
                        snakeRecoil = weapon.recoil,
                        snakeTorsoRecoil = weapon.torsoRecoil,
                        poisonRecoil = weapon.recoil,
                        poisonTorsoRecoil = weapon.torsoRecoil,
                    };
                    // One config entry for the whole minigun kick.
                    if (kind == Kind.Bullet && weapon.fullAuto
                        && weapon.name.ToLowerInvariant().Contains("minigun"))
                    {
                        // Negative values clamp to 0. A multiplier of 0.5 turns a recoil of 10
                        // into 5, and torso recoil is scaled the same way.
                        float k = Mathf.Max(0f, Plugin.MinigunRecoilMultiplier.Value);
                        state.poisonRecoil *= k;
                        state.poisonTorsoRecoil *= k;
                    }
                    s_States[weapon] = state;
                    // Applied at once so the weapon is already in the right mode before its first
                    // shot.
                    ApplyMode(weapon, state);
                }
                // Runs after this character's weapons are added, so the map size is checked once
                // per Start.
                PruneStates();

                // Logs only the weapons from the first character that reaches this point with the
                // option on.
                if (Plugin.LogWeaponList.Value && !s_Logged)
                {
                    s_Logged = true;
                    LogWeapons(weapons);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Failed to swap snake weapons: " + e);
            }
        }

        // Asks the character's own weapon holder whether a gun is one of the character prefab's
        // weapons. Copies added in the editor are never these. If the holder cannot be read
        // every weapon counts.
        static bool IsGameWeapon(Weapon w)
        {
            // The count is cached only once the holder is found, so a missing holder is looked up
            // again on the next call.
            if (s_GameWeaponCount < 0)
            {
                LevelEditor.ResourcesManager rm = LevelEditor.ResourcesManager.Instance;
                Transform holder = (rm != null && rm.CharacterObject != null)
                    ? rm.CharacterObject.transform.Find("Weapons") : null;
                if (holder == null)
                {
                    return true;
                }
                s_GameWeaponCount = holder.childCount;
            }
            Transform parent = w.transform.parent;
            // Weapons outside a holder named "Weapons" can't be compared by index and are
            // accepted.
            if (parent == null || parent.name != "Weapons")
            {
                return true;
            }
            // If the prefab holder has 20 children, a weapon at sibling index 22 was added later
            // and is skipped.
            return w.transform.GetSiblingIndex() < s_GameWeaponCount;
        }

        static Kind KindOf(GameObject projectile)
        {
            // Only snake projectiles get a kind; everything else is None, and GetReplacement
            // builds nothing for None.
            if (projectile == null || !SpawnsSnakes(projectile))
            {
                return Kind.None;
            }
            // Any snake projectile not named here falls back to a plain poison bullet.
            switch (projectile.name)
            {
                case "BulletShotgunSnake": return Kind.Shotgun;
                case "SnakeBulletBig": return Kind.Rocket;
                case "SnakeBulletBigFly": return Kind.Seeker;
                case "SnakeGrenade": return Kind.Grenade;
                default: return Kind.Bullet;
            }
        }

        // Whether firing this projectile is what spawns snakes, however deep the game buries
        // its spawn links. The answer is cached per projectile.
        static bool SpawnsSnakes(GameObject go)
        {
            if (go == null) return false;
            bool result;
            // Only the top-level answer is cached; results for the objects reached by recursion
            // are not stored.
            if (s_SnakeCache.TryGetValue(go, out result)) return result;
            result = SpawnsSnakes(go, 0, new HashSet<GameObject>());
            s_SnakeCache[go] = result;
            return result;
        }

        static bool SpawnsSnakes(GameObject go, int depth, HashSet<GameObject> seen)
        {
            // Stops after five links and on any object already visited, so spawn chains that loop
            // back end. The seen set is shared across branches, so each object is explored once
            // per top-level call.
            if (go == null || depth > 5 || !seen.Add(go)) return false;
            // A SnakeAI or SnakeSpawner anywhere in the object, inactive children included, counts
            // as a snake.
            if (go.GetComponentInChildren<SnakeAI>(true) != null) return true;
            if (go.GetComponentInChildren<SnakeSpawner>(true) != null) return true;
            // Otherwise, every spawn link on the object is followed to whatever it spawns, one
            // level deeper.
            foreach (ProjectileCollision p in go.GetComponentsInChildren<ProjectileCollision>(true))
            {
                if (SpawnsSnakes(p.spawnObject, depth + 1, seen)) return true;
            }
            foreach (SpawnObject s in go.GetComponentsInChildren<SpawnObject>(true))
            {
                if (SpawnsSnakes(s.obj, depth + 1, seen)) return true;
            }
            foreach (SpawnObjectAfterDelay s in go.GetComponentsInChildren<SpawnObjectAfterDelay>(true))
            {
                if (SpawnsSnakes(s.objectToSpawn, depth + 1, seen)) return true;
            }
            foreach (SpawnObjectInRandomRange s in go.GetComponentsInChildren<SpawnObjectInRandomRange>(true))
            {
                if (SpawnsSnakes(s.obj, depth + 1, seen)) return true;
            }
            foreach (SpawnStickyObject s in go.GetComponentsInChildren<SpawnStickyObject>(true))
            {
                if (SpawnsSnakes(s.stickyObject, depth + 1, seen)) return true;
            }
            return false;
        }

        // The normal bullet: ray travel, plain damage, no snakes on impact, no gravity.
        static bool IsPlainBullet(GameObject p)
        {
            // These checks look only at components on the root object; only the final snake test
            // searches the children.
            if (p == null || p.GetComponent<RayCastForward>() == null)
            {
                return false;
            }
            ProjectileCollision c = p.GetComponent<ProjectileCollision>();
            if (c == null || c.damage <= 0f || c.spawnObject != null)
            {
                return false;
            }
            if (p.GetComponent<ProjectileBounce>() != null || p.GetComponent<Gravity>() != null)
            {
                return false;
            }
            if (p.GetComponent<SpawnStickyObject>() != null || p.GetComponent<StickyObject>() != null)
            {
                return false;
            }
            return !SpawnsSnakes(p);
        }

        // ------------------------------------------------------------------
        // Built once, from a normal gun and the snakes' own grenade.
        // ------------------------------------------------------------------

        static void BuildSharedParts(Weapon[] weapons)
        {
            // The holder is inactive, so templates placed under it stay inactive in the hierarchy
            // and don't run in the scene.
            s_Holder = new GameObject("PoisonGuns_Templates");
            s_Holder.SetActive(false);
            // Kept across scene loads, because the static maps keep pointing at its templates.
            UnityEngine.Object.DontDestroyOnLoad(s_Holder);

            // An empty or blank setting means the first plain gun in the list is used.
            string wanted = (Plugin.TemplateWeapon.Value ?? string.Empty).Trim().ToLowerInvariant();
            Weapon gun = null;
            GameObject grenade = null;
            // For the grenade and the rocket, the last match in list order wins.
            foreach (Weapon w in weapons)
            {
                if (w.projectile != null && w.projectile.name == "SnakeGrenade")
                {
                    grenade = w.projectile;
                }
                if (w.projectile != null && w.projectile.name == "Rocket")
                {
                    s_RocketSource = w.projectile;
                }
                if (w.isGun && IsPlainBullet(w.projectile))
                {
                    // A name match replaces an earlier non-matching pick but not an earlier match.
                    // With "pistol" wanted and plain guns Rifle, Pistol, Pistol2 in order, the
                    // pick goes Rifle, then Pistol, and stays there.
                    if (wanted.Length > 0 && w.name.ToLowerInvariant().Contains(wanted)
                        && (gun == null || !gun.name.ToLowerInvariant().Contains(wanted)))
                    {
                        gun = w;
                    }
                    if (gun == null)
                    {
                        gun = w;
                    }
                }
            }

            if (gun == null)
            {
                Plugin.Log.LogError("Could not find a normal gun to copy a bullet from. "
                    + "Snake weapons were left unchanged.");
                return;
            }

            s_PlainBullet = gun.projectile;
            // Copies are only built after s_PlainBullet is set, so the default of 32 is replaced
            // before any copy reads it.
            s_BaseDamage = s_PlainBullet.GetComponent<ProjectileCollision>().damage;
            Plugin.Log.LogInfo("Poison bullets are built from '" + gun.name + "' (" + s_PlainBullet.name
                + ", " + s_BaseDamage + " damage).");

            if (grenade != null)
            {
                // Only a child named "Sphere" directly under the grenade root is found.
                Transform ball = grenade.transform.Find("Sphere");
                if (ball != null)
                {
                    s_OrbSource = ball.gameObject;
                }
                SpawnObjectAfterDelay boom = grenade.GetComponent<SpawnObjectAfterDelay>();
                if (boom != null && boom.objectToSpawn != null)
                {
                    // The explosion looked up is the one the grenade spawns after its delay, not
                    // one on the grenade itself.
                    Transform smaller = boom.objectToSpawn.transform.Find("ExplosionSmaller");
                    if (smaller != null)
                    {
                        // Copied into the holder before tinting, so the game's own explosion keeps
                        // its colors.
                        s_BlastVisual = UnityEngine.Object.Instantiate(smaller.gameObject, s_Holder.transform);
                        s_BlastVisual.name = "PoisonBlast";
                        Tint(s_BlastVisual, Plugin.ParsedColor);
                    }
                }
            }
            if (s_OrbSource == null)
            {
                Plugin.Log.LogWarning("Snake grenade ball not found; poison projectiles will have no orb.");
            }
            if (s_BlastVisual == null)
            {
                Plugin.Log.LogWarning("Snake bomb explosion not found; poison blasts will be invisible.");
            }
        }

        static GameObject GetReplacement(GameObject original)
        {
            GameObject existing;
            // A cached null is returned as well, so a projectile that got nothing is not examined
            // again.
            if (s_Replacements.TryGetValue(original, out existing))
            {
                return existing;
            }

            GameObject copy = null;
            Kind kind = KindOf(original);
            // With no plain bullet every kind builds nothing, so no weapon is swapped.
            if (kind != Kind.None && s_PlainBullet != null)
            {
                switch (kind)
                {
                    case Kind.Bullet:
                        // Every kind other than None ends in a built copy, but the result is still
                        // checked before it is registered.
                        copy = MakeBullet("PoisonBullet", s_Holder.transform);
                        break;
                    case Kind.Shotgun:
                        copy = MakeShotgun(original);
                        break;
                    case Kind.Rocket:
                        copy = MakeRocket(false);
                        break;
                    case Kind.Seeker:
                        copy = MakeRocket(true);
                        break;
                    case Kind.Grenade:
                        copy = MakeGrenade(original);
                        break;
                }
                if (copy != null)
                {
                    s_PoisonProjectiles.Add(copy);
                    Plugin.Log.LogInfo("Built " + copy.name + " to replace " + original.name + ".");
                }
            }
            // Stored even when null, which marks the projectile as done.
            s_Replacements[original] = copy;
            return copy;
        }

        // A copy of the normal gun's bullet with its own speed, damage, poison, tint and orb.
        static GameObject BuildFlyingProjectile(string name, Transform parent, float speed, float orbSize,
            float impact, float poisonOnHit, float trailWidth)
        {
            // The copy keeps all the plain bullet's components; only the settings below are
            // changed.
            GameObject obj = UnityEngine.Object.Instantiate(s_PlainBullet, parent);
            obj.name = name;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            // Speed is at least 0.5. Friction is zeroed on every raycast mover in the copy.
            foreach (RayCastForward ray in obj.GetComponentsInChildren<RayCastForward>(true))
            {
                ray.speed = Mathf.Max(0.5f, speed);
                ray.friction = 0f;
            }
            // Lifetime is only ever raised, never shortened below the bullet's own.
            foreach (RemoveAfterSeconds expire in obj.GetComponentsInChildren<RemoveAfterSeconds>(true))
            {
                expire.time = Mathf.Max(expire.time, Plugin.BulletLifetime.Value);
            }
            ProjectileCollision hit = obj.GetComponent<ProjectileCollision>();
            // Impact multipliers below zero become 0. With a base damage of 32 and a multiplier of
            // 0.5, a hit deals 16.
            hit.damage = s_BaseDamage * Mathf.Max(0f, impact);
            hit.SpecialEffect = PoisonBullet.HitMessage;
            // Lingering after a hit is capped at 3 seconds and never lengthened.
            hit.secondsToDestroyAfterCollision = Mathf.Min(hit.secondsToDestroyAfterCollision, 3f);

            // Poison carried on hit uses the same base: 32 and 0.25 give 8 poison.
            var carried = obj.AddComponent<PoisonBullet>();
            carried.poisonDamage = s_BaseDamage * Mathf.Max(0f, poisonOnHit);
            Tint(obj, Plugin.ParsedColor);
            // Widens the copied trail: 1.5 for bullets, 2 for rockets, 3 for seekers before the
            // seeker's own width replaces it.
            foreach (TrailRenderer tr in obj.GetComponentsInChildren<TrailRenderer>(true))
            {
                tr.widthMultiplier *= trailWidth;
            }
            var proj = obj.AddComponent<PoisonProjectile>();

            // Without a grenade ball the projectile simply has no orb.
            if (s_OrbSource != null)
            {
                GameObject orb = UnityEngine.Object.Instantiate(s_OrbSource, obj.transform);
                orb.name = "PoisonOrb";
                // Forced active so the orb shows whatever state the source ball had.
                orb.SetActive(true);
                orb.transform.localPosition = Vector3.zero;
                orb.transform.localRotation = Quaternion.identity;
                orb.transform.localScale = Vector3.one * Mathf.Max(0.05f, orbSize);
                // Colliders, rigidbodies and scripts are removed at once so the orb is only a
                // visual and can't collide or act on its own. DestroyImmediate is used because
                // templates may be copied again within the same frame.
                foreach (Collider c in orb.GetComponentsInChildren<Collider>(true))
                {
                    UnityEngine.Object.DestroyImmediate(c);
                }
                foreach (Rigidbody r in orb.GetComponentsInChildren<Rigidbody>(true))
                {
                    UnityEngine.Object.DestroyImmediate(r);
                }
                foreach (MonoBehaviour m in orb.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    UnityEngine.Object.DestroyImmediate(m);
                }
                Tint(orb, Plugin.ParsedColor);
                proj.orb = orb;
            }
            return obj;
        }

        // A poison bullet with the bullet settings.
        static GameObject MakeBullet(string name, Transform parent)
        {
            // Pellets of the shotgun shell share these same bullet settings.
            return BuildFlyingProjectile(name, parent,
                Plugin.BulletSpeed.Value, Plugin.BulletOrbSize.Value, Plugin.ImpactDamageMultiplier.Value,
                Plugin.PoisonDamageMultiplier.Value, 1.5f);
        }

        // One poison pellet for each snake the original shell spawns, at the same angles and heights.
        static GameObject MakeShotgun(GameObject original)
        {
            // An empty parent that keeps the pellets grouped; firing it releases all of them
            // together.
            GameObject shell = new GameObject("PoisonShotgunShell");
            shell.transform.SetParent(s_Holder.transform, false);
            // The shell outlives its pellets' configured lifetime by 4 seconds.
            shell.AddComponent<RemoveAfterSeconds>().time = Plugin.BulletLifetime.Value + 4f;

            var angles = new List<Vector3>();
            var heights = new List<float>();
            // Only the first SnakeSpawner found in the original is read.
            SnakeSpawner spawner = original.GetComponentInChildren<SnakeSpawner>(true);
            if (spawner != null)
            {
                // The spawn list is read by reflection from the field named "Spawns".
                var spawns = AccessTools.Field(typeof(SnakeSpawner), "Spawns")
                    .GetValue(spawner) as List<SnakeSpawner.Spawn>;
                if (spawns != null)
                {
                    foreach (SnakeSpawner.Spawn s in spawns)
                    {
                        angles.Add(s.Rot);
                        heights.Add(s.Pos.y);
                    }
                }
            }
            // With no spawns found, three pellets are used: straight at height 0, -20 degrees at
            // +0.4, and +20 degrees at -0.4.
            if (angles.Count == 0)
            {
                angles.Add(Vector3.zero);
                heights.Add(0f);
                angles.Add(new Vector3(-20f, 0f, 0f));
                heights.Add(0.4f);
                angles.Add(new Vector3(20f, 0f, 0f));
                heights.Add(-0.4f);
            }

            // Angle and height share an index, so pellet i takes spawn i's rotation and its Y
            // offset only.
            for (int i = 0; i < angles.Count; i++)
            {
                GameObject pellet = MakeBullet("PoisonPellet" + i, shell.transform);
                pellet.transform.localRotation = Quaternion.Euler(angles[i]);
                pellet.transform.localPosition = new Vector3(0f, heights[i], 0f);
                foreach (RayCastForward ray in pellet.GetComponentsInChildren<RayCastForward>(true))
                {
                    // Spread is at least 0.
                    ray.spread = Mathf.Max(0f, Plugin.ShotgunPelletSpread.Value);
                }
            }
            return shell;
        }

        // A poison rocket, or a homing seeker, whose poison comes from a blast where it lands.
        static GameObject MakeRocket(bool seeker)
        {
            GameObject obj;
            PoisonProjectile proj;
            if (!seeker)
            {
                obj = BuildFlyingProjectile("PoisonRocket", s_Holder.transform,
                    Plugin.RocketSpeed.Value, Plugin.RocketOrbSize.Value, Plugin.RocketImpactDamage.Value,
                    0f, 2f); // 0: the blast on landing does the poison instead
                // Blast values are set on the PoisonProjectile that BuildFlyingProjectile added.
                proj = obj.GetComponent<PoisonProjectile>();
                proj.blastRadius = Plugin.RocketBlastRadius.Value;
                // Blast poison also scales from base damage, for example 32 times 0.5 is 16.
                proj.blastPoison = s_BaseDamage * Plugin.RocketBlastPoison.Value;
                // Null when no RPG rocket was seen, and the rocket then keeps its plain orb and
                // trail.
                GameObject model = BuildRocketModel(obj.transform);
                if (model != null)
                {
                    // The rocket model replaces the orb, and the trail is hidden.
                    if (proj.orb != null)
                    {
                        // DestroyImmediate, so the old orb is gone before proj.orb points at the
                        // model.
                        UnityEngine.Object.DestroyImmediate(proj.orb);
                    }
                    proj.orb = model;
                    foreach (TrailRenderer tr in obj.GetComponentsInChildren<TrailRenderer>(true))
                    {
                        tr.enabled = false;
                    }
                    // The spin is added to the model only, not to the whole projectile.
                    model.AddComponent<PoisonSpin>().degreesPerSecond = Plugin.RocketSpinSpeed.Value;
                }
            }
            else
            {
                obj = BuildFlyingProjectile("PoisonSeeker", s_Holder.transform,
                    Plugin.SeekerSpeed.Value, Plugin.SeekerOrbSize.Value, Plugin.SeekerImpactDamage.Value,
                    0f, 3f);
                proj = obj.GetComponent<PoisonProjectile>();
                proj.blastRadius = Plugin.SeekerBlastRadius.Value;
                proj.blastPoison = s_BaseDamage * Plugin.SeekerBlastPoison.Value;
                // The seeker trail is short and tapers from full width to zero, with its end faded
                // to transparent alpha.
                foreach (TrailRenderer tr in obj.GetComponentsInChildren<TrailRenderer>(true))
                {
                    tr.time = 0.7f;
                    tr.minVertexDistance = 0.05f;
                    tr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                    // Replaces the width multiplied earlier in BuildFlyingProjectile; the minimum
                    // is 0.05.
                    tr.widthMultiplier = Mathf.Max(0.05f, Plugin.SeekerOrbSize.Value);
                    Color c = tr.endColor;
                    tr.endColor = new Color(c.r, c.g, c.b, 0f);
                }
                // Homing applies only to the seeker.
                PoisonHoming homing = obj.AddComponent<PoisonHoming>();
                homing.turnRate = Plugin.SeekerTurnRate.Value;
                homing.range = Plugin.SeekerRange.Value;
            }

            // Both rocket kinds share one blast visual, which may be null and leaves the blast
            // unseen.
            proj.blastVisual = s_BlastVisual;
            // The blast carries the poison, so the shot itself carries none and plays no hit effect.
            UnityEngine.Object.DestroyImmediate(obj.GetComponent<PoisonBullet>());
            obj.GetComponent<ProjectileCollision>().SpecialEffect = string.Empty;
            return obj;
        }

        // The RPG's own rocket, copied from its active children without physics or scripts,
        // scaled by the configured model scale and with its emitters tinted.
        static GameObject BuildRocketModel(Transform parent)
        {
            // The rocket source comes from BuildSharedParts; without it the caller keeps the orb.
            if (s_RocketSource == null)
            {
                Plugin.Log.LogWarning("RPG rocket not found; the poison rocket keeps the plain orb.");
                return null;
            }
            GameObject model = new GameObject("PoisonRocketModel");
            model.transform.SetParent(parent, false);
            // The source's own scale times the configured scale, which is at least 0.1. A source
            // at scale 2 with a setting of 0.5 gives 1.
            model.transform.localScale = s_RocketSource.transform.localScale
                * Mathf.Max(0.1f, Plugin.RocketModelScale.Value);
            model.transform.localRotation = Quaternion.identity;

            // Only direct children are copied; the rocket root itself and any inactive children
            // are left out.
            foreach (Transform child in s_RocketSource.transform)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                GameObject part = UnityEngine.Object.Instantiate(child.gameObject, model.transform);
                part.name = child.name;
                // Each part keeps its local transform relative to the new model root.
                part.transform.localPosition = child.localPosition;
                part.transform.localRotation = child.localRotation;
                part.transform.localScale = child.localScale;

                // Joints go first because a joint needs the Rigidbody on its object.
                foreach (Joint joint in part.GetComponentsInChildren<Joint>(true))
                {
                    UnityEngine.Object.DestroyImmediate(joint);
                }
                foreach (Collider c in part.GetComponentsInChildren<Collider>(true))
                {
                    UnityEngine.Object.DestroyImmediate(c);
                }
                foreach (Rigidbody r in part.GetComponentsInChildren<Rigidbody>(true))
                {
                    UnityEngine.Object.DestroyImmediate(r);
                }
                foreach (MonoBehaviour m in part.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    UnityEngine.Object.DestroyImmediate(m);
                }
                // Only particle parts without a mesh are recolored, so solid rocket parts keep
                // their look.
                ParticleSystem sparks = part.GetComponent<ParticleSystem>();
                if (sparks != null && part.GetComponent<MeshRenderer>() == null)
                {
                    ParticleSystem.MainModule main = sparks.main;
                    main.startColor = new ParticleSystem.MinMaxGradient(Plugin.ParsedColor);
                    ParticleSystemRenderer pr = part.GetComponent<ParticleSystemRenderer>();
                    if (pr != null)
                    {
                        // The shared material array is edited as a copy and assigned back so the
                        // change takes effect.
                        Material[] mats = pr.sharedMaterials;
                        for (int i = 0; i < mats.Length; i++)
                        {
                            mats[i] = TintedMaterial(mats[i], Plugin.ParsedColor);
                        }
                        pr.sharedMaterials = mats;
                    }
                }
            }
            return model;
        }

        // The real grenade, copied and tinted, with the snakes taken off its fuse and all
        // of it put into its own blast.
        static GameObject MakeGrenade(GameObject original)
        {
            // Unlike the flying kinds, the grenade keeps the original's components and model.
            GameObject grenade = UnityEngine.Object.Instantiate(original, s_Holder.transform);
            grenade.name = "PoisonGrenade";
            Tint(grenade, Plugin.ParsedColor);
            var proj = grenade.AddComponent<PoisonGrenade>();
            // Only a SpawnObjectAfterDelay on the root is read and switched off.
            SpawnObjectAfterDelay boom = grenade.GetComponent<SpawnObjectAfterDelay>();
            if (boom != null)
            {
                // The poison grenade keeps the same fuse as the snake grenade; without the
                // component, PoisonGrenade keeps its own fuse.
                proj.fuse = boom.secondsBeforeSpawn;
                // Disabled so the copy's own snake spawning is switched off.
                boom.enabled = false;
            }
            proj.blastRadius = Plugin.GrenadeBlastRadius.Value;
            proj.blastPoison = s_BaseDamage * Plugin.GrenadeBlastPoison.Value;
            proj.blastVisual = s_BlastVisual;
            return grenade;
        }

        // Every renderer in a copy gets a tinted copy of its material, so the originals are
        // never colored.
        static void Tint(GameObject root, Color color)
        {
            // Trail and line colors take the new hue but keep each end's own alpha.
            foreach (TrailRenderer t in root.GetComponentsInChildren<TrailRenderer>(true))
            {
                t.startColor = new Color(color.r, color.g, color.b, t.startColor.a);
                t.endColor = new Color(color.r, color.g, color.b, t.endColor.a);
                t.sharedMaterial = TintedMaterial(t.sharedMaterial, color);
            }
            foreach (LineRenderer l in root.GetComponentsInChildren<LineRenderer>(true))
            {
                l.startColor = new Color(color.r, color.g, color.b, l.startColor.a);
                l.endColor = new Color(color.r, color.g, color.b, l.endColor.a);
                l.sharedMaterial = TintedMaterial(l.sharedMaterial, color);
            }
            foreach (SpriteRenderer s in root.GetComponentsInChildren<SpriteRenderer>(true))
            {
                // Sprites are tinted through their color only, with no material copy.
                s.color = new Color(color.r, color.g, color.b, s.color.a);
            }
            foreach (MeshRenderer m in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                m.sharedMaterial = TintedMaterial(m.sharedMaterial, color);
            }
            // Particle start colors are replaced whole, alpha included, by the given color.
            foreach (ParticleSystem p in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = p.main;
                main.startColor = new ParticleSystem.MinMaxGradient(color);
            }
        }

        static Material TintedMaterial(Material original, Color color)
        {
            // A renderer with no material gets null back.
            if (original == null)
            {
                return null;
            }
            Material existing;
            if (s_Tinted.TryGetValue(original, out existing))
            {
                return existing;
            }
            // A new material, so the source stays unchanged.
            Material m = new Material(original);
            m.name = original.name + " (Poison)";
            // Only properties the shader has are set, and both color properties keep their alpha.
            if (m.HasProperty("_Color"))
            {
                m.SetColor("_Color", new Color(color.r, color.g, color.b, m.GetColor("_Color").a));
            }
            if (m.HasProperty("_TintColor"))
            {
                m.SetColor("_TintColor", new Color(color.r, color.g, color.b, m.GetColor("_TintColor").a));
            }
            if (m.HasProperty("_EmissionColor"))
            {
                // Emission is set to the full color, alpha included.
                m.SetColor("_EmissionColor", color);
            }
            // Both the source and the copy map to the copy, so tinting an already tinted object
            // reuses it instead of copying again.
            s_Tinted[original] = m;
            s_Tinted[m] = m;
            return m;
        }

        static void LogWeapons(Weapon[] weapons)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("Snake weapons swapped (weapon | now fires):");
            foreach (Weapon w in weapons)
            {
                WeaponState st;
                // Weapons that were never swapped are left out of the list.
                if (!s_States.TryGetValue(w, out st)) continue;
                sb.Append("  ").Append(w.name).Append(" | ").Append(st.poisonProjectile.name).AppendLine();
            }
            sb.Append("(Online matches use the original snakes.)");
            Plugin.Log.LogInfo(sb.ToString());
        }
    }
}
