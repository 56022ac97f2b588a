/*
 * Spreads poison around a point. It first spawns a copy of the given visual there, scaled to the
 * radius, then finds each HealthHandler with a collider inside the sphere and poisons it once,
 * from full strength at the centre down to half at the edge. PoisonGrenade calls it when its fuse
 * runs out, and PoisonProjectile calls it when its mover stops.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PoisonGuns
{
    /// <summary>
    /// Poison AOE with a falloff, and the snake prefab's own puff at the same spot.
    /// </summary>
    internal static class PoisonBlast
    {
        public static void Trigger(Vector3 pos, Controller damager, float radius, float poison, GameObject visual)
        {
            // Moves the centre onto x = 0, the plane the level is played in; the distances below
            // ignore x as well.
            pos.x = 0f;

            // The puff, scaled to the radius; left as it is when the scale comes out at 1.
            if (visual != null)
            {
                var fx = Object.Instantiate(visual, pos, Quaternion.identity);
                // For example, radius 4 gives scale 1 and leaves the effect alone, radius 2 gives
                // 0.5, and any radius under 1.2 is held at 0.3.
                ScaleParticles(fx, Mathf.Max(0.3f, radius / 4f));
            }

            if (poison <= 0f || radius <= 0f) return;

            var poisoned = new Dictionary<HealthHandler, float>();
            foreach (var hit in Physics.OverlapSphere(pos, radius))
            {
                if (hit == null) continue;
                var part = hit.GetComponentInParent<BodyPart>();
                if (part == null || part.isGun || part.health == null) continue;

                if (!Plugin.BlastHitsShooter.Value && damager != null &&
                    part.health.transform.root == damager.transform.root)
                    continue;

                var d = hit.transform.position - pos; d.x = 0f;
                float dist = d.magnitude;
                float prev;
                // Keeps only the distance of each player's nearest collider.
                if (!poisoned.TryGetValue(part.health, out prev) || dist < prev) poisoned[part.health] = dist;
            }

            // Second pass, so a huge multi-collider rig doesn't stack several times over.
            foreach (var kvp in poisoned)
            {
                // For example, with radius 4 and the nearest collider at 2, Lerp(1, 0.5, 0.5) =
                // 0.75, so a BlastPoison of 2.0 applies 1.5.
                float falloff = Mathf.Lerp(1f, 0.5f, Mathf.Clamp01(kvp.Value / radius));
                PoisonEffect.Apply(kvp.Key, damager, poison * falloff);
            }
        }

        private static void ScaleParticles(GameObject root, float scale)
        {
            if (Mathf.Approximately(scale, 1f)) return;
            foreach (var ps in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = ps.main;
                if (main.startSize3D)
                {
                    main.startSizeXMultiplier *= scale;
                    main.startSizeYMultiplier *= scale;
                    main.startSizeZMultiplier *= scale;
                }
                else main.startSizeMultiplier *= scale;
                main.startSpeedMultiplier *= scale;

                var shape = ps.shape;
                shape.radius *= scale;
            }
        }
    }
}
