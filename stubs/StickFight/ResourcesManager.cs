// Stand-in for Stick Fight: The Game's resources (Assembly-CSharp, LevelEditor): the character prefab
// with its body parts and the game's weapons, each with the projectile the plugin knows it by. The
// prefabs sit under an inactive holder, out of play, as Unity keeps prefabs. Not the game's code or data.
using UnityEngine;

namespace LevelEditor
{
    public class ResourcesManager
    {
        static ResourcesManager s_Instance;
        public static ResourcesManager Instance => s_Instance ?? (s_Instance = new ResourcesManager());

        public GameObject CharacterObject;
        readonly Transform m_Prefabs;

        ResourcesManager()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            m_Prefabs = prefabs.transform;
            CharacterObject = Character();
        }

        static GameObject Make(string name, Transform parent, Vector3 localPosition, params System.Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        static Material Paint(string name, string colorProperty)
        {
            var material = new Material(name);
            material.SetColor(colorProperty, Color.white);
            return material;
        }

        GameObject Character()
        {
            var root = Make("Character", m_Prefabs, Vector3.zero, typeof(Controller), typeof(Fighting), typeof(HealthHandler), typeof(CharacterInformation));
            foreach (var (part, height) in new[] { ("Head", 1.6f), ("Torso", 1f), ("Legs", 0.4f) })
            {
                var body = Make(part, root.transform, new Vector3(0f, height, 0f), typeof(Collider), typeof(Rigidbody), typeof(BodyPart));
                body.GetComponent<BodyPart>().health = root.GetComponent<HealthHandler>();
                if (part == "Torso") body.AddComponent<Torso>();
            }
            Make("DamageParticle", root.transform, new Vector3(0f, 1f, 0f), typeof(ParticleSystem), typeof(DamageParticle));

            var weapons = Make("Weapons", root.transform, new Vector3(0f, 1f, 0.8f)).transform;
            var snake = Make("Snake", m_Prefabs, Vector3.zero, typeof(SnakeAI));
            AddWeapon(weapons, "Pistol", Bullet("Bullet", 25f, null), 10, "GUNS", true);
            AddWeapon(weapons, "RPG", Rocket(), 2, "EXPLOSIVES", true);
            AddWeapon(weapons, "Snake Gun", Bullet("SnakeBullet", 10f, snake), 6, "SNAKE", true);
            AddWeapon(weapons, "Snake Minigun", Bullet("SnakeMinigunBullet", 8f, snake), 4, "SNAKE", true, true);
            AddWeapon(weapons, "Snake Shotgun", Shell(), 6, "SNAKE", true);
            AddWeapon(weapons, "Snake Launcher", Bullet("SnakeBulletBig", 15f, snake), 10, "SNAKE", true);
            AddWeapon(weapons, "Flying Snake", Bullet("SnakeBulletBigFly", 15f, snake), 10, "SNAKE", true);
            AddWeapon(weapons, "Snake Grenade", Grenade(snake), 6, "SNAKE", false);
            return root;
        }

        static void AddWeapon(Transform weapons, string name, GameObject projectile, int rarity, string category, bool isGun, bool fullAuto = false)
        {
            var weapon = Make(weapons.childCount + " " + name, weapons, Vector3.zero, typeof(Weapon)).GetComponent<Weapon>();
            weapon.projectile = projectile;
            weapon.Rarity = rarity;
            weapon.category = category;
            weapon.isGun = isGun;
            weapon.fullAuto = fullAuto;
            weapon.recoil = 20f;
            weapon.torsoRecoil = 10f;
        }

        GameObject Bullet(string name, float damage, GameObject spawn)
        {
            var bullet = Make(name, m_Prefabs, Vector3.zero, typeof(RayCastForward), typeof(ProjectileCollision), typeof(TrailRenderer), typeof(RemoveAfterSeconds));
            var hit = bullet.GetComponent<ProjectileCollision>();
            hit.damage = damage;
            hit.spawnObject = spawn;
            bullet.GetComponent<TrailRenderer>().sharedMaterial = Paint("Trail", "_Color");
            bullet.GetComponent<RemoveAfterSeconds>().time = 3f;
            return bullet;
        }

        // The RPG's rocket: a few model children, one of them sparks, and one switched off.
        GameObject Rocket()
        {
            var rocket = Make("Rocket", m_Prefabs, Vector3.zero, typeof(RayCastForward), typeof(ProjectileCollision), typeof(RemoveAfterSeconds));
            rocket.GetComponent<RayCastForward>().speed = 30f;
            var hit = rocket.GetComponent<ProjectileCollision>();
            hit.damage = 50f;
            hit.spawnObject = Make("Explosion", m_Prefabs, Vector3.zero, typeof(ParticleSystem));
            Make("Body", rocket.transform, Vector3.zero, typeof(MeshRenderer), typeof(Collider), typeof(Rigidbody))
                .GetComponent<MeshRenderer>().sharedMaterial = Paint("Rocket", "_Color");
            Make("Sparks", rocket.transform, new Vector3(0f, 0f, -0.5f), typeof(ParticleSystem), typeof(ParticleSystemRenderer))
                .GetComponent<ParticleSystemRenderer>().sharedMaterial = Paint("Sparks", "_TintColor");
            Make("Smoke", rocket.transform, new Vector3(0f, 0f, -1f), typeof(ParticleSystem)).SetActive(false);
            return rocket;
        }

        GameObject Shell()
        {
            var shell = Make("BulletShotgunSnake", m_Prefabs, Vector3.zero, typeof(SnakeSpawner), typeof(RemoveAfterSeconds));
            var spawner = shell.GetComponent<SnakeSpawner>();
            spawner.Add(new Vector3(0f, 0.45f, 0f), new Vector3(-12f, 0f, 0f));
            spawner.Add(new Vector3(0f, 0.15f, 0f), new Vector3(-4f, 0f, 0f));
            spawner.Add(new Vector3(0f, -0.15f, 0f), new Vector3(4f, 0f, 0f));
            spawner.Add(new Vector3(0f, -0.45f, 0f), new Vector3(12f, 0f, 0f));
            return shell;
        }

        // A ball that, after its fuse, spawns a bomb: a smoke puff and three snakes.
        GameObject Grenade(GameObject snake)
        {
            var bomb = Make("SnakeBomb", m_Prefabs, Vector3.zero);
            var puff = Make("ExplosionSmaller", bomb.transform, Vector3.zero, typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(RemoveAfterSeconds));
            puff.GetComponent<ParticleSystemRenderer>().sharedMaterial = Paint("Smoke", "_TintColor");
            for (int i = 0; i < 3; i++) Object.Instantiate(snake, bomb.transform).name = "Snake";

            var grenade = Make("SnakeGrenade", m_Prefabs, Vector3.zero, typeof(Rigidbody), typeof(RandomValue), typeof(SpawnObjectAfterDelay));
            Make("Sphere", grenade.transform, Vector3.zero, typeof(MeshRenderer), typeof(Collider))
                .GetComponent<MeshRenderer>().sharedMaterial = Paint("Grenade", "_Color");
            var fuse = grenade.GetComponent<SpawnObjectAfterDelay>();
            fuse.objectToSpawn = bomb;
            fuse.secondsBeforeSpawn = 3f;
            return grenade;
        }
    }
}
