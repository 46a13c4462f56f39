/*
 * Runs a gesture-driven climbing minigame. StartGame spawns a chain of rocks, each offset left, up
 * or right from the one before, and tags each rock with a direction code. A completed high-throw
 * gesture is classified by the matching hand's sampled x position. TryClimb then swings one of two
 * picks toward a position, and the pick compares that position with the next rock's code: it calls
 * back ClimbCoroutine on a match or LoseLife on a miss. Climb moves the climber onto rocks[points]
 * and counts it. The game ends on reaching the last rock, losing every life or running out of
 * time, and GameEnding then reports points times eight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Mibelia
{
    public class Climber : MonoBehaviour, GestureListener, IMinigame
    {
        /// <summary>
        /// Fetched lazily from UIController in StartGame and ShowTutorial; every later UI call
        /// assumes it was found.
        /// </summary>
        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;

        public int lives = 3;
        /// <summary>
        /// Number of rocks ClimberGame spawns, and also the points value at which Climb ends the
        /// game.
        /// </summary>
        public int rockCount = 5;
        private bool tutorialShowing;
        /// <summary>
        /// Set only after the rocks are spawned and a 2 second delay; it gates Timer, TryClimb and
        /// ClimbCoroutine, and every game end clears it.
        /// </summary>
        private bool gameActive;
        /// <summary>
        /// True while Climb moves the climber, so TryClimb ignores gestures until the climber has
        /// landed.
        /// </summary>
        private bool climbing;
        /// <summary>
        /// Count of rocks reached, and also the index of the next target in rocks, read by Climb
        /// and by IcePick to judge a swing.
        /// </summary>
        public int points;
        public float gameTime;
        private float startTime;
        /// <summary>
        /// Used as SmoothDamp's smooth time scaled by the frame delta, so a larger value makes the
        /// climber approach more slowly, not faster.
        /// </summary>
        [Range(3, 15)]
        public float speed = 7;
        /// <summary>
        /// SmoothDamp's running velocity, kept between steps so the motion eases instead of
        /// restarting each frame.
        /// </summary>
        private Vector3 velocity = Vector3.zero;
        public GameObject rock;
        public List<GameObject> rocks;
        /// <summary>
        /// Index 0 is used as the left pick and index 1 as the right pick by TryClimb.
        /// </summary>
        public GameObject[] picks;
        public GameObject currentPick;
        public Dictionary<string, Vector3> directions = new Dictionary<string, Vector3>();
        /// <summary>
        /// Sampled every physics step and read by OnGestureCompleted to tell a sideways throw from
        /// an upward one.
        /// </summary>
        private Vector3 rightHand, leftHand;
        public AudioClip[] clips;

        // Start is called before the first frame update
        void Start()
        {
            // Offsets are added to the previous rock's position: sideways steps rise 2.5 and shift
            // x by 2.2, straight steps rise 3.5, so the path zigzags upward.
            directions.Add("left", new Vector3(-2.2f, 2.5f, 0));
            directions.Add("right", new Vector3(2.2f, 2.5f, 0));
            directions.Add("up", new Vector3(0, 3.5f, 0));

            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new HighThrowRightGesture());
                GestureManager.instance.RegisterGesture(new HighThrowLeftGesture());
            }
        }
        
        void OnDestroy() 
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
            // The T key starts a game directly, skipping the tutorial.
            if (Input.GetKeyDown(KeyCode.T)) StartGame();
            if (tutorialShowing) return;
            if (gameActive) Timer();
        }

        void FixedUpdate()
        {
            rightHand = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
            leftHand = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
        }

        /// <summary>
        /// Climbs by moving the pick on the side of correct direction to the correct rock
        /// </summary>
        /// <param name="dir"></param>
        void TryClimb(string dir)
        {
            // A swing is refused while the climber is still moving or outside an active game; each
            // pick also ignores swings while it is already swinging.
            if (climbing || !gameActive) return;
            // The int is the pick position index (1 left, 2 middle, 3 right), which uses the same
            // codes as a rock's direction.
            switch (dir)
            {
                case "left":
                    picks[0].GetComponent<IcePick>().SwingPick(1);
                    break;
                case "right":
                    picks[1].GetComponent<IcePick>().SwingPick(3);
                    break;
                case "leftup":
                    picks[0].GetComponent<IcePick>().SwingPick(2);
                    break;
                case "rightup":
                    picks[1].GetComponent<IcePick>().SwingPick(2);
                    break;
                default:
                    return;
            }
        }

        public void ClimbCoroutine()
        {
            // Called by IcePick after a matching swing; ignored once the game has ended.
            if (!gameActive) return;
            StartCoroutine(Climb());
        }

        IEnumerator Climb()
        {
            climbing = true;
            // Stops within 0.2 units rather than exactly at the rock, since SmoothDamp only
            // approaches its target.
            while (Vector3.Distance(transform.localPosition, rocks[points].transform.localPosition) > 0.2f)
            {
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, rocks[points].transform.localPosition, ref velocity, speed * Time.deltaTime);
                yield return new WaitForFixedUpdate();
            }
            // Counting happens only after arrival, so rocks[points] already names the next rock
            // when the next swing is judged; with rockCount 5, the fifth arrival makes points 5
            // and ends the game.
            points++;
            if (rockCount == points)
            {
                gameActive = false;
                OnGameEnd();
            }
            climbing = false;
        }

        #region Game methods
        public void LoseLife()
        {
            // With 3 lives, the third miss ends the game.
            lives--;
            minigameCanvas.LoseHeart();
            if(lives <= 0)
            {
                gameActive = false;
                OnGameEnd();
            }
        }

        IEnumerator ClimberGame()
        {
            // The start time is taken before the 2 second wait below, while the countdown only
            // runs after it, so the first value shown is about gameTime minus 2.
            startTime = Time.time;
            Vector3 spawnPos = transform.localPosition;
            for (int i = 0; i < rockCount; i++)
            {
                // Integer Random.Range excludes its upper bound, so dir is 1, 2 or 3 and the
                // default case never runs.
                int dir = UnityEngine.Random.Range(1, 4);
                GameObject tempRock = Instantiate(rock, GameObject.Find("MinigameObjects").transform, false);
                tempRock.transform.localPosition = spawnPos;
                rocks.Add(tempRock);

                switch (dir)
                {
                    case 1: // left
                        tempRock.transform.localPosition += directions["left"];
                        tempRock.GetComponent<RockScript>().direction = dir;
                        break;
                    case 2: // up
                        tempRock.transform.localPosition += directions["up"];
                        tempRock.GetComponent<RockScript>().direction = dir;
                        break;
                    case 3: // right
                        tempRock.transform.localPosition += directions["right"];
                        tempRock.GetComponent<RockScript>().direction = dir;
                        break;
                    default: break;
                }
                // The next rock is offset from this one; from (0,0,0) with dirs 1, 2, 3 the rocks
                // land at (-2.2,2.5,0), (-2.2,6,0) and (0,8.5,0).
                spawnPos = tempRock.transform.localPosition;
            }
            yield return new WaitForSeconds(2f);
            gameActive = true;
        }

        private void Timer()
        {
            if ((Time.time - startTime) >= gameTime)
            {
                minigameCanvas.SetTimerText("0.0");
                OnGameEnd();
            }
            else
            {
                // Example: gameTime 60 with 12.34 s elapsed shows "47.7".
                minigameCanvas.SetTimerText((gameTime - (Time.time - startTime)).ToString("F1"));
            }
        }
        #endregion

        public void OnGestureCompleted(GenericGesture gesture)
        {
            switch (gesture.Name)
            {
                case "highthrowleft":
                    // A left hand beyond x -0.5 counts as a sideways throw, otherwise as straight
                    // up; the right hand mirrors this at +0.5.
                    if (leftHand.x < -0.5f) TryClimb("left");
                    else TryClimb("leftup");
                    break;
                case "highthrowright":
                    if (rightHand.x > 0.5f) TryClimb("right");
                    else TryClimb("rightup");
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Required by GestureListener; nothing happens when a gesture ends.
        /// </summary>
        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        //Open game, start game coroutine
        public void StartGame()
        {
            if (gameActive) return;
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            // Stop games from counting down or interfering.
            StopAllCoroutines();
            // Clearing the flag ends TutorialCloseChecker's loop and lets Update run the
            // countdown; the Tutorial loop was already stopped above.
            tutorialShowing = false;
            minigameCanvas.OpenGameScreen();
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("DartThrow");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_ICECLIMB_CLIMB"));
            minigameCanvas.ShowTimer();
            StartCoroutine(ClimberGame());
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        // What happens when player reaches top
        private void OnGameEnd()
        {
            // Clearing gameActive first blocks further swings and climbs; StopAllCoroutines also
            // cancels any climb in progress before the end screen starts.
            gameActive = false;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        /// <summary>
        /// Stars, text, points.
        /// </summary>
        /// <returns></returns>
        private IEnumerator GameEnding()
        {
            if (points > 0)
            {
                minigameCanvas.OpenEndScreen("");
            }
            else
            {
                minigameCanvas.OpenEndScreen(" ");
            }

            // The score is points times 8, so reaching all 5 rocks gives 40 and reaching 3 gives
            // 24.
            int pointsMultiplier = 8;

            minigameCanvas.SetEndStars(points * pointsMultiplier);
            yield return new WaitForSeconds(3.0f);
            minigameCanvas.DisableCanvas();

            // Without a GenericMinigameManager on this object the score is not reported.
            GetComponent<GenericMinigameManager>()?.MinigameEnd(points * pointsMultiplier);
        }

        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator TutorialCloseChecker()
        {
            yield return null;
            while (tutorialShowing)
            {
                // Check if player wants to play (presses button, uses gesture or voice command)
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        private IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            // Alternates instruction and raise-hand prompt every 4 real-time seconds, so it keeps
            // running while Time.timeScale is zero; only StopAllCoroutines ends it.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_ICECLIMB"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_ICECLIMB_TUTORIAL"));
                yield return new WaitForSecondsRealtime(4.0f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4.0f);
            }
        }
    }
}
