/*
 * A chase camera. It records its starting offset in the target's local frame and each LateUpdate
 * eases toward that offset re-applied with the target's current rotation, so it stays behind the
 * target as it turns while always looking at it.
 */
using UnityEngine;

namespace Mibelia
{
    public class IceTruckCamera : MonoBehaviour
    {

        public Transform cameraTarget;
        public Transform lookObject;
        public float movementStep = 0.1f;
        public float rotationStep = 0.1f;

        private Vector3 targetDistance;

        // Start is called before the first frame update
        void Start()
        {
            if (cameraTarget)
            {
                // Without a cameraTarget at Start the offset stays zero.
                targetDistance = Quaternion.Inverse(cameraTarget.rotation) * (transform.position - cameraTarget.position);
            }
        }

        // Update is called once per frame
        void LateUpdate()
        {
            if (!cameraTarget)
                return;

            var targetPosition = cameraTarget.position + cameraTarget.rotation * targetDistance;
            // Covers movementStep × deltaTime of the remaining gap per frame, e.g. 5 × 0.016 ≈ 8%
            // at 60 fps.
            transform.position = Vector3.Lerp(transform.position, targetPosition, movementStep * Time.deltaTime);

            transform.LookAt(cameraTarget);
        }
    }

}
