/*
 * Checks the projectiles the poison weapons fire. Game.Fight sets a shooter and a target apart,
 * Game.Fire returns the fired object, and Game.Run steps time until the hits and blasts have
 * played out. The shotgun's pellets, the rocket's model and spin, and the blast's falloff,
 * once-per-fighter rule and self damage are read from the result. The seeker's choice of target
 * and the grenade's fuse are checked in the same way.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ProjectileTests
{
    [Fact]
    public void PoisonShotgun_CarriesAPelletPerSnake_AtItsAngleAndHeight_AndThePelletsPoison()
    {
        var (shooter, target) = Game.Fight();
        var pellets = Game.Fire(shooter, "Snake Shotgun").GetComponentsInChildren<RayCastForward>();
        // There are four pellets 0.3 apart. Each angle is the negated arcsine of the rotated
        // forward's y, in degrees, so the top pellet at 0.45 points 12° up.
        Assert.Equal(new[] { 0.45f, 0.15f, -0.15f, -0.45f }, pellets.Select(p => p.transform.localPosition.y));
        Assert.Equal(new[] { -12.0, -4.0, 4.0, 12.0 }, pellets.Select(p => Math.Round(-Math.Asin((p.transform.localRotation * Vector3.forward).y) * Mathf.Rad2Deg, 3)));
        // 7 is the ShotgunPelletSpread setting.
        Assert.All(pellets, p => Assert.Equal(7f, p.spread));

        Game.Run(4f);
        // Losing more than one impact and one dose means at least two pellets hit.
        Assert.True(Game.Health(target) < 100f - 12.5f - 25f);
        Assert.Equal(DamageType.Poison, target.GetComponent<HealthHandler>().lastDamageType);
    }

    [Fact]
    public void PoisonLauncher_FliesWithTheRpgsRocket_ThenPoisonsWhoIsInTheBlast()
    {
        var (shooter, target) = Game.Fight();
        var rocket = Game.Fire(shooter, "Snake Launcher");
        // The poison rocket moves at the RPG's speed of 7, and its trail is turned off in favour
        // of a green model with sparks.
        Assert.Equal(7f, rocket.GetComponent<RayCastForward>().speed);
        Assert.False(rocket.GetComponent<TrailRenderer>().enabled);
        var model = rocket.transform.Find("PoisonRocketModel");
        Assert.Equal(new[] { "Body", "Sparks" }, model.Cast<Transform>().Select(t => t.name));
        Assert.Equal(Game.Green, model.Find("Sparks").GetComponent<ParticleSystem>().main.startColor.color);
        // The model's roll must change within 0.1 s, which shows it spins.
        var roll = model.localRotation;
        Game.Run(0.1f);
        Assert.NotEqual(roll, model.localRotation);

        Game.Run(4f);
        // 25 on impact, then BlastPoison's 50 falling off from where it stopped, just inside the torso's collider
        Assert.InRange(Game.Health(target), 100f - 25f - 50f, 100f - 25f - 50f * 0.9f);
        // The shooter stands outside the blast and is not hurt.
        Assert.Equal(100f, Game.Health(shooter));
        var blast = Object.FindObjectsOfType<ParticleSystem>().Single(p => p.name == "PoisonBlast(Clone)");
        Assert.Equal(Game.Green, blast.main.startColor.color);
    }

    [Fact]
    public void PoisonBlast_FallsToHalfAtTheEdge_OncePerFighter_AndReachesTheShooterOnlyWithSelfDamage()
    {
        // The target stands 20 away, so each blast below is placed by hand.
        var (shooter, target) = Game.Fight(distance: 20f);
        Blast(shooter, new Vector3(0f, 1f, 20f)); // on the target's torso: three colliders, one full dose
        Assert.Equal(50f, Game.Health(target), 2);
        Assert.Equal(100f, Game.Health(shooter));

        target.GetComponent<HealthHandler>().Respawn();
        Blast(shooter, new Vector3(0f, 1f, 24.4f)); // 4.4 from the torso, BlastRadius 4.5
        // 4.4/4.5 ≈ 0.978, so the dose is 50 × (1 − 0.489) ≈ 25.56 and leaves about 74.44.
        Assert.Equal(100f - 50f * (1f - 0.5f * 4.4f / 4.5f), Game.Health(target), 2);

        // A blast on the shooter's own spot hurts it only while SelfDamage is on.
        Blast(shooter, new Vector3(0f, 1f, 0f));
        Assert.Equal(50f, Game.Health(shooter), 2);
        shooter.GetComponent<HealthHandler>().Respawn();
        Game.Set("PoisonEffect", "SelfDamage", false);
        Blast(shooter, new Vector3(0f, 1f, 0f));
        Assert.Equal(100f, Game.Health(shooter));
    }

    /// <summary>
    /// The grenade serves as the blast's source, moved to the given point. The 7 s cover its fuse
    /// and then the ticks.
    /// </summary>
    static void Blast(Controller shooter, Vector3 at)
    {
        Game.Fire(shooter, "Snake Grenade").transform.position = at;
        Game.Run(7f);
    }

    [Fact]
    public void FlyingPoison_HomesOnTheNearestLivingFighter_NeverItsShooterNorTheDead()
    {
        // The dead fighter stands nearer but is killed before the shot, so the seeker has to pass
        // it and reach the raised target.
        var (shooter, target) = Game.Fight(distance: 12f, targetHeight: 3f);
        var dead = GameManager.Instance.SpawnPlayer(new Vector3(0f, -3f, 5f), Quaternion.identity);
        Game.Run(0.02f);
        dead.GetComponent<HealthHandler>().TakeDamage(1000f, null, DamageType.Other, false, Vector3.zero, Vector3.zero);

        Game.Fire(shooter, "Flying Snake");
        Game.Run(6f);
        // 18.75 on impact plus at least half of the 37.5 blast dose.
        Assert.True(Game.Health(target) < 100f - 18.75f - 37.5f * 0.5f); // impact, then the blast
        Assert.Equal(100f, Game.Health(shooter));
    }

    [Fact]
    public void PoisonGrenade_BlowsAfterItsFuse_IntoAPoisonBlast_WithNoSnakes()
    {
        var (shooter, target) = Game.Fight(distance: 20f);
        var grenade = Game.Fire(shooter, "Snake Grenade");
        Assert.Equal(Game.Green, grenade.transform.Find("Sphere").GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color"));
        grenade.transform.position = new Vector3(0f, 1f, 19f); // thrown, landing a step before the target
        // 0.1 s before the scaled fuse the grenade still exists and the target is untouched; 0.2 s
        // later the grenade has been destroyed.
        var fuse = 3f * grenade.GetComponent<RandomValue>().value; // the snake grenade's delay, scaled

        Game.Run(fuse - 0.1f);
        Assert.False(grenade == null);
        Assert.Equal(100f, Game.Health(target));
        Game.Run(0.2f);
        Assert.True(grenade == null);
        Game.Run(4f);
        // The grenade lands 1 from the target: 50 × (1 − 0.5/4.5) ≈ 44.44, which leaves about
        // 55.56.
        Assert.Equal(100f - 50f * (1f - 0.5f * 1f / 4.5f), Game.Health(target), 2);
        // No snakes are spawned.
        Assert.Empty(Object.FindObjectsOfType<SnakeAI>());
    }
}
