/*
 * Runs a hockey shooting round driven by body gestures and arrow keys. After the tutorial, a lean
 * starts the player skating forward at growing speed while steering sideways. Past z 197 time
 * nearly stops and an aim line sweeps until a "hockeyshot" gesture or the up arrow fires the puck.
 * Reset then scores the shot as a goal or a miss from the HockeyGoal collider, and either sets up
 * the next run or ends the game once every score cell is used. The points go to
 * HockeyManager.MinigameEnd on the same GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class HockeyMinigame : MonoBehaviour, GestureListener
    {
        public Image tutorialCustomImage;

        public GameObject player;
        public Animator playerAnimator;
        public GameObject goalkeeper;
        public GameObject shotTarget;
        public GameObject puck;
        public GameObject puckAttachPoint;
        public GameObject aimLine;
        /// <summary>
        /// Holds one cell per shot, so its count sets the number of shots in a game. The cell at
        /// index shots gets its Goal or Miss child enabled.
        /// </summary>
        public List<GameObject> scoreCells;

        public TextMeshProUGUI shotDebugText;
        public TextMeshProUGUI aimDebugText;
        public GameObject goalkeeperPositionDebug;

        public UIExerciseInstruction portraitExercise;
        public UIExerciseInstruction landscapeExercise;
        UIExerciseInstruction currentExercise;

        // Cameras
        public Camera portraitCamera;
        public Camera landscapeCamera;

        /// <summary>
        /// Sets the seconds between goalkeeper retargets; each move eases from goalKeeperLastX to
        /// goalkeeperTargetX over one interval.
        /// </summary>
        float goalkeeperMoveInterval = 1.5f;
        float goalkeeperLastMoveTime = 0;
        float goalkeeperTargetX = 0;
        float goalKeeperLastX = 0;

        /// <summary>
        /// Reset zeroes both speeds. playerXSpeed becomes 2 on the first steering frame, and
        /// playerZSpeed grows by 1 for each second of skating.
        /// </summary>
        float playerXSpeed = 0;
        float playerZSpeed = 0;

        /// <summary>
        /// Set when the lean reaches 0.3 and kept until Reset clears it, so a run keeps moving
        /// after the lean ends.
        /// </summary>
        bool started = false;
        int shots = 0;
        int goals = 0;
        int points = 0;

        /// <summary>
        /// True while the tutorial is open; Update does nothing then, and ShowTutorial will not
        /// start a second copy.
        /// </summary>
        bool tutorialShowing;

        UIMinigameCanvas minigameCanvas;

        void Start()
        {
            // The camera is chosen once from screen shape; a screen taller than it is wide uses
            // the portrait camera.
            if (Screen.height > Screen.width)
            {
                portraitCamera.gameObject.SetActive(true);
                landscapeCamera.gameObject.SetActive(false);
            }
            else
            {
                landscapeCamera.gameObject.SetActive(true);
                portraitCamera.gameObject.SetActive(false);
            }
            minigameCanvas = UIController.instance.GetMinigameCanvas();
            ShowTutorial();
        }

        void Update()
        {
            if (tutorialShowing) return;
            // Taking the absolute value means a lean of 0.3 in either direction starts the run.
            if (Mathf.Abs(GestureManager.instance.GetLastKnownGestureProgress("leanright")) >= 0.3f)
            {
                started = true;
            }
            if (!started) return;

            playerAnimator.SetBool("Skating", true);
            
            // Retarget example: a puck at x 1.0 gives a random target between 0.1 and 0.7, that
            // is, 0.4 times the puck's x plus or minus 0.3.
            if (Time.time > goalkeeperLastMoveTime + goalkeeperMoveInterval)
            {
                goalKeeperLastX = goalkeeper.transform.position.x;
                goalkeeperLastMoveTime = Time.time;
                float x = puck.transform.position.x;
                goalkeeperTargetX = Random.Range(x * 0.4f - 0.3f, x * 0.4f + 0.3f);
                goalkeeperPositionDebug.transform.position = new Vector3(goalkeeperTargetX, goalkeeperPositionDebug.transform.position.y, goalkeeperPositionDebug.transform.position.z);
            }
            // t runs from 0 to 1 over the interval, and (1 - cos(t·π))/2 eases it: t 0.5 gives 0.5
            // and t 1 gives 1. y is pinned to 0.
            float t = (Time.time - goalkeeperLastMoveTime) / goalkeeperMoveInterval;
            goalkeeper.transform.position =  Vector3.Slerp(new Vector3(goalKeeperLastX, 0, goalkeeper.transform.position.z), new Vector3(goalkeeperTargetX, 0, goalkeeper.transform.position.z), (1-Mathf.Cos(t * Mathf.PI)) * 0.5f);

            // While the puck is kinematic it rides with the player; once shot it is left to
            // physics until Reset makes it kinematic again.
            if (puck.GetComponent<Rigidbody>().isKinematic)
            {
                player.transform.position += Vector3.forward * Time.deltaTime * playerZSpeed;
                if (player.transform.position.z > 197)
                {
                    // The active check runs the aim setup and the shot instruction only on the
                    // first frame in the aim zone.
                    if (!aimLine.activeSelf)
                    {
                        playerAnimator.SetBool("Aiming", true);
                        minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_HOCKEY_SHOOT_CORNER"));
                        minigameCanvas.GetCornerExerciseAnimator().SetTrigger("HockeyShoot");
                        StartCoroutine(ShowExerciseTutorial("hockeyshot"));
                    }
                    // A time scale of 0.001 nearly freezes scaled movement while aiming, which is
                    // why the sweep below uses unscaledTime.
                    Time.timeScale = 0.001f;
                    aimLine.SetActive(true);
                    // The yaw is a triangle wave between 5 and -5 degrees with a 2-second
                    // real-time period: unscaledTime 0 gives 5, 0.5 gives 0, 1 gives -5 and 2
                    // gives 5 again.
                    aimLine.transform.localRotation = Quaternion.Euler(-10, (Mathf.Abs(Time.unscaledTime % 2 - 1) - 0.5f) * 10, 0);

                    // The keyboard shot runs the same steps as ShootPuck.
                    if (Input.GetKeyDown(KeyCode.UpArrow))
                    {
                        playerAnimator.SetBool("Shooting", true);
                        aimLine.transform.localRotation = Quaternion.Euler(-10, (Mathf.Abs((Time.unscaledTime - 0.1f) % 2 - 1) - 0.5f) * 10, 0);
                        puck.GetComponent<Rigidbody>().isKinematic = false;
                        puck.GetComponent<Rigidbody>().AddForce(aimLine.transform.rotation * new Vector3(0, 0, 20), ForceMode.VelocityChange);
                        aimLine.SetActive(false);
                        Time.timeScale = 1;
                        StartCoroutine(Reset(2));
                    }
                }
                else
                {
                    if (Input.GetKey(KeyCode.RightArrow))
                    {
                        player.transform.position += Vector3.right * Time.deltaTime * playerXSpeed;
                    }
                    if (Input.GetKey(KeyCode.LeftArrow))
                    {
                        player.transform.position -= Vector3.right * Time.deltaTime * playerXSpeed;
                    }
                    // Lean progress adds to arrow-key steering at the same speed; for example,
                    // progress 0.5 at speed 2 moves 1 unit per second.
                    player.transform.position += Vector3.right * Time.deltaTime * playerXSpeed * GestureManager.instance.GetGestureProgress("leanright");
                    
                    // Clamps x to the range -0.4 to 1.6, then keeps the shot target lined up with
                    // the player on x.
                    player.transform.position = new Vector3(Mathf.Clamp(player.transform.position.x, -0.4f, 1.6f), player.transform.position.y, player.transform.position.z);
                    shotTarget.transform.position = new Vector3(player.transform.position.x, shotTarget.transform.position.y, shotTarget.transform.position.z);
                    playerXSpeed = 2;
                    // After 3 seconds of skating the forward speed is about 3 units per second.
                    playerZSpeed += Time.deltaTime * 1;
                }

                // The puck is snapped to the attach point after the player moves, so it never lags
                // a frame behind while carried.
                puck.transform.position = puckAttachPoint.transform.position;
                puck.transform.rotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// The delay counts real seconds, whatever Time.timeScale is.
        /// </summary>
        IEnumerator Reset(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);

            // If the collider is still enabled, HockeyGoal never fired during the delay, so the
            // shot is marked a miss. This must run before shots++ so it marks the same cell
            // ScoreGoal would have used.
            if (FindObjectOfType<HockeyGoal>().GetComponent<BoxCollider>().enabled)
            {
                scoreCells[shots].transform.Find("Miss").gameObject.SetActive(true);
            }

            shots++;

            // With five score cells, for example, the fifth Reset ends the game instead of setting
            // up another run.
            if (shots >= scoreCells.Count)
            {
                OnGameEnd();
            } else
            {
                UIController.instance.TransitionFade();
                // Everything below runs 0.4 real seconds after the fade starts.
                yield return new WaitForSecondsRealtime(0.4f);
                playerAnimator.SetBool("Skating", false);
                playerAnimator.SetBool("Aiming", false);
                playerAnimator.SetBool("Shooting", false);
                puck.GetComponent<Rigidbody>().isKinematic = true;
                player.transform.localPosition = new Vector3(0.5f, 0, -10);
                puck.transform.position = puckAttachPoint.transform.position;
                playerXSpeed = 0;
                playerZSpeed = 0;
                started = false;
                // Turning the goal collider back on lets the next shot score once.
                FindObjectOfType<HockeyGoal>().GetComponent<BoxCollider>().enabled = true;
                minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_PADDLE"));
                minigameCanvas.GetCornerExerciseAnimator().SetTrigger("HockeyBend");
                StartCoroutine(ShowExerciseTutorial("leanright"));
            }
        }

        /// <summary>
        /// Uses the current shots index, which Reset raises only after its 2-second delay, so a
        /// goal marks the shot just taken. Each goal adds 25 points; four goals give 100.
        /// </summary>
        public void ScoreGoal()
        {
            scoreCells[shots].transform.Find("Goal").gameObject.SetActive(true);
            points += 25;
        }

        IEnumerator EndGameDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);

            OnGameEnd();
        }

        /// <summary>
        /// Slows time to 0.001 and grows the current instruction to scale 1.2 at 10 per real
        /// second, about 0.02 seconds. It then waits for the gesture, restores a time scale of 1
        /// and shrinks the instruction back to 1.
        /// </summary>
        IEnumerator ShowExerciseTutorial(string gesture)
        {
            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            Time.timeScale = 0.001f;
            float animDuration = 0.1f;
            float animScale = 1.2f;

            currentExercise = minigameCanvas.GetCurrentExerciseInstruction();
            while (currentExercise.transform.localScale.x < animScale)
            {
                currentExercise.transform.localScale += Vector3.one * Time.unscaledDeltaTime / animDuration;
                if (currentExercise.transform.localScale.x > animScale) currentExercise.transform.localScale = Vector3.one * animScale;
                yield return wait;
            }

            // "hockeyshot" waits until the puck stops being kinematic, whichever path fired it.
            // "leanright" waits until the lean reaches 0.3 either way. Any other name falls
            // straight through.
            switch (gesture)
            {
                case "hockeyshot":
                    while (puck.GetComponent<Rigidbody>().isKinematic)
                    {
                        yield return wait;
                    }
                    break;
                case "leanright":
                    while (GestureManager.instance.GetGestureProgress("leanright") < 0.3f && GestureManager.instance.GetGestureProgress("leanright") > -0.3f)
                    {
                        yield return wait;
                    }
                    break;
                default: break;
            }

            // The time scale is restored here for every gesture, ending the slow-down started
            // above.
            Time.timeScale = 1;

            while (currentExercise.transform.localScale.x > 1)
            {
                currentExercise.transform.localScale -= Vector3.one * Time.unscaledDeltaTime / animDuration;
                if (currentExercise.transform.localScale.x < 1) currentExercise.transform.localScale = Vector3.one;
                yield return wait;
            }

            currentExercise.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Two coroutines run side by side: one cycles the tutorial content, the other checks each
        /// frame whether the player closed it.
        /// </summary>
        public void ShowTutorial()
        {
            if (tutorialShowing) return;
            tutorialShowing = true;

            minigameCanvas.EnableCanvas();
            StartCoroutine(GameTutorial());
            StartCoroutine(PlayerClosedTutorialCheck());
        }

        /// <summary>
        /// Registers this listener and the gestures before the first run. The shot and aim gestures
        /// get their debug text fields.
        /// </summary>
        public void OnGameStart()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            GestureManager.instance.RegisterListener(this);
            HockeyShotGesture gestureShot = new HockeyShotGesture();
            gestureShot.debugText = shotDebugText;
            HockeyAimGesture gestureAim = new HockeyAimGesture();
            gestureAim.debugText = aimDebugText;
            GestureManager.instance.RegisterGesture(gestureShot);
            GestureManager.instance.RegisterGesture(gestureAim);
            GestureManager.instance.RegisterGesture(new LeanRightGesture());
            GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());
            GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
            GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
            // The null-conditional calls skip either instruction object if it is not assigned.
            landscapeExercise?.gameObject.SetActive(false);
            portraitExercise?.gameObject.SetActive(false);
            playerAnimator.SetBool("Aiming", false);
            playerAnimator.SetBool("Shooting", false);
            playerAnimator.SetBool("Skating", true);
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_PADDLE"));
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("HockeyBend");
            StartCoroutine(ShowExerciseTutorial("leanright"));
        }

        /// <summary>
        /// Removing the listener stops further OnGestureCompleted calls, so no shot can fire after
        /// the last one.
        /// </summary>
        void OnGameEnd()
        {
            Debug.Log("Minigame over. Points: " + points);
            GestureManager.instance.RemoveListener(this);
            GestureManager.instance.RemoveGesture(new LowThrowLeftGesture());
            GestureManager.instance.RemoveGesture(new LowThrowRightGesture());
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);

            // This waits 4 scaled seconds, so it depends on the time scale being back at 1.
            yield return new WaitForSeconds(4);

            minigameCanvas.DisableCanvas();
            EndGame();
        }

        void EndGame()
        {
            // Stops every coroutine still running, such as an instruction animation, before
            // reporting points. This needs a HockeyManager on the same GameObject.
            StopAllCoroutines();
            minigameCanvas.DisableCanvas();
            GetComponent<HockeyManager>().MinigameEnd(points);
        }

        /// <summary>
        /// Once the tutorial is closed, PlayerGameStart stops all coroutines, including this one
        /// and GameTutorial, and yield break just leaves.
        /// </summary>
        IEnumerator PlayerClosedTutorialCheck()
        {
            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    PlayerGameStart();
                    yield break;
                }
                yield return null;
            }
        }

        void PlayerGameStart()
        {
            StopAllCoroutines();
            tutorialShowing = false;
            OnGameStart();
        }

        /// <summary>
        /// Each cycle shows the bend and shoot instructions for 5 real seconds each, twice, then
        /// the raise-hand prompt for 4 seconds: 24 seconds per cycle, repeated while the tutorial
        /// is open.
        /// </summary>
        IEnumerator GameTutorial()
        {
            tutorialShowing = true;

            minigameCanvas.OpenTutorial();
            minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_HOCKEY"));

            while (tutorialShowing)
            {
                for (int i = 0; i < 2; i++)
                {
                    minigameCanvas.ShowTutorialExerciseInstruction();
                    minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("HockeyBend");
                    minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_HOCKEY_BEND"));
                    AudioController.instance.PlayLocalizedVoice("Hockey_Bend");

                    yield return new WaitForSecondsRealtime(5);

                    minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("HockeyShoot");
                    minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_HOCKEY_SHOOT"));
                    AudioController.instance.PlayLocalizedVoice("Hockey_Shoot");

                    yield return new WaitForSecondsRealtime(5);
                }

                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
            tutorialShowing = false;
            OnGameStart();
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (gesture.Name == "hockeyshot")
            {
                // A shot gesture counts only in the aim zone with the puck still carried; the
                // kinematic check blocks a second shot before Reset.
                if (player.transform.position.z > 197 && puck.GetComponent<Rigidbody>().isKinematic)
                {
                    ShootPuck();
                }
            }
        }

        /// <summary>
        /// Reads the aim sweep at a real time 0.1 seconds earlier, frees the puck and gives it a
        /// velocity change of 20 along the aim direction. It then hides the aim line, restores
        /// normal time and schedules Reset for 2 real seconds later.
        /// </summary>
        private void ShootPuck()
        {
            playerAnimator.SetBool("Shooting", true);
            aimLine.transform.localRotation = Quaternion.Euler(-10, (Mathf.Abs((Time.unscaledTime - 0.1f) % 2 - 1) - 0.5f) * 10, 0);
            puck.GetComponent<Rigidbody>().isKinematic = false;
            puck.GetComponent<Rigidbody>().AddForce(aimLine.transform.rotation * new Vector3(0, 0, 20), ForceMode.VelocityChange);
            aimLine.SetActive(false);
            Time.timeScale = 1;
            StartCoroutine(Reset(2));
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }
    }
}
