/*
 * Picks a horizontal or vertical menu background from the screen's aspect ratio, rechecking the
 * resolution after each interval.
 */
using UnityEngine;

namespace Mibelia
{
    public class UIMenu : MonoBehaviour
    {
        public GameObject menuBGHorizontal;
        public GameObject menuBGVertical;
        /// <summary>
        /// Width over height above this picks horizontal, equal or below picks vertical: 1920x1080
        /// is 1.78, horizontal at 1.0; 1080x1920 is 0.56, vertical.
        /// </summary>
        public float aspectRatioToChange = 1.0f;
        public float resizeCheckInterval = 1.0f; // seconds
        private float lastResizeCheckTime;
        private int lastResolutionWidth;
        private int lastResolutionHeight;
        
        private void Start()
        {
            MatchImageAspectToScreenAspect();
            lastResizeCheckTime = Time.time;
            lastResolutionWidth = Screen.width;
            lastResolutionHeight = Screen.height;
        }

        private void FixedUpdate()
        {
            // The check time only advances when the resolution changed, so after the interval the
            // comparison runs every physics step until a change occurs.
            if (Time.time > lastResizeCheckTime + resizeCheckInterval)
            {
                if (Screen.width != lastResolutionWidth || Screen.height != lastResolutionHeight)
                {
                    MatchImageAspectToScreenAspect();
                    lastResizeCheckTime = Time.time;
                    lastResolutionWidth = Screen.width;
                    lastResolutionHeight = Screen.height;
                }
            }

        }

        private void MatchImageAspectToScreenAspect()
        {
            float screenAspect = (float)Screen.width / (float)Screen.height;
            if (screenAspect > aspectRatioToChange)
            {
                menuBGHorizontal.SetActive(true);
                menuBGVertical.SetActive(false);
            }
            else
            {
                menuBGVertical.SetActive(true);
                menuBGHorizontal.SetActive(false);
            }
        }
    }
}
