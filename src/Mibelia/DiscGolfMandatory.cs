/*
 * Groups a mandatory's pass collider, miss colliders and drop zone. DiscGolfDisc uses them to tell
 * a pass from a miss.
 */
using UnityEngine;

namespace Mibelia
{
    public class DiscGolfMandatory : MonoBehaviour
    {
        public Collider passCollider;
        public Collider[] missColliders;
        public Transform dropZone;

        /// <summary>
        /// Turns off the pass and all miss colliders so the mandatory cannot register again.
        /// </summary>
        public void DisableColliders()
        {
            passCollider.enabled = false;
            foreach(Collider coll in missColliders)
            {
                coll.enabled = false;
            }
        }

    }
}
