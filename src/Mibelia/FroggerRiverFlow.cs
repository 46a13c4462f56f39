/*
 * Scrolls the river texture sideways every frame by time times flowSpeed; at a speed of 0.5, for
 * example, the offset is 2 after 4 seconds.
 */
using UnityEngine;

namespace Mibelia
{
    public class FroggerRiverFlow : MonoBehaviour
    {
        public Renderer flowRenderer;
        public float flowSpeed = 0.5f;

        private void Update()
        {
            if (flowRenderer == null)
            {
                return;
            }

            float offset = Time.time * flowSpeed;
            
            flowRenderer.material.SetTextureOffset("_MainTex", new Vector2(offset, 0f));
        }
    }
}
