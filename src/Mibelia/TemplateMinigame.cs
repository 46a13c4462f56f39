/*
 * Minigame skeleton wired to pose gestures and the shared minigame canvas. ShowTutorial runs a
 * looping tutorial alongside a checker that starts play once the player closes it. StartGame stops
 * both and opens the game screen, while GameEnding shows the end screen and reports points to the
 * minigame manager on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using PriteFen;

namespace Mibelia
{
    public class TemplateMinigame : MonoBehaviour, GestureListener, IMinigame
    {
        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;
        private bool tutorialShowing;
        private int points;

        void Start()
        {
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }
            poseNet.LaunchPoseNet();

            if (GenericPoseManager.instance)
                GenericPoseManager.instance.Recalibrate();
        }

        void OnDestroy()
        {
        }

        void Update()
        {
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Gestures made while the tutorial shows are ignored.
            if (tutorialShowing)
                return;

            if (gesture.Name == "basketballthrow")
            {
                if (GameEventManager.instance != null)
                    GameEventManager.instance.AddEvent(MibevikEvent.ExerciseHandRaiseRight);
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            StartCoroutine(Tutorial());
            // Both coroutines share tutorialShowing: Tutorial sets it, and the checker polls each
            // frame while it stays true.
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before the first poll.
            yield return null;
            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();
            // Loops until StartGame stops all coroutines, alternating instruction and raise-hand
            // prompt every four real seconds.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_SHAPE_TUTORIAL_TITLE"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_SHAPE_TUTORIAL_LOOK"));
                yield return new WaitForSecondsRealtime(4f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        public void StartGame()
        {
            // Ends the tutorial loop and its checker, including the checker that may have called
            // this method.
            StopAllCoroutines();
            tutorialShowing = false;
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        void OnGameEnd()
        {
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            // With no points, the end screen gets a blank string argument instead of its default
            // text.
            if (points > 0)
                minigameCanvas.OpenEndScreen();
            else
                minigameCanvas.OpenEndScreen(" ");
            minigameCanvas.SetEndStars(points);

            // A scaled-time wait, unlike the real-time tutorial waits.
            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
            // The null-conditional call skips reporting when this object has no
            // GenericMinigameManager.
            GetComponent<GenericMinigameManager>()?.MinigameEnd(points);
        }
    }
}
