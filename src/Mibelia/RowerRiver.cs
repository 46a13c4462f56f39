/*
 * Stores one public direction string for other components to read.
 */
using UnityEngine;

namespace Mibelia
{
    public class RowerRiver : MonoBehaviour
    {
        public string direction;
    }
}
