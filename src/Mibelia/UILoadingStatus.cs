/*
 * Shows a loading status line and widens a bar whenever the text actually changes, at most once
 * per second.
 */
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class UILoadingStatus : MonoBehaviour
    {
        public TextMeshProUGUI statusText;
        public GameObject loadingBar;
        public PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Starts far in the past so the first update is never throttled.
        /// </summary>
        float lastStatusTime = -100f;

        private void Start()
        {
            poseNet = FindObjectOfType<PoseNetPoseDecoder>(true);
            UpdateStatus("Starting camera");
        }

        private void Update()
        {
            // Called every frame, but once "Loading" is shown the equality check drops it, so
            // these calls grow the bar twice.
            UpdateStatus("Loading");
        }

        private void UpdateStatus(string status)
        {
            if (statusText == null)
            {
                return;
            }

            // If the same status, drop
            if (status == statusText.text)
            {
                return; 
            }

            if (Time.time < lastStatusTime + 1f)
            {
                return;
            }

            statusText.text = status;
            lastStatusTime = Time.time;
            loadingBar.transform.localScale += new Vector3(0.1f, 0f, 0f);
        }
    }
}
