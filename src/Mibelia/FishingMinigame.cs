/*
 * Runs a body-tracked fishing minigame in which the player's hand position steers a rod sideways
 * over a rippling fish spot and a lift gesture pulls the line. Start wires up the bait, gestures
 * and ripple loop, and in standalone mode shows the tutorial, which leads through StartGame and
 * hand selection until gameStartTime is set and the round clock begins. Each frame Update moves
 * the rod tip toward the hand, reads the bait's spotStayTime to hook or release a fish, and ends
 * the round after gameDuration seconds. Gesture callbacks funnel into TryToPull, which either
 * catches a hooked fish for points or relocates the ripples. The tutorialShowing, fishHooked and
 * gameEnding flags gate what each of these paths may do.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Receives gesture callbacks through GestureListener once RegisterGestures has added it to
    /// GestureManager, and gives the bait a reference back to itself in Start.
    /// </summary>
    public class FishingMinigame : MonoBehaviour, GestureListener
    {
        public GameObject splashParticlePrefab;
        public GameObject fishModel;

        public Transform fishShadow;
        public SpriteRenderer leftArrowSpriteRenderer;
        /// <summary>
        /// Rest positions captured in Start; the bobbing animations add their offsets to these
        /// instead of accumulating on the live transform.
        /// </summary>
        private Vector3 leftArrowSpritePosition;
        public SpriteRenderer rightArrowSpriteRenderer;
        private Vector3 rightArrowSpritePosition;
        public SpriteRenderer fishLiftSpriteRenderer;
        private Vector3 fishLiftSpritePosition;
        public TextMeshProUGUI notificationText;
        public TextMeshProUGUI pointsText;
        public UIPlusStarsCounterEffect starsCounter;
        public GameObject handSelection;
        public UIHandRaiseQuestion handRaiseQuestion;


        public Transform lineTop;
        public Transform fishFlyStartPoint;

        public Animator fishCatchAnimator;

        public AudioClip splashSound;
        public AudioClip smallSplashSound;
        public AudioClip pullSound;

        public Transform moveLimitRight;
        public Transform moveLimitLeft;
        public ParticleSystem ripples;
        public AudioListener listener;
        /// <summary>
        /// Found in Start; its spotStayTime drives hooking, unhooking, the guide arrows and whether
        /// a pull counts.
        /// </summary>
        FishingBait bait;
        Transform baitModel;
        LineRenderer lineRenderer;
        /// <summary>
        /// Smoothing factor: each frame the rod tip moves Time.deltaTime * 3.2 of the remaining
        /// distance toward its target, so at 60 fps it closes about 5% of the gap per frame.
        /// </summary>
        private readonly float moveLerp = 3.2f;

        /// <summary>
        /// Round length in seconds, counted from gameStartTime.
        /// </summary>
        private readonly float gameDuration = 45f;

        /// <summary>
        /// Gates the Ripples coroutine; it is cleared while the ripples are being relocated and
        /// when the round ends.
        /// </summary>
        private bool ripplesPlaying = true;
        /// <summary>
        /// When true, StartGameRoutine asks the player to choose a hand before the round starts.
        /// </summary>
        public bool playerSelectsHand = true;

        //Set to true once a main hand has been chosen or detected
        public bool mainHandLocked = false;
        //Bool indicating to lock to the hand that's raised higher
        public bool lockToHigherHand = false;
        //Time the right hand has been higher (negative while the left hand is higher)
        public float mainHandHigherTimer;
        public bool mainHandRight = true;

        public bool fishHooked = false;
        /// <summary>
        /// Seconds the hooked fish has been left without the bait on the spot; after 5 the fish is
        /// released.
        /// </summary>
        float fishUnHookTimer;
        /// <summary>
        /// Seconds spent with the bait off the ripples; after 8 a hint is shown and the count
        /// restarts.
        /// </summary>
        float outsideRipplesTimer;

        /// <summary>
        /// Range of horizontal hand offset, relative to the shoulder joint, that maps onto the full
        /// rod travel; offsets outside it are clamped.
        /// </summary>
        float minHandDistance = -0.4f;
        float maxHandDistance = 0.4f;
        PoseNetPoseDecoder poseNet;

        int points = 0;

        /// <summary>
        /// Also kept true through hand selection and the start countdown, so Update only runs its
        /// early steps until StartGameRoutine clears it.
        /// </summary>
        bool tutorialShowing;
        /// <summary>
        /// Blocks TryToPull while a catch is being started.
        /// </summary>
        bool catchingFish = false;
        bool gameEnding;

        /// <summary>
        /// Zero until StartGameRoutine finishes; the timer, end check and hand locking in Update
        /// only run once it is set.
        /// </summary>
        private float gameStartTime;
        /// <summary>
        /// Standalone mode launches pose tracking, enables this scene's AudioListener and shows the
        /// tutorial itself.
        /// </summary>
        public bool standalone = false;

        UIMinigameCanvas minigameCanvas;
        /// <summary>
        /// Caches the shared minigame canvas when a UIController exists; ShowTutorial tries again
        /// if this left it null.
        /// </summary>
        void Awake()
        {
            if (UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
        }

        void Start()
        {
            // The lift prompt stays hidden until a fish is hooked.
            fishLiftSpritePosition = fishLiftSpriteRenderer.transform.localPosition;
            fishLiftSpriteRenderer.enabled = false;

            leftArrowSpritePosition = leftArrowSpriteRenderer.transform.localPosition;
            rightArrowSpritePosition = rightArrowSpriteRenderer.transform.localPosition;

            leftArrowSpriteRenderer.enabled = false;
            rightArrowSpriteRenderer.enabled = false;

            // A PoseNetPoseDecoder is searched for only if none is assigned, and launched only if
            // one is found.
            if (standalone)
            {
                if (!poseNet)
                {
                    poseNet = FindObjectOfType<PoseNetPoseDecoder>();
                }

                if (poseNet)
                {
                    poseNet.LaunchPoseNet();
                }
                listener.enabled = true;
            }
            else
            {
                listener.enabled = false;

            }

            RegisterGestures();

            // Gives the bait the rod top and a back-reference to this minigame; baitModel is the
            // bait's first child, which the line is drawn to.
            bait = FindObjectOfType<FishingBait>();
            bait.lineTop = lineTop;
            bait.minigame = this;
            baitModel = bait.transform.GetChild(0);
            lineRenderer = lineTop.GetComponent<LineRenderer>();

            // Starts the ripple loop; in standalone mode ShowTutorial stops it again and StartGame
            // restarts it.
            StartCoroutine(Ripples());

            pointsText.text = "0";
            notificationText.text = "";
            fishModel.SetActive(false);

            if (standalone)
            {
                ShowTutorial();
            }
        }

        /// <summary>
        /// Outside the tutorial, draws the line and arrows each frame, steers the rod while a user
        /// is tracked, and then runs hooking, unhooking, hand locking and the round timer unless
        /// the game is ending.
        /// </summary>
        void Update()
        {
            if (tutorialShowing) //Don't do anything during tutorial
            {
                return;
            }

            // The line is redrawn every frame from the rod top to the bait model so it follows
            // both.
            lineRenderer.SetPositions(new Vector3[] { lineTop.transform.position, baitModel.position });

            if (fishLiftSpriteRenderer.enabled)
            {
                // Bobs the lift prompt up and down by 0.2 units with a period of about 3.1
                // seconds.
                fishLiftSpriteRenderer.transform.localPosition = fishLiftSpritePosition + Mathf.Sin(Time.time * 2) * Vector3.up * 0.2f;
            }

            UpdateMoveArrows();

            //Do not update things when the user is not detected
            if (GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected)
            {
                return;
            }
            //See where the hand is and move the rod towards that hand
            if (GestureManager.instance && GestureManager.instance.poseManager.Pose != null)
            {
                //Get hand and pelvis positions
                Vector3 rHand = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
                Vector3 lHand = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
                Vector3 pelvis = GestureManager.instance.poseManager.Pose.joints[(int)Joints.SpineShoulder].position.ToVector3();
                bool rHandMain = false;
                Vector3 dominantHand;
                // Before a hand is locked, the rod follows whichever hand is higher in this frame,
                // so control can switch hands from one frame to the next.
                if (!mainHandLocked)
                {
                    //Determine the dominant hand based on which hand is higher
                    if (rHand.y > lHand.y)
                    {
                        rHandMain = true;
                        dominantHand = rHand;
                    }
                    else
                    {
                        dominantHand = lHand;
                    }
                }
                else
                {
                    if (mainHandRight)
                    {
                        dominantHand = rHand;
                    }
                    else
                    {
                        dominantHand = lHand;
                    }
                }

                //Map to 0 - 1 space -> 0.4 is the lenght from center of pelvis to shoulder on both sides
                //Add an offset so that the lift rod feels natural
                float xzDistance = dominantHand.x - pelvis.x;
                // Worked example: a locked right hand 0.3 to the right of the shoulder joint gives
                // 0.3 - 0.1 = 0.2, so t = (0.2 + 0.4) / 0.8 = 0.75, three quarters of the way from
                // moveLimitLeft to moveLimitRight. An unlocked right hand at the same spot gets
                // the larger 0.27 offset, 0.03, so t = 0.5375.
                if (mainHandLocked)
                {
                    if (mainHandRight)
                    {
                        xzDistance -= 0.1f;
                    }
                    else
                    {
                        xzDistance += 0.1f;
                    }
                }
                else
                {
                    if (rHandMain)
                    {
                        xzDistance -= 0.27f;
                    }
                    else
                    {
                        xzDistance += 0.27f;
                    }
                }

                //Clamp distance to min max before lerping
                if (xzDistance < minHandDistance)
                {
                    xzDistance = minHandDistance;
                }
                else if (xzDistance > maxHandDistance)
                {
                    xzDistance = maxHandDistance;
                }
                //Lerp position between the two map ends
                float t = (xzDistance - (minHandDistance)) / (maxHandDistance - (minHandDistance));
                Vector3 lerp = Vector3.Lerp(moveLimitLeft.position, moveLimitRight.position, t);
                Debug.DrawLine(lerp, lerp + Vector3.down);
                //Set target pos
                lineTop.position = Vector3.Lerp(lineTop.position, new Vector3(lerp.x, lineTop.position.y, lineTop.position.z), Time.deltaTime * moveLerp);
            }

            // During the end sequence the rod can still be steered, but no fish logic or timer
            // runs.
            if (gameEnding)
            {
                return;
            }

            //Lerp fish shadow to ripple position
            fishShadow.transform.position = new Vector3(Mathf.Lerp(fishShadow.transform.position.x, ripples.transform.position.x, 2f * Time.deltaTime), fishShadow.transform.position.y, fishShadow.transform.position.z);

            //Show tip about where ripples currently are if player doesn't go after the ripples
            if (bait.spotStayTime == 0f)
            {
                outsideRipplesTimer += Time.deltaTime;
                if (outsideRipplesTimer > 8f)
                {
                    StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_FISHING_RIPPLES"), 2f));
                    AudioController.instance.PlayLocalizedVoice("Fishing_Aim_Ripples_Alt");
                    outsideRipplesTimer = 0f;
                }
            }
            else
            {
                outsideRipplesTimer = 0f;
            }

            //Check for fish hooking
            if (bait.spotStayTime > 0.5f && !fishHooked)
            {
                if (bait.spotStayTime > 2.5f)
                {
                    StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_FISHING_BITE"), 2f));
                    AudioController.instance.PlayLocalizedVoice("Fishing_Got_Fish");

                    fishHooked = true;
                    fishLiftSpriteRenderer.enabled = true;
                    fishUnHookTimer = 0f;
                    bait.Bite();
                    AudioController.PlayClipAt(smallSplashSound, fishFlyStartPoint.position);
                }


                if (Random.value > 0.99f)
                {
                    StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_FISHING_BITE"), 2f));
                    AudioController.instance.PlayLocalizedVoice("Fishing_Got_Fish");

                    fishHooked = true;
                    fishLiftSpriteRenderer.enabled = true;
                    fishUnHookTimer = 0f;
                    bait.Bite();
                    AudioController.PlayClipAt(smallSplashSound, fishFlyStartPoint.position);
                }
            }
            //Fish has gone away
            if (fishHooked && bait.spotStayTime < 0.01f)
            {
                fishUnHookTimer += Time.deltaTime;
                //5 secs to move on
                if (fishUnHookTimer > 5f)
                {
                    fishHooked = false;
                    fishLiftSpriteRenderer.enabled = false;
                    fishUnHookTimer = 0f;
                }
            }

            //Check for main hand locking
            if (gameStartTime != 0f)
            {
                // With lockToHigherHand set, the hand that stays higher for more than 5 unbroken
                // seconds becomes the locked main hand, and the signed timer restarts from zero
                // whenever the higher hand changes. For example, the right hand held higher for
                // 5.1 s pushes the timer past 5 and locks the right hand.
                if (!mainHandLocked && lockToHigherHand)
                {
                    //Check higher hand
                    Vector3 rHand = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
                    Vector3 lHand = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();

                    if (rHand.y > lHand.y)
                    {
                        if (mainHandHigherTimer < 0f)
                        {
                            mainHandHigherTimer = 0f;
                        }
                        mainHandHigherTimer += Time.deltaTime;
                    }
                    else
                    {
                        if (mainHandHigherTimer > 0)
                        {
                            mainHandHigherTimer = 0f;
                        }
                        mainHandHigherTimer -= Time.deltaTime;
                    }

                    if (mainHandHigherTimer < -5)
                    {
                        mainHandLocked = true;
                        mainHandRight = false;
                        Debug.Log("Locking to LEFT hand");
                    }
                    if (mainHandHigherTimer > 5)
                    {
                        mainHandLocked = true;
                        mainHandRight = true;
                        Debug.Log("Locking to RIGHT hand");
                    }
                }

                // Shows the remaining time with one decimal: 12.34 s elapsed shows 32.7.
                minigameCanvas.SetTimerText((gameDuration - (Time.time - gameStartTime)).ToString("0.0"));
                // Once the round exceeds gameDuration, the ripples stop and OnGameEnd runs;
                // gameEnding then makes later frames return before reaching this point.
                if ((Time.time - gameStartTime) > gameDuration)
                {
                    ripplesPlaying = false;
                    minigameCanvas.SetTimerText("0.0");
                    OnGameEnd();
                }
            }
        }

        /// <summary>
        /// While the bait is off the spot, shows one arrow pointing from the bait toward the
        /// ripples, swaying 0.1 units sideways; both arrows hide while the bait is on the spot.
        /// </summary>
        private void UpdateMoveArrows()
        {
            //Don't show arrows when player is reeling
            if (bait.spotStayTime > 0.01f)
            {
                leftArrowSpriteRenderer.enabled = false;
                rightArrowSpriteRenderer.enabled = false;
                return;
            }

            // Ripples left of the bait show the left arrow; an equal or greater x shows the right
            // arrow.
            if (ripples.transform.position.x < bait.transform.position.x)
            {
                rightArrowSpriteRenderer.enabled = false;
                leftArrowSpriteRenderer.enabled = true;
                leftArrowSpriteRenderer.transform.localPosition = leftArrowSpritePosition + Mathf.Sin(Time.time * 2) * (Vector3.right * 0.1f);
            }
            else
            {
                rightArrowSpriteRenderer.enabled = true;
                leftArrowSpriteRenderer.enabled = false;
                rightArrowSpriteRenderer.transform.localPosition = rightArrowSpritePosition + Mathf.Sin(Time.time * 2) * (Vector3.right * 0.1f);
            }
        }

        void OnDestroy()
        {
            UnRegisterGestures();
        }

        /// <summary>
        /// StopAllCoroutines halts the ripple loop and any pending notification, so the text is
        /// cleared by hand before the end screen starts.
        /// </summary>
        void OnGameEnd()
        {
            gameEnding = true;
            StopAllCoroutines();
            notificationText.text = "";
            StartCoroutine(GameEnding());
        }
        /// <summary>
        /// Shows the end screen with the points as stars, waits 3 s, closes the canvas and reports
        /// the points to a FishingManager if one exists in the scene.
        /// </summary>
        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            yield return new WaitForSeconds(3f);
            minigameCanvas.DisableCanvas();
            FindObjectOfType<FishingManager>()?.MinigameEnd(points);
        }

        /// <summary>
        /// Only one notification is shown at a time: a call made while text is showing does nothing
        /// instead of queueing. The wait uses real time, so it is unaffected by timeScale.
        /// </summary>
        IEnumerator ShowNotification(string notification, float duration)
        {
            if (notificationText.text != "")
            {
                yield break;
            }
            notificationText.text = notification;
            yield return new WaitForSecondsRealtime(duration);
            notificationText.text = "";
        }

        /// <summary>
        /// Can be called from outside to restart the flow; it stops every running coroutine,
        /// including the ripple loop, before starting the tutorial and its close checker.
        /// </summary>
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            StopAllCoroutines();
            minigameCanvas.EnableCanvas();
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        /// <summary>
        /// Polls the canvas each frame from the next frame on. When the player closes the tutorial,
        /// it closes it and starts the game, whose StopAllCoroutines also ends the Tutorial loop.
        /// </summary>
        IEnumerator TutorialCloseChecker()
        {
            yield return null;
            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    minigameCanvas.CloseTutorial();
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        //TUTORIAL
        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.OpenTutorial();

            while (tutorialShowing)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_FISHING_GAME"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_FISHING_TUTORIAL_MOVE"));
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("InternalRotation");
                AudioController.instance.PlayLocalizedVoice("Fishing_Move_Rod");

                yield return new WaitForSecondsRealtime(4f);
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_FISHING_TUTORIAL_PULL"));
                AudioController.instance.PlayLocalizedVoice("Fishing_Lift_Rod");

                yield return new WaitForSecondsRealtime(4f);
                minigameCanvas.ShowRaiseHandPrompt();

                yield return new WaitForSecondsRealtime(4f);
            }

            minigameCanvas.CloseTutorial();
            StartGame();
        }

        /// <summary>
        /// Sets tutorialShowing true again so Update stays idle through hand selection, and
        /// restarts the ripple loop because StopAllCoroutines ended it.
        /// </summary>
        public void StartGame()
        {
            StopAllCoroutines();
            tutorialShowing = true;
            StartCoroutine(Ripples());
            StartCoroutine(StartGameRoutine());
        }

        IEnumerator StartGameRoutine()
        {
            // Waits for the hand-raise selection. A timeout leaves the hand unlocked so Update
            // follows the higher hand, while a selection locks it, with true meaning right.
            if (playerSelectsHand)
            {
                handRaiseQuestion.question = "";
                handRaiseQuestion.clipPath = "Fishing_Choose_Hand";
                handRaiseQuestion.playInstructions = false;
                handSelection.SetActive(true);
                yield return new WaitForSeconds(1);
                while (!handRaiseQuestion.selectionDone)
                {
                    if (handRaiseQuestion.timedOut)
                    {
                        mainHandLocked = false;
                        break;
                    }
                    yield return null;
                }
                if (!handRaiseQuestion.timedOut)
                {
                    mainHandLocked = true;
                    mainHandRight = handRaiseQuestion.selection;
                    if (mainHandRight)
                    {
                        Debug.Log("Right hand selected");
                    }
                    else
                    {
                        Debug.Log("Left hand selected");
                    }
                }

                handSelection.SetActive(false);
            }

            StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_FISHING_CATCH"), 2f));
            AudioController.instance.PlayLocalizedVoice("Fishing_Aim_Ripples_Long");
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.ShowTimer();
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_FISHING_FISH"));
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("InternalRotation");
            minigameCanvas.SetTimerText(gameDuration.ToString("0.0"));

            // After one more second the game becomes live, and the round clock starts from this
            // moment.
            yield return new WaitForSeconds(1);

            tutorialShowing = false;
            gameStartTime = Time.time;
        }


        /// <summary>
        /// Called on lift gestures. A pull counts only when no catch is starting, the game is not
        /// ending, the bait is on the spot or a fish is hooked, and bait.Pull accepts it.
        /// </summary>
        public void TryToPull()
        {
            if (catchingFish)
            {
                return;
            }
            if (gameEnding)
            {
                return;
            }
            float stayTime = bait.spotStayTime;
            if (stayTime <= 0.0001f && !fishHooked) //Give a little leeway
            {
                return;
            }
            if (!bait.Pull())
            {
                return;
            }

            // A hooked fish is caught even if the bait has drifted off the spot during the 5 s
            // grace period.
            if (fishHooked)
            {
                fishHooked = false;
                fishLiftSpriteRenderer.enabled = false;
                CatchFish();
                return;
            }

            AudioController.PlayClipAt(pullSound, fishFlyStartPoint.position);

            // If hit a ripple but unsure if fish, move ripples as if nothing happened
            if (stayTime > 0f)
            {
                NewFishPosition();
            }
        }

        /// <summary>
        /// Awards 5 to 9 points, because the integer Random.Range excludes its upper bound 5. It
        /// spawns a splash at the ripples that is destroyed after 8 s and moves the fish fly start
        /// point there for the catch animation.
        /// </summary>
        private void CatchFish()
        {
            AudioController.PlayClipAt(splashSound, fishFlyStartPoint.position);
            catchingFish = true;
            ripplesPlaying = false;
            points += 5 + Random.Range(0, 5);
            pointsText.text = points.ToString();
            fishModel.SetActive(true);

            var newSplashParticle = Instantiate(splashParticlePrefab);
            newSplashParticle.transform.position = ripples.transform.position;
            Destroy(newSplashParticle, 8);
            fishFlyStartPoint.position = ripples.transform.position;

            StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_FISHING_NICE_CATCH"), 2f));
            AudioController.instance.PlayLocalizedVoice("Fishing_Nice_Catch");
            StartCoroutine(CatchFishAnimation());
        }
        /// <summary>
        /// Fires the Start trigger, then Catch one frame later; catchingFish is cleared after that
        /// frame and the ripples are relocated.
        /// </summary>
        IEnumerator CatchFishAnimation()
        {
            fishCatchAnimator.SetTrigger("Start");
            yield return null;
            fishCatchAnimator.SetTrigger("Catch");

            catchingFish = false;
            NewFishPosition();
        }

        /// <summary>
        /// Stops further ripple emission; the relocation waits in NewFishPositionWait until the
        /// current particles have finished.
        /// </summary>
        private void NewFishPosition()
        {
            ripplesPlaying = false;
            StartCoroutine(NewFishPositionWait());
        }

        /// <summary>
        /// Waits until the ripple particle system has stopped, then picks a new x on the opposite
        /// half of the rod range. For example, limits at -3 and 3 give mid 0, so ripples at -1 move
        /// to a random x between 0.51 and 2.85.
        /// </summary>
        IEnumerator NewFishPositionWait()
        {
            while (!ripples.isStopped)
            {
                yield return null;
            }
            //Figure out new x pos
            float mid = (moveLimitRight.position.x + moveLimitLeft.position.x) * 0.5f;
            float newXPos;
            if (ripples.transform.position.x < mid)
            {
                //Drop fish randomly between mid + 0.51 and right
                newXPos = Random.Range(mid + 0.51f, moveLimitRight.position.x - 0.15f);
            }
            else
            {
                //Drop fish randomly between mid - 0.51 and left
                newXPos = Random.Range(moveLimitLeft.position.x + 0.15f, mid - 0.51f);
            }

            //Make sure not too close to middle
            if (newXPos > mid && newXPos < mid + 0.5f)
            {
                newXPos += 0.5f;
            }
            else if (newXPos < mid && newXPos > mid - 0.5f)
            {
                newXPos -= 0.5f;
            }

            // Turns the shadow to face its direction of travel: toward a smaller x it rotates 180
            // degrees about Y.
            if (ripples.transform.position.x < newXPos)
            {
                StartCoroutine(FishShadowsTurn(false));
            }
            else
            {
                StartCoroutine(FishShadowsTurn(true));
            }

            ripples.transform.position = new Vector3(newXPos, ripples.transform.position.y, ripples.transform.position.z);
            ripplesPlaying = true;
        }

        /// <summary>
        /// Rotates the shadow over about a third of a second, with turnTime * 3 moving the blend
        /// from 0 toward 1.
        /// </summary>
        IEnumerator FishShadowsTurn(bool left)
        {
            Quaternion afterTurn = Quaternion.identity;
            Quaternion beforeTurn = fishShadow.localRotation;
            if (left)
            {
                afterTurn = Quaternion.Euler(0, 180, 0);

            }
            else
            {
                afterTurn = Quaternion.Euler(0, 0, 0);
            }

            float turnTime = 0f;
            while (turnTime < 0.33333f)
            {
                fishShadow.localRotation = Quaternion.Lerp(beforeTurn, afterTurn, turnTime * 3);
                turnTime += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Registers this object as a listener and adds the three lift gestures; nothing is
        /// registered when no GestureManager exists.
        /// </summary>
        private void RegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new FishingHandLiftGesture());
                GestureManager.instance.RegisterGesture(new FishingHandLiftRightGesture());
                GestureManager.instance.RegisterGesture(new FishingHandLiftLeftGesture());

            }
        }

        /// <summary>
        /// Called from OnDestroy; removes the same three gesture types and the listener.
        /// </summary>
        private void UnRegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new FishingHandLiftGesture());
                GestureManager.instance.RemoveGesture(new FishingHandLiftRightGesture());
                GestureManager.instance.RemoveGesture(new FishingHandLiftLeftGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        /// <summary>
        /// After a 1 s delay, plays the ripple particles every 2 to 4 s while ripplesPlaying is
        /// set, and runs until StopAllCoroutines ends it.
        /// </summary>
        IEnumerator Ripples()
        {
            yield return new WaitForSeconds(1);
            while (true)
            {
                if (ripplesPlaying)
                {
                    ripples.Play();
                }
                yield return new WaitForSeconds(Random.Range(2, 4f));
            }
        }

        /// <summary>
        /// Only the right and left lift gestures trigger a pull, and either hand's lift counts
        /// regardless of the locked main hand.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (gesture.Name == "fishinghandliftright")
            {
                TryToPull();
            }
            if (gesture.Name == "fishinghandliftleft")
            {
                TryToPull();
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }
    }

}
