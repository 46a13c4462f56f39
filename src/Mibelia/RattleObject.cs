using Dreamteck.Splines;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Object with fixed rotational movement that can alter rotation within range based on player speed
    /// </summary>
    public class RattleObject : MonoBehaviour
    {
        public SplineFollower splineFollower;

        // How much the rotation is altered in x, y and z axis
        public Vector3 rattleIntensity = Vector3.one;
        // Determines how much the altered rotation is affected by the player speed
        public float speedMultiplier = 0.5f;

        // Current spline follow speed
        public float speed;

        private Quaternion initialLocalRotation;

        // Start is called before the first frame update
        void Start()
        {
            initialLocalRotation = gameObject.transform.localRotation;
            speed = 0f;
        }

        // Update is called once per frame
        void Update()
        {
            // Resetting to the initial rotation each frame keeps the jitter bounded around it
            // instead of accumulating.
            gameObject.transform.localRotation = initialLocalRotation;

            if (splineFollower)
            {
                // Read the current spline follow speed
                speed = splineFollower.followSpeed;
            }
            else
            {
                // Assume object is moving with the player
                speed = 1f;
            }

            // Max speed is when speed / speedMultiplier = 1
            float speedRatio = speed / speedMultiplier;
            if (speedRatio > 1)
            {
                speedRatio = 1;
            }
            else if (speedRatio < -1)
            {
                speedRatio = -1;
            }

            // Calculate random value within allowed angle range in x, y and z axis
            float randomX = Random.Range(-rattleIntensity.x * speedRatio, rattleIntensity.x * speedRatio);
            float randomY = Random.Range(-rattleIntensity.y * speedRatio, rattleIntensity.y * speedRatio);
            float randomZ = Random.Range(-rattleIntensity.z * speedRatio, rattleIntensity.z * speedRatio);

            // Local space rotation to Euler rotations
            gameObject.transform.Rotate(Vector3.right, randomX, Space.Self);
            gameObject.transform.Rotate(Vector3.up, randomY, Space.Self);
            // The rotations are applied one after another about local axes, so each later axis is
            // already turned by the earlier ones.
            gameObject.transform.Rotate(Vector3.forward, randomZ, Space.Self);
        }
    }
}
