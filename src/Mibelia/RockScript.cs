/*
 * Holds a rock's direction code: 1 left, 2 up, 3 right.
 */
using UnityEngine;

namespace Mibelia
{
    public class RockScript : MonoBehaviour
    {
        public int direction;
    }
}
