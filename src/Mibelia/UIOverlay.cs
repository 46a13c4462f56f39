using System.Collections;
using UnityEngine;

namespace Mibelia
{
    // This class is attached to all overlays under the UIOverlays -panel
    // Overlays can be deactivated either manually from their OnEnable() or
    // by using this class functions

    public class UIOverlay : MonoBehaviour
    {
        // Private reference to the parent overlay, if it exists
        private UIOverlays uiOverlays;
        /// <summary>
        /// Zero means the overlay stays until it is closed.
        /// </summary>
        public float aliveDuration = 0.0f;

        private void OnEnable()
        {
            // If we have a parent overlay, set it as current overlay in focus
            if(gameObject.GetComponentInParent<UIOverlays>())
            {
                uiOverlays = gameObject.GetComponentInParent<UIOverlays>();
                // Turns on the parent's shadow while this overlay is shown.
                uiOverlays.EnableOverlayShodow(true);
            }
            if (aliveDuration != 0.0f)
            {
                DisableSelfAfterSec(aliveDuration);
            }
        }

        private void OnDisable()
        {
            // Unused
        }

        // Call this function to disable this overlay after specified seconds
        public void DisableSelfAfterSec(float seconds)
        {
            StartCoroutine(DisableSelfAfterSecCoroutine(seconds));
        }

        // Coroutine version the above function
        private IEnumerator DisableSelfAfterSecCoroutine(float seconds)
        {
            // Uses real time, so the overlay still closes when timescale is 0.
            yield return new WaitForSecondsRealtime(seconds);
            gameObject.SetActive(false);
        }
    }
}
