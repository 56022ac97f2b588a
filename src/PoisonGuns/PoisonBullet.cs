using UnityEngine;

namespace PoisonGuns
{
    /// <summary>
    /// Sits on a poison round and, when told it hit a body part, poisons the player that part belongs to.
    /// </summary>
    public class PoisonBullet : MonoBehaviour
    {
        /// <summary>
        /// This must match the method name below, since the hit is delivered by that name.
        /// </summary>
        public const string HitMessage = "PoisonGunsHit";

        public float poisonDamage;

        private void PoisonGunsHit(Rigidbody rig)
        {
            // A zero or negative poison amount does nothing.
            if (rig == null || poisonDamage <= 0f) return;

            var part = rig.GetComponent<BodyPart>();
            if (part == null || part.isGun || part.health == null) return;

            var col = GetComponent<ProjectileCollision>();
            PoisonEffect.Apply(part.health, col != null ? col.damager : null, poisonDamage);
        }
    }
}
