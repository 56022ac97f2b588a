/*
 * Checks the weapon swap done at fight start. Every snake weapon fires a poison projectile derived
 * from the pistol's bullet, while the Pistol and RPG keep their own. The swapped projectile is
 * shared by fighters spawned later, and the swap is logged once. Each shot then picks poison or
 * snake, and the recoil to match, from whether the match is local and ReplaceSnakeGuns is on.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SwapTests
{
    [Fact]
    public void FightingStart_GivesEverySnakeWeaponAPoisonReplacement_BuiltFromThePistolsBullet()
    {
        var (shooter, _) = Game.Fight();
        // Each weapon maps to the base name of what it fires; Unity adds "(Clone)" to a fired
        // copy.
        var fires = new Dictionary<string, string>
        {
            ["Snake Gun"] = "PoisonBullet", ["Snake Minigun"] = "PoisonBullet", ["Snake Shotgun"] = "PoisonShotgunShell",
            ["Snake Launcher"] = "PoisonRocket", ["Flying Snake"] = "PoisonSeeker", ["Snake Grenade"] = "PoisonGrenade",
            ["Pistol"] = "Bullet", ["RPG"] = "Rocket",
        };
        foreach (var weapon in fires) Assert.Equal(weapon.Value + "(Clone)", Game.Fire(shooter, weapon.Key).name);

        var poison = Game.Gun(shooter, "Snake Gun").projectile;
        Assert.Equal(20f, poison.GetComponent<RayCastForward>().speed);
        // 12.5 is ImpactDamage 0.5 times the pistol's 25.
        Assert.Equal(12.5f, poison.GetComponent<ProjectileCollision>().damage);
        Assert.Equal(Game.Green, poison.GetComponent<TrailRenderer>().startColor);
        Assert.Equal(Game.Green, poison.GetComponent<TrailRenderer>().sharedMaterial.GetColor("_Color"));

        // The pistol's own bullet keeps its damage, white trail material and components, so the
        // poison bullet is built without altering it.
        var pistol = Game.Gun(shooter, "Pistol").projectile;
        Assert.Equal(25f, pistol.GetComponent<ProjectileCollision>().damage);
        Assert.Equal(Color.white, pistol.GetComponent<TrailRenderer>().sharedMaterial.GetColor("_Color"));
        Assert.Null(pistol.GetComponent<PoisonGuns.PoisonBullet>());

        // A fighter spawned later gets the very same projectile object, and the log line appears
        // only once.
        var second = GameManager.Instance.SpawnPlayer(new Vector3(0f, 0f, -5f), Quaternion.identity);
        Game.Run(0.02f);
        Assert.Same(poison, Game.Gun(second, "Snake Gun").projectile);
        Assert.Single(Regex.Matches(Game.Log.ToString(), "Snake weapons swapped"));
    }

    [Fact]
    public void EachShot_FiresPoisonInLocalPlayWithReplaceOn_ElseTheSnakesWithTheirOwnRecoil()
    {
        var (shooter, _) = Game.Fight();
        var minigun = Game.Gun(shooter, "Snake Minigun");
        Assert.Equal("PoisonBullet(Clone)", minigun.ActuallyShoot().name);
        Assert.Equal(32f, minigun.recoil, 3); // MinigunRecoilMultiplier 1.6 times the game's 20

        MatchmakingHandler.IsNetworkMatch = true;
        // In a network match the same gun fires the game's snake bullet with the game's recoil of
        // 20.
        Assert.Equal("SnakeMinigunBullet(Clone)", minigun.ActuallyShoot().name);
        Assert.Equal(20f, minigun.recoil);

        MatchmakingHandler.IsNetworkMatch = false;
        // Turning ReplaceSnakeGuns off in local play also brings back the snake bullet, and
        // turning it on again restores poison on the next shot.
        Game.Set("General", "ReplaceSnakeGuns", false);
        Assert.Equal("SnakeMinigunBullet(Clone)", minigun.ActuallyShoot().name);
        Game.Set("General", "ReplaceSnakeGuns", true);
        Assert.Equal("PoisonBullet(Clone)", minigun.ActuallyShoot().name);
    }
}
