/*
 * Checks every 0.25 s of real time whether the pose manager sees a user, and pauses or resumes
 * play to match. OnEnable resets the state and restarts the polling coroutine, which looks up the
 * idle screen controller, player controller and overlays as needed. When overlays are allowed,
 * losing the user outside the score screen and before game over freezes time and shows a play-area
 * prompt and a reset timer. Getting the user back hides the timer. When overlays are not allowed,
 * those prompts are hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class UserDetector : MonoBehaviour
    {
        public float timeTilReset = 10f;
        /// <summary>
        /// Copies the pose manager's value, but only when it changes.
        /// </summary>
        public bool UserDetected { get; private set; }

        IdleScreenController idleScreenController;
        PlayerController playerController;
        UIOverlays uiOverlays;
        float resetTimer;

        void OnEnable()
        {
            UserDetected = false;
            resetTimer = 0f;
            // Stops any earlier loop before starting a new one, so re-enabling never leaves two
            // loops running.
            StopAllCoroutines();
            StartCoroutine(DetectUser());
        }

        IEnumerator DetectUser()
        {
            float tick = 0.25f;
            // One wait object is reused for every tick; the real-time wait keeps polling while
            // timeScale is 0.
            WaitForSecondsRealtime wait = new WaitForSecondsRealtime(tick);
            yield return wait;
            while (true)
            {
                if (!idleScreenController)
                {
                    idleScreenController = FindObjectOfType<IdleScreenController>();
                }
                if (!playerController)
                {
                    playerController = FindObjectOfType<PlayerController>();
                }
                if (!uiOverlays && UIController.instance && UIController.instance.uiOverlays)
                {
                    uiOverlays = UIController.instance.uiOverlays.GetComponent<UIOverlays>();
                }
                if (idleScreenController && idleScreenController.allowOverlays)
                {
                    // Acts only on a change, so each prompt is shown once per transition rather
                    // than on every tick.
                    if (GenericPoseManager.instance.UserDetected != UserDetected)
                    {
                        UserDetected = GenericPoseManager.instance.UserDetected;
                        if (UserDetected)
                        {
                            if (!UIController.instance.uiScoreScreen.activeSelf && !playerController.gameOver)
                            {
                                // On return, only the reset timer is hidden; timeScale is not
                                // changed here.
                                uiOverlays.ShowResetTimer(false, 10f);
                            }
                        }
                        else
                        {
                            if (!UIController.instance.uiScoreScreen.activeSelf && !playerController.gameOver)
                            {
                                // Freezes scaled time; this loop keeps running because its wait is
                                // real-time.
                                Time.timeScale = 0;

                                // Shows the dedicated play area when one exists and decoder index
                                // 0 was last active; otherwise it uses the overlays' own prompt.
                                if (UIController.instance.uiPlayArea != null && PoseDecoderSelector.lastActiveDecoderIndex == 0)
                                {
                                    UIController.instance.ShowPlayArea(true);
                                }
                                else
                                {
                                    uiOverlays.gameObject.SetActive(true);
                                    uiOverlays.ShowPlayAreaPrompt(true);
                                }

                                // The countdown is shortened by one tick, so 10 becomes 9.75.
                                uiOverlays.ShowResetTimer(true, timeTilReset - 0.25f);
                            }
                        }
                    }

                    // Hide paused game screen. User may return.
                    if (!UserDetected)
                    {
                        // Checked on every tick while no user is seen; once the score screen is
                        // up, the play-area prompts are hidden so they do not cover it.
                        if (UIController.instance.uiScoreScreen.activeSelf)
                        {
                            uiOverlays.ShowPlayAreaPrompt(false);
                            if (UIController.instance.uiPlayArea)
                            {
                                UIController.instance.uiPlayArea.SetActive(false);
                            }
                        }
                    }
                }
                else if (idleScreenController && !idleScreenController.allowOverlays)
                {
                    uiOverlays.ShowPlayAreaPrompt(false);
                    uiOverlays.ShowResetTimer(false, 10f);
                    if (UIController.instance.uiPlayArea)
                    {
                        UIController.instance.uiPlayArea.SetActive(false);
                    }
                }
                yield return wait;
            }
        }
    }
}
