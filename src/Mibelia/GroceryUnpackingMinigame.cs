/*
 * Runs the grocery unpacking round. After an optional tutorial, the items are shuffled and spawned
 * one at a time, and the player picks where each belongs by holding one of four arm gestures. A
 * completed hold or a timeout goes to Correct or Incorrect, which show feedback, send the item
 * moving and schedule the next item or the end. Steps are chained with Invoke by method name and
 * with coroutines, and the selecting, gestureHold and waitingForGesture flags gate which steps may
 * run. The score goes back through GroceryUnpackingManager.MinigameEnd.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using PriteFen;

namespace Mibelia
{
    public class GroceryUnpackingMinigame : MonoBehaviour, GestureListener
    {
        [SerializeField] private TMP_Text notification;
        [SerializeField] private TMP_Text debug;

        /// <summary>
        /// Seconds a gesture must stay fully recognised before it counts as an answer; the icon
        /// fill grows from 0 to 1 over this span.
        /// </summary>
        [SerializeField] private float gestureHoldTime;
        /// <summary>
        /// Seconds the player has to start a gesture once an item is up for selection; running out
        /// counts as a wrong answer.
        /// </summary>
        [SerializeField] private float gestureTimeout;
        /// <summary>
        /// Points added for each correct placement; wrong or timed-out answers add nothing.
        /// </summary>
        [SerializeField] private int pointsEarned;

        /// <summary>
        /// Parent of the four icon Images. Their child order must match the gestures: raise left
        /// hand, lower left arm, raise right hand, lower right arm.
        /// </summary>
        [SerializeField] private GameObject UIIcons;
        /// <summary>
        /// Prefabs to unpack, shuffled in place at the start of each game; the array length sets
        /// how many items are played.
        /// </summary>
        [SerializeField] private GameObject[] groceryItems;
        /// <summary>
        /// Spawned items become children of this transform, so GroceryItem's local positions are
        /// relative to it.
        /// </summary>
        [SerializeField] private Transform spawnlocation;
        [SerializeField] private Animator fridgeAnim;
        [SerializeField] private Animator freezerAnim;
        [SerializeField] private Animator cabinetAnim;

        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;

        //GamePlay
        private bool tutorialShowing;
        private int points;

        //Game Controller
        private GameObject currentItem;
        private GroceryItem currentGrocery;
        private Image currentImage;
        /// <summary>
        /// Time.time when the current answer window opened; the countdown in Update is measured
        /// from it.
        /// </summary>
        private float lastGestureHoldTime;
        /// <summary>
        /// Index of the next prefab to spawn. UnpackItem increments it after spawning, so it also
        /// counts the items shown so far.
        /// </summary>
        private int groceryIndex;
        /// <summary>
        /// True while a GestureHold coroutine is filling an icon; this blocks new gestures and
        /// keeps the timeout from running.
        /// </summary>
        private bool gestureHold;
        private bool waitingForGesture;
        private bool gameStarted;
        /// <summary>
        /// True from RevealSelection until an answer is decided; gestures are accepted only while
        /// it is set.
        /// </summary>
        private bool selecting;
        private bool gameEnding;
        private string itemName;

        void Start()
        {
            if (GestureManager.instance != null)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new RaiseLeftHandGesture());
                GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());
                GestureManager.instance.RegisterGesture(new ArmLowerLeftGesture());
                GestureManager.instance.RegisterGesture(new ArmLowerRightGesture());
            }
        }

        private void OnDestroy()
        {
            if (GestureManager.instance != null)
            {
                GestureManager.instance.RemoveGesture(new ArmLowerLeftGesture());
                GestureManager.instance.RemoveGesture(new ArmLowerRightGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        void Update()
        {
            if (tutorialShowing) return;
            if (gameEnding) return;

            // A new answer window opens whenever selection is active and neither a hold nor a
            // window is running. After an abandoned hold, this restarts the full timeout.
            if (gameStarted && selecting && !gestureHold && !waitingForGesture)
            {
                waitingForGesture = true;
                lastGestureHoldTime = Time.time;
            }
            if (waitingForGesture && Time.time < lastGestureHoldTime + gestureTimeout)
            {
                float gestureTime = gestureTimeout - (Time.time - lastGestureHoldTime);
                // The countdown stays hidden for the first half of the window. With a 10 s
                // timeout, it appears once under 5 s remain and shows rounded whole seconds.
                if (gestureTime < gestureTimeout / 2)
                {
                    minigameCanvas.ShowTimer();
                    minigameCanvas.SetTimerText(gestureTime.ToString("F0"));
                }
            }
            else if (waitingForGesture && Time.time >= lastGestureHoldTime + gestureTimeout)
            {
                waitingForGesture = false;
                Incorrect();
            }
        }

        /// <summary>
        /// Keyboard mapping of the four choices: Q fridge, A freezer, E cabinet, D table.
        /// </summary>
        private void EvaluateAnswer(KeyCode key)
        {
            DoorAnim(currentGrocery.GetGroceryType());
            UIIcons.SetActive(false);
            switch (key)
            {
                case KeyCode.Q:
                    if (currentGrocery.GetGroceryType() == GroceryType.Fridge) Correct();
                    else Incorrect();
                    break;
                case KeyCode.A:
                    if (currentGrocery.GetGroceryType() == GroceryType.Freezer) Correct();
                    else Incorrect(); 
                    break;
                case KeyCode.E:
                    if (currentGrocery.GetGroceryType() == GroceryType.Cabinet) Correct();
                    else Incorrect();
                    break;
                case KeyCode.D:
                    if (currentGrocery.GetGroceryType() == GroceryType.Table) Correct();
                    else Incorrect();
                    break;
            }
        }

        private void DoorAnim(GroceryType type)
        {
            // Table has no animator, so choosing it plays no door animation.
            switch (type)
            {
                case GroceryType.Fridge:
                    fridgeAnim.SetTrigger("Open");
                    break;
                case GroceryType.Freezer:
                    freezerAnim.SetTrigger("Open");
                    break;
                case GroceryType.Cabinet:
                    cabinetAnim.SetTrigger("Open");
                    break;
            }
        }

        private void Correct()
        {
            // Correct and Incorrect both reset the answer flags and hide the timer and icons
            // first, so Update and the gesture callbacks stop treating the item as open.
            waitingForGesture = false;
            minigameCanvas.HideTimer();
            selecting = false;
            gestureHold = false;
            DoorAnim(currentGrocery.GetGroceryType());
            ClearIcons();
            UIIcons.SetActive(false);
            notification.text = LocalizationManager.instance.GetText("I_UNPACK_RIGHT");
            currentGrocery.StartMove();
            points += pointsEarned;

            // groceryIndex already counts the item just answered, so reaching the array length
            // means it was the last one. With 5 prefabs, the fifth answer ends the game after 2 s.
            if (groceryIndex >= groceryItems.Length)
            {
                Invoke("OnGameEnd", 2.0f);
            }
            else
            {
                // Invoke calls by method name, so renaming UnpackItem or OnGameEnd breaks these
                // calls without a compile error.
                Invoke("UnpackItem", 1.0f);
            }
        }

        private void Incorrect()
        {
            waitingForGesture = false;
            minigameCanvas.HideTimer();
            selecting = false;
            gestureHold = false;
            DoorAnim(currentGrocery.GetGroceryType());
            ClearIcons();
            UIIcons.SetActive(false);
            // The message names the item, using the name localised in RevealSelection, and the
            // place it belonged.
            switch (currentGrocery.GetGroceryType())
            {
                case GroceryType.Fridge:
                    notification.text = itemName + " " + LocalizationManager.instance.GetText("I_UNPACK_BELONGS_FRIDGE");
                    break;
                case GroceryType.Freezer:
                    notification.text = itemName + " " + LocalizationManager.instance.GetText("I_UNPACK_BELONGS_FREEZER");
                    break;
                case GroceryType.Cabinet:
                    notification.text = itemName + " " + LocalizationManager.instance.GetText("I_UNPACK_BELONGS_CABINET");
                    break;
                case GroceryType.Table:
                    notification.text = itemName + " " + LocalizationManager.instance.GetText("I_UNPACK_BELONGS_COUNTER");
                    break;
            }
            currentGrocery.StartMove();

            if (groceryIndex >= groceryItems.Length)
            {
                Invoke("OnGameEnd", 2.0f);
            }
            else
            {
                Invoke("UnpackItem", 1.0f);
            }
        }

        private void UnpackItem()
        {
            // Spawns at spawnlocation and parents the item to it; the item then eases to its own
            // unpack position.
            currentItem = Instantiate(groceryItems[groceryIndex], spawnlocation.position, spawnlocation.rotation, spawnlocation);
            currentGrocery = currentItem.GetComponent<GroceryItem>();
            // The choice opens one second after the item appears.
            Invoke("RevealSelection", 1.0f);
            groceryIndex += 1;
        }

        private void RevealSelection()
        {
            selecting = true;
            UIIcons.SetActive(true);
            itemName = LocalizationManager.instance.GetText(currentGrocery.nameKey);
            notification.text = LocalizationManager.instance.GetText("I_UNPACK_WHEREDOES") + " " + itemName + " " + LocalizationManager.instance.GetText("I_UNPACK_BELONG") + "?";
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Gestures are ignored during the tutorial, outside an answer window and while another
            // hold runs, so only one answer can be in progress.
            if (tutorialShowing || !selecting || gestureHold) return;
            waitingForGesture = false;
            // Starting a hold closes the answer window. If the hold is abandoned, Update opens a
            // fresh one with the full timeout.
            minigameCanvas.HideTimer();
            // Each gesture stands for one place: raise left hand for fridge, lower left arm for
            // freezer, raise right hand for cabinet, lower right arm for table. Right or wrong is
            // decided now but applied only if the hold completes.
            switch (gesture.Name)
            {
                case "raiseLeftHand":
                    if (currentGrocery.GetGroceryType() == GroceryType.Fridge) StartCoroutine(GestureHold("raiseLeftHand", true));
                    else StartCoroutine(GestureHold("raiseLeftHand", false));
                    break;
                case "armlowerleft":
                    if (currentGrocery.GetGroceryType() == GroceryType.Freezer) StartCoroutine(GestureHold("armlowerleft", true));
                    else StartCoroutine(GestureHold("armlowerleft", false));
                    break;
                case "raiseRightHand":
                    if (currentGrocery.GetGroceryType() == GroceryType.Cabinet) StartCoroutine(GestureHold("raiseRightHand", true));
                    else StartCoroutine(GestureHold("raiseRightHand", false));
                    break;
                case "armlowerright":
                    if (currentGrocery.GetGroceryType() == GroceryType.Table) StartCoroutine(GestureHold("armlowerright", true));
                    else StartCoroutine(GestureHold("armlowerright", false));
                    break;
            }
        }

        /// <summary>
        /// Fills the chosen icon over gestureHoldTime seconds while the gesture stays at full
        /// progress, then applies the answer already decided.
        /// </summary>
        private IEnumerator GestureHold(string gesture, bool correctValue)
        {
            gestureHold = true;
            float normalizedTime = 0;

            switch (gesture)
            {
                case "raiseLeftHand":
                    // Child indices 0 to 3 follow the gesture order of the icons under UIIcons.
                    currentImage = UIIcons.transform.GetChild(0).GetComponent<Image>();
                    break;
                case "armlowerleft":
                    currentImage = UIIcons.transform.GetChild(1).GetComponent<Image>();
                    break;
                case "raiseRightHand":
                    currentImage = UIIcons.transform.GetChild(2).GetComponent<Image>();
                    break;
                case "armlowerright":
                    currentImage = UIIcons.transform.GetChild(3).GetComponent<Image>();
                    break;
            }

            currentImage.fillAmount = 0;

            while (normalizedTime <= 1f)
            {
                // Dropping below full progress for a single frame cancels the hold, empties the
                // icon and lets the player try again.
                if (GestureManager.instance.GetGestureProgress(gesture) < 1.0f)
                {
                    currentImage.fillAmount = 0;
                    gestureHold = false;
                    yield break;
                }

                // With gestureHoldTime 2, the fill reaches 0.5 after one second, and the loop
                // exits just after it passes 1.
                normalizedTime += Time.deltaTime / gestureHoldTime;
                currentImage.fillAmount = normalizedTime;
                yield return null;
            }
            if (correctValue) Correct();
            else Incorrect();
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
            ClearIcons();
        }

        /// <summary>
        /// Empties every icon's fill; called when a gesture ends and when an answer is decided.
        /// </summary>
        private void ClearIcons()
        {
            foreach (Transform icon in UIIcons.transform)
            {
                icon.GetComponent<Image>().fillAmount = 0;
            }
        }

        /// <summary>
        /// Swaps each slot with a random slot anywhere in the array, reordering the prefabs in
        /// place.
        /// </summary>
        private void Shuffle()
        {
            for (int i = 0; i < groceryItems.Length; i++)
            {
                int shuffle = Random.Range(0, groceryItems.Length);
                GameObject hold = groceryItems[shuffle];
                groceryItems[shuffle] = groceryItems[i];
                groceryItems[i] = hold;
            }
        }

        //--------------------------
        //GamePlay Functions
        //--------------------------

        public void ShowTutorial()
        {
            // The canvas is fetched here and again in StartGame, since either one may be the first
            // to run.
            if(minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            StartCoroutine(Tutorial());
            // Runs alongside the looping tutorial and starts the game once the player closes the
            // tutorial panel.
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator TutorialCloseChecker()
        {
            yield return null;

            // The loop also stops once tutorialShowing is cleared by StartGame being called from
            // elsewhere.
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

        private IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            // Repeats every 8 real seconds until StopAllCoroutines in StartGame ends it. Because
            // the waits use real time, it keeps cycling even at a time scale of zero.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("DartThrow");
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_UNPACKING"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_UNPACK_PLACES"));

                yield return new WaitForSecondsRealtime(4.0f);

                minigameCanvas.ShowRaiseHandPrompt();

                yield return new WaitForSecondsRealtime(4.0f);
            }
        }

        public void StartGame()
        {
            if(minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            // Stops the tutorial loop and the close checker, including the checker that may have
            // called this method.
            StopAllCoroutines();

            tutorialShowing = false;
            minigameCanvas.OpenGameScreen();

            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();

            // The first item spawns after one second, so the Shuffle below has already reordered
            // groceryItems when it is read.
            Invoke("UnpackItem", 1.0f);
            gameStarted = true;
            Shuffle();

            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("DartThrow");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_UNPACK_GROCERIES"));
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        private void OnGameEnd()
        {
            // Setting gameEnding first freezes Update, so no new answer window or timeout fires
            // during the end screen.
            gameEnding = true;
            StopAllCoroutines();

            StartCoroutine(GameEnding());

            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
        }

        private IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);

            // A scaled wait, unlike the real-time waits in the tutorial.
            yield return new WaitForSeconds(3.0f);

            minigameCanvas.DisableCanvas();

            GroceryUnpackingManager manager = FindObjectOfType<GroceryUnpackingManager>();

            // The manager forwards the points to the callback it received in StartMinigame.
            if(manager != null) manager.MinigameEnd(points);
        }
    }
}
