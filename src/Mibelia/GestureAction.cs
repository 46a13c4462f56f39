/*
 * Each frame, once two seconds have passed since it was enabled or last fired, checks whether
 * GenericPoseManager reports a calibrated user and, if so, asks UIController to fade to the game
 * screen. Enabling, when a GestureManager exists, clears that flag so a fresh calibration is
 * needed.
 */
using UnityEngine;

namespace Mibelia
{
    public class GestureAction : MonoBehaviour, GestureListener
    {
        private float enableTime = 0f;
        private readonly float waitTime = 2f;

        private void Update()
        {
            if (Time.time < enableTime + waitTime)
            {
                return;
            }

            if (GenericPoseManager.instance.UserCalibrated)
            {
                UIController.instance.FadeToGameScreen(false);
                // Restarts the two-second wait so the fade is not requested every frame while the
                // flag stays set.
                enableTime = Time.time;
            }
        }

        private void OnEnable()
        {
            if (GestureManager.instance)
            {
                enableTime = Time.time;
                GenericPoseManager.instance.UserCalibrated = false;
            }
        }

        private void OnDisable()
        {
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
    }
}
