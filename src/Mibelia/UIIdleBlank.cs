/*
 * Idle screen that bounces a text between two limits. It closes itself once a user has been
 * detected for more than blankEndDelay seconds in a row, and records that moment in
 * latestBlankEnd.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIIdleBlank : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance: 0 while an idle screen is showing, and Time.time of the last
        /// close after detection.
        /// </summary>
        public static float latestBlankEnd = 0f;

        public RectTransform textTransform;
        public RectTransform screenTransform;
        public RectTransform topLimit;
        public RectTransform bottomLimit;

        private bool movingUp = true;
        private float moveSpeed = 50f;

        private readonly float blankEndDelay = 10f;
        private float userSeenTimer;

        void Update()
        {
            // The run of detection must be unbroken; a single frame without a user resets the
            // timer, so it takes more than 10 s in a row to close.
            if (GestureManager.instance && GenericPoseManager.instance.UserDetected)
            {
                userSeenTimer += Time.deltaTime;

                if (userSeenTimer > blankEndDelay)
                {
                    latestBlankEnd = Time.time;
                    gameObject.SetActive(false);
                }
            }
            else
            {
                userSeenTimer = 0;
            }
            

            if (textTransform == null)
            {
                return;
            }

            // The direction flips only after the text passes a limit, so it can overshoot by up to
            // one frame's movement at 50 units per second.
            if (movingUp)
            {
                textTransform.localPosition = new Vector3(0f, textTransform.localPosition.y + moveSpeed * Time.deltaTime, 0f);

                if (textTransform.localPosition.y > topLimit.localPosition.y)
                {
                    movingUp = false;
                }
            }
            else
            {
                textTransform.localPosition = new Vector3(0f, textTransform.localPosition.y - moveSpeed * Time.deltaTime, 0f);

                if (textTransform.localPosition.y < bottomLimit.localPosition.y)
                {
                    movingUp = true;
                }
            }
        }

        private void OnEnable()
        {
            latestBlankEnd = 0f;

            if (textTransform == null)
            {
                return;
            }

            textTransform.localPosition = new Vector3(0f, 0f, 0f);
        }
    }
}
