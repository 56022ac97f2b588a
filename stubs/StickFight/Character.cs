// Stand-in for Stick Fight: The Game's fighters (Assembly-CSharp): health, death and respawn, the
// players alive and the match kind; written here from what PoisonGuns calls, not the game's code.
using System.Collections.Generic;
using UnityEngine;

public class Controller : MonoBehaviour
{
    public bool HasControl = true;
}

public class Fighting : MonoBehaviour
{
    // The game readies the fighter's weapons here. The stand-in's weapons are ready as the prefab
    // holds them, so there is nothing left to do; PoisonGuns swaps the snake weapons after it.
    private void Start() { }
}

public enum DamageType { Other, Poison }

public class CharacterInformation : MonoBehaviour
{
    public bool isDead;
}

public class Torso : MonoBehaviour { }

public class DamageParticle : MonoBehaviour { }

public class BodyPart : MonoBehaviour
{
    public bool isGun;
    public HealthHandler health;
}

public class HealthHandler : MonoBehaviour
{
    public float health = 100f;
    public float sinceSpawn;
    /// <summary>Who dealt the last damage, and of what type.</summary>
    public Controller lastDamager;
    public DamageType lastDamageType;

    private void Update()
    {
        sinceSpawn += Time.deltaTime;
    }

    // Lowers health and says whether it did: not when already dead. A fighter at 0 dies.
    public bool TakeDamage(float damage, Controller damager, DamageType type, bool playEffect, Vector3 position, Vector3 direction)
    {
        var info = GetComponent<CharacterInformation>();
        if (info.isDead) return false;
        health -= damage;
        lastDamager = damager;
        lastDamageType = type;
        if (health <= 0f)
        {
            info.isDead = true;
            GameManager.Instance.playersAlive.Remove(GetComponent<Controller>());
        }
        return true;
    }

    public void Respawn()
    {
        health = 100f;
        sinceSpawn = 0f;
        GetComponent<CharacterInformation>().isDead = false;
        var controller = GetComponent<Controller>();
        if (!GameManager.Instance.playersAlive.Contains(controller)) GameManager.Instance.playersAlive.Add(controller);
    }
}

public class GameManager
{
    static GameManager s_Instance;
    public static GameManager Instance => s_Instance ?? (s_Instance = new GameManager());

    public List<Controller> playersAlive = new List<Controller>();

    // A fighter from the character prefab; its Fighting.Start runs on its first frame.
    public Controller SpawnPlayer(Vector3 position, Quaternion rotation)
    {
        var fighter = Object.Instantiate(LevelEditor.ResourcesManager.Instance.CharacterObject, position, rotation).GetComponent<Controller>();
        playersAlive.Add(fighter);
        return fighter;
    }
}

public static class MatchmakingHandler
{
    public static bool IsNetworkMatch { get; set; }
}
