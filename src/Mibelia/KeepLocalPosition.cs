using UnityEngine;
namespace Mibelia
{

    //A simple helper class used to keep the local object position at a static location. Used for when one wants to use a SplineFollower object, but needs to prevent it from moving relative to the parent object
    public class KeepLocalPosition : MonoBehaviour
    {
        private Vector3 originalPosition;

        void Start()
        {
            // Captured once at Start. Moving the object later has no lasting effect.
            originalPosition = transform.localPosition;
        }

        // Update is called once per frame
        void Update()
        {
            // Overrides any other movement every frame.
            transform.localPosition = originalPosition;
        }
    }
}
