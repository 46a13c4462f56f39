/*
 * Marks an object with a hand index, which defaults to 0.
 */
using UnityEngine;

namespace Mibelia{
    public class StarNotificationTrigger : MonoBehaviour
    {

        public int handIndex = 0;
    }
}
