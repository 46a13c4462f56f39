/*
 * Animates one grocery model. Until StartMove is called, it eases toward its unpack position while
 * spinning in place. After that, it eases toward its target position and rotation. GetGroceryType
 * gives the category that answers are checked against.
 */
using UnityEngine;

namespace Mibelia
{
    public class GroceryItem : MonoBehaviour
    {
        [SerializeField] private GroceryType type;
        [SerializeField] public string nameKey;
        [SerializeField] public string nameVoice;
        [SerializeField] private Vector3 targetLocation;
        [SerializeField] private Vector3 unpackLocation;
        [SerializeField] private Vector3 targetRotation;
        [SerializeField] private float speed;
        [SerializeField] private float spinspeed;
        [SerializeField] private bool moving;

        /// <summary>
        /// Switches Update to the put-away branch; nothing in this class sets moving back to false.
        /// </summary>
        public void StartMove()
        {
            moving = true;
        }

        void Update()
        {
            if (moving)
            {
                // Lerp by speed * deltaTime closes a fixed share of the remaining gap each frame,
                // so motion slows near the target. With speed 3 at 60 fps, about 5% of the gap
                // closes per frame.
                transform.localPosition = Vector3.Lerp(transform.localPosition, targetLocation, speed * Time.deltaTime);
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(targetRotation), speed * Time.deltaTime);
            }
            else
            {
                transform.localPosition = Vector3.Lerp(transform.localPosition, unpackLocation, speed * Time.deltaTime);
                // Spins about the local Y axis at spinspeed degrees per second.
                transform.Rotate(0, spinspeed * Time.deltaTime, 0);
            }
        }

        public GroceryType GetGroceryType()
        {
            return type;
        }
    }
}
