/*
 * Runs a quiz that players answer with arm gestures. Start fills a list of titles, each tagged
 * with a category number from 1 to 4, registers four arm gestures and opens the tutorial. Update
 * keeps correctAnswer equal to the category of the question at randomNumber. Each completed
 * gesture starts GestureHold, which maps the gesture to an answer and fills the matching icon
 * while the gesture is held. A full hold with the matching answer adds 10 points and picks a new
 * question. Closing the tutorial leads through StartGame into play, and OnGameEnd shows the end
 * screen with stars based on points.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibelia;
using PriteFen;
using UnityEngine.UI;

namespace Mibelia
{
    public class PopCultureQuiz : MonoBehaviour, GestureListener
    {
        UIMinigameCanvas minigameCanvas;
        PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Replaced in Start. The category codes 1 to 4 are the same codes GestureHold assigns to
        /// playerAnswer.
        /// </summary>
        public List<Question> questions;
        private int correctAnswer;
        private int playerAnswer;
        /// <summary>
        /// Index into questions. It starts at 0, so the first question added is the current one
        /// until a correct answer calls NewRandomNumber.
        /// </summary>
        private int randomNumber;
        private bool gestureHold;

        public GameObject UIIcons;
        Image currentImage;

        /// <summary>
        /// Seconds a gesture must be held to fill its icon. GestureHold divides by this value, so
        /// it has to be above zero.
        /// </summary>
        public float gestureHoldTime;
        bool tutorialShowing = false;

        public int points;
        float startTime;
        bool gameStarted = false;
        bool gameEnding = false;

        public TextMeshProUGUI boardGameText;
        public TextMeshProUGUI videoGameText;
        public TextMeshProUGUI movieText;
        public TextMeshProUGUI seriesText;

        //Adding the questions in Start and adding the listeners so that the quiz can record gestures. And starting tutorial
        void Start()
        {
            questions = new List<Question>();
            questions.Add(new Question("AfrikanTähti", 1));
            questions.Add(new Question("Kimble", 1));
            questions.Add(new Question("Angry Birds", 2));
            questions.Add(new Question("Pong", 2));
            questions.Add(new Question("Super Mario Bros", 2));
            questions.Add(new Question("Tetris", 2));
            questions.Add(new Question("Star Wars", 3));
            questions.Add(new Question("Paluu tulevaisuuteen", 3));
            questions.Add(new Question("Jurassic Park", 3));
            questions.Add(new Question("James Bond", 3));
            questions.Add(new Question("Emmerdale", 4));
            questions.Add(new Question("Salatut Elämät", 4));
            questions.Add(new Question("Kauniit ja Rohkeat", 4));

            // The decoder is searched for in the scene only if none is set, and LaunchPoseNet is
            // then called on it whether or not the search found one.
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }
            poseNet.LaunchPoseNet(-1);

            GenericPoseManager.instance?.Recalibrate();

            // Gestures and the listener are registered only when a GestureManager exists. Its
            // callbacks reach OnGestureCompleted and OnGestureEnded.
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new RaiseLeftHandGesture());
                GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());
                GestureManager.instance.RegisterGesture(new ArmLowerLeftGesture());
                GestureManager.instance.RegisterGesture(new ArmLowerRightGesture());
            }
            // The quiz always opens the tutorial from Start. Play begins only after
            // TutorialCloseChecker sees that the player closed it.
            ShowTutorial();
        }

        void Update()
        {
            // The four answer labels are rewritten every frame.
            boardGameText.text = "Lautapeli";
            videoGameText.text = "Videopeli";
            movieText.text = "Elokuva";
            seriesText.text = "Sarja";

            // Sets correctAnswer to the current question's category. For example, "Pong" has
            // category 2, which gives 2. A category outside 1 to 4 leaves the previous value in
            // place.
            if(questions[randomNumber].category == 1)
            {
                correctAnswer = 1;
                return;
            }
            else if (questions[randomNumber].category == 2)
            {
                correctAnswer = 2;
                return;
            }
            else if (questions[randomNumber].category == 3)
            {
                correctAnswer = 3;
                return;
            }
            else if (questions[randomNumber].category == 4)
            {
                correctAnswer = 4;
                return;
            }
}

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new RaiseLeftHandGesture());
                GestureManager.instance.RemoveGesture(new RaiseRightHandGesture());
                GestureManager.instance.RemoveGesture(new ArmLowerLeftGesture());
                GestureManager.instance.RemoveGesture(new ArmLowerRightGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Each recognised gesture name starts its own GestureHold coroutine. Unknown names are
            // ignored.
            switch (gesture.Name)
            {
                
                case "raiseLeftHand":
                    StartCoroutine(GestureHold("raiseLeftHand"));
                    break;
                case "raiseRightHand":
                    StartCoroutine(GestureHold("raiseRightHand"));
                    break;
                case "armlowerleft":
                    StartCoroutine(GestureHold("armlowerleft"));
                    break;
                case "armlowerright":
                    StartCoroutine(GestureHold("armlowerright"));
                    break;
            }
        }

        //If player holds the arm up long enough, the current image will start progressing. And setting the players answer depending on the gesture
        IEnumerator GestureHold(string gesture)
        {
            gestureHold = true;
            float normalizedTime = 0;
            // raiseLeftHand answers 4 and fills icon child 0. raiseRightHand answers 1 with child
            // 2, armlowerleft answers 3 with child 1, and armlowerright answers 2 with child 3.
            switch (gesture)
            {
                case "raiseLeftHand":
                    playerAnswer = 4;
                    currentImage = UIIcons.transform.GetChild(0).GetComponent<Image>();
                    break;
                case "raiseRightHand":
                    playerAnswer = 1;
                    currentImage = UIIcons.transform.GetChild(2).GetComponent<Image>();
                    break;
                case "armlowerleft":
                    playerAnswer = 3;
                    currentImage = UIIcons.transform.GetChild(1).GetComponent<Image>();
                    break;
                case "armlowerright":
                    playerAnswer = 2;
                    currentImage = UIIcons.transform.GetChild(3).GetComponent<Image>();
                    break;
            }

            // Each frame adds deltaTime / gestureHoldTime to the fill. With gestureHoldTime 2 at
            // 60 fps that is about 0.0083 per frame, so the loop runs about 120 frames before the
            // fill passes 1.
            while (normalizedTime <= 1f)
            {
                //To check if the player stops holding the arm up before the image is done progressing, then clears the icons
                if (GestureManager.instance.GetGestureProgress(gesture) < 1)
                {
                    currentImage.fillAmount = 0f;
                    gestureHold = false;
                    yield break;
                }
                normalizedTime += Time.deltaTime / gestureHoldTime;
                currentImage.fillAmount = normalizedTime;
                yield return null;
            }
            // A correct answer scores 10 per completed hold and moves on to a new random question.
            if (playerAnswer == correctAnswer)
            {
                points = points + 10;
                // The new index takes effect on the next Update, which sets correctAnswer from it.
                NewRandomNumber();
            }
        }

        /// <summary>
        /// Any ended gesture empties every icon, not only the icon for that gesture.
        /// </summary>
        public void OnGestureEnded(GenericGesture gesture)
        {
            ClearIcons();
        }

        void ClearIcons()
        {
            foreach (Transform child in UIIcons.transform)
            {
                child.GetComponent<Image>().fillAmount = 0f;
            }
        }

        void NewRandomNumber()
        {
            // Integer Random.Range excludes the upper bound, so with 13 questions the index runs
            // from 0 to 12. The same question can be picked again.
            randomNumber = Random.Range(0, questions.Count);
        }

        //Opening the tutorial and starting the tutorial checker
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            // Both coroutines use minigameCanvas, so it has to be obtainable from UIController by
            // this point.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        //Showing the tutorial and waiting for the player to press the play button, the the game starts
        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            // The loop repeats every 8 seconds of real time and never exits on its own.
            // StartGame's StopAllCoroutines ends it.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("DartThrow");
                minigameCanvas.SetTutorialTitle("Maton tamppaus");
                minigameCanvas.SetTutorialExplanation("Heilauta kättä ylhäältä alas");
                yield return new WaitForSecondsRealtime(4f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }           
        }

        IEnumerator TutorialCloseChecker()
        {
            yield return null;
            // Polls once per frame, starting a frame after ShowTutorial, until the player closes
            // the tutorial.
            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    // StartGame stops every coroutine on this object, including this checker and
                    // the Tutorial loop.
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        //Starting the game and setting the exercise text
        public void StartGame()
        {
            // Stopping first ends the tutorial loops and any GestureHold fill still running.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("DartThrow");
            minigameCanvas.SetCornerExerciseText("Heilauta kättä ylhäältä alas");
            // This is a scaled-time wait. tutorialShowing stays true until it passes.
            yield return new WaitForSeconds(1f);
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
            gameEnding = true;
            // Stopping coroutines halts any gesture fill before the end screen opens.
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            // The end screen stays for 3 scaled seconds before the canvas is hidden.
            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
        }
    }
    //Setting the question category
    public class Question
    {
        public string question;
        /// <summary>
        /// Category code from 1 to 4. Update copies it into correctAnswer while this question is
        /// current.
        /// </summary>
        public int category;
        public Question(string question, int category)
        {
            this.question = question;
            this.category = category;
        }
    }
}
