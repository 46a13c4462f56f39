/*
 * Flashes an Image when the object is enabled. The alpha first rises from startColor's alpha to 1
 * over flashUpDuration, then falls from 1 to 0 over flashFadeDuration. The object then deactivates
 * itself, so re-enabling it replays the flash.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIFlashFade : MonoBehaviour
    {
        public Color startColor = new Color(1f, 0.2f, 0.2f, 0.5f);
        public float flashUpDuration = 0.04f;
        public float flashFadeDuration = 0.1f;

        private Image image;
        private bool fading;

        private float startTime;

        void OnEnable()
        {
            if (!image)
            {
                image = GetComponent<Image>();
            }

            if (image)
            {
                image.color = startColor;
                fading = false;
                startTime = Time.time;
            }
        }

        void OnDisable()
        {
            
        }

        void Update()
        {
            if (!image)
            {
                return;
            }

            if (fading)
            {
                // t runs from 1 down to 0 over flashFadeDuration. It is cut off below 0.05, so
                // with 0.1 s the flash ends after about 0.095 s.
                float t = 1f - (Time.time - startTime) / flashFadeDuration;
                if (t < 0.05f)
                {
                    image.color = new Color(startColor.r, startColor.g, startColor.b, 0f);
                    gameObject.SetActive(false);
                    return;
                }

                image.color = new Color(startColor.r, startColor.g, startColor.b, t);
            }
            else
            {
                // The alpha rises linearly from startColor's alpha to 1; with 0.5 and 0.04 s, it
                // reaches 0.75 after 0.02 s.
                float fillAlpha = startColor.a + (1f - startColor.a) * ((Time.time - startTime) / flashUpDuration);

                if (fillAlpha >= 1f)
                {
                    image.color = new Color(startColor.r, startColor.g, startColor.b, 1f);
                    // Restarting the clock here makes the fade measure its time from the peak.
                    startTime = Time.time;
                    fading = true;
                    return;
                }
 
                image.color = new Color(startColor.r, startColor.g, startColor.b, fillAlpha);
            }
        }
    }
}
