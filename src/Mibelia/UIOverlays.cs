/*
 * Shows or hides the player-detection image, a shadow overlay and a reset-timer display, and
 * decides when the countdown may open. FixedUpdate picks what to show each physics step. It
 * checks, in order, the score screen, the idle screen's allowOverlays, a UserDetector on the
 * parent and GenericPoseManager's detected and calibrated flags. Without a PlayerController it
 * also adds up calibrated time and opens the countdown once that exceeds successDuration.
 * uiCountdown.countdownDone is shared with UICountdown: OnEnable and OnSceneLoaded clear it, and
 * DelayedClose can set it to skip the countdown. ShowResetTimer starts the reset display, and
 * Update redraws it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

namespace Mibelia
{
    public class UIOverlays : MonoBehaviour
    {
        /// <summary>
        /// Seconds of calibrated time FixedUpdate needs before it closes the overlays and opens the
        /// countdown; with a fixedDeltaTime of 0.02 that is just over 200 steps.
        /// </summary>
        private float successDuration = 4.0f;
        private float timeout = 10.0f;
        public GameObject detectionImage;
        public Image overlayShadow;
        public UICountdown uiCountdown;
        public GameObject countdown;
        public GameObject resetTimer;
        private Image resetFillImage;
        private TextMeshProUGUI resetText;
        private ScoreController scoreController;
        private PlayerController playerController;
        private IdleScreenController idleScreenController;
        private UserDetector userDetector;
        private AudioSource audioSource;
        private bool calibrated;
        private float calibrationTimer;
        private float successTimer;
        /// <summary>
        /// Taken from Time.unscaledTime, so the reset display keeps counting while Time.timeScale
        /// is 0.
        /// </summary>
        private float timerStart;

        /// <summary>
        /// After the delay, closes both overlays. If the countdown has not finished and the player
        /// is ready, it either opens the countdown or, when doCountdown is false, marks the
        /// countdown as done with nothing left.
        /// </summary>
        private System.Collections.IEnumerator DelayedClose(float delay)
        {
            // Hide overlays after delay.
            yield return new WaitForSeconds(delay);
            EnableDetectionImage(false);
            EnableOverlayShodow(false);
            if (!uiCountdown.countdownDone && playerController.readyForCountdown)
            {
                if (playerController.doCountdown)
                {
                    countdown.SetActive(true);
                }
                else
                {
                    uiCountdown.countdownLeft = 0.0f;
                    uiCountdown.countdownDone = true;
                }
            }
        }
        public void EnableOverlayShodow(bool enable)
        {
            if (overlayShadow)
            {
                overlayShadow.gameObject.SetActive(enable);
            }
        }

        public void EnableDetectionImage(bool enable)
        {
            if (detectionImage)
            {
                detectionImage.SetActive(enable);
            }
        }

        /// <summary>
        /// Clears countdownDone so that the countdown can show again after a scene load.
        /// </summary>
        private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            uiCountdown.countdownDone = false;
        }

        public void SetIdleScreenController(IdleScreenController isc)
        {
            idleScreenController = isc;
        }

        public void SetPlayerController(PlayerController pc)
        {
            playerController = pc;
        }

        private void Start()
        {
            scoreController = FindObjectOfType<ScoreController>();
            playerController = FindObjectOfType<PlayerController>();
       
            // Needs a parent transform; when a UserDetector is found there, FixedUpdate leaves the
            // overlays as they are.
            userDetector = transform.parent.GetComponent<UserDetector>();
      
            if (!countdown)
            {
                // Looks up a child named "Countdown" under UIController; .gameObject throws if no
                // such child exists.
                countdown = UIController.instance.transform.Find("Countdown").gameObject;
            }

            if (!uiCountdown)
            {
                uiCountdown = UIController.instance.GetComponentInChildren<UICountdown>(true);
            }
            EnableOverlayShodow(true);
            EnableDetectionImage(true);
        }
      

        private void OnDestroy()
        {
        }

        private void OnEnable()
        {
            scoreController = FindObjectOfType<ScoreController>();
            playerController = FindObjectOfType<PlayerController>();
            idleScreenController = FindObjectOfType<IdleScreenController>();
            // References are looked up again on every enable, not only in Start.
            audioSource = GetComponent<AudioSource>();

            if (!uiCountdown)
            {
                uiCountdown = UIController.instance.GetComponentInChildren<UICountdown>(true);
            }

            // Only allow Countdown UI Display to show at least once per run.
            if (scoreController == null)
            {
                uiCountdown.countdownDone = false;
            }
            else if (scoreController && scoreController.startTime == 0.0f)
            {
                // A startTime of 0 counts as no run started yet. Re-enabling mid-run, with
                // startTime non-zero, keeps countdownDone as it was, so the countdown is not shown
                // a second time.
                uiCountdown.countdownDone = false;
            }
            calibrated = false;
            calibrationTimer = 0.0f;
            successTimer = 0.0f;
            EnableOverlayShodow(true);
            EnableDetectionImage(true);
            // resetTimer is used without a null check here, in OnDisable, in Update and in
            // FixedUpdate, so it must be assigned.
            resetTimer.SetActive(false);
        }

        private void OnDisable()
        {
            resetTimer.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            // Runs only after ShowResetTimer has cached the fill image and text. Example with
            // timeout 10 and 3.5 s elapsed: the text reads "06.5" and the fill is 0.35. Past 10 s
            // the text stays at "00.0", while the raw fill ratio keeps growing.
            if (resetTimer.activeSelf && resetFillImage && resetText)
            {
                float currentTime = timeout - (Time.unscaledTime - timerStart);
                if (currentTime < 0)
                {
                    currentTime = 0;
                }
                resetText.text = currentTime.ToString("00.0");
                resetFillImage.fillAmount = (Time.unscaledTime - timerStart) / timeout;
            }
        }

        void FixedUpdate()
        {
            // If ScoreScreen is on in Options etc.
            if (UIController.instance.uiScoreScreen.activeSelf)
            {
                EnableDetectionImage(false);
                EnableOverlayShodow(false);
                resetTimer.SetActive(false);
                return;
            }

            // With a PlayerController present, the overlays only mirror the detection and
            // calibration state; successTimer and the countdown are not touched on this path.
            if (playerController)
            {
                if (idleScreenController && !idleScreenController.allowOverlays)
                {
                    EnableDetectionImage(false);
                    EnableOverlayShodow(false);
                    resetTimer.SetActive(false);
                    return;
                }

                if (userDetector)
                {
                    return;
                }                    

                if (!GenericPoseManager.instance.UserDetected)
                {
                    EnableDetectionImage(true);
                    return;
                }

                EnableDetectionImage(false);
                EnableOverlayShodow(true);


                if (GenericPoseManager.instance.UserCalibrated)
                {
                    EnableDetectionImage(false);
                    EnableOverlayShodow(false);                    
                }
                return;
            }

            // From here on there is no PlayerController, so this class itself drives the
            // countdown.
            if (!GenericPoseManager.instance.UserDetected)
            {
                calibrationTimer = 0.0f;
                calibrated = false;
                EnableDetectionImage(true);
                // Losing the user cancels a countdown that has not finished yet.
                if (!uiCountdown.countdownDone)
                {
                    uiCountdown.CancelCountdown();
                }
            }
            else
            {
                if (GenericPoseManager.instance.UserCalibrated)
                {
                    EnableDetectionImage(false);
                    EnableOverlayShodow(true);

                    // Adds up time only while the user stays calibrated. With successDuration 4,
                    // the step that takes the total past 4.0 s closes the overlays and opens the
                    // countdown unless it is already done.
                    successTimer += Time.fixedDeltaTime;
                    if (successTimer > successDuration)
                    {
                        EnableDetectionImage(false);
                        EnableOverlayShodow(false);
                        if (!uiCountdown.countdownDone)
                        {
                            countdown.SetActive(true);
                        }
                    }
                }
                else
                {
                    EnableDetectionImage(false);
                    EnableOverlayShodow(true);
                }
            }
        }

        /// <summary>
        /// true only brings the detection image back and leaves the shadow alone; false hides both.
        /// </summary>
        public void ShowPlayAreaPrompt(bool visible)
        {
            if (visible)
            {
                EnableDetectionImage(true);
            }
            else
            {
                EnableDetectionImage(false);
                EnableOverlayShodow(false);
            }
        }

        /// <summary>
        /// Resets the start time and caches the children on every call, including calls that hide
        /// the timer. The Image used is the first one found on resetTimer or its children.
        /// </summary>
        public void ShowResetTimer(bool visible, float timeout = 10.0f)
        {
            
            this.timeout = timeout;
            timerStart = Time.unscaledTime;

            if (!resetFillImage)
            {
                resetFillImage = resetTimer.GetComponentInChildren<Image>(true);
            }

            if (!resetText)
            {
                resetText = resetTimer.GetComponentInChildren<TextMeshProUGUI>(true);
            }

            resetFillImage.fillAmount = 0.0f;
            resetText.text = "";

            resetTimer.SetActive(visible);
        }
    }
}
