/*
 * Runs a downhill ski run steered by leaning. Start sets the shared instance, registers the lean
 * gesture, opens the tutorial and places seven rows of rocks and stars ahead. Once the tutorial
 * closes, Update moves the player forward and sideways according to the lean progress. Other
 * scripts reach the game through instance: PickupStar adds points, RockHit takes away hearts and
 * calls SpawnEffect, and GameEnd calls OnGameEnd at the finish. Running out of hearts also ends
 * the game, and SkiMiniGameManager passes the final points on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibelia;
using PriteFen;

namespace Mibelia
{
    public class SkiMiniGame : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// Set by the first SkiMiniGame to run Start. Any later instance leaves it unchanged.
        /// </summary>
        public static SkiMiniGame instance;

        PoseNetPoseDecoder poseNet;
        UIMinigameCanvas minigameCanvas;
        public Transform player;
        public GameObject obstacle;
        public GameObject star;
        public GameObject hitEffect;
        public Transform spawnposition;
        public float moveSpeed;

        bool tutorialShowing = false;
        public int points;
        float startTime;
        bool gameStarted = false;
        bool gameEnding = false;

        public float leanSpeed = 5;
        public float gameTime;

        public int hearts = 3;

        //Checks if the there is a minigame instance, taking pose and adding listener. Starting the tutorial and spawning obstacles
        void Start()
        {
            if (instance == null)
            {
                instance = this;
            }

            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }

            poseNet.LaunchPoseNet(-1);

            GenericPoseManager.instance?.Recalibrate();

            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LeanRightGesture());
            }

            ShowTutorial();
            SpawnObstacles();
        }

        // Update is called once per frame
        void Update()
        {
            if (gameEnding)
            {
                return;
            }

            if (tutorialShowing)
            {
                return;
            }
            //Player's character skis forward
            player.Translate(Vector3.forward * moveSpeed * Time.deltaTime);

            // The lean gesture's progress gives the sideways step. Lerp uses t = leanSpeed *
            // deltaTime, for example 5 * 0.02 = 0.1, so x moves by a tenth of the progress per
            // frame. The result is clamped to ±4.5 in local space.
            float gestureValue = GestureManager.instance.GetGestureProgress("leanright");
            float maxXPosition = 4.5f;
            //Sets players charcter's posiiton for DTM and lerps it
            float newX = Mathf.Clamp(Mathf.Lerp(player.transform.localPosition.x, player.transform.localPosition.x + gestureValue, leanSpeed * Time.deltaTime), -maxXPosition, maxXPosition);
            player.transform.localPosition = new Vector3(newX, player.transform.localPosition.y, player.transform.localPosition.z);

            MoveObstacle();

            //End the game if teh players has 0 hearts left
            if (hearts <= 0)
            {
                // OnGameEnd sets gameEnding, so the early return at the top of Update keeps this
                // from firing again.
                OnGameEnd();
            }
        }

        //Instantes hitfeffect so that it's above the character
        public void SpawnEffect()
        {
            GameObject hit = Instantiate(hitEffect, new Vector3(player.transform.position.x, player.transform.position.y + 2f, player.transform.position.z), player.transform.rotation);
        }

       
        //For loop to spawn stars and obstacles
        public void SpawnObstacles()
        {
            // Rows start at z 42 and step by 50, giving z 42, 92 and so on up to 342 for the seven
            // rows.
            float spawnZ = 42f;
            for (int i = 0; i < 7; i++)
            {
                float rand = Random.Range(-36f, -28f);
               float rand2 = Random.Range(-36f, -28f);
                
                // spawnposition is moved to each rock spot and reused as the placement passed to
                // Instantiate.
                spawnposition.transform.position = new Vector3(rand, -2.1f, spawnZ);

                Instantiate(obstacle, spawnposition.transform.position, spawnposition.transform.rotation);
               // The three stars share one random x, drawn separately from the rock's x, and sit
               // 16, 18 and 20 units before the rock. For the first row that puts them at z 26, 24
               // and 22.
               Instantiate(star, new Vector3(rand2, .21f, spawnposition.transform.position.z - 16), Quaternion.Euler(0, 90, 0));
                Instantiate(star, new Vector3(rand2, .21f, spawnposition.transform.position.z - 18), Quaternion.Euler(0, 90, 0));
                Instantiate(star, new Vector3(rand2, .21f, spawnposition.transform.position.z - 20), Quaternion.Euler(0, 90, 0));
                
                spawnZ += 50f;
            }
            
        }

        //Placeholder for moving obstacles, does not move anything yet
        public void MoveObstacle()
        {
            float z = obstacle.transform.position.z;
            float z1 = new Vector3(player.position.x, player.position.y, player.position.z - 2).z;
        }


        public void OnGestureCompleted(GenericGesture gesture)
        {

        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }

        //Opening the tutorial and starting the tutorial checker
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            // Both coroutines dereference minigameCanvas, so UIController has to supply it here.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        //Showing the tutorial and waiting for the player to press the play button, the the game starts
        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            // Repeats every 8 real seconds until StartGame stops all coroutines.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Surf");
                minigameCanvas.SetTutorialTitle("Laskettelu");
                minigameCanvas.SetTutorialExplanation("Väistä esteet liikuttamalla kehoa");
                yield return new WaitForSecondsRealtime(4f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }        
        }

        IEnumerator TutorialCloseChecker()
        {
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

        //Starting the game and setting the exercise text
        public void StartGame()
        {
            // Ends both tutorial coroutines before play starts.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideTimer();
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Surf");
            minigameCanvas.SetCornerExerciseText("Taivuta kehoa");
            // After one scaled second, tutorialShowing turns false and Update starts moving the
            // player.
            yield return new WaitForSeconds(1);
            startTime = Time.time;
            gameStarted = true;
            tutorialShowing = false;
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        //Starting the gameend and setting stars depending of points
        public void OnGameEnd()
        {
            // From the next frame, gameEnding stops the movement in Update.
            gameEnding = true;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
            // After the 3-second end screen, points reach the minigame system through
            // SkiMiniGameManager.MinigameEnd.
            FindObjectOfType<SkiMiniGameManager>()?.MinigameEnd(points);
        }
    }
}
