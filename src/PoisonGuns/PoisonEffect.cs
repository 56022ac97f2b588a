/*
 * Deals poison as damage over time: Apply finds or adds one PoisonEffect on the fighter and adds a
 * dose. Add caches the health, particle system and torso the first time, then tops up the pool of
 * poison and restarts its duration. Update splits what remains into equal ticks over the time left
 * and deals each through TakeDamage. When a tick lands, it puffs tinted particles. Death or a
 * respawn empties the pool.
 */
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

            // The pool is capped at MaxStackedDoses doses (at least one), but never below what is
            // already pending, so a smaller dose can't shrink it; e.g. dose 10, max 3, pending 25
            // gives cap 30 and a pool of 30.
            float cap = Mathf.Max(amount * Mathf.Max(1, Plugin.MaxStackedDoses.Value), m_Remaining);
            m_Remaining = Mathf.Min(m_Remaining + amount, cap);
            // Each dose restarts the whole duration, so the stacked pool spreads over a fresh
            // period.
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
            // The pool is divided by the ticks still left, so ticks stay even; e.g. 30 poison, 3 s
            // left, 0.5 s interval gives 6 ticks of 5, then 25 over 5 ticks is again 5.
            int ticks = Mathf.Max(1, Mathf.CeilToInt(m_TimeLeft / interval));
            float damage = m_Remaining / ticks;
            m_Remaining -= damage;
            m_TimeLeft -= interval;
            // Ends the poison once time is up, even if some amount is still left in the pool.
            if (m_TimeLeft <= 0f) m_Remaining = 0f;

            Controller damager = m_Damager;
            // A damager without control is passed as null, so the tick is credited to no one.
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
}
