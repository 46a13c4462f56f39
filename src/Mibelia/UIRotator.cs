/*
 * Spins its object about the Z axis at rotationSpeed degrees per second while rotate is true.
 */
using UnityEngine;

namespace Mibelia
{
    public class UIRotator : MonoBehaviour
    {
        public float rotationSpeed = 10f;
        public bool rotate = true;

        void Update()
        {
            if (rotate)
                this.transform.Rotate(0f, 0f, rotationSpeed * Time.deltaTime);
        }
    }
}
