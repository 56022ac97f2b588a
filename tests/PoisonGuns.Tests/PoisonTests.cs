/*
 * Fires the Snake Gun, which now shoots poison, between two fighters and steps game time to follow
 * the health of the hit fighter. It checks the instant impact, the damage ticks that follow and
 * who is credited for them, how doses stack, and that a respawn clears any poison still running.
 */
using UnityEngine;
using Xunit;

public class PoisonTests
{
    [Fact]
    public void PoisonBullet_HitsAtOnce_ThenPoisonsInTicks_CreditedToTheShooter()
    {
        var (shooter, target) = Game.Fight();
        var health = target.GetComponent<HealthHandler>();
        var particles = target.GetComponentInChildren<DamageParticle>().GetComponent<ParticleSystem>();
        Game.Fire(shooter, "Snake Gun");
        Game.Run(0.3f);
        Assert.Equal(87.5f, health.health, 3); // ImpactDamage 0.5 of the pistol's 25, no tick yet

        Game.Run(0.5f);
        Assert.Equal(87.5f - 25f / 6f, health.health, 3); // PoisonDamage 25 over 3 s, in 0.5 s ticks
        Assert.Equal(DamageType.Poison, health.lastDamageType);
        Assert.Same(shooter, health.lastDamager);
        Assert.Equal(6, particles.emitted);

        // Taking control from the shooter drops the credit by the next tick, but the dose still
        // finishes: 100 − 12.5 − 25 = 62.5.
        shooter.HasControl = false;
        Game.Run(0.5f);
        Assert.Null(health.lastDamager);
        Game.Run(3f);
        Assert.Equal(62.5f, health.health, 3);
    }

    [Fact]
    public void Poison_StacksWithEachHit_UpToMaxStackedDoses()
    {
        var (shooter, target) = Game.Fight();
        // The high health keeps the target alive through seven hits.
        target.GetComponent<HealthHandler>().health = 1000f;
        for (int i = 0; i < 2; i++) Game.Fire(shooter, "Snake Gun");
        Game.Run(4f);
        // Two hits each land 12.5 on impact and one full 25 dose.
        Assert.Equal(1000f - 2 * 12.5f - 2 * 25f, Game.Health(target), 2);

        // All five impacts land, but only three doses run (MaxStackedDoses 3): 925 − 62.5 − 75 =
        // 787.5.
        for (int i = 0; i < 5; i++) Game.Fire(shooter, "Snake Gun");
        Game.Run(4f);
        Assert.Equal(925f - 5 * 12.5f - 3 * 25f, Game.Health(target), 2);
    }

    [Fact]
    public void Poison_IsClearedByARespawn()
    {
        var (shooter, target) = Game.Fight();
        Game.Fire(shooter, "Snake Gun");
        Game.Run(0.3f);
        // The impact has already landed by 0.3 s, so the respawn has to restore full health and
        // stop every later tick.
        target.GetComponent<HealthHandler>().Respawn();
        Game.Run(4f);
        Assert.Equal(100f, Game.Health(target));
    }
}
