using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Light that fades in on player approach, used for button availability in the tutorial
    /// </summary>
    [RequireComponent(typeof(Light))]
    public class ProximityLight : MonoBehaviour
    {
        /// <summary>
        /// Full intensity is kept within fadeStartDistance, and the light fades linearly to zero at
        /// visibleDistance; for example at 14 units it is at half intensity.
        /// </summary>
        public float visibleDistance = 16f;
        public float fadeStartDistance = 12f;

        private Light light;
        private PlayerController player;
        private float intensity;

        // Start is called before the first frame update
        void Start()
        {
            light = GetComponent<Light>();

            player = FindObjectOfType<PlayerController>();

            intensity = light.intensity;
        }

        // Update is called once per frame
        void FixedUpdate()
        {
            if (!player)
            {
                // No player character found
                return;
            }

            var distance = Vector3.Distance(player.transform.position, transform.position);

            // Only light up the light when the player is close enough
            if (distance < visibleDistance)
            {
                light.enabled = true;
            }
            else
            {
                light.enabled = false;
            }

            // Fade out before disappearing
            if (light.enabled)
            {
                // If the two distances are equal, the divisor is zero; Clamp01 still gives 0 or 1
                // for a nonzero numerator, but 0/0 gives NaN.
                light.intensity = intensity * (1f - Mathf.Clamp01((distance - fadeStartDistance) / (visibleDistance - fadeStartDistance)));
            }
        }
    }
}
