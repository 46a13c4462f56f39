using UnityEngine;

namespace Mibelia
{
    public class IceTruckSnowFollower : MonoBehaviour
    {
        public Transform followTarget;

        private Vector3 targetDistance;

        // Start is called before the first frame update
        void Start()
        {
            if (!followTarget)
            {
                Debug.Log("No follow target. Disabling self");
                this.gameObject.SetActive(false);
                return;
            }

            targetDistance = transform.position - followTarget.position;
        }

        // Update is called once per frame
        void Update()
        {
            if (!followTarget)
                return;

            // The snow keeps its starting offset, but it doesn't rotate with the target.
            transform.position = followTarget.position + targetDistance;
        }
    }
}
