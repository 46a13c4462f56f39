/*
 * Switches the app between an idle screen and gameplay using the pose manager's user detection.
 * Update turns idle off only after a user has been seen for 3 seconds in a row and snaps back to
 * idle as soon as detection drops. ChangeToGame and ChangeToGameInstant set disableUpdate to
 * freeze that check, and ChangeToIdle clears it again. ChangeToGame runs a timed sequence of logo,
 * track reset and fade before handing control to the player's spline follower.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class SimpleIdleScreenController : MonoBehaviour
    {
        public UICountdown uiCountdown; 

        public GameObject countdown;
        public CanvasGroup logoCanvasGroup;
        public GameObject playArea;

        private int moveParameterId;
        private PlayerController playerController;

        public bool idle = true;
        float timer = 0;
        UISimpleIdleScreen uiIdleScreen;

        public bool disableUpdate = false;
        public bool allowOverlays = false;

        float lastPlayed = 0;
        float lastWave;

        // Start is called before the first frame update
        void Start()
        {
            if (UIController.instance)
                UIController.instance.EnableUiIdleScreen(true);

            playerController = FindObjectOfType<PlayerController>();
            allowOverlays = false;
            StartCoroutine(StartIdleMusicDelayed());
        }

        // Update is called once per frame
        void Update()
        {
            if (disableUpdate)
                return;

            if (GenericPoseManager.instance != null && GenericPoseManager.instance.UserDetected)
            {
                // The idle screen UI is only looked up here, and ChangeToGame calls it without a
                // lookup of its own, so ChangeToGame needs an earlier Update to have found it.
                if (uiIdleScreen == null)
                    uiIdleScreen = FindObjectOfType<UISimpleIdleScreen>();

                // The timer counts seconds of unbroken detection; a single frame without a user
                // resets it to 0 in the else branch.
                timer += Time.deltaTime;

                if (timer < 3f)
                    return;

                idle = false;
            }
            else
            {
                timer = 0;
                idle = true;

                if (uiIdleScreen == null)
                    uiIdleScreen = FindObjectOfType<UISimpleIdleScreen>();
            }
        }

        public void ChangeToIdle()
        {
            // Resets calibration, swaps the gameplay UI, overlays, trails and game music back for
            // their idle versions, and calls ToggleNight only when it is not day.
            GenericPoseManager.instance.UserCalibrated = false;

            UIController.instance.uiGameplay.SetActive(false);
            UIController.instance.EnableUiIdleScreen(true);

            lastPlayed = Time.time;

            disableUpdate = false;
            allowOverlays = false;

            UIController.instance.uiOverlays.ShowPlayAreaPrompt(false);

            AudioController.instance?.ChangeMusicTo(Music.Idle);

            UIController.instance.uiTrail1?.SetActive(false);
            UIController.instance.uiTrail2?.SetActive(false);

            if (EnvironmentController.instance && EnvironmentController.instance.isDay == false)
                EnvironmentController.instance.ToggleNight(1f);
        }

        public void ChangeToGameInstant()
        {
            // Skips the transition sequence: the idle screen hides at once and overlays are
            // allowed, but the track, spline follower and music are left as they are.
            disableUpdate = true;

            UIController.instance.EnableUiIdleScreen(false);
            allowOverlays = true;
        }

        public void ChangeToGame()
        {
            disableUpdate = true;

            uiIdleScreen.GameStart();

            StartCoroutine(ChangeToGameDelayed());
        }

        IEnumerator StartIdleMusicDelayed()
        {
            yield return new WaitForSeconds(2f);

            AudioController.instance?.ChangeMusicTo(Music.Idle);
        }

        IEnumerator ChangeToGameDelayed()
        {
            new WaitForEndOfFrame();
            yield return new WaitForSeconds(.05f);

            if (UIController.instance)
            {
                UIController.instance.EnableUiCursor(false);
                UIController.instance.uiLogo.SetActive(true);
                UIController.instance.EnableUiIdleScreen(false);
                UIController.instance.EnableUiCursor(false);
            }

            // The steps run in a fixed order: the UI swap after 0.05 s, outline off, track reset,
            // a 1 s pause, then a fade whose length comes from UIController.
            playerController.playerGraphics.DisableOutline();

            FindObjectOfType<TrackGenerator>()?.ResetTrack(playerController.program);
            yield return new WaitForSeconds(1f);

            if (UIController.instance)
            {
                UIController.instance.TransitionFade();
                yield return new WaitForSeconds(UIController.instance.screenTransitionDuration);
                UIController.instance.uiLogo.SetActive(false);
            }

            // The user may leave during the wait of over a second; in that case ChangeToIdle
            // restores the idle state and the player is never started.
            if (GenericPoseManager.instance != null && !GenericPoseManager.instance.UserDetected)
            {
                ChangeToIdle();
                yield break;
            }

            playerController.EnableSplineFollower();

            if (UIController.instance)
                UIController.instance.uiGameplay.SetActive(true);

            allowOverlays = true;

            AudioController.instance?.ChangeMusicTo(Music.Game);

            yield break;
        }
    }
}
