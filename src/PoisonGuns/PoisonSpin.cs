using UnityEngine;

namespace PoisonGuns
{
    /// <summary>
    /// Rolls the rocket model about its own Z as it flies; the Z the caller points it along is the
    /// projectile's roll axis.
    /// </summary>
    public class PoisonSpin : MonoBehaviour
    {
        public float degreesPerSecond = 401f;

        private void Update()
        {
            // Turns in local space, scaled by frame time, so the roll rate is the same at any
            // frame rate.
            transform.Rotate(0f, 0f, degreesPerSecond * Time.deltaTime, Space.Self);
        }
    }
}
