/*
 * Runs a gesture-controlled flying minigame. Tracked body poses from GestureManager move a drone
 * object up through flaps and sideways through leaning, while collisions award points for gems and
 * cleared obstacles or end the run. ShowExerciseInstructions loops a tutorial until the player
 * closes it, and StartGame then opens the game screen. The first Flap after that records the start
 * time and begins movement, the countdown and the timeout. An ExerciseCustom set through
 * SetExercise switches to an arm abduction mode, in which each raise-and-lower counts as a
 * repetition whose peak height is converted to degrees and stored through MibevikData. OnGameEnd
 * hands the score to FlyWindmillManager, and ResetGame restores position, score, stars and
 * corridor segments for another run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

namespace Mibelia 
{
    public class FlySwimMinigame : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// Running score; AddPoints updates it together with the text and fill bar, and ResetGame
        /// sets it back to zero.
        /// </summary>
        public int points;

		public GameObject splashParticlePrefab;

        public AudioClip collectSound;
        public AudioClip hitSound;
        public Image pointsFill;
        public TextMeshProUGUI pointsText;
        public TextMeshProUGUI timerText;
        public TextMeshProUGUI notificationText;

        public UIExerciseInstruction portraitExercise;
        public UIExerciseInstruction landscapeExercise;
        /// <summary>
        /// Instruction element that ShowExerciseTutorial takes from the canvas, scales up and then
        /// scales back down.
        /// </summary>
        private UIExerciseInstruction currentExercise;

        [Header("Fullscreen instructions")]
        public GameObject fullscreenExerciseInstructions;
        public GameObject landscapeInstructions;
        public GameObject portraitInstructions;
        public GameObject physioInstructions;
        public UIExerciseInstruction fullscreenExercisePortrait;
        public UIExerciseInstruction fullscreenExercisePortrait2;
        public TextMeshProUGUI fullscreenDescriptionTextPortrait;
        public TextMeshProUGUI fullscreenTitleTextPortrait;
        public UIExerciseInstruction fullscreenExerciseLandscape;
        public TextMeshProUGUI fullscreenDescriptionTextLandscape;
        public UIExerciseInstruction fullscreenExercisePhysio;
        public TextMeshProUGUI fullscreenDescriptionTextPhysio;

        public GameObject simpleInstructions;
        public TextMeshProUGUI simpleInstructionText;
        public Animator simpleInstructionAnimator;

        [Header("Other")]
        public ParticleEmitter plusOneParticleEmitter;

        /// <summary>
        /// Child camera object found in Start; Update sets its local position every frame while the
        /// game runs.
        /// </summary>
        private GameObject camera;

        public float flapBoost = 2.0f;
        /// <summary>
        /// Units per second added to the Y position each frame; positive values climb and also turn
        /// on the propeller animation and particles.
        /// </summary>
        public float verticalVelocity;
        /// <summary>
        /// Cap on upward speed, checked before each boost is added, so one step can end slightly
        /// above it.
        /// </summary>
        private readonly float maxVelocity = 4f;

		/// <summary>
		/// Seconds that dashing stays true after each Dash; during that time obstacles are
		/// destroyed instead of ending the game.
		/// </summary>
		public float dashDuration = 1.0f;

		/// <summary>
		/// Largest falling speed; when the downward pull applies, Update keeps verticalVelocity
		/// from going below its negative.
		/// </summary>
		public float fallSpeedLimit = 1f;

        public float flapCooldown = 0.25f;

        public Text debugText;
        
		public Animator droneAnimator;
		public ParticleSystem propellerParticleSystem;

        public SpriteRenderer shieldSprite;
        /// <summary>
        /// Current shield opacity between 0 and 0.5, kept in a field so a fade continues from its
        /// last value on the next frame.
        /// </summary>
        private float shieldAlpha;
        private Vector3 shieldStartSize;

        private bool propellerParticleEmitting;
		private float lastDashTime;
		/// <summary>
		/// Time of the last flap; for one second after it Update keeps adding upward speed.
		/// </summary>
		private float lastFlapTime;

        /// <summary>
        /// Highest trained-arm raise progress since the last flap; Flap reads it for the repetition
        /// result and then clears it.
        /// </summary>
        private float lastFlapHeight;

        /// <summary>
        /// Repetitions completed in exercise mode, compared with exercise.repetitions after each
        /// flap.
        /// </summary>
        private int reps;

        /// <summary>
        /// Set by ShowExerciseInstructions; when true, entering a warning area starts the paddle
        /// tutorial.
        /// </summary>
        private bool showTutorials;
        /// <summary>
        /// True from ShowExerciseInstructions until StartGame; Flap and Dash ignore input
        /// meanwhile, and TutorialCloseChecker keeps polling while it stays set.
        /// </summary>
        private bool instructionsShowing;

		/// <summary>
		/// True until the first flap after a start or reset; while it holds, Update skips movement
		/// and the timer, and Dash is ignored.
		/// </summary>
		private bool waitingForStart = true;
        /// <summary>
        /// Indexed by the Game value cast to int, so every Game passed to ShowExerciseTutorial must
        /// be below 13.
        /// </summary>
        private bool[] tutorialsDone = new bool[13]; 

		/// <summary>
		/// Time.time of the first flap; remaining time is playDuration minus the seconds elapsed
		/// since this.
		/// </summary>
		private float startTime;

		private bool dashing;
		/// <summary>
		/// Set when the arms are judged raised (T-pose, or arm raise progress in abduction mode)
		/// and consumed by the arms-down gesture to trigger one flap.
		/// </summary>
		private bool flapArmsUp;
		private bool rightHandUp, leftHandUp;
        /// <summary>
        /// Cleared when leaving a Warning collider; while it is true, Update stops applying the
        /// downward pull, so vertical speed holds.
        /// </summary>
        private bool dangerArea;

		private readonly string flyUpString = "Fly up";
        private readonly string windmillString = "Windmill";

        /// <summary>
        /// Position captured in Start that ResetGame moves back to.
        /// </summary>
        private Vector3 resetPosition;

		/// <summary>
		/// Seconds per run; SetExercise replaces it with five seconds per repetition in abduction
		/// mode.
		/// </summary>
		public float playDuration = 30;

		public Renderer armsUpDebug;
        public Renderer armsDownDebug;
        /// <summary>
        /// Raise progress, from 0 to 1, that the trained arm must exceed to count a flap in
        /// abduction mode; SetExercise derives it from exercise.levelLow.
        /// </summary>
        public float armRaiseTargetHeight = 0.65f;

        private ExerciseCustom exercise;
        /// <summary>
        /// Upper-arm angle sampled every frame in abduction mode and summarized in OnGameEnd.
        /// </summary>
        private List<float> armAngles;

        private float cameraHeight;

        private UIMinigameCanvas minigameCanvas;

        /// <summary>
        /// Caches the minigame canvas when a UIController exists; ShowExerciseInstructions retries
        /// the lookup if this left it null.
        /// </summary>
        private void Awake() {
            if (UIController.instance != null) {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // The list must exist before Update samples angles and before OnGameEnd reads it.
            armAngles = new List<float>();
            RegisterGestures();
			resetPosition = transform.position;
			notificationText.text = flyUpString;

            if (shieldSprite) {
                shieldStartSize = shieldSprite.transform.localScale;
                // The shield starts fully transparent and is faded in only while dashing.
                shieldSprite.color = new Color(shieldSprite.color.r, shieldSprite.color.g, shieldSprite.color.b, 0f);
                shieldAlpha = 0f;
            }

            // The true argument lets the camera be found even if its object is inactive at this
            // point.
            camera = GetComponentInChildren<Camera>(true).gameObject;
        }

        // Update is called once per frame
        void Update()
        {
            // Stays 0 outside abduction mode, and that is the value the debug text then shows.
            float angle = 0f;
            // An arm lift counts once both arms pass the target; the side not being trained only
            // needs 75% of it, so about 0.34 progress suffices when the target is 0.45 and the trained
            // arm reaches it. The flag stays set until the arms-down gesture clears it, and the
            // highest trained-side progress seen before then is kept for the next repetition
            // result.
            if (exercise != null && exercise.name.Equals("Abduction")) {
                float left = GestureManager.instance.GetGestureProgress("armraiseleft");
                float right = GestureManager.instance.GetGestureProgress("armraiseright");
                if (MibevikData.Instance.trainLeftSide) {
                    if (left > armRaiseTargetHeight && right > armRaiseTargetHeight * 0.75f) {
                        flapArmsUp = true;
                        if (left > lastFlapHeight) {
                            lastFlapHeight = left;
                        }
                    }
                } else {
                    if (left > armRaiseTargetHeight * 0.75f && right > armRaiseTargetHeight) {
                        flapArmsUp = true;
                        if (right > lastFlapHeight) {
                            lastFlapHeight = right;
                        }
                    }
                }
            }

            if (exercise != null && exercise.name.Equals("Abduction")) {
                
                if (MibevikData.Instance.trainLeftSide) {
                    // Subtracting the shoulder joint position from the elbow joint position gives
                    // the upper-arm direction in 2D. Its angle to straight down is therefore about
                    // 0 with the arm hanging and about 90 with the arm horizontal.
                    Vector3 shoulder = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftElbow].position.ToVector2();
                    Vector3 elbow = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftShoulder].position.ToVector2();

                    angle = Vector2.Angle(shoulder - elbow, Vector2.down);
                } else {
                    Vector3 shoulder = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightElbow].position.ToVector2();
                    Vector3 elbow = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightShoulder].position.ToVector2();

                    angle = Vector2.Angle(shoulder - elbow, Vector2.down);
                }

                // One sample is added per frame, so the sample count depends on frame rate and run
                // length.
                armAngles.Add(angle);
            }

            if (!waitingForStart) {
                // Lean progress times 3, clamped to ±3, is the target X position; progress 0.5
                // gives X 1.5, and anything beyond 1 stays at the edge.
                float lean = GestureManager.instance.GetLastKnownGestureProgress("leanright") * 3f;
                if (lean > 3f) {
                    lean = 3f;
                }
                if (lean < -3f) {
                    lean = -3f;
                }

                // X eases toward the lean target at twice the frame time, Y integrates
                // verticalVelocity, and the drone model rolls up to 9 degrees toward the lean.
                transform.position = new Vector3(Mathf.Lerp(transform.position.x, lean, Time.deltaTime * 2f), transform.position.y + verticalVelocity * Time.deltaTime, transform.position.z);
                transform.Find("drone").rotation = Quaternion.Euler(0f, 180f, lean * 3f);

                if (verticalVelocity > 0f) {
                    cameraHeight = 2f;
                } else {
                    cameraHeight = -2f;
                }

                // Setting the camera's local X to minus the player's X offsets the player's
                // sideways motion. The camera height eases toward 2 above when climbing and 2
                // below otherwise.
                camera.transform.localPosition = new Vector3(-transform.position.x, Mathf.Lerp(camera.transform.localPosition.y, cameraHeight, Time.deltaTime), camera.transform.localPosition.z);
                

                if (shieldSprite) {
                    if (dashing) {
                        // Fading in at 4 per second reaches the 0.5 cap in 0.125 s; fading out at
                        // 2 per second takes 0.25 s.
                        if (shieldAlpha < 0.5f) {
                            shieldAlpha += Time.deltaTime * 4;
                            if (shieldAlpha > 0.5f) {
                                shieldAlpha = 0.5f;
                            }
                            shieldSprite.color = new Color(shieldSprite.color.r, shieldSprite.color.g, shieldSprite.color.b, shieldAlpha);
                        }
                        // Cosine terms make the shield pulse slightly in width and height while
                        // dashing.
                        shieldSprite.transform.localScale = new Vector3(shieldStartSize.x + 0.05f * Mathf.Cos(Time.time * 3f), shieldStartSize.y + 0.02f * Mathf.Cos(Time.time + 1f), 1f);
                    } else {
                        if (shieldAlpha > 0f) {
                            shieldAlpha -= Time.deltaTime * 2f;
                            if (shieldAlpha < 0f) {
                                shieldAlpha = 0f;
                            }
                            shieldSprite.color = new Color(shieldSprite.color.r, shieldSprite.color.g, shieldSprite.color.b, shieldAlpha);
                        }
                    }
                }
                
                if (verticalVelocity > 0) {
			    	droneAnimator.enabled = true;
                    // The flag keeps Play and Stop from being called again on every frame.
                    if (!propellerParticleEmitting) {
                        propellerParticleSystem.Play();
                        propellerParticleEmitting = true;
                    }   
                } else {
			    	droneAnimator.enabled = false;
                    if (propellerParticleEmitting) {
                        propellerParticleSystem.Stop();
                        propellerParticleEmitting = false;
                    }
                }

                // For one second after each flap, speed grows by flapBoost per second (2 with the
                // default) while below maxVelocity. After that it drops by 1 per second down to
                // -fallSpeedLimit, unless dangerArea is set.
                if (Time.time < lastFlapTime + 1) {
				    if (verticalVelocity < maxVelocity) {
				    	verticalVelocity += flapBoost * Time.deltaTime;
				    }
			    	droneAnimator.enabled = true;
                } else {
                    if (!dangerArea) {
                        if (verticalVelocity > 1) {
                            verticalVelocity -= 1 * Time.deltaTime;
                        } else {
                            verticalVelocity -= (1) * Time.deltaTime;
                        }
                        if (verticalVelocity < -fallSpeedLimit) {
                            verticalVelocity = -fallSpeedLimit;
                        }
                    }
                }
                
				// Remaining time is playDuration minus the seconds since startTime, printed
				// rounded to whole seconds; playDuration 30 with 12.4 s elapsed shows 18.
				minigameCanvas.SetTimerText((playDuration + (startTime - Time.time)).ToString("0"));
				
			    // Once remaining time goes below zero, OnTimeOut adds its bonus and ends the game.
			    if (playDuration + (startTime - Time.time) < 0) {
			    	OnTimeOut();
			    }
            }

            // Debug output runs only when a debug text is assigned and active, including while
            // waiting for start.
            if (debugText && debugText.isActiveAndEnabled) {
                if (exercise == null) {
                    debugText.text = "Flap " + lastFlapTime.ToString("0.000") + "\n";

                    if (dashing) {
                        debugText.text += "\nDash";
                    } else {
                        debugText.text += "\n";
                    }

                    if (dangerArea) {
                        debugText.text += "\nDangerArea";
                    }

                    float left = GestureManager.instance.GetGestureProgress("armraiseleft");
                    float right = GestureManager.instance.GetGestureProgress("armraiseright");
                    debugText.text += "\nL: " + left.ToString("0.00") + ", R: " + right.ToString("0.00");

                    debugText.text += "\nAngle: " + angle.ToString("0.0");
                } else {
                    // The int cast truncates before rounding, so the display floors to tens: 87
                    // degrees shows 80.
                    float temp = (int)(angle * 0.1f);
                    temp = (float)System.Math.Round(temp) * 10;
                    debugText.text = "Arm angle: " + ((int)temp);
                }
                
            }
        }

        /// <summary>
        /// Registering the listener makes this object receive OnGestureCompleted. The registered
        /// recognizers supply the progress values queried by name in Update and
        /// ShowExerciseTutorial.
        /// </summary>
        private void RegisterGestures() {
            if (GestureManager.instance) { 
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new SwimGesture());
                GestureManager.instance.RegisterGesture(new TPoseGesture());
                GestureManager.instance.RegisterGesture(new ArmsDownGesture());
                GestureManager.instance.RegisterGesture(new ArmRaiseLeftGesture());
                GestureManager.instance.RegisterGesture(new ArmRaiseRightGesture());
                GestureManager.instance.RegisterGesture(new LeanRightGesture());
            }
        }

        /// <summary>
        /// Called from OnDestroy to detach this listener and the listed recognizers from
        /// GestureManager.
        /// </summary>
        private void UnregisterGestures() {
            if (GestureManager.instance) {
                GestureManager.instance.RemoveGesture(new SwimGesture());
                GestureManager.instance.RemoveGesture(new TPoseGesture());
                GestureManager.instance.RemoveGesture(new ArmsDownGesture());
                GestureManager.instance.RemoveGesture(new ArmRaiseLeftGesture());
                GestureManager.instance.RemoveGesture(new ArmRaiseRightGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        private void OnDestroy() {
            UnregisterGestures();
        }

        void OnCollisionEnter(Collision collision)
        {
            // Obstacles are removed through their parent, so the tagged collider is expected to
            // sit under a parent object that represents the whole obstacle.
            if (collision.gameObject.CompareTag("Obstacle"))
            {
                // During a dash, an obstacle hit gives a point, a splash effect lasting five
                // seconds and removal of the obstacle; without a dash the run ends.
                if (dashing) {
                    OnBulletClear();
					var particle = Instantiate(splashParticlePrefab) as GameObject;
					particle.transform.position = collision.gameObject.transform.parent.position;
					Destroy(particle, 5.0f);
					Destroy(collision.gameObject.transform.parent.gameObject);

                    if (collectSound) {
                        AudioController.PlayClipAt(collectSound, transform.position, 0.25f, 1.0f);
                    }
                } else {
                        if (hitSound) {
                            AudioController.PlayClipAt(hitSound, transform.position, 0.45f, 1.0f);
                        }

                        OnGameEnd();
                }
            }

            // Rocks end the run whether or not a dash is active.
            if (collision.gameObject.CompareTag("Rock")) {
                if (hitSound) {
                    AudioController.PlayClipAt(hitSound, transform.position, 0.45f, 1.0f);
                }

                OnGameEnd();
            }

            if (collision.gameObject.CompareTag("Gem"))
            {
                // Deactivating the gem keeps the same object from being collected a second time.
                collision.gameObject.SetActive(false);
                AddPoints(1);

                if (collectSound) {
                    AudioController.PlayClipAt(collectSound, transform.position, 0.25f, 1.1f);
                }
            }
        }

        /// <summary>
        /// Leaving a Warning collision clears the danger state and returns the corner hint and
        /// notification to flying.
        /// </summary>
        private void OnCollisionExit(Collision collision) {
            if (collision.gameObject.CompareTag("Warning")) {
                dangerArea = false;

                minigameCanvas.ShowCornerExerciseForMode(Game.Flap);

                notificationText.text = flyUpString;
            }
        }

        /// <summary>
        /// Entering a Warning trigger switches the corner hint to paddling. Once tutorials are
        /// enabled, it also runs the paddle tutorial, which slows time until the player leans.
        /// </summary>
        private void OnTriggerEnter(Collider other) {
            if (other.CompareTag("Warning")) {
                minigameCanvas.ShowCornerExerciseForMode(Game.Paddle);

                if (showTutorials) {
                    StartCoroutine(ShowExerciseTutorial(Game.Paddle));
                }
            }
        }

        private void OnTriggerExit(Collider other) {
            if (other.CompareTag("Warning")) {
                minigameCanvas.ShowCornerExerciseForMode(Game.Flap);
            }
        }

		/// <summary>
		/// Lasting until the timer runs out is worth 20 extra points before the normal end.
		/// </summary>
		private void OnTimeOut() {
			points += 20;
			OnGameEnd();
		}

        private void OnGameEnd() {
            // Only angle samples more than 2 degrees above levelLow are kept, and with more than
            // one, the single largest is dropped before averaging. For samples 50, 80 and 95 with
            // levelLow 60, 80 and 95 remain, 95 is removed, and the average is 80.
            if (exercise != null && armAngles != null && armAngles.Count > 0) {
                List<float> temp = new List<float>();

                temp = armAngles.Where(r => r > exercise.levelLow + 2).ToList();

                if (temp.Count > 1) {
                    temp.Remove(temp.Max());
                    float average = temp.Average();
                    Debug.Log("Average arm angle: " + average.ToString("0.0") + ". Number of values: " + temp.Count.ToString());
                }
            }

            // The canvas is closed before the score goes to FlyWindmillManager; that handoff is
            // skipped if none exists in the scene.
            minigameCanvas.DisableCanvas();

            FlyWindmillManager o = FindObjectOfType<FlyWindmillManager>();
            if (o != null) {
                o.MinigameEnd(points);
            }
		}

        private void OnBulletClear() {
            AddPoints(1);
        }

        /// <summary>
        /// StopAllCoroutines ends any running tutorial or dash timer before the looping
        /// instructions and the close checker start; the checker later calls StartGame.
        /// </summary>
        public void ShowExerciseInstructions(ExerciseCustom exercise) {
            if (minigameCanvas == null && UIController.instance != null) {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            showTutorials = true;

            instructionsShowing = true;
            StopAllCoroutines();
            StartCoroutine(ExerciseInstructions(exercise));
            StartCoroutine(TutorialCloseChecker());
        }

        /// <summary>
        /// The fill bar treats 50 points as full, so 25 points shows half.
        /// </summary>
        public void AddPoints(int pointsToAdd) {
            points += pointsToAdd;

            if (pointsText) {
                pointsText.text = points.ToString();
            }

            if (pointsFill) {
                pointsFill.fillAmount = (float)points / 50f;
            }
        }

        public bool InDangerArea() {
            return dangerArea;
        }

        public bool IsWaitingForStart() {
            return waitingForStart;
        }

        /// <summary>
        /// Puts the drone back at its Start position and the run back into the waiting state.
        /// startTime is set again by the next Flap, and the scene's stars and corridor segments are
        /// rebuilt.
        /// </summary>
        public void ResetGame() {
			transform.position = resetPosition;
            waitingForStart = true;
			verticalVelocity = 0;
			dashing = false;
            dangerArea = false;
            points = 0;
			startTime = 0;
			timerText.text = playDuration + " s";
			pointsText.text = "0";
			pointsFill.fillAmount = 0;


            FindObjectOfType<FlyWindmillStars>().ResetStars();

            CorridorSegment[] segments = FindObjectsOfType<CorridorSegment>();
            foreach (CorridorSegment r in segments) {
                r.ResetSegment();
            }
        }

        /// <summary>
        /// Ignores null exercises and ones with a zero levelHigh or levelLow, leaving any previous
        /// exercise in place.
        /// </summary>
        public void SetExercise(ExerciseCustom exercise) {
            if (exercise == null || exercise.levelHigh == 0 || exercise.levelLow == 0) {
                return;
            }

            this.exercise = exercise;

            if (exercise.name.Equals("Abduction")) {
                // This is the inverse of the degree mapping in Flap: levelLow 90 gives a target of
                // 0.6, 45 or less gives 0.2, and 135 or more gives 1.
                armRaiseTargetHeight = Mathf.Clamp01((float)(exercise.levelLow - 45) / 90f * 0.8f + 0.2f);

                // Abduction mode turns off obstacle spawning by disabling the spawner manager and
                // pushing its first spawn far away. It also hides the timer and allows five
                // seconds per repetition, so 10 repetitions give 50 seconds.
                BulletSpawnerManager o = FindObjectOfType<BulletSpawnerManager>();
                if (o != null) {
                    o.firstSpawnerDistance = 10000f;
                    o.enabled = false;
                }

                timerText.transform.parent.gameObject.SetActive(false);

                playDuration = this.exercise.repetitions * 5;
            }
        }

        public float GetLastFlapTime() {
            return lastFlapTime;
        }

        /// <summary>
        /// Each flap adds an instant 0.2 with the default flapBoost and restarts the one-second
        /// climb window in Update; the first flap after waiting also starts the timer.
        /// </summary>
        public void Flap() {
            if (instructionsShowing) {
                return;
            }

            if (waitingForStart) {
                startTime = Time.time;
            }
            waitingForStart = false;

            if (verticalVelocity < maxVelocity) {
				verticalVelocity += flapBoost * 0.1f;
			}
			lastFlapTime = Time.time;

            // In exercise mode each flap counts as one repetition whose peak raise is stored as a
            // result; reaching the required count ends the game.
            if (MibevikData.Instance.exercises != null && exercise != null) {
                // This turns peak progress back into degrees. Progress at or below 0.2 gives 45
                // degrees, and 1.0 gives 135. It is then rounded to the nearest 10, so 0.6 gives
                // 90, which is stored as 90.
                float num = 45f + Mathf.Clamp01(lastFlapHeight - 0.2f) * 112.5f;
                // System.Math.Round rounds halves to even, so 85 degrees becomes 8.5, then 8, then
                // 80.
                num = num * 0.1f;
                num = (float)System.Math.Round(num) * 10;

                MibevikData.Instance.AddResult("Abduction", num);
                reps++;

                if (reps >= exercise.repetitions) {
                    OnGameEnd();
                }
            }

            // Clearing the peak means the next repetition's result comes only from raises after
            // this flap.
            lastFlapHeight = 0f;

        }

        /// <summary>
        /// Restarting the timer extends the dash. Because StopAllCoroutines halts every coroutine
        /// on this component, any running tutorial coroutine stops as well.
        /// </summary>
        public void Dash() {
            if (instructionsShowing) {
                return;
            }

			if (waitingForStart) {
				return;
			}

            StopAllCoroutines();
			lastDashTime = Time.time;
			StartCoroutine(DashTimer());
        }

        /// <summary>
        /// A flap needs arms up followed by arms down. T-pose sets the flag only when there is no
        /// exercise, abduction mode sets it from arm raise progress in Update, and arms-down
        /// consumes it.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture) {
            if (gesture.Name == "tpose") {
                if (exercise == null) {
                    flapArmsUp = true;
                }
            } else if (gesture.Name == "armsdown") {
                if (flapArmsUp) {
                    Flap();
                }
                flapArmsUp = false;
            }
        }

        public void OnGestureEnded(GenericGesture gesture) {
            
        }

		/// <summary>
		/// Dashing stays true for dashDuration seconds of scaled time.
		/// </summary>
		private IEnumerator DashTimer() {
            dashing = true;
			yield return new WaitForSeconds(dashDuration);
			dashing = false;
		}
     
        /// <summary>
        /// Skips one frame before polling, then checks every frame whether the player closed the
        /// tutorial and starts the game once.
        /// </summary>
        private IEnumerator TutorialCloseChecker() {
            yield return null;

            while (instructionsShowing) {
                if (minigameCanvas.PlayerClosedTutorial()) {
                    StartGame();
                    yield break;
                }

                yield return null;
            }
        }
     
        /// <summary>
        /// Loops until StopAllCoroutines ends it, using realtime waits so it keeps pace when time
        /// is scaled. The fly, surf and raise-hand steps last 4 seconds each, and the surf step is
        /// left out for abduction.
        /// </summary>
        IEnumerator ExerciseInstructions(ExerciseCustom exercise) {
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            if (exercise != null && exercise.name.Equals("Abduction")) {
                minigameCanvas.SetTutorialTitle("Abduction");
            } else {
                minigameCanvas.SetTutorialTitle("Flap arms and bend sideways");
            }
            
            while (true) {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Fly");

                if (exercise != null && exercise.name.Equals("Abduction")) {
                    minigameCanvas.SetTutorialExplanation("Extend your arms to your sides and then lower them");
                } else {
                    minigameCanvas.SetTutorialExplanation("Flap your arms to fly upwards");
                }

                yield return new WaitForSecondsRealtime(4f);

                if (exercise == null || !exercise.name.Equals("Abduction")) {
                    minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Surf");
                    minigameCanvas.SetTutorialExplanation("Bend sideways to avoid obstacles");

                    yield return new WaitForSecondsRealtime(4f);
                }

                minigameCanvas.ShowRaiseHandPrompt();

                yield return new WaitForSecondsRealtime(4f);
            }
        }

        /// <summary>
        /// Stops the instruction loop and the checker, starts the flap tutorial, and allows input
        /// again by clearing instructionsShowing; the timer is shown only outside abduction mode.
        /// </summary>
        public void StartGame()
        {
            StopAllCoroutines();
            StartCoroutine(ShowExerciseTutorial(Game.Flap));

            instructionsShowing = false;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.ShowCornerExerciseForMode(Game.Flap);
            if (exercise != null && exercise.name.Equals("Abduction")) {
                minigameCanvas.HideTimer();
            } else {
                minigameCanvas.ShowTimer();
            }

        }

        IEnumerator Temp() {
            string[] triggers = {"Fly", "Surf"};
            string[] instructions = {LocalizationManager.instance.GetText("I_FLY"), LocalizationManager.instance.GetText("I_PADDLE")};
            int repeat = 3;

            yield return new WaitForSecondsRealtime(0.3f);

            for (int i = 0; i < repeat; i++) {
                for (int j = 0; j < triggers.Length; j++) {
                    simpleInstructionAnimator.SetTrigger(triggers[j]);
                    simpleInstructionText.text = instructions[j];

                    yield return new WaitForSecondsRealtime(1.5f);
                }
            }
        }

        /// <summary>
        /// Waits a frame, slows time to 1% for the paddle tutorial, and enlarges the current
        /// instruction until the matching action is seen. It then records the tutorial, restores
        /// normal time and shrinks the instruction back.
        /// </summary>
        IEnumerator ShowExerciseTutorial(Game game) {
            yield return null;

            if (game == Game.Paddle) {
                Time.timeScale = 0.01f;
            }

            float speedTime = 0.1f;
            float maxScale = 1.75f;
            currentExercise = minigameCanvas.GetCurrentExerciseInstruction();

            while (currentExercise.transform.localScale.x < maxScale) {

                // Scale grows by 10 per real second, so going from 1 to the 1.75 cap takes about
                // 0.075 s regardless of time scale.
                currentExercise.transform.localScale += Vector3.one * Time.unscaledDeltaTime / speedTime;
                if (currentExercise.transform.localScale.x > maxScale) {
                    currentExercise.transform.localScale = Vector3.one * maxScale;
                }

                yield return new WaitForEndOfFrame();
            }

            switch (game) {
                case Game.Paddle:
                    // Paddle waits for lean progress past 0.5 in either direction; flap waits for
                    // an upward speed of at least 0.1.
                    while (GestureManager.instance.GetGestureProgress("leanright") < 0.5f && GestureManager.instance.GetGestureProgress("leanright") > -0.5f) {
                        yield return new WaitForEndOfFrame();
                    }

                    break;

                case Game.Flap:
                    while (verticalVelocity < 0.1f) {
                        yield return new WaitForEndOfFrame();
                    }

                    break;
            }

            tutorialsDone[(int)game] = true;

            // Restoring the time scale here also runs for the flap tutorial, which never lowered
            // it.
            Time.timeScale = 1f;

            while (currentExercise.transform.localScale.x > 1f) {

                currentExercise.transform.localScale -= Vector3.one * Time.unscaledDeltaTime / speedTime;
                if (currentExercise.transform.localScale.x < 1f) {
                    currentExercise.transform.localScale = Vector3.one;
                }

                yield return new WaitForEndOfFrame();
            }

            // The final assignment guarantees a scale of exactly 1 once the shrink loop exits.
            currentExercise.transform.localScale = Vector3.one;
        }
    }
}
