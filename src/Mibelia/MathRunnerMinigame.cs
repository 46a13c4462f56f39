/*
 * Runs one timed round of the math runner, in which the player leans to pass through the left or
 * right side of two gates that take turns approaching. Each passed gate records its operation in a
 * two-slot ring buffer and replaces the points with its equation result. It then has the other
 * gate build new equations from that number and the streak. An optional tutorial blocks Update
 * until the player closes it. When time runs out, a log-scaled score goes back through
 * MathRunnerManager.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Mibelia
{
    public class MathRunnerMinigame : MonoBehaviour
    {
        public int playerPoints = 1;

        public TextMeshProUGUI playerPointsText;
        public UITextEffect playerTextEffect;

        public float gameDuration = 45f;
        public Transform playerCharacter;
        public Animator playerAnimator;
        public GameObject plusParticles;
        public GameObject minusParticles;
        public Transform leftParticlePoint;
        public Transform rightParticlePoint;

        public MathRunnerGate gate1;
        public MathRunnerGate gate2;
        public float gateSpeed = 5f;
        public float leanSpeed = 200f;
        private readonly float gateResetZ = 25f;

        /// <summary>
        /// Static so gates can read it; 0 lets each gate pick its operation range from the player's
        /// number.
        /// </summary>
        public static int maxOperationIndex = 0;
        public static System.Globalization.CultureInfo numberCulture = System.Globalization.CultureInfo.CreateSpecificCulture("sv-SE");


        public float gameStartTime;

        private bool tutorialShowing = false;
        private bool gameEnding = false;

        /// <summary>
        /// Holds the last two applied operations for the streak checks; latestOperationIndex is the
        /// slot to overwrite next.
        /// </summary>
        private MathRunnerOperation[] latestOperations;
        private int latestOperationIndex;

        //Local reference only
        UIMinigameCanvas minigameCanvas;

        void Awake()
        {
            if (UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
        }


        // Start is called before the first frame update
        void Start()
        {
            latestOperations = new MathRunnerOperation[2];

            // Only gate1 starts with equations; gate2 stays blank until gate1 is passed, and from
            // then on the two gates alternate.
            gate1.NewEquations(playerPoints);
            gate2.BlankTexts();

            //Animation
            playerAnimator.SetBool("Run", true);

            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterGesture(new LeanRightGesture());
            }
            FindObjectOfType<PoseNetPoseDecoder>().LaunchPoseNet(-1);

            // Outside hard mode, gates draw only from the first five operations and move slower.
            maxOperationIndex = 0;
            if (MibevikData.Instance.elderHardMode == false)
            {
                maxOperationIndex = 5;
                gateSpeed = 4f;
            }

            gameStartTime = Time.time;

            if(EnvironmentController.instance != null)
            {
                EnvironmentController.instance.InstantTransitionToNight();
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (tutorialShowing) return;
            if (gameEnding) return;

            // A gameStartTime of 0 is treated as not started.
            if (gameStartTime != 0f && Time.time - gameStartTime > gameDuration)
            {
                OnGameEnd();
            }

            MoveGates();

            // Progress of the registered lean gesture, used as the sideways offset toward the
            // target position.
            float proc = GestureManager.instance.GetGestureProgress("leanright");




            float maxPos = 1f;
            // Lerp clamps its factor to 1, so with leanSpeed 200 at 60 frames per second (a factor
            // of about 3.3), x moves by the full progress each frame. The result is kept within -1
            // to 1, and positive x selects the right equation.
            float pos = Mathf.Clamp(
                                    Mathf.Lerp(playerCharacter.transform.localPosition.x, playerCharacter.transform.localPosition.x + proc, leanSpeed * Time.deltaTime),
                                    -maxPos, maxPos
                                    );
            playerCharacter.transform.localPosition = new Vector3(pos, playerCharacter.transform.localPosition.y, playerCharacter.transform.localPosition.z);
        }
        private void MoveGates()
        {
            //Move gate1 and reset if further away
            gate1.transform.Translate(Vector3.back * Time.deltaTime * gateSpeed);
            // A gate counts as passed once its world z is less than 0.2 ahead of the player;
            // Translate moves it along its own local axes.
            if (gate1.transform.position.z < (playerCharacter.transform.position.z + 0.2f))
            {
                // Recording happens before the other gate's NewEquations so its streak check sees
                // this choice.
                latestOperations[latestOperationIndex] = gate1.GetOperation(playerCharacter.transform.localPosition.x > 0f);
                latestOperationIndex = (latestOperationIndex + 1) % latestOperations.Length;

                playerPoints = gate1.DoEquation(playerCharacter.transform.localPosition.x > 0f, playerPoints);

                playerPointsText.text = playerPoints.ToString("N0", numberCulture);
                playerTextEffect.Animate();
                gate2.NewEquations(playerPoints);


                // Local z goes back to 25, and the gate stays blank until the other gate is passed
                // and fills it.
                gate1.transform.localPosition = new Vector3(gate1.transform.localPosition.x, gate1.transform.localPosition.y, gateResetZ);
                gate1.BlankTexts();
            }


            //Move gate2 and reset if further away
            gate2.transform.Translate(Vector3.back * Time.deltaTime * gateSpeed);
            if (gate2.transform.position.z < (playerCharacter.transform.position.z + 0.2f))
            {
                latestOperations[latestOperationIndex] = gate2.GetOperation(playerCharacter.transform.localPosition.x > 0f);
                latestOperationIndex = (latestOperationIndex + 1) % latestOperations.Length;

                playerPoints = gate2.DoEquation(playerCharacter.transform.localPosition.x > 0f, playerPoints);

                playerPointsText.text = playerPoints.ToString("N0", numberCulture);
                playerTextEffect.Animate();
                gate1.NewEquations(playerPoints);


                gate2.transform.localPosition = new Vector3(gate2.transform.localPosition.x, gate2.transform.localPosition.y, gateResetZ);
                gate2.BlankTexts();
            }
        }

        /// <summary>
        /// Both slots must hold increasing operations; with only two slots, their order does not
        /// matter.
        /// </summary>
        public bool LastTwoOperationsIncrease()
        {
            return (latestOperations[0].IsIncreasing() && latestOperations[1].IsIncreasing());
        }
        public bool LastTwoOperationsReduce()
        {
            return (latestOperations[0].IsReducing() && latestOperations[1].IsReducing());
        }



        private void OnGameEnd()
        {
            StopAllCoroutines();
            // Setting gameEnding halts Update, so the end sequence starts only once.
            // StopAllCoroutines stops only this component's coroutines, not the gates' fades.
            gameEnding = true;

            StartCoroutine(GameEnding());
        }

        private IEnumerator GameEnding()
        {
            //Start with log to limit
            int points = Mathf.RoundToInt(Mathf.Log(playerPoints)) * 10;
            // Score is ten times the rounded natural log of the points: 1,000 gives 6.9, rounded
            // to 7, for a score of 70. A value of 1 gives 0, which is raised to 1 here.
            if (points <= 0) points = 1;

            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            // End screen stays for three seconds of scaled time before the manager's callback
            // receives the score.
            yield return new WaitForSeconds(3f);

            minigameCanvas.DisableCanvas();
            FindObjectOfType<MathRunnerManager>()?.MinigameEnd(points);
        }

        public void ShowTutorial()
        {
            // Awake may have found no UIController, so the canvas is fetched again here when
            // missing.
            if(minigameCanvas == null && UIController.instance != null){ minigameCanvas = UIController.instance.GetMinigameCanvas(); }
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator TutorialCloseChecker()
        {
            // The first close check runs on the next frame; tutorialShowing is already true,
            // because Tutorial sets it before its first yield.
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
        private IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.EnableCanvas();

            minigameCanvas.OpenTutorial();

            // Alternates the instruction and the raise-hand prompt every four real-time seconds
            // until StartGame stops this coroutine.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle("Math runner");
                minigameCanvas.SetTutorialExplanation("Select equation by running through gate");
                yield return new WaitForSecondsRealtime(4f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        public void StartGame()
        {
            // Ends both tutorial coroutines, including TutorialCloseChecker when it is the caller.
            StopAllCoroutines();

            tutorialShowing = false;
            // The game time counts from here, after any tutorial.
            gameStartTime = Time.time;
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();

            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Surf");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_PADDLE"));
        }

        public void StopGame()
        {
            // Stops only this component's coroutines, such as the tutorial or end sequence; Update
            // keeps running.
            StopAllCoroutines();
        }
    }
}
