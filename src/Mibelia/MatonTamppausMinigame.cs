/*
 * Runs the rug-beating minigame. Each completed high-throw gesture, right or left, fires the
 * animator's Trigger and logs an exercise event, with no cooldown. MattoHit supplies the points,
 * adding 5 per hit, and Update ends the game once points equal exactly 50. The tutorial, delayed
 * start and end screen run as coroutines, each stage stopping the previous ones. The final points
 * go to MatonTamppausManager.
 */
using System.Collections;
using UnityEngine;

namespace Mibelia
{
    public class MatonTamppausMinigame : MonoBehaviour, GestureListener
    {
        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;

        private bool tutorialShowing = false;
        /// <summary>
        /// Raised by MattoHit in steps of 5; starting from 0, the tenth hit reaches 50 and ends the
        /// game.
        /// </summary>
        public int points;
        private float startTime;
        private bool gameStarted;
        private bool gameEnding;

        public Animator animator;
        public GameObject dustEffect;
        public SpriteRenderer dust;

        /// <summary>
        /// Keeps Update from calling OnGameEnd again while points stay at 50.
        /// </summary>
        private bool gameEnded;

        public GameObject cam1;
        public GameObject cam2;

        // Start is called before the first frame update
        void Start()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new HighThrowRightGesture());
                GestureManager.instance.RegisterGesture(new HighThrowLeftGesture());
            }
            
            // Float division picks the camera: a screen wider than tall uses cam1, otherwise cam2.
            if ((float) Screen.width / Screen.height > 1f)
            {
                cam1.SetActive(true);
                cam2.SetActive(false);
            }
            else
            {
                cam2.SetActive(true);
                cam1.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new HighThrowRightGesture());
                GestureManager.instance.RemoveGesture(new HighThrowLeftGesture());

                GestureManager.instance.RemoveListener(this);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // An equality test, so only the exact value 50 ends the game.
            if (points == 50 && !gameEnded)
            {
                gameEnded = true;
                OnGameEnd();
            }
        }

        //gesture
        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Gestures are ignored until StartGameDelayed clears tutorialShowing, and again after
            // OnGameEnd.
            if (tutorialShowing) return;
            if (gameEnding) return;

            string s = gesture.Name;
            switch (s)
            {
                case "highthrowright":
                {
                    // Every accepted gesture fires the animation; repeats are not throttled here.
                    MoveCube();
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseHighThrowRight, "");
                    }
                    break;
                }
                case "highthrowleft":
                {
                    MoveCube();
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseHighThrowLeft, "");
                    }
                    break;
                }
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }

        private void MoveCube()
        {
            animator.SetTrigger("Trigger");
        }

        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();
            
            // Three 4-second steps: the dust instruction, the arm-swing instruction, then the
            // raise-hand prompt. They repeat until StartGame stops all coroutines.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("DartThrow");
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_RUG_BEAT"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_RUG_DUST"));
                AudioController.instance.PlayLocalizedVoice("RugDust_RemoveDust");
                yield return new WaitForSecondsRealtime(4.0f);
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_RUG_SWING_ARM"));
                AudioController.instance.PlayLocalizedVoice("RugDust_SwingArm");
                yield return new WaitForSecondsRealtime(4.0f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4.0f);
            }
        }

        private IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before polling.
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

        public void StartGame()
        {
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            // Stops the tutorial loop and poll before starting.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        private IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("DartThrow");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_RUG_DUST"));
            // A scaled one-second delay; gestures stay ignored until it passes.
            yield return new WaitForSeconds(1f);
            startTime = Time.time;
            gameStarted = true;
            tutorialShowing = false;
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        public void OnGameEnd()
        {
            // Set first, so gestures are ignored while the end screen shows.
            gameEnding = true;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        private IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
            // Final points are passed on only if a MatonTamppausManager is present.
            Object.FindObjectOfType<MatonTamppausManager>()?.MinigameEnd(points);
        }

        private float dustAlpha = 1;
    }
}
