using System.Collections.Generic;
using UnityEngine;

namespace PoisonGuns
{
    /// <summary>
    /// The "snake" that chases the nearest living player. Flight is RayCastForward's job; this only
    /// corrects where it points, within the level's plane.
    /// </summary>
    public class PoisonHoming : MonoBehaviour
    {
        public float turnRate = 45f;       // degrees per second
        public float range = 40f;          // only chase within this distance

        private RayCastForward m_Mover;
        private ProjectileCollision m_Collision;
        private Transform m_Target;
        /// <summary>
        /// This starts at 0, so the first physics step searches straight away.
        /// </summary>
        private float m_Retarget;

        // Each character's torso, looked up once, the first time a character is asked about.
        private static readonly Dictionary<Controller, Transform> s_Torsos =
            new Dictionary<Controller, Transform>();

        private void Start()
        {
            m_Mover = GetComponent<RayCastForward>();
            m_Collision = GetComponent<ProjectileCollision>();
        }

        private void FixedUpdate()
        {
            if (m_Mover == null || !m_Mover.enabled) return;

            m_Retarget -= Time.fixedDeltaTime;
            // The search runs every 0.2 s instead of on every physics step.
            if (m_Retarget <= 0f) { m_Retarget = 0.2f; m_Target = FindTarget(); }
            if (m_Target == null) return;

            // x is dropped here and from the forward vector, so steering stays in the level's
            // plane.
            var to = m_Target.position - transform.position; to.x = 0f;
            // Skips steering when the target is nearly on top of the projectile, where normalizing
            // would be meaningless.
            if (to.sqrMagnitude < 0.001f) return;

            var fwd = transform.forward; fwd.x = 0f;
            // Turns at most turnRate per second. At 45°/s and a 0.02 s step that is 0.9° per step.
            var steered = Vector3.RotateTowards(fwd.normalized, to.normalized, turnRate * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f);
            transform.rotation = Quaternion.LookRotation(steered);
        }

        private Transform FindTarget()
        {
            var gm = GameManager.Instance;
            if (gm == null || gm.playersAlive == null) return null;

            // The shooter is never chased.
            var shooter = m_Collision != null ? m_Collision.damager : null;
            Transform best = null;
            // Starting from range squared means only players inside range can win. Squares are
            // compared throughout to avoid square roots.
            var bestDist = range * range;
            foreach (var player in gm.playersAlive)
            {
                if (player == null || player == shooter) continue;
                var ci = player.GetComponent<CharacterInformation>();
                if (ci != null && ci.isDead) continue;

                var torso = TorsoOf(player);
                if (torso == null) continue;

                var d = torso.position - transform.position; d.x = 0f;
                if (d.sqrMagnitude < bestDist) { bestDist = d.sqrMagnitude; best = torso; }
            }
            return best;
        }

        private static Transform TorsoOf(Controller c)
        {
            Transform cached;
            // A cached transform that has been destroyed compares equal to null, so it is looked
            // up again.
            if (s_Torsos.TryGetValue(c, out cached) && cached != null) return cached;

            // A controller that has left the game leaves a dead key behind, so those are cleared out.
            if (s_Torsos.Count >= 16) PruneTorsos();

            var t = c.GetComponentInChildren<Torso>();
            // A character without a Torso is aimed at by its controller's own transform.
            cached = t != null ? t.transform : c.transform;
            s_Torsos[c] = cached;
            return cached;
        }

        private static void PruneTorsos()
        {
            // Keys are collected first because the dictionary can't be changed while it is being
            // enumerated.
            var gone = new List<Controller>();
            foreach (var kvp in s_Torsos)
                if (kvp.Key == null || kvp.Value == null) gone.Add(kvp.Key);
            foreach (var key in gone) s_Torsos.Remove(key);
        }
    }
}
