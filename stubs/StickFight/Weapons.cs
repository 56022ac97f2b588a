// Stand-in for Stick Fight: The Game's weapons and projectiles (Assembly-CSharp): firing, flight, hits,
// timed removal and timed spawns; written here from what PoisonGuns calls, not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Weapon : MonoBehaviour
{
    public GameObject projectile;
    public float recoil, torsoRecoil;
    public bool fullAuto, isGun;
    public int Rarity;
    /// <summary>The weapon menu's category.</summary>
    public string category;

    // Fires the projectile from the weapon along its forward, credited to the fighter holding it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject ActuallyShoot()
    {
        var shot = Instantiate(projectile, transform.position, transform.rotation);
        var shooter = GetComponentInParent<Controller>();
        foreach (var hit in shot.GetComponentsInChildren<ProjectileCollision>(true)) hit.damager = shooter;
        foreach (var fuse in shot.GetComponentsInChildren<SpawnObjectAfterDelay>(true)) fuse.damager = shooter;
        return shot;
    }
}

public class RayCastForward : MonoBehaviour
{
    public float speed = 120f, friction, spread;

    private void Start()
    {
        if (spread > 0f) transform.Rotate(Random.Range(-spread, spread), 0f, 0f);
    }

    // Moves along forward; the first other fighter's collider on the way is hit, and the ray stops.
    private void Update()
    {
        var from = transform.position;
        var step = transform.forward * (speed * Time.deltaTime);
        speed -= speed * friction * Time.deltaTime;
        var collision = GetComponent<ProjectileCollision>();
        var shooter = collision != null && collision.damager != null ? collision.damager.transform.root : null;
        Collider hit = null;
        var nearest = float.MaxValue;
        foreach (var c in Physics.OverlapSphere(from + step * 0.5f, step.magnitude * 0.5f))
        {
            if (c.GetComponentInParent<BodyPart>() == null || c.transform.root == shooter) continue;
            var along = Mathf.Clamp(Vector3.Dot(c.transform.position - from, step.normalized), 0f, step.magnitude);
            if ((from + step.normalized * along - c.transform.position).magnitude <= c.radius && along < nearest)
            {
                nearest = along;
                hit = c;
            }
        }
        if (hit == null)
        {
            transform.position = from + step;
            return;
        }
        transform.position = from + step.normalized * nearest;
        enabled = false;
        if (collision != null) collision.Hit(hit);
    }
}

public class ProjectileCollision : MonoBehaviour
{
    public float damage = 25f;
    public GameObject spawnObject;
    public string SpecialEffect = string.Empty;
    public float secondsToDestroyAfterCollision = 5f;
    public Controller damager;
    private float m_DestroyIn = -1f;

    public void Hit(Collider collider)
    {
        var part = collider.GetComponentInParent<BodyPart>();
        if (part != null && part.health != null)
            part.health.TakeDamage(damage, damager, DamageType.Other, true, transform.position, transform.forward);
        if (!string.IsNullOrEmpty(SpecialEffect)) SendMessage(SpecialEffect, collider.GetComponent<Rigidbody>());
        if (spawnObject != null) Instantiate(spawnObject, transform.position, transform.rotation);
        m_DestroyIn = secondsToDestroyAfterCollision;
    }

    private void Update()
    {
        if (m_DestroyIn >= 0f && (m_DestroyIn -= Time.deltaTime) <= 0f) Destroy(gameObject);
    }
}

public class RemoveAfterSeconds : MonoBehaviour
{
    public float time = 5f;
    private float m_Age;

    private void Update()
    {
        if ((m_Age += Time.deltaTime) >= time) Destroy(gameObject);
    }
}

public class SpawnObjectAfterDelay : MonoBehaviour
{
    public GameObject objectToSpawn;
    public float secondsBeforeSpawn = 3f;
    public Controller damager;
    private float m_Age;
    private bool m_Spawned;

    private void Update()
    {
        if (m_Spawned || (m_Age += Time.deltaTime) < secondsBeforeSpawn) return;
        m_Spawned = true;
        Instantiate(objectToSpawn, transform.position, transform.rotation);
    }
}

// Rolls a random scale for its object's timings when it comes alive.
public class RandomValue : MonoBehaviour
{
    public float min = 0.8f, max = 1.2f, value;

    private void Awake()
    {
        value = Random.Range(min, max);
    }
}

// Where a snake shotgun shell's snakes come out: a position and an angle each.
public class SnakeSpawner : MonoBehaviour
{
    public struct Spawn
    {
        public Vector3 Pos;
        public Vector3 Rot;
    }

    private List<Spawn> Spawns = new List<Spawn>();

    internal void Add(Vector3 pos, Vector3 rot) => Spawns.Add(new Spawn { Pos = pos, Rot = rot });
}

// Kinds the plugin recognises projectiles by; their behaviour is not needed here.
public class SnakeAI : MonoBehaviour { }
public class SpawnObject : MonoBehaviour { public GameObject obj; }
public class SpawnObjectInRandomRange : MonoBehaviour { public GameObject obj; }
public class SpawnStickyObject : MonoBehaviour { public GameObject stickyObject; }
public class StickyObject : MonoBehaviour { }
public class ProjectileBounce : MonoBehaviour { }
public class Gravity : MonoBehaviour { }
