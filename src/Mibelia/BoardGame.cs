/*
 * Runs a race over a row of squares between the player and a robot opponent, each piece moved by a
 * physical die. On the player's turn a gesture throws die 0. The check zone reads the settled die
 * and calls MovePlayer; when the hops finish, the camera turns to the opponent's view and die 1 is
 * thrown, and its result comes back through MoveRehabot, which hands the turn back. playerMoving
 * tells the check zone whose piece a result belongs to, and playerTurn gates the gestures. Update
 * watches both positions: the first piece to reach square 13 triggers a delayed end that awards
 * points and reports them to the BoardGameManager.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibelia
{
    public class BoardGame : MonoBehaviour, GestureListener
    {
        private UIMinigameCanvas minigameCanvas;
        PoseNetPoseDecoder poseNet;
        public RehabotDice RehabotDice;

        /// <summary>
        /// Board squares in order. Index 0 is the start and index 13 the goal, so the array needs
        /// at least 14 entries.
        /// </summary>
        public Transform[] squares;
        public GameObject player;
        /// <summary>
        /// Index into squares of the player's piece; it advances by one per hop and is clamped to
        /// 13.
        /// </summary>
        int playerCurrentPosition;

        public GameObject rehabot;
        int rehabotCurrentPosition;

        public GameObject cam1;
        public GameObject cam2;
        public GameObject cam2Portrait;
        public GameObject cam3;

        /// <summary>
        /// True only while the player may throw; cleared by a throw gesture and by camera views 2
        /// and 3.
        /// </summary>
        bool playerTurn;
        public TMP_Text text;
        public Dice Dice;
        bool tutorialShowing = false;
        public int points;
        float startTime;
        bool gameStarted;

        bool gameEnding;
        bool playerWin;
        /// <summary>
        /// Cleared as soon as GameEndDelay starts, so Update does not start the end sequence again
        /// on later frames.
        /// </summary>
        bool canEndGame = true;
        /// <summary>
        /// Read by the dice check zone to decide whether a result moves the player or the opponent.
        /// </summary>
        public bool playerMoving = true;

        public AudioSource audioSource;

        public AudioClip moveUnit;

        private void Start()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
                GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
            }

            //setting cam1 as the default camera as main game cam
            cam1.SetActive(true);
            cam2.SetActive(false);
            cam2Portrait.SetActive(false);
            cam3.SetActive(false);

            // In portrait orientation, cam2 is replaced by the portrait camera, so every later
            // switch to view 2 enables that camera instead.
            if (Screen.width < Screen.height)
            {
                cam2 = cam2Portrait;
            }


            // hand in hand with the cam1 set to default, need to set day/night as night as default
            if (EnvironmentController.instance != null)
            {
                EnvironmentController.instance.InstantTransitionToNight();
            }
        }
        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new LowThrowLeftGesture());
                GestureManager.instance.RemoveGesture(new LowThrowRightGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }
        private void Update()
        {
            // win and lose condition for each player and rehabot, each of them needs to be at the square 13 for them to win
            if (playerCurrentPosition >= 13)
            {
                playerCurrentPosition = 13;
                playerWin = true;
                // GameEndDelay clears canEndGame on its first step, before its first yield, so
                // only the first frame that sees a winner starts it.
                if (canEndGame)
                {
                    StartCoroutine(GameEndDelay());
                }
            }

            if (rehabotCurrentPosition >= 13)
            {
                rehabotCurrentPosition = 13;
                playerWin = false;
                if (canEndGame)
                {
                    StartCoroutine(GameEndDelay());
                }
            }
        }

        public void MovePlayer(int number)
        {
            StartCoroutine(MovePlayer1(number));
        }

        // Move player to the next square for X amount of time
        IEnumerator MovePlayer1(int number)
        {
            // A move requested after the end has begun does nothing.
            if (gameEnding) yield break;

            yield return new WaitForSecondsRealtime(1.0f);
            for (int i = 0; i < number; i++)
            {
                Debug.Log(playerCurrentPosition);

                // Each hop runs from the current square to the next, raised 0.7 and shifted 1.0
                // toward negative z so the two pieces stand side by side; the robot uses +1.0.
                Vector3 startPosition = new Vector3(squares[playerCurrentPosition].transform.position.x, squares[playerCurrentPosition].transform.position.y + 0.7f, squares[playerCurrentPosition].transform.position.z - 1.0f);
                Vector3 endPosition = new Vector3(squares[playerCurrentPosition + 1].transform.position.x, squares[playerCurrentPosition + 1].transform.position.y + 0.7f, squares[playerCurrentPosition + 1].transform.position.z - 1.0f);

                playerCurrentPosition++;

                float moveDuration = 0.5f;
                float timer = 0f;
                // A hop lasts 0.5 s. Lerp's factor timer*2 goes from 0 to 1, and the sine of
                // timer*2π adds an arc that peaks at one unit at 0.25 s and returns to zero at 0.5
                // s. The last frame can run past 0.5 s, so the piece is snapped to endPosition
                // afterwards.
                while (timer < moveDuration)
                {
                    // Calculate the horizontal position using Lerp
                    Vector3 horizontalPosition = Vector3.Lerp(startPosition, endPosition, timer * 2f);

                    // Add the sine wave to the vertical position
                    horizontalPosition.y = startPosition.y + Mathf.Sin(timer * 2f * Mathf.PI);

                    player.transform.position = horizontalPosition;
                    timer += Time.deltaTime;

                    yield return null;
                }

                player.transform.position = endPosition;
                audioSource.PlayOneShot(moveUnit);
                yield return new WaitForSecondsRealtime(1.0f);
          

                // Stops at the goal even if the roll had hops left, and Update then ends the game.
                // Example: from square 10 a roll of 5 stops after 3 hops.
                if (playerCurrentPosition >= 13)
                {
                    break;
                }
            }

            // When the player has reached the goal, the camera and turn text are left unchanged.
            if (playerCurrentPosition < 13)
            {
                // change turns
                ChangeCameraTo3();
            }

            // Die 1 belongs to the opponent; playerMoving is cleared before the throw so the check
            // zone routes its result to MoveRehabot.
            yield return new WaitForSecondsRealtime(1.0f);
            playerMoving = false;
            Dice.currentDiceRB = 1;
            Dice.ThrowDice();
            yield break;
        }

        // same thing here but for rehabot
        public void MoveRehabot(int number)
        {
            StartCoroutine(Moverehabot1(number));
        }

        /// <summary>
        /// Mirrors MovePlayer1 for the opponent, with the piece offset +1.0 in z and no die thrown
        /// at the end.
        /// </summary>
        IEnumerator Moverehabot1(int number)
        {
            if (gameEnding) yield break;


            yield return new WaitForSecondsRealtime(1.0f);
            for (int i = 0; i < number; i++)
            {
                Vector3 startPosition = new Vector3(squares[rehabotCurrentPosition].transform.position.x, squares[rehabotCurrentPosition].transform.position.y + 0.7f, squares[rehabotCurrentPosition].transform.position.z + 1.0f);
                Vector3 endPosition = new Vector3(squares[rehabotCurrentPosition + 1].transform.position.x, squares[rehabotCurrentPosition + 1].transform.position.y + 0.7f, squares[rehabotCurrentPosition + 1].transform.position.z + 1.0f);

                rehabotCurrentPosition++;

                float moveDuration = 0.5f;
                float timer = 0f;
                while (timer < moveDuration)
                {
                    // Calculate the horizontal position using Lerp
                    Vector3 horizontalPosition = Vector3.Lerp(startPosition, endPosition, timer * 2f);

                    // Add the sine wave to the vertical position
                    horizontalPosition.y = startPosition.y + Mathf.Sin(timer * 2f * Mathf.PI);

                    rehabot.transform.position = horizontalPosition;
                    timer += Time.deltaTime;

                    yield return null;
                }

                rehabot.transform.position = endPosition;
                audioSource.PlayOneShot(moveUnit);
                yield return new WaitForSecondsRealtime(1.0f);

                if (rehabotCurrentPosition >= 13)
                {
                    break;
                }
            }

            // Unless the opponent has reached the goal, view 1 returns, and ChangeCameraTo1 sets
            // playerTurn so the next gesture is accepted.
            if (rehabotCurrentPosition < 13)
            {
                // change turns
                ChangeCameraTo1();
            }

            // Die 0 becomes current again and playerMoving is set, so the next settled result
            // moves the player.
            Dice.currentDiceRB = 0;

            playerMoving = true;
            yield break;
        }
        // everything about the code below is for changing between the dices cam 2 and the player/rehabot moving cam 3 for it to have a dramatic effect during playtime 



        public void ChangeCameraTo2()
        {
            // View 2 shows the dice. It hides the turn text and blocks gestures while a result is
            // being applied.
            cam1.SetActive(false);
            cam2.SetActive(true);
            cam3.SetActive(false);
            text.enabled = false;
            playerTurn = false;
        }

        public void ChangeCameraTo1()
        {
            // View 1 is the player's board view and the only camera switch that gives the turn to
            // the player.
            cam1.SetActive(true);
            cam2.SetActive(false);
            cam3.SetActive(false);
            text.enabled = true;
            text.text = LocalizationManager.instance.GetText("I_BOARD_GAME_YOUR_TURN");
            playerTurn = true;
        }

        public void ChangeCameraTo3()
        {
            // View 3 follows the opponent's move; gestures stay blocked.
            cam1.SetActive(false);
            cam2.SetActive(false);
            cam3.SetActive(true);
            text.enabled = true;
            text.text = LocalizationManager.instance.GetText("I_BOARD_GAME_OTHER_TURN");
            playerTurn = false;
        }

        IEnumerator GameEndDelay()
        {
            // Cleared before the first yield, so it is already false in the same frame in which
            // Update started this coroutine.
            canEndGame = false;
            yield return new WaitForSecondsRealtime(2.0f);

            // A win adds 70 points and a loss 50, so even a lost race earns points.
            if (playerWin)
            {
                points += 70;
            }
            else
            {
                points += 50;
            }

            OnGameEnd();
        }

        //throw the dice like normal when player raises hand
        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Either hand throws die 0 on the player's turn. playerTurn is cleared at once, so
            // further gestures during the roll are ignored until view 1 returns.
            if (playerTurn)
            {
                switch (gesture.Name)
                {
                    case "lowthrowright":
                        playerMoving = true;
                        Dice.currentDiceRB = 0;
                        Dice.ThrowDice();
                        playerTurn = false;
                        break;
                    case "lowthrowleft":
                        playerMoving = true;
                        Dice.currentDiceRB = 0;
                        Dice.ThrowDice();
                        playerTurn = false;
                        break;
                }
            }
        }
        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        // starting the minigame with the tutorial
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }


            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());

            // The turn text stays hidden until StartGameDelayed shows it.
            text.enabled = false;
        }

        private IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            // Loops until StopAllCoroutines in StartGame. Every 8 s of real time it re-sends the
            // instruction, the animation trigger and the localized voice, then shows the
            // raise-hand prompt.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Sauna");
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_BOARD_GAME"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_BOARD_GAME_TUTORIAL"));
                AudioController.instance.PlayLocalizedVoice("Boardgame_Tutorial");
                yield return new WaitForSecondsRealtime(4.0f);

                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4.0f);
            }
        }

        private IEnumerator TutorialCloseChecker()
        {
            // A one-frame wait lets Tutorial open the canvas before polling begins.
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
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            // Ends the tutorial coroutines; if called mid-game, it also stops any move in
            // progress.
            StopAllCoroutines();
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            StartCoroutine(StartGameDelayed());
        }

        private IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideTimer();
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Sauna");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_BOARD_GAME_THROW"));
            // The player gets the first turn after two seconds; until then playerTurn is false and
            // gestures are ignored.
            yield return new WaitForSeconds(2);

            startTime = Time.time;
            gameStarted = true;


            tutorialShowing = false;
            playerTurn = true;
            text.enabled = true;
            text.text = LocalizationManager.instance.GetText("I_BOARD_GAME_YOUR_TURN");

        }

        public void StopGame()
        {
            // Only stops coroutines; the pieces and dice stay where they are.
            StopAllCoroutines();
        }

        public void OnGameEnd()
        {
            // Once gameEnding is set, any later MovePlayer or MoveRehabot call exits at once, and
            // StopAllCoroutines halts a move already running.
            gameEnding = true;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        private IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen();
            minigameCanvas.SetEndStars(points);
            // After three seconds of end screen, the canvas is closed and points go to the
            // BoardGameManager; this is skipped if the scene has none.
            yield return new WaitForSeconds(3f);
            minigameCanvas.DisableCanvas();

            BoardGameManager manager = FindObjectOfType<BoardGameManager>();
            manager?.MinigameEnd(points);

        }

    }
}
