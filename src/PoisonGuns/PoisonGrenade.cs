using UnityEngine;

namespace PoisonGuns
{
    /// <summary>
    /// A snake grenade, detonated by its own fuse rather than by touching anything.
    /// </summary>
    public class PoisonGrenade : MonoBehaviour
    {
        public float fuse = 2f;
        public float blastRadius;
        public float blastPoison;
        public GameObject blastVisual;

        private Controller m_Damager;
        /// <summary>
        /// Stops a second detonation in the frames before Destroy takes effect.
        /// </summary>
        private bool m_Done;

        private void Start()
        {
            var spawner = GetComponent<SpawnObjectAfterDelay>();
            if (spawner != null)
            {
                m_Damager = spawner.damager;
                // The fuse below detonates instead; left running, the game's own timer would spawn its
                // object as well.
                spawner.enabled = false;
            }

            // The prefab's random roll scales the fuse.
            var roll = GetComponent<RandomValue>();
            // A roll of 0 or below is ignored, so the fuse is never zeroed. A roll of 1.5 turns
            // the 2 s default into 3 s.
            if (roll != null && roll.value > 0f) fuse *= roll.value;
        }

        private void Update()
        {
            if (m_Done) return;
            fuse -= Time.deltaTime;
            if (fuse > 0f) return;

            // Set before triggering, so detonation happens only once.
            m_Done = true;
            PoisonBlast.Trigger(transform.position, m_Damager, blastRadius, blastPoison, blastVisual);
            Destroy(gameObject);
        }
    }
}
