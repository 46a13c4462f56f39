/*
 * Destroys any object entering this trigger whose name contains one of the listed substrings,
 * ignoring letter case.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class ObjectKillZone : MonoBehaviour
    {
        /// <summary>
        /// An empty list destroys nothing.
        /// </summary>
        public List<string> killIfNameContains = new List<string>();

        private void OnTriggerEnter(Collider other)
        {
            foreach (string killName in killIfNameContains)
            {
                if (other.gameObject.name.ToLower().Contains(killName.ToLower()))
                {
                    Destroy(other.gameObject);
                }
            }
        }
    }
}
