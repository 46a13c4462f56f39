/*
 * Stores a boost amount and whether it lasts the whole spline.
 */
using UnityEngine;

namespace Mibelia
{
    public class SpeedBoostArea : MonoBehaviour
    {
        
        [Tooltip("Boost lasts for whole spline")]
        public bool permanent;
        public float speedBoost = 5f;
    }
}
