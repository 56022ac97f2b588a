using UnityEngine;

namespace PoisonGuns
{
    /// <summary>
    /// Once the projectile stops moving, hides its ball and, where it has one, sets off its poison blast.
    /// </summary>
    public class PoisonProjectile : MonoBehaviour
    {
        /// <summary>The existing children that are the projectile's own visuals.</summary>
        public GameObject orb;

        /// <summary>Set for the launcher and the seeker, 0 for anything without a blast.</summary>
        public float blastRadius;
        public float blastPoison;
        public GameObject blastVisual;

        private RayCastForward m_Mover;
        private ProjectileCollision m_Collision;
        /// <summary>
        /// Ensures the orb is hidden and the blast fires only once.
        /// </summary>
        private bool m_Finished;

        private void Start()
        {
            m_Mover = GetComponent<RayCastForward>();
            m_Collision = GetComponent<ProjectileCollision>();
        }

        // After the mover has made its move this frame.
        private void LateUpdate()
        {
            // Acts once RayCastForward has switched itself off, whether or not it reported a hit.
            if (m_Finished || m_Mover == null || m_Mover.enabled) return;

            m_Finished = true;
            // Only the orb is hidden; the object itself is not destroyed here.
            if (orb != null) orb.SetActive(false);
            // 0 means "no blast of its own" for anything else that carries this component.
            if (blastRadius > 0f)
                PoisonBlast.Trigger(transform.position, m_Collision != null ? m_Collision.damager : null,
                    blastRadius, blastPoison, blastVisual);
        }
    }
}
