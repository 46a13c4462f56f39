/*
 * Flashes every child renderer from white to green and back in a loop: 0.5 s idle, then a 0.25 s
 * flash. Update either counts the idle time or runs the flash, where the timer advances four times
 * faster.
 */
using UnityEngine;

namespace Mibelia
{
    public class SpeedTileAnimator : MonoBehaviour
    {
        public float animationSpeed = 1f;

        private Color flashColor = new Color(0f, 1f, 0.25f);

        Renderer[] tileRenderers;

        bool flash;
        float timer = 0f;
        // Start is called before the first frame update
        void Start()
        {
            tileRenderers = GetComponentsInChildren<Renderer>();
        }

        // Update is called once per frame
        void Update()
        {
            if (tileRenderers == null || tileRenderers.Length == 0)
            {
                return;
            }

            if (!flash)
            {
                timer += Time.deltaTime;
                if (timer > 0.5f)
                {
                    flash = true;
                    timer = 0f;
                }
            }
            else
            {
                // The timer goes from 0 to 1 in 0.25 s. Below 0.5 the colour lerps from white
                // toward green with t = timer, so at 0.4 it is 40% green. From 0.5 it lerps from
                // green back to white with t = (timer - 0.5)*2, so at 0.75 it is halfway.
                timer += Time.deltaTime * 4;
                if (timer < 0.5f)
                {
                    for (int i = 0; i < tileRenderers.Length; i++)
                    {
                        // Reading .material creates a separate material instance for each renderer
                        // on first use.
                        tileRenderers[i].material.color = Color.Lerp(Color.white, flashColor, timer);
                    }
                }
                else
                {
                    for (int i = 0; i < tileRenderers.Length; i++)
                    {
                        tileRenderers[i].material.color = Color.Lerp(flashColor, Color.white, (timer - 0.5f) * 2f);
                    }
                }

                // Ends each flash on exact white, because the last lerp frame can stop short of
                // it.
                if (timer > 1)
                {
                    for (int i = 0; i < tileRenderers.Length; i++)
                    {
                        tileRenderers[i].material.color = Color.white;
                    }

                    flash = false;
                    timer = 0f;
                }
            }
        }
    }
}
