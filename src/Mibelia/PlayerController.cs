/*
 * Moves the player along Dreamteck spline tracks in a motion-controlled exercise game. The
 * controller registers with GestureManager and turns gesture progress and completed gestures into
 * SplineFollower speed according to the current Game mode. It also reacts to track triggers and
 * collisions: spline changes, obstacles, benches, slopes, falls, boosts and path splits. Spline
 * changes pass through GameModeAndSplineTo into JumpToNextSpline or SeamlessChangeToNextSpline,
 * which swap the spline and mode. Hits pass through HitObstacle, which counts fails and can end
 * the run via SimpleFinish and TrackEnd. Shared flags such as disableUpdate, waitingForJump,
 * jumping and gameFinished gate the per-tick logic, and ResetPlayer restores what Start captured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Dreamteck.Splines;
using TMPro;
using ReadyPlayerMe;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Coffee.UIExtensions;
using PriteFen;

namespace Mibelia
{
    /// <summary>
    /// The SplineFollower this attribute guarantees is fetched in Start, and almost every method
    /// reads or writes it, so removing the attribute would leave splineFollower null.
    /// </summary>
    [RequireComponent(typeof(SplineFollower))]
    public class PlayerController : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// One-shot inspector toggles: the Squat and Paddle branches of FixedUpdate clear them and
        /// call Boost(boostAmount) or HitObstacle(null) once.
        /// </summary>
        [Header("Debug on runtime")]
        public bool boost, dampen;

        [Space]
        [Header("Component references")]
        public GameObject world;
        public GameObject avatar;        
        public GameObject hipsBone;
        public UIController uiController;
        public UIGameplay uiGameplay;
        public UIWalkGame uiWalkGame;
        private UIMoveInstructions uiMoveInstructions;
        public GameObject cart;
        public GameObject paddle;
        public Animator animator;
        public PlayerGraphics playerGraphics;
        private SplineFollower splineFollower;
        private CameraController cameraController;
        private CameraAnimator cameraAnimator;
        public ScoreController scoreController;
        public SaveController saveController;
        public AudioClip obsbtacleHitSFX;
        public AudioClip squatSFX;
        public ParticleSystem gemBoostParticles;
        /// <summary>
        /// The three delegate fields are raised only when they have subscribers: onGameStart from
        /// GameStart, onGameEnd from TrackEnd and TrackEndInstant, and onGameReset from
        /// ResetPlayer.
        /// </summary>
        public delegate void OnGameStart();
        public delegate void OnGameEnd();
        public delegate void OnGameReset();
        public OnGameStart onGameStart;
        public OnGameEnd onGameEnd;
        public OnGameReset onGameReset;
        public ParticleEmitter plusParticles;
        public ParticleEmitter minusParticles5;
        public ParticleEmitter plusParticles5;
        public ParticleEmitter plusParticlesPerfect;
        public GameObject obstaclePassParticlePrefab;
        public GameObject obstacleHitParticlePrefab;
        public GameObject playerDeadParticlePrefab;
        private ParticleSystem obstacleHitParticleSystem;
        public List<ParticleSystem> cartParticles;
        public ParticleSystem stepParticle;
        public AudioClip[] stepAudio;
        public AmbientAudio ambientAudio;

        [Header("Player options")]
        [Space]
        public bool invincible;
        /// <summary>
        /// Seconds that BeInvincibleForAWhile keeps invincible set after a hit, or after a paddle
        /// obstacle pass. HitObstacle ignores every contact during that window.
        /// </summary>
        public float invincibleTime = 1f;
        /// <summary>
        /// Seconds the deltaTime accumulator must reach before a reset. The accumulator counts
        /// unscaled absence time in Update, or standing still in Paddle mode.
        /// </summary>
        public float timeTilReset = 10f;
        public bool hitAnimationEnabled = true;
        public float hitAnimationSpeed = 1f;
        /// <summary>
        /// deltaTime is not Unity's frame delta. It is an accumulator for the absence and idle
        /// timers and is zeroed whenever the timed condition stops holding.
        /// </summary>
        private float deltaTime, stuckTime;
        private double lastSplinePercent;
        private bool timerStarted;
        IdleScreenController idleScreenController;

        [Space]
        [Header("Movement Settings")]
        public float boostAmount = 0.4f;
        public float maxSpeed = 5f;
        /// <summary>
        /// Floor applied only by SetFollowSpeed. Code that writes splineFollower.followSpeed
        /// directly, such as TakeStep and the Walk branch, is not bound by it.
        /// </summary>
        public float minSpeed;
        public float dragAmount = 1.5f;
        private float dragAmountOriginal = 1.5f;
        public float speedRetainTime = 4f;
        private float speedRetainTimeOriginal = 4f;
        private float speedRetainCounter;
        /// <summary>
        /// Holds 1.5 and serves several roles: how long walking speed survives without a step, the
        /// window for keeping run speed, the per-second decay of temporary boosts, the jump arc
        /// height in JumpToNextSpline, and a rate factor in StepUpStairs.
        /// </summary>
        private const float walkSpeedRetainTime = 1.5f;
        private float walkSpeed = 1f;
        /// <summary>
        /// Scales the difficulty modifier in the Squat and Paddle target speed: each unit of
        /// modifier adds 1.6 to the target.
        /// </summary>
        private const float walkMinSpeed = 1.6f;
        private float jumpVelocity = 5.5f;
        bool flapping;
        private float flightFallSpeed = 0.01f;
        private bool climbing, climbRequested;
        private float lastClimbTime;
        private float climbDelta = 1f;
        private bool waitingForJump;
        /// <summary>
        /// Drops to 0.5 on every hit. FixedUpdate raises it by 0.5 per second back to 1, so full
        /// target speed returns about one second after a hit.
        /// </summary>
        private float speedPenaltyMultiplier = 1f;
        TrackDifficulty trackDifficulty;
		/// <summary>
		/// Squat gesture progress must exceed this for isDodging to report a dodge when touching an
		/// "Obstacle"-tagged object.
		/// </summary>
		[HideInInspector]
		public float dodgeDifficulty = 0.7f;
		/// <summary>
		/// Valid range is 0–5, set through SetDifficultyLevel. When automatic adjustment is off, it
		/// maps to a speed modifier of 0.8 × level − 2: level 0 gives −2, level 1 gives −1.2, level
		/// 5 gives 2.
		/// </summary>
		private int currentDifficultyLevel = 1;
        public bool autoWalk;
        private bool upperBodyTracking;
        public float gravity = 9.8f;
        private float fallingVelocity;
        public bool falling;
        private float fallingFollowSpeed;

        [Header("Exercise game")]
        public Game game;
        /// <summary>
        /// Counts hits only while failsEndGame is set. When it reaches maxFails, HitObstacle ends
        /// the run; ResetPlayer sets it back to 0 on a full reset.
        /// </summary>
        public int fails;
        public int maxFails = 3;
        /// <summary>
        /// With the value 1, the continue-run branch of TrackEnd and TrackEndInstant is not taken
        /// for gameNumber 0, because 0 + 1 &lt; 1 is false.
        /// </summary>
        private readonly int maxGames = 1;
        public bool doCountdown = true;
        private bool allowOverspeed = true;
        private float overspeedReduction = 0.99f;
        public bool failsEndGame;
        [HideInInspector]
        public bool gameFinished;
        public bool gameOver;
        /// <summary>
        /// Highest step-gesture progress seen since the last step. TakeStep uses it to tell running
        /// from walking, and StepUpStairs uses it to choose the running stair animation.
        /// OnGestureCompleted sets it back to 1 after each foot step.
        /// </summary>
        private float lastStepHeight = 1f;
        private float currentStepHeight = 1f;
        private int gameNumber;
        private bool difficultySet;
        private bool playerConfigured;
        private bool hasDodgedObstacle;
        private float fastStepLimit = 0.8f;
        public bool canStand = true;
        private float lastSquatTime;
        private float slopeSpeed = 1f;
        private float segmentStartTime;
        private bool surfModePaddle = true;
        /// <summary>
        /// LateUpdate places each child collider named "Collider" this many units behind the player
        /// along its forward axis.
        /// </summary>
        public float colliderLag = 0.4f;
        private float nextObstacleStartDistance = 1f;
        [HideInInspector]
        public Program program = Program.Casual;
        private readonly float starCollectFailTime = 15f;
        private float programDuration = 540f;
        private bool rockLiftCanMove = true;
        public bool readyForCountdown;
        private bool tutorialStarted;
        private RobotController robotController;
        /// <summary>
        /// When set, FixedUpdate returns right after its lazy lookups, and TakeStep, StepUpStairs
        /// and OnGestureCompleted ignore input. Jumps, minigames, game over and the finish sequence
        /// set it; ResetPlayer, MinigameEnd and the end of a jump clear it.
        /// </summary>
        private bool disableUpdate;
        private int stepCount;
        private int squatCount;
        private int paddleCount;
        private float leanAmount;
        public SplineComputer finishSpline;
        // Track length defined as meters instead of segments
        public bool trackMeters;
        private float startX;
        private int lastDistance;
        private float lastStepTime, lastRunStepTime;
        /// <summary>
        /// Step gestures queued in Stairs mode, capped at 2 by OnGestureCompleted. FixedUpdate
        /// starts one StepUpStairs per tick whenever no climb is running.
        /// </summary>
        private int stepsBuffered;
        private readonly float positiveMessageCooldown = 10f;
        private readonly int roundLength = 200;
        private int round = 1;
        private bool jumping;
        bool atBench, askQuestion;
        public bool sitting;
        private bool mainTrackDay = true;
        private readonly int minigamesGoal = 2;
        private readonly int minigamesMax = 4;
        /// <summary>
        /// Captured in Start from the follower's initial state. ResetPlayer returns the follower to
        /// this spline at percent 0 and restores this mode.
        /// </summary>
        private Game resetGamemode;
        private SplineComputer resetSpline;
        private float resetPercentage;
        /// <summary>
        /// SplineChange triggers that have no TrackSegment ancestor. Start collects them so
        /// ResetPlayer can reactivate them after OnTriggerEnter has deactivated them.
        /// </summary>
        List<SplineChange> splineChanges;
        /// <summary>
        /// Keeps OnTriggerEnter from handling the same SplineChange twice in a row. ResetPlayer
        /// clears it.
        /// </summary>
        private SplineChange lastSplineChange;
        private int splineIndex;
        private int splineObstacleCount;
        private int splineObstaclesPassed;
        /// <summary>
        /// Obstacles already hit or credited as passed on the current spline, so OnObstaclePassed
        /// credits each object at most once. Cleared after each jump to a new spline and on reset.
        /// </summary>
        private List<GameObject> hitObstacles;
        GameObject lastDodged;
        GameObject nextObstacle;
        /// <summary>
        /// correctMove is set in Squat mode when the head bone is more than 1.5 units from the
        /// cart, and OnObstaclePassed consumes it. correctMoveNotifying is set when a squat
        /// obstacle is passed without it; FixedUpdate then brakes the cart until correctMove is
        /// seen again.
        /// </summary>
        private bool correctMove, correctMoveNotifying;
        Text stepText;
        
        private float elapsedTime;
        private float totalElapsed;
        private float elapsedResetTimer;
        private float lastStarCollectTime;
        /// <summary>
        /// The spline on which a star or minigame point was last collected. In category-1 programs,
        /// reaching a spline change on any other spline counts as a hit.
        /// </summary>
        private SplineComputer lastStarSpline;

        Vector3 avatarSplinePos;
        Quaternion avatarSplineRotation;
        GameObject booModelSit;
        bool dialogueRunning;
        bool endQuestionDone;
        private bool resetting;
        bool canStandQuestionAsked;
        int endQuestionIndex;
        public bool questionnaireQuestion;
        public bool useHeadColliderInSquat;
        private bool slopeDown, slopeUp;
        
        private bool usingGenericAvatar;

        /// <summary>
        /// The speed-boost area entered last. Permanent boosts add their full value every tick;
        /// other boosts decay linearly and clear this field when they reach zero.
        /// </summary>
        private SpeedBoostArea activeSpeedBoost;
        private float speedBoostStart;
        /// <summary>
        /// One flag per Game value, indexed by the enum cast to int, so any Game value used with
        /// the tutorial must be below 13.
        /// </summary>
        private bool[] tutorialsDone = new bool[13];
        /// <summary>
        /// Counts down in Stairs mode. Once it falls below zero the Stairs and Run animator bools
        /// are cleared, so the stair animation stops shortly after the last step.
        /// </summary>
        private float stairAnimationResetTimer = 0f;

        private PathSplitArea activePathSplit;
        private bool changingPath;

        /// <summary>
        /// While set, Update pins the cart at cartHoldPosition and cartHoldRotation in world space
        /// as the player moves on. Once the cart's local offset exceeds 4 units it is snapped back
        /// and hidden.
        /// </summary>
        private bool holdCart = false;
        private Vector3 cartHoldPosition;
        private Quaternion cartHoldRotation;

        /// <summary>
        /// Together with positiveMessageCooldown (10 s), this limits "PERFECT" notifications to one
        /// per ten seconds.
        /// </summary>
        private float positiveMessageTime;
        private bool announceRound;

        /// <summary>
        /// Peak value of the dynamic difficulty. GetDifficultyModifierFor uses it to soften drops
        /// and announces a new round whenever it is exceeded.
        /// </summary>
        private float highestDifficultyReached;
        private bool dynamicDifficulty;

        private int minigamesDone;

        public TextMeshProUGUI debugText;
        public string demoEndScene;

        void Awake()
        {
        }

        /// <summary>
        /// Caches scene references and registers gestures. It also captures the state ResetPlayer
        /// returns to, so it must run before any spline change moves the follower.
        /// </summary>
        void Start()
        {
            // The world is looked up by name here, replacing any inspector value; ResetPlayer
            // reactivates it on a full reset.
            world = GameObject.Find("World");

            // Fixed to true here, so the GenericAvatar branches are the ones taken in FallDown,
            // JumpToNextSpline, GameOverScreen and SetAnimatorAndAvatarForGamemode.
            usingGenericAvatar = true;

            canStand = true;

            splineFollower = gameObject.GetComponent<SplineFollower>();
            cameraController = FindObjectOfType<CameraController>();
            cameraAnimator = cameraController.GetComponent<CameraAnimator>();
            robotController = FindObjectOfType<RobotController>();
            uiController = FindObjectOfType(typeof(UIController)) as UIController;
            saveController = FindObjectOfType(typeof(SaveController)) as SaveController;
            scoreController = FindObjectOfType(typeof(ScoreController)) as ScoreController;

            if (uiController)
            {
                if (uiController.uiGameplay)
                {
                    uiGameplay = uiController.uiGameplay.GetComponent<UIGameplay>();
                    uiGameplay.ClearActionText();
                }

                if (uiController.uiWalkGame)
                {
                    uiWalkGame = uiController.uiWalkGame.GetComponent<UIWalkGame>();
                }
            }

            // Registers this controller as the listener, so OnGestureCompleted receives
            // completions. Also registers ten gesture types; the rest of the class then reads
            // gesture progress by name strings such as "squat", "stepleft", "leanright" and
            // "jump".
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new SquatGesture());
                GestureManager.instance.RegisterGesture(new StepLeftGesture());
                GestureManager.instance.RegisterGesture(new StepRightGesture());
                GestureManager.instance.RegisterGesture(new LeanRightGesture());
                GestureManager.instance.RegisterGesture(new PaddleGesture());
                GestureManager.instance.RegisterGesture(new HandPedalGesture());
                GestureManager.instance.RegisterGesture(new HandWalkGesture());
                GestureManager.instance.RegisterGesture(new FlapGesture());
                GestureManager.instance.RegisterGesture(new ClimbGesture());
                GestureManager.instance.RegisterGesture(new JumpGesture());
            }

            invincible = false;
            hasDodgedObstacle = false;
            resetting = false;

            booModelSit = GameObject.Find("Boo19_sit");
            if (booModelSit) booModelSit.SetActive(false);

            gameFinished = false;

            if (UIController.instance && UIController.instance.achievementController)
            {
                UIController.instance.achievementController.SetGameRunning(true);
            }

            if (gemBoostParticles)
            {
                gemBoostParticles.gameObject.SetActive(false);
            }

            // Reset state is read from the follower before anything has moved it, so a reset
            // returns to the scene's starting spline and mode.
            resetGamemode = game;
            resetSpline = splineFollower.computer;
            resetPercentage = (float)splineFollower.clampedPercent;

            // startX is the baseline for meter counting in FixedUpdate when trackMeters is set.
            startX = transform.position.x;
            lastDistance = 0;

            if (UIController.instance)
            {
                uiMoveInstructions = UIController.instance.transform.GetComponentInChildren<UIMoveInstructions>(true);
            }            

            if (!playerGraphics)
            {
                playerGraphics = GetComponentInChildren<PlayerGraphics>();
            }

            trackDifficulty = FindObjectOfType<TrackDifficulty>();
            // Only SplineChange triggers without a TrackSegment ancestor are kept, so ResetPlayer
            // reactivates just these.
            SplineChange[] rawSplineChanges = FindObjectsOfType<SplineChange>();
            splineChanges = new List<SplineChange>();
            foreach (SplineChange change in rawSplineChanges)
            {
                if (!change.GetComponentInParent<TrackSegment>())
                {
                    splineChanges.Add(change);
                }
            }

            if(finishSpline == null)
            {
                // Uses the null-conditional operator: if no "Run_Finish" object exists,
                // finishSpline stays null.
                finishSpline = GameObject.Find("Run_Finish")?.GetComponent<SplineComputer>();
            }

            if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null && JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode)
            {
                upperBodyTracking = true;
            }

            if (JSONHandler.instance && JSONHandler.instance.currentConfig != null && JSONHandler.instance.currentConfig.AdditionalSettings.dynamicDifficulty)
            {
                dynamicDifficulty = true;
            }

            // When an exercise list exists and it contains an entry named "Flexion", the sphere
            // collider at child index 1 of each hand collider's grandparent is widened to radius
            // 0.3.
            if (MibevikData.Instance.exercises != null)
            {
                failsEndGame = JSONHandler.instance.currentConfig.ProSettings.loseHearts;

                bool isFlexion = false;
                for (int i = 0; i < MibevikData.Instance.exercises.Length; i++)
                {
                    if (MibevikData.Instance.exercises[i].name == "Flexion")
                    {
                        isFlexion = true;
                        break;
                    }
                }

                if (isFlexion)
                {
                    var collideLeft = transform.Find("HandColliderLeft");
                    if (collideLeft != null)
                    {
                        var cleft = collideLeft.parent.parent.GetChild(1).GetComponent<SphereCollider>();
                        if (cleft != null)
                        {
                            cleft.radius = 0.3f;
                        }
                    }

                    var collideRight = transform.Find("HandColliderRight");
                    if (collideRight != null)
                    {
                        var cright = collideRight.parent.parent.GetChild(1).GetComponent<SphereCollider>();
                        if (cright != null)
                        {
                            cright.radius = 0.3f;
                        }
                    }
                }
            }

            // This last assignment overrides the loseHearts value read above, so failsEndGame ends
            // up following the difficulty's useHearts flag.
            failsEndGame = MibevikData.Difficulty.useHearts;
        }

        /// <summary>
        /// Setting the same program again returns at once, so repeated calls do not reset
        /// totalElapsed. Category-1 programs use TrackDifficulty's no-hit setting; all others use
        /// the program's numeric level.
        /// </summary>
        public void SetProgram(Program newProgram)
        {
            if (program == newProgram)
            {
                return;
            }

            totalElapsed = 0f;
            program = newProgram;
            Debug.Log("Player set to program: " + program.ToString());
            programDuration = ProgramMethods.GetDuration(program);
            int difficulty = ProgramMethods.GetDifficulty(program);

            if(ProgramMethods.GetCategory(program) == 1)
            {
                trackDifficulty.SetNoHitDifficulty();
            }
            else
            {
                trackDifficulty.SetDifficultyLevel(difficulty);
            }

            // Goes through AdjustDifficultyLevel so the program's level replaces a level that may
            // already be latched from the save file.
            AdjustDifficultyLevel(difficulty);

            // Every listed program except None sets failsEndGame. Only Casual, and any program
            // reaching default, turns automatic difficulty on, which makes FixedUpdate and
            // TakeStep use GetDifficultyModifierFor instead of the fixed 0.8 × level − 2 formula.
            switch (newProgram)
            {
                case Program.Sit:
                    failsEndGame = true;
                    trackDifficulty.adjustDifficulty = false;
                    break;

                case Program.Stand:
                case Program.Walk:
                    failsEndGame = true;
                    trackDifficulty.adjustDifficulty = false;
                    break;

                case Program.Easy:
                case Program.Normal:
                case Program.Advanced:
                    failsEndGame = true;
                    trackDifficulty.adjustDifficulty = false;
                    break;

                case Program.None:
                    break;

                case Program.Casual:
                default:
                    failsEndGame = true;
                    trackDifficulty.adjustDifficulty = true;
                    break;
            }
        }

        /// <summary>
        /// FixedUpdate calls this every tick, so a UIController that appears after Start is still
        /// picked up; once found, nothing more happens.
        /// </summary>
        public void GetUIController()
        {
            if (!uiController)
            {
                uiController = FindObjectOfType(typeof(UIController)) as UIController;

                if (uiController)
                {
                    if (uiController.uiGameplay)
                    {
                        uiGameplay = uiController.uiGameplay.GetComponent<UIGameplay>();
                    }

                    if (uiController.uiWalkGame)
                    {
                        uiWalkGame = uiController.uiWalkGame.GetComponent<UIWalkGame>();
                    }
                }
            }
        }

        /// <summary>
        /// Runs every tick until a difficulty has been latched. It finds the save and score
        /// controllers and applies the saved level once both exist.
        /// </summary>
        public void GetScoreController()
        {
            if (difficultySet)
            {
                return;
            }

            if (!saveController)
            {
                saveController = FindObjectOfType(typeof(SaveController)) as SaveController;
            }

            if (!scoreController)
            {
                scoreController = FindObjectOfType(typeof(ScoreController)) as ScoreController;
            }

            if (scoreController && saveController)
            {
                SetDifficultyLevel(saveController.gameSave.difficultyLevel);
            }
        }

        /// <summary>
        /// Looks up the three emitters on UICanvasParticles only while at least one of them is
        /// missing.
        /// </summary>
        public void GetPlusMinusParticles()
        {
            if (minusParticles5 && plusParticles5 && plusParticlesPerfect)
            {
                return;
            }

            UICanvasParticles uiCanvasParticles = FindObjectOfType(typeof(UICanvasParticles)) as UICanvasParticles;

            if (uiCanvasParticles)
            {
                minusParticles5 = uiCanvasParticles.playerMinus5Emitter;
                plusParticles5 = uiCanvasParticles.playerPlus5Emitter;
                plusParticlesPerfect = uiCanvasParticles.playerPlus8Emitter;
            }
        }

        /// <summary>
        /// Freezes the main track for a minigame. It disables updates and the main camera, turns
        /// fog off, stops the player and mutes ambience. It also stores the current day or night
        /// state in mainTrackDay and forces day, so MinigameUnload can restore it.
        /// </summary>
        public void MinigameLoad()
        {
            disableUpdate = true;
            if(UIController.instance)
                UIController.instance.EnableUiMinigameLoading(true);

            cameraController.GetComponent<Camera>().enabled = false;
            RenderSettings.fog = false;

            if (EnvironmentController.instance != null)
            {
                mainTrackDay = EnvironmentController.instance.isDay;
                if (!mainTrackDay)
                {
                    EnvironmentController.instance.InstantTransitionToDay();
                }
            }

            SetFollowSpeed(0);
            MuteAmbientAudio();
        }

        /// <summary>
        /// Hides the loading overlay. It hides the whole UI canvas unless the controller destroys
        /// inactive elements, and keeps the player stopped.
        /// </summary>
        public void MinigameStart()
        {
            if (UIController.instance)
            {
                UIController.instance.EnableUiMinigameLoading(false);
                
                if (!UIController.instance.destroyInactiveElements)
                {
                    UIController.instance.GetComponent<Canvas>().enabled = false;
                }
            }
            
            disableUpdate = true;
            SetFollowSpeed(0);
        }

        /// <summary>
        /// Restores fog and the stored day or night state and shows the minigame score UI. Updates
        /// stay disabled until MinigameEnd.
        /// </summary>
        public void MinigameUnload()
        {
            disableUpdate = true;
            RenderSettings.fog = true;

            if (EnvironmentController.instance != null)
            {
                if(mainTrackDay)
                {
                    EnvironmentController.instance.InstantTransitionToDay();
                }
                else
                {
                    EnvironmentController.instance.InstantTransitionToNight();
                }
            }

            if (UIController.instance)
            {
                UIController.instance.GetComponent<Canvas>().enabled = true;
                UIController.instance.EnableUiMinigameScore(true);
            }
        }

        /// <summary>
        /// Closes the minigame UI, re-enables updates and the camera, and counts the finished
        /// minigame. It then either ends the run or lets the player get up from the bench.
        /// </summary>
        public void MinigameEnd()
        {
            if (GameEventManager.instance != null)
            {
                GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.MinigameEnd, "");
            }

            if (UIController.instance)
            {
                UIController.instance.GetMinigameCanvas().CloseTutorial();
                UIController.instance.GetMinigameCanvas().DisableCanvas();
                UIController.instance.EnableUiMinigameScore(false);
            }

            disableUpdate = false;
            cameraController.GetComponent<Camera>().enabled = true;

            minigamesDone++;

            PlayAmbientAudio();

            if (MibevikData.Instance.exercises != null && MibevikData.Instance.exercises.Length > 0)
            {
                MinigameLoader portal = FindObjectOfType<MinigameLoader>();
                if (portal != null)
                {
                    // In exercise sessions, once every minigame scene has been played twice, the
                    // run ends immediately.
                    if (portal.minigameScenes != null && portal.minigameScenes.Count > 0 && portal.AllMinigamesPlayedTimes(2))
                    {
                        TrackEndInstant();
                        return;
                    }
                }
            }

            // At a bench, being within 15 units of the track generator's end child ends the run.
            // Otherwise WaitForStandUp may ask whether to continue, then waits for the player to
            // stand.
            if (atBench)
            {
                TrackGenerator generator = FindObjectOfType<TrackGenerator>();
                // The null-conditional chain short-circuits: with no generator, or no child named
                // after the end prefab, end stays null and the WaitForStandUp branch runs.
                Transform end = generator?.transform.Find(generator.endPrefab.name)?.transform;
                if (end && Vector3.Distance(transform.position, end.position) < 15)
                {
                    animator.SetTrigger("Stand");
                    avatar.GetComponent<GenericAvatar>().enabled = true;
                    atBench = false;
                    sitting = false;

                    GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerReachGoal, "");
                    TrackEndInstant();
                    return;
                }
                else
                {
                    StartCoroutine(WaitForStandUp());
                }
            }
        }

        /// <summary>
        /// Minigame points count as gems. Marking the current spline as starred also satisfies the
        /// category-1 check in GameModeAndSplineTo.
        /// </summary>
        public void MinigameAddScore(int points)
        {
            scoreController.GemCollected(points);
            lastStarCollectTime = Time.time;
            lastStarSpline = splineFollower.computer;
            GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.MinigameScore, points.ToString());

            if (uiGameplay)
            {
                uiGameplay.UpdateGemsText(scoreController.points);
            }
        }

        /// <summary>
        /// Works as a latch: the first call after the flag is cleared wins. A level outside 0–5
        /// leaves currentDifficultyLevel unchanged but still closes the latch. Without a score
        /// controller it returns before latching, so GetScoreController can retry on a later tick.
        /// </summary>
        public void SetDifficultyLevel(int level)
        {
            if (difficultySet)
            {
                return;
            }

            if (scoreController == null)
            {
                return;
            }

            if (level >= 0 && level <= 5)
            {
                currentDifficultyLevel = level;
            }
            
            difficultySet = true;
        }

        /// <summary>
        /// Clears the latch before setting, so this always applies a valid level.
        /// </summary>
        public void AdjustDifficultyLevel(int level)
        {
            difficultySet = false;
            SetDifficultyLevel(level);
        }

        /// <summary>
        /// Handles a SplineChange trigger. A trigger without a spline ends the run. Otherwise it
        /// logs the segment event, counts obstacles, applies the category-1 star check and places a
        /// cart for jump platforms. It then starts the seamless or jumping transition, which
        /// switches game to the new mode.
        /// </summary>
        public void GameModeAndSplineTo(SplineChange splineChange)
        {
            if(gameFinished)
            {
                return;
            }

            // A trigger without a target spline marks the end of the track. With maxGames 1 and
            // gameNumber 0, 0 + 1 ≥ 1 holds, so GameOverScreen(null) runs; the block below is
            // reached only when gameNumber + 1 < maxGames.
            if(!splineChange.splineComputer)
            {
                int gameNumber = this.gameNumber + 1;
                if (gameNumber >= maxGames)
                {
                    StartCoroutine(GameOverScreen(null));
                    return;
                }

                gameOver = true;
                disableUpdate = true;
                SetFollowSpeed(0);
                UIController.instance.CloseNotification();
                scoreController.StopTimer();
                totalElapsed += elapsedTime;
                gameFinished = true;
                string message = new StringBuilder().AppendFormat("Game finished at: {0}.", Time.time.ToString("0.00")).ToString();
                Logger.instance.Log(LogLevel.Info, message, "");
                StartCoroutine(SimpleFinish(LocalizationManager.instance.GetText("GAMEOVER_LOSE")));
                return;
            }

            if (splineChange.splineComputer)
            {
                if (splineChange.gamemode == Game.Squat)
                {
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.MainTrackSquatSegment, "");
                    }
                }
                else if (splineChange.gamemode == Game.Paddle)
                {
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.MainTrackBendSegment, "");
                    }
                }
                else if (splineChange.gamemode == Game.Walk)
                {
                    // Walk events are logged only when the trigger leads to a different spline;
                    // affectsDifficulty chooses between the two walk events.
                    if (splineChange.splineComputer != splineFollower.computer)
                    {
                        if (GameEventManager.instance != null)
                        {
                            if (splineChange.affectsDifficulty)
                            {
                                GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.MainTrackWalkSegment, "");
                            }
                            else
                            {
                                GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.MainTrackShortWalkSegment, "");
                            }
                        }
                    }
                }
                else if (splineChange.gamemode == Game.Climb)
                {
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.MainTrackClimbSegment, "");
                    }
                }
            }

            if (splineChange.splineComputer)
            {
                splineObstaclesPassed = 0;
                // For paddle segments, every sphere collider tagged "Rock" under the new spline,
                // including inactive ones, is counted. The count is the denominator of the
                // progress text, and the same colliders are handed to the Surfboard.
                if (splineChange.gamemode == Game.Paddle && surfModePaddle)
                {
                    SphereCollider[] sc = splineChange.splineComputer.transform.GetComponentsInChildren<SphereCollider>(true);
                    splineObstacleCount = 0;
                    List<Collider> obstacleColliders = new List<Collider>();
                    for (int i = 0; i < sc.Length; i++)
                    {
                        if (sc[i].transform.CompareTag("Rock"))
                        {
                            splineObstacleCount++;
                            obstacleColliders.Add(sc[i]);
                        }
                    }

                    // Send spline's obstacle colliders to Surfboard.
                    Surfboard paddleComponent = paddle.GetComponentInChildren<Surfboard>(true);
                    if (paddleComponent)
                    {
                        paddleComponent.SetColliders(obstacleColliders.ToArray());
                    }
                }

                // Mission game ending if ending spline is encountered before the mission is ready to be ended
                if (ProgramMethods.GetCategory(program) == 1 && lastStarSpline != splineFollower.computer)
                {
                    HitObstacle(null, true, true, true);
                }
            }

            // Boosts and falls are cleared on every spline change so neither carries over into the
            // next segment.
            activeSpeedBoost = null;

            falling = false;
            // When leaving squat mode through a jump platform, the CartPlacer found four levels
            // above the trigger is enabled and positioned at the start percentage of the
            // platform's "EndTrigger".
            if(game == Game.Squat)
            {
                if(splineChange.transform.parent != null && splineChange.transform.parent.GetComponent<JumpPlatformObstacle>())
                {
                    SplineChange end = splineChange.transform.parent.GetComponent<JumpPlatformObstacle>().transform.Find("EndTrigger")?.GetComponent<SplineChange>();
                    if (end)
                    {
                        Transform cartPlacer = splineChange.transform.parent.parent.parent.parent.FindChildByRecursive("CartPlacer");
                        if (cartPlacer)
                        {
                            cartPlacer.gameObject.SetActive(true);
                            SplinePositioner splineCartPlacer = cartPlacer.GetComponent<SplinePositioner>();
                            if (splineCartPlacer)
                            {
                                splineCartPlacer.enabled = true;
                                splineCartPlacer.SetPercent(end.startPercentage);
                            }
                        }
                    }
                }
			}
			
			if(announceRound)
			{
				uiGameplay.AnnounceRound(lastDistance / roundLength + 1);
				announceRound = false;
			}
			
			// Segment completion is reported only for difficulty-relevant triggers on current
			// splines longer than 50 units. game still holds the old mode here, because the
			// transition coroutine switches it later.
			if(splineChange.affectsDifficulty && splineFollower.computer.CalculateLength() > 50)
			{
				scoreController.OnSegmentComplete(game);
			}

            // Seamless changes switch once the follower reaches the end of the current spline and
            // leave the ambience alone. Other changes start the jump now and switch ambient audio
            // to the new mode.
            if (splineChange.seamlessChange)
            {
                StartCoroutine(SeamlessChangeToNextSpline(splineChange));
            }
            else
            {
                StartCoroutine(JumpToNextSpline(splineChange));

                AmbientAudioChange(splineChange.gamemode);
            }

            // Load random minigame after bridge
            if (MibevikData.Instance.exercises != null && splineChange.transform.parent.name.Contains("Bridge"))
            {
                MinigameLoader loader = FindObjectOfType<MinigameLoader>();
                if (loader != null && !loader.AllMinigamesPlayedTimes(1))
                {
                    loader.StartCoroutine(loader.LoadMinigameDelayed(1f));
                }
            }
        }

        /// <summary>
        /// These three audio wrappers do nothing when no AmbientAudio is assigned.
        /// </summary>
        public void AmbientAudioChange(Game gamemode)
        {
            if(ambientAudio == null)
            {
                return;
            }

            ambientAudio.AmbientAudioChange(gamemode);
        }

        public void MuteAmbientAudio()
        {
            if (ambientAudio == null)
            {
                return;
            }

            ambientAudio.MuteAmbientAudio();
        }

        public void PlayAmbientAudio()
        {
            if(ambientAudio == null)
            {
                return;
            }

            ambientAudio.PlayAmbientAudio();
        }

        /// <summary>
        /// Ends the run with a fade to the score screen. While games remain it restarts through
        /// ResetPlayer(true) instead. Scores are saved here only when there is no exercise list,
        /// and the results are published to MibevikData before onGameEnd is raised, so handlers see
        /// this run's values.
        /// </summary>
        public void TrackEnd()
        {
            Debug.Log("TrackEnd " + Time.time);

            if (!gameOver && gameNumber + 1 < maxGames)
            {
                ResetPlayer(true);
                return;
            }

            SetFollowSpeed(0);
            scoreController.StopTimer();
            disableUpdate = true;
            gameFinished = true;

            UIController.instance.achievementController.SetGameRunning(false);
            UIController.instance.StopNotifications();

            UIController.instance.GetMinigameCanvas().DisableCanvas();

            if (MibevikData.Instance.exercises == null)
            {
                scoreController.SaveScores("");
            }

            MibevikData.Instance.latestMeters = scoreController.metersTravelled;
            MibevikData.Instance.latestStars = scoreController.points;
            MibevikData.Instance.latestSeconds = scoreController.GetPlayTime();

            if (onGameEnd != null && onGameEnd.GetInvocationList().Length > 0) onGameEnd();
            MuteAmbientAudio();
            UIController.instance.FadeToScoreScreen();
        }

        /// <summary>
        /// Same ending as TrackEnd, with four differences: scores are always saved, a missing
        /// UIController is tolerated, it switches straight from gameplay UI to the score screen
        /// without a fade, and it skips disabling the minigame canvas and muting ambience.
        /// </summary>
        public void TrackEndInstant()
        {
            Debug.Log("TrackEnd " + Time.time);

            if (!gameOver && gameNumber + 1 < maxGames)
            {
                ResetPlayer(true);
                return;
            }

            SetFollowSpeed(0);
            scoreController.StopTimer();
            disableUpdate = true;
            gameFinished = true;

            if (UIController.instance)
            {
                UIController.instance.achievementController.SetGameRunning(false);
                UIController.instance.StopNotifications();
            }

            scoreController.SaveScores("");

            MibevikData.Instance.latestMeters = scoreController.metersTravelled;
            MibevikData.Instance.latestStars = scoreController.points;
            MibevikData.Instance.latestSeconds = scoreController.GetPlayTime();

            if (onGameEnd != null && onGameEnd.GetInvocationList().Length > 0)
                onGameEnd();

            if (UIController.instance)
            {
                UIController.instance.EnableUiGameplay(false);
                UIController.instance.EnableUiScoreScreen(true);
            }
        }

        public void GameStart()
        {
            if (onGameStart != null && onGameStart.GetInvocationList().Length > 0) onGameStart();
        }

        /// <summary>
        /// continueRun true keeps scores and UI and only advances gameNumber. continueRun false
        /// wipes session data, counters, UI, difficulty, bench state and cached results. Both paths
        /// re-enable used colliders, movables, portals and gem tracks, return the follower to the
        /// reset spline in the reset mode, and re-enable updates. showIdle chooses between the idle
        /// screen and its countdown.
        /// </summary>
        public void ResetPlayer(bool continueRun = false, bool showIdle = true)
        {
            Debug.Log("Resetting player at: " + Time.time);

            if (continueRun)
            {
                gameNumber++;
                Debug.Log("Run continues. gameNumber: " + gameNumber);
            }
            else
            {
                // Clear game session id on run reset
                Network.currentGameSessionId = "";

                // Posenet smoothing for all the players
                MibevikData.Instance.posenetSmoothFactor = 0;
                minigamesDone = 0;

                gameNumber = 0;
                scoreController.ClearData();
                saveController.ClearData();
                squatCount = 0;
                leanAmount = 0;
                paddleCount = 0;
                stepCount = 0;

                if (uiGameplay)
                {
                    uiGameplay.ClearActionText();
                    uiGameplay.warningCards.ResetWarnings();
                    uiGameplay.uiCoach.ResetExercisesShown();
                }                

                fails = 0;
                uiController.ClearData();

                timerStarted = false;
                gameOver = false;
                deltaTime = 0;
                lastDistance = 0;
                highestDifficultyReached = 0;
                round = 1;

                UIController.instance.GetComponent<Canvas>().enabled = true;
                UIController.instance.achievementController.SetGameRunning(false);
                UIController.instance.achievementController.ClearData();
                UIController.instance.EnableUiMinigameLoading(false);
                UIController.instance.EnableUiMinigameScore(false);

                uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale = Vector3.one;

                trackDifficulty?.ResetDifficulty();
                elapsedTime = 0f;
                lastStarCollectTime = 0;
                jumping = false;
                waitingForJump = false;

                UIController.instance.GetMinigameCanvas().CloseTutorial();
                UIController.instance.GetMinigameCanvas().DisableCanvas();

                if (sitting || atBench)
                {
                    animator.SetTrigger("Stand");
                }
                atBench = false;
                sitting = false;
                askQuestion = false;

                holdCart = false;
                cart.transform.localPosition = Vector3.zero;
                cart.transform.localRotation = Quaternion.identity;

                MibevikData.Instance.latestMeters = 0;
                MibevikData.Instance.latestStars = 0;
                MibevikData.Instance.latestSeconds = 0f;
                MibevikData.Instance.latestScore = -1;
                MibevikData.Instance.latestPlayerName = "";
                MibevikData.Instance.currentDifficultyLevel = 0;

                if (EnvironmentController.instance && !EnvironmentController.instance.isDay)
                {
                    EnvironmentController.instance.ToggleNight(1f);
                }

                // Re-enable main-world and child objects
                if (world)
                {
                    world.SetActive(true);
                }
            }

            // Re-enable all colliders and spline scripts
            foreach (GameObject go in GameObject.FindGameObjectsWithTag("ObstacleHead"))
            {
                // Obstacles, benches, warnings and path splits disable their colliders when used,
                // so they are re-enabled here. These loops assume each tagged object has a
                // Collider; only the Rock loop checks for null.
                go.GetComponent<Collider>().enabled = true;
            }

            foreach (GameObject go in GameObject.FindGameObjectsWithTag("Standing"))
            {
                go.GetComponent<Collider>().enabled = true;
            }

            foreach (GameObject go in GameObject.FindGameObjectsWithTag("Rock"))
            {
                Collider go2 = go.GetComponent<Collider>();
                if (go2 != null)
                {
                    go2.enabled = true;
                }
            }

            foreach (GameObject go in GameObject.FindGameObjectsWithTag("PathSplitArea"))
            {
                go.GetComponent<Collider>().enabled = true;
            }

            foreach (GameObject go in GameObject.FindGameObjectsWithTag("Bench"))
            {
                go.GetComponent<Collider>().enabled = true;
            }

            foreach (WarningArea warningArea in FindObjectsOfType<WarningArea>())
            {
                warningArea.GetComponent<Collider>().enabled = true;
            }

            foreach (MovableObject movable in FindObjectsOfType<MovableObject>())
            {
                movable.ResetMovable();
            }

            foreach(MinigamePortalPlacer portal in FindObjectsOfType<MinigamePortalPlacer>())
            {
                portal.ResetPlacer();
            }

            foreach (MinigameLoader portal in FindObjectsOfType<MinigameLoader>())
            {
                portal.ResetPortal();
            }

            // Star notification triggers are destroyed when entered; any still in the scene are
            // destroyed here as well.
            foreach(StarNotificationTrigger arrow in FindObjectsOfType<StarNotificationTrigger>())
            {
                Destroy(arrow.gameObject);
            }

            // Gem resets are started through ResetGemsNullCheck, which waits half a second first.
            foreach(GemTrackCreator creator in FindObjectsOfType<GemTrackCreator>())
            {
                StartCoroutine(ResetGemsNullCheck(creator));
            }

            // Re-enables the "CartPlacer" child of every sibling under the reset spline's parent,
            // because JumpToNextSpline hides the placer of each spline it lands on.
            if(resetSpline && resetSpline.transform.parent != null)
            {
                for(int i=0; i<resetSpline.transform.parent.childCount; i++)
                {
                    Transform cartPlacer = resetSpline.transform.parent.GetChild(i).Find("CartPlacer");
                    if(cartPlacer)
                    {
                        cartPlacer.gameObject.SetActive(true);
                    }
                }
            }
            
            hitObstacles?.Clear();
            lastSplineChange = null;

            if (uiGameplay)
            {
                uiGameplay.ResetGame();
            }

            if (onGameReset != null && onGameReset.GetInvocationList().Length > 0) onGameReset();

            invincible = false;
            gameFinished = false;
            SetFollowSpeed(0);

            if(!resetSpline)
            {
                Debug.LogError("PlayerController: No reset spline set");
            }
            else
            {
                // The follower restarts at percent 0, not at resetPercentage, and the speed retain
                // counter is cleared along with it.
                splineFollower.computer = resetSpline;
                splineFollower.SetPercent(0);
                game = resetGamemode;
                speedRetainCounter = 0;
                Vector2 splineOffset = GetOffsetForMode(resetGamemode);
                splineFollower.motion.offset = splineOffset;

                // Only Squat, Walk and Paddle set cart and paddle visibility here; any other reset
                // mode leaves them as they were.
                switch(resetGamemode)
                {
                    case Game.Squat:
                        cart.SetActive(true);
                        paddle.SetActive(false);
                        break;
                    case Game.Walk:
                        cart.SetActive(false);
                        paddle.SetActive(false);
                        break;
                    case Game.Paddle:
                        cart.SetActive(false);
                        paddle.SetActive(true);
                        break;
                }

                splineFollower.enabled = true;
            }

            if(splineChanges != null)
            {
                foreach(SplineChange change in splineChanges)
                {
                    change.gameObject.SetActive(true);
                }
            }

            SetAnimatorAndAvatarForGamemode(resetGamemode);

            cameraController.GetComponent<Camera>().enabled = true;
            
            disableUpdate = false;

            // Find timer and reset timer
            var timer = FindObjectOfType<IdleScreenController>();
            // showIdle sends the idle screen back to idle; otherwise its countdown object is
            // activated, which lets the next run start directly.
            if (showIdle)
            {
                if(timer)
                {
                    timer.ChangeToIdle();
                }
            }
            else
            {
                if(timer)
                {
                    timer.countdown.SetActive(true);
                }
            }

            
            UIController.instance.achievementController.SetGameRunning(true);

            MuteAmbientAudio();
            if (EnvironmentController.instance && !EnvironmentController.instance.isDay)
            {
                EnvironmentController.instance.StartTransitionToDay(1f);
            }
        }

        /// <summary>
        /// Waits half a second of real time, then restarts the creator's gems only if the creator
        /// still exists (Unity's overloaded null check covers destroyed objects).
        /// </summary>
        IEnumerator ResetGemsNullCheck(GemTrackCreator creator)
        {
            yield return new WaitForSecondsRealtime(0.5f);
            if(creator != null)
            {
                StartCoroutine(creator.ResetGemsDelayed());
            }
            
        }

        // Update is called once per frame
        void Update()
        {
            // Each frame handles the absence timer and the held cart. When debugText is assigned,
            // it shows the last known squat progress.
            if (debugText)
            {
                debugText.text = GestureManager.instance.GetLastKnownGestureProgress("squat").ToString();
            }

            if (!idleScreenController)
            {
                idleScreenController = FindObjectOfType<IdleScreenController>();
            }

            // While the idle screen disallows overlays, nothing below runs, including the absence
            // timer.
            if (idleScreenController && !idleScreenController.allowOverlays)
            {
                return;
            }

            if (!gameOver)
            {
                elapsedTime += Time.deltaTime * Time.timeScale;
            }

            if (program != Program.None && program != Program.Casual && !gameOver)
            {
                elapsedTime += Time.deltaTime * Time.timeScale;
                float playElapsed = elapsedTime + totalElapsed;
            }

            // Absence timer: unscaled seconds without a detected user build up while no score
            // screen is active. At timeTilReset (10 s by default), a session without an exercise
            // list is logged as unfinished and reset to idle. An exercise session instead unpauses
            // and loads build index 3 or 0, depending on loadProgramAtStartup. A detected user or
            // a visible score screen zeroes the timer.
            if (!GenericPoseManager.instance.UserDetected)
            {
                if (UIController.instance && (!UIController.instance.uiScoreScreen || !UIController.instance.uiScoreScreen.activeSelf))
                {
                    deltaTime += Time.unscaledDeltaTime;
                    if (deltaTime >= timeTilReset)
                    {
                        Time.timeScale = 1;

                        if(MibevikData.Instance.exercises == null)
                        {
                            // Coroutines are stopped first so a pending jump, finish or bench wait
                            // cannot act on the player after it has been reset.
                            StopAllCoroutines();
                            if (GameEventManager.instance != null)
                            {
                                GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.GameEndUserLeft, "");
                            }
                            scoreController.StopTimer();
                            scoreController.LogUnfinishedGame();
                            ResetPlayer(false, true);
                            deltaTime = 0;
                        }
                        else
                        {
                            SceneController.instance.paused = false;
                            
                            if (JSONHandler.instance.currentConfig.ProSettings.loadProgramAtStartup)
                            {
                                SceneManager.LoadSceneAsync(3);
                            }
                            else
                            {
                                SceneManager.LoadSceneAsync(0);

                            }

                            AudioController.instance.MuteMusic();
                            UIController.instance.GetComponent<Canvas>().enabled = true;
                            deltaTime = 0;
                        }
                    }
                }
                else
                {
                    deltaTime = 0;
                }
            }
            else
            {
                deltaTime = 0;
            }

            // The held cart keeps the world pose captured in JumpToNextSpline. Once the player is
            // more than 4 units from it in local terms, the cart is returned to its local origin
            // and hidden.
            if (holdCart)
            {
                cart.transform.position = cartHoldPosition;
                cart.transform.rotation = cartHoldRotation;

                if(cart.transform.localPosition.magnitude > 4f)
                {
                    holdCart = false;
                    cart.transform.localPosition = Vector3.zero;
                    cart.transform.localRotation = Quaternion.identity;
                    cart.SetActive(false);
                }
            }
        }

        


        /// <summary>
        /// Runs the per-tick movement logic. It first resolves any missing UI, score or particle
        /// references. Then, unless updates are disabled or the idle screen blocks overlays, it
        /// recovers the speed penalty, computes the difficulty modifier and boost bonus, updates
        /// meter distance, and runs the current mode's speed and avatar logic.
        /// </summary>
        void FixedUpdate()
        {
            GetUIController();
            GetScoreController();
            GetPlusMinusParticles();

            // These three flags are forced true on every tick, before the disableUpdate check.
            tutorialStarted = true;
            readyForCountdown = true;

            canStandQuestionAsked = true;

            if (disableUpdate)
            {
                return;
            }

            if (!idleScreenController)
            {
                idleScreenController = FindObjectOfType<IdleScreenController>();
            }

            if (idleScreenController && !idleScreenController.allowOverlays)
            {
                return;
            }


            // The speed penalty recovers by 0.5 per second of tick time, so it climbs from 0.5
            // after a hit back to 1 in about one second. Recovery pauses while a dialogue runs.
            if (!dialogueRunning && speedPenaltyMultiplier < 1)
            {
                speedPenaltyMultiplier += Time.deltaTime * 0.5f;
                if(speedPenaltyMultiplier > 1)
                {
                    speedPenaltyMultiplier = 1;
                }
            }

            // On infinite tracks the modifier is either the spline staircase from
            // GetDifficultyModifierFor or 0.8 × level − 2 (level 1 gives −1.2). Otherwise it is
            // Difficulty.speed × maxSpeed − maxSpeed / 2: speed 0.5 with maxSpeed 5 gives 0, and
            // speed 1 gives 2.5.
            float difficultyModifier = 0;
            if (MibevikData.Difficulty.infiniteTrack && trackDifficulty)
            {
                if (trackDifficulty.adjustDifficulty)
                {
                    difficultyModifier = GetDifficultyModifierFor(game);
                }
                else
                {
                    difficultyModifier = 0.8f * currentDifficultyLevel - 2f;
                }
            }
            else
            {
                difficultyModifier = MibevikData.Difficulty.speed * maxSpeed - (maxSpeed * 0.5f);
            }
            // Temporary boosts lose 1.5 per second after entry. A boost of 3 adds 3 on entry, 1.5
            // one second later, and is dropped after two seconds.
            float speedBoost;
            if (activeSpeedBoost)
            {
                if(activeSpeedBoost.permanent)
                {
                    difficultyModifier += activeSpeedBoost.speedBoost;
                }
                else
                {
                    speedBoost = activeSpeedBoost.speedBoost - (Time.time - speedBoostStart) * walkSpeedRetainTime;
                    if (speedBoost < 0)
                    {
                        activeSpeedBoost = null;
                        speedBoost = 0;
                    }
                    else
                    {
                        difficultyModifier += speedBoost;
                    }
                }
            }

            int distance;

            // Meter mode counts forward progress along world X from startX. The distance is
            // truncated to an int and only ever rises, so moving back never lowers
            // metersTravelled.
            if(trackMeters)
            {
                distance = (int)(transform.position.x - startX);
                if(distance > lastDistance)
                {
                    lastDistance = distance;
                    scoreController.metersTravelled = lastDistance;

                    if (uiGameplay)
                    {
                        uiGameplay.UpdateActionText(distance);
                    }
                }
            }

            switch (game)
            {
                #region POSE GESTURE MODES

                // Squat mode: slopes scale speed every tick, overspeed decays, and speed
                // accelerates toward (maxSpeed + modifier × 1.6) × penalty, with a minimum of 1.
                // After a wrong squat pass the cart brakes instead of accelerating.
                case Game.Squat:

                    if (dialogueRunning)
                    {
                        return;
                    }

                    if(maxSpeed <= 0)
                    {
                        return;
                    }
                    
                    // The slope factor compounds every tick inside the area. With the default
                    // 1.015 at the default 50 ticks per second, speed grows about 2.1× per second
                    // until the overspeed rule below takes effect.
                    if(slopeDown)
                    {
                        splineFollower.followSpeed *= slopeSpeed;
                        speedRetainCounter = 0;
                    }
                    else if(slopeUp)
                    {
                        splineFollower.followSpeed *= slopeSpeed;
                    }

                    // Above maxSpeed, speed is clamped when overspeed is not allowed. Otherwise it
                    // loses 1% per tick, so boosts fade gradually.
                    if (splineFollower.followSpeed > maxSpeed)
                    {
                        if(!allowOverspeed)
                        {
                            SetFollowSpeed(maxSpeed);
                        }
                        else
                        {
                            SetFollowSpeed(splineFollower.followSpeed * overspeedReduction);
                        }
                    }

                    if(!correctMoveNotifying)
                    {
                        // Example with maxSpeed 5, modifier −1.2 and no penalty: 5 − 1.92 = 3.08.
                        // Right after a hit, the 0.5 penalty gives 1.54. Speed rises by the target
                        // value per second, so going from 0 to 3.08 takes about one second.
                        float squatSpeed = (maxSpeed + (difficultyModifier * walkMinSpeed)) * speedPenaltyMultiplier;
                        if(squatSpeed < 1)
                        {
                            squatSpeed = 1;
                        }
                        if(splineFollower.followSpeed < squatSpeed)
                        {
                            SetFollowSpeed(Mathf.Min(splineFollower.followSpeed + (Time.fixedDeltaTime * squatSpeed), squatSpeed));
                        }
                    }
                    else
                    {
                        // Braking: above 0.5, speed loses the target value per second down to 0.5.
                        // Strictly between 0.4 and 0.5 it creeps down by 0.05 per second. At
                        // exactly 0.5, or at 0.4 and below, it loses 0.25 per second toward 0.
                        float squatSpeed = (maxSpeed + (difficultyModifier * walkMinSpeed)) * speedPenaltyMultiplier;
                        if (splineFollower.followSpeed > 0.5f)
                        {
                            SetFollowSpeed(Mathf.Max(splineFollower.followSpeed - squatSpeed * Time.fixedDeltaTime, 0.5f));
                        }
                        else if (splineFollower.followSpeed < 0.5f && splineFollower.followSpeed > 0.4f)
                        {
                            SetFollowSpeed(splineFollower.followSpeed - 0.05f * Time.deltaTime);
                        }
                        else
                        {
                            SetFollowSpeed(Mathf.Max(splineFollower.followSpeed - 0.25f * Time.fixedDeltaTime, 0));
                        }
                    }
                    
                    // A full stop past 5% of the spline is reported to the score controller with
                    // the position.
                    if (splineFollower.followSpeed == 0f && splineFollower.clampedPercent > 0.05)
                    {
                        scoreController.PlayerStoppedAt(splineFollower.clampedPercent);
                    }

                    // While a jump trigger waits for the jump gesture, speed is held at zero
                    // regardless of what was computed above.
                    if(waitingForJump)
                    {
                        SetFollowSpeed(0);
                    }

                    // A head bone more than 1.5 units from the cart marks the move as correct and
                    // ends braking. Wheel particles come back on when moving faster than 0.1.
                    if (Vector3.Distance(animator.GetBoneTransform(HumanBodyBones.Head).position, cart.transform.position) > 1.5f)
                    {
                        correctMove = true;
                        correctMoveNotifying = false;

                        // Wheel particles
                        if(splineFollower.followSpeed > 0.1f)
                        {
                            foreach (ParticleSystem wheel in cartParticles)
                            {
                                wheel.gameObject.SetActive(true);
                            }
                        }
                    }

                    if (boost)
                    {
                        boost = false;
                        Boost(boostAmount);
                    }

                    if(dampen)
                    {
                        dampen = false;
                        HitObstacle(null);
                    }
                    break;

                // Walk mode: TakeStep sets the speed. Here overspeed above maxSpeed decays by 2%
                // per tick, and speed drops to zero 1.5 s after the last accepted step.
                case Game.Walk:

                    if (!tutorialStarted)
                    {
                        if (GenericPoseManager.instance.UserDetected && GenericPoseManager.instance.UserCalibrated)
                        {
                            tutorialStarted = true;
                            readyForCountdown = true;
                        }
                    }

                    // autoWalk fakes a high step every tick. TakeStep's 0.15 s debounce accepts
                    // one about every 0.16 s at 50 ticks per second; that gap with height 5 is a
                    // run step, so speed goes to 6 plus the difficulty term.
                    if(autoWalk)
                    {
                        lastStepHeight = 5f;
                        TakeStep(false);
                    }

                    float leftStep = GestureManager.instance.GetGestureProgress("stepleft");
                    float rightStep = GestureManager.instance.GetGestureProgress("stepright");
                    // Keeps the peak foot-step progress since the last step for TakeStep's run
                    // check.
                    lastStepHeight = Mathf.Max(lastStepHeight, Mathf.Max(leftStep, rightStep));

                    if (splineFollower.followSpeed > 0 && !falling)
                    {
                        if (splineFollower.followSpeed > maxSpeed)
                        {
                            splineFollower.followSpeed *= 0.98f;
                        }
                        if (Time.time > lastStepTime + walkSpeedRetainTime)
                        {
                            splineFollower.followSpeed = 0f;
                        }
                    }

                    // A stopped player starts the next step from base values, and a stop past 5%
                    // of the spline is reported.
                    if (splineFollower.followSpeed == 0)
                    {
                        walkSpeed = 1;
                        lastStepHeight = 1f;

                        if (splineFollower.clampedPercent > 0.05)
                        {
                            scoreController.PlayerStoppedAt(splineFollower.clampedPercent);
                        }
                    }

                    if(waitingForJump)
                    {
                        SetFollowSpeed(0);
                    }

                    // At a bench where the player cannot stand, sitting starts automatically.
                    // Standing players sit through the squat gesture in OnGestureCompleted
                    // instead.
                    if(atBench && !canStand && !sitting)
                    {
                        SitDown();
                    }

                    // The avatar drops in local space, with velocity growing by gravity each tick.
                    // Once below the walk offset's y of −0.02, it is placed back on that offset,
                    // falling ends and speed restarts at 2.
                    if (falling)
                    {
                        avatar.transform.localPosition -= Vector3.up * fallingVelocity * Time.fixedDeltaTime;
                        fallingVelocity += gravity * Time.fixedDeltaTime;

                        if (avatar.transform.localPosition.y < GetAvatarOffsetForMode(Game.Walk).y)
                        {
                            avatar.transform.localPosition = GetAvatarOffsetForMode(Game.Walk);
                            falling = false;
                            SetFollowSpeed(2f);
                        }
                    }
                    break;

                // Paddle mode: the avatar and paddle follow the body sideways, falls hold the
                // player at spline height, and in surf mode speed accelerates toward the same
                // target as in Squat.
                case Game.Paddle:
                    if (dialogueRunning)
                    {
                        return;
                    }

                    if (!changingPath)
                    {
                        // At low bend difficulty, steering uses the wrists instead of a lean. Each
                        // wrist's horizontal offset from the spine base is clamped to one side
                        // within 0.8, and the two are summed. Example: left wrist at hip x − 0.5
                        // and right wrist at hip x gives a target of −0.5. The avatar eases toward
                        // it by fixedDeltaTime × 2 per tick, clamped to ±0.7.
                        if (MibevikData.Difficulty.bendDifficulty <= 0.1f)
                        {
                            Vector3 rightWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
                            Vector3 leftWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
                            Vector3 hipsPosition = GestureManager.instance.poseManager.Pose.joints[(int)Joints.SpineBase].position.ToVector3();
                            float rightWristOffset = Mathf.Clamp(leftWrist.x - hipsPosition.x, -0.8f, 0);
                            float leftWristOffset = Mathf.Clamp(rightWrist.x - hipsPosition.x, 0, 0.8f);
                            float avatarOffsetX = avatar.transform.localPosition.x;
                            avatarOffsetX = Mathf.Lerp(avatarOffsetX, leftWristOffset + rightWristOffset, Time.fixedDeltaTime * 2);
                            float paddleMaxX = 0.7f;
                            avatarOffsetX = Mathf.Clamp(avatarOffsetX, -paddleMaxX, paddleMaxX);
                            avatar.transform.localPosition = new Vector3(avatarOffsetX, avatar.transform.localPosition.y, avatar.transform.localPosition.z);
                            paddle.transform.localPosition = new Vector3(avatarOffsetX, paddle.transform.localPosition.y, paddle.transform.localPosition.z);
                        }
                        else
                        {
                            // Otherwise the lean gesture progress is the target offset, with the
                            // same easing and ±0.7 clamp. OnObstaclePassed later treats an offset
                            // beyond 0.6 as a perfect pass.
                            float avatarOffsetX = avatar.transform.localPosition.x;
                            float bendAmount = GestureManager.instance.GetGestureProgress("leanright");
                            avatarOffsetX = Mathf.Lerp(avatarOffsetX, bendAmount, Time.fixedDeltaTime * 2);
                            float paddleMaxX = 0.7f;
                            avatarOffsetX = Mathf.Clamp(avatarOffsetX, -paddleMaxX, paddleMaxX);
                            avatar.transform.localPosition = new Vector3(avatarOffsetX, avatar.transform.localPosition.y, avatar.transform.localPosition.z);
                            paddle.transform.localPosition = new Vector3(avatarOffsetX, paddle.transform.localPosition.y, paddle.transform.localPosition.z);
                        }
                    }
                    // During a fall the follower stops applying Y, and speed is fixed to the fall
                    // area's value. Height drops with growing velocity until it reaches the
                    // spline's height at the current percent, where velocity resets and y snaps to
                    // the spline.
                    if (falling)
                    {
                        splineFollower.motion.applyPositionY = false;
                        splineFollower.followSpeed = fallingFollowSpeed;

                        Vector3 position = transform.position;
                        Vector3 targetPosition = splineFollower.computer.EvaluatePosition(splineFollower.clampedPercent);

                        if (position.y > targetPosition.y)
                        {
                            fallingVelocity += gravity * Time.fixedDeltaTime;
                            position.y -= fallingVelocity * Time.fixedDeltaTime;
                        }

                        if (position.y < targetPosition.y)
                        {
                            fallingVelocity = 0;
                            position.y = targetPosition.y;
                        }

                        transform.position = position;
                    }
                    else
                    {
                        splineFollower.motion.applyPositionY = true;
                    }

                    if(surfModePaddle)
                    {
                        float speed = (maxSpeed + (difficultyModifier * walkMinSpeed)) * speedPenaltyMultiplier;
                        if (speed < 1)
                        {
                            speed = 1;
                        }
                        if(splineFollower.followSpeed < speed)
                        {
                            SetFollowSpeed(Mathf.Min(splineFollower.followSpeed + (Time.fixedDeltaTime * speed), speed));
                        }
                    }

                    // When stopped with a user present and no blocking overlay, tick time
                    // accumulates. At timeTilReset, ClearDataAndReset clears the session data and
                    // reloads the configured level.
                    if(splineFollower.followSpeed == 0)
                    {
                        if (splineFollower.clampedPercent > 0.05)
                        {
                            scoreController.PlayerStoppedAt(splineFollower.clampedPercent);
                        }

                        if(!UIController.instance.IsOverlayBlockingMovement() && GenericPoseManager.instance.UserDetected)
                        {
                            deltaTime += Time.deltaTime;
                            if (deltaTime >= timeTilReset)
                            {
                                ClearDataAndReset();
                            }

                        }
                    }
                    else
                    {
                        deltaTime = 0;
                    }

                    if (boost)
                    {
                        boost = false;
                        Boost(boostAmount);
                    }

                    if (dampen)
                    {
                        dampen = false;
                        HitObstacle(null);
                    }
                    break;

                // Speed is capped at maxSpeed and then loses one unit per second of tick time.
                // SetFollowSpeed keeps it from going below minSpeed.
                case Game.HandPedal:
                    // Speed changes for handpedaling are made in OnGestureCompleted
                    if(splineFollower.followSpeed > maxSpeed)
                    {
                        SetFollowSpeed(maxSpeed);
                    }

                    SetFollowSpeed(splineFollower.followSpeed - Time.deltaTime);
                    break;

                // Speed eases toward (maxSpeed + modifier) × penalty from either side at that
                // target per second. Unlike Squat, there is no 1.6 factor and no minimum of 1.
                case Game.Flight:
                    {
                        float flightSpeed = (maxSpeed + (difficultyModifier)) * speedPenaltyMultiplier;
                        if (splineFollower.followSpeed < flightSpeed)
                        {
                            SetFollowSpeed(Mathf.Min(splineFollower.followSpeed + (Time.fixedDeltaTime * flightSpeed), flightSpeed));
                        }
                        else if (splineFollower.followSpeed > flightSpeed)
                        {
                            SetFollowSpeed(Mathf.Max(splineFollower.followSpeed - (Time.fixedDeltaTime * flightSpeed), flightSpeed));
                        }
                    }

                    // The sink rate grows by 0.4 per second up to 0.4; FlapWings sets it back to 0
                    // after each flap.
                    if (flightFallSpeed < 0.4f)
                    {
                        flightFallSpeed = Mathf.Min(flightFallSpeed + Time.deltaTime * 0.4f, 0.4f);
                    }

                    // Steering uses each forearm's angle from straight down: left minus right,
                    // scaled by 0.015, is the target x. A horizontal left forearm (90°) and a
                    // hanging right one (0°) give 1.35. The avatar eases toward that target at
                    // deltaTime × 0.5 per tick.
                    GenericPoseData pose = GenericPoseManager.instance.Pose;
                    Vector2 flightLeftWrist = (Vector2)pose.joints[(int)Joints.LeftHand].position.ToVector2();
                    Vector2 flightRightWrist = (Vector2)pose.joints[(int)Joints.RightHand].position.ToVector2();
                    Vector2 leftElbow = (Vector2)pose.joints[(int)Joints.LeftElbow].position.ToVector2();
                    Vector2 rightElbow = (Vector2)pose.joints[(int)Joints.RightElbow].position.ToVector2();
                    Vector2 leftArm = flightLeftWrist - leftElbow;
                    Vector2 rightArm = flightRightWrist - rightElbow;
                    float leftAngle = Vector2.Angle(leftArm, Vector2.down);
                    float rightAngle = Vector2.Angle(rightArm, Vector2.down);
                    float targetTurnSpeed = leftAngle - rightAngle;

                    float turnX = avatar.transform.localPosition.x;
                    float turnY = avatar.transform.localPosition.y;
                    Vector3 avatarPosition = avatar.transform.localPosition;
                    avatarPosition.x = Mathf.Lerp(turnX, targetTurnSpeed * 0.015f, Time.deltaTime * 0.5f);

                    // Without a flap the avatar sinks. Dropping below −1.5 starts an automatic
                    // flap and counts as a hit.
                    if (!flapping)
                    {
                        avatarPosition.y = turnY - flightFallSpeed * Time.deltaTime;
                    }

                    avatar.transform.localPosition = avatarPosition;

                    if(avatar.transform.localPosition.y < -1.5f)
                    {
                        StartCoroutine(FlapWings());
                        HitObstacle(null);
                    }



                    break;

                // The follower is held still; a requested climb starts ClimbUp unless one is
                // already running.
                case Game.Climb:
                    SetFollowSpeed(0);
                    if (climbRequested && !climbing)
                    {
                        climbRequested = false;
                        StartCoroutine(ClimbUp());
                    }
                    break;

                #endregion

                #region CONTROLLER BUTTON MODES

                // The follower is held still and StepUpStairs coroutines move the player, one
                // buffered step at a time. With autoWalk, steps are taken continuously with height
                // 5, which StepUpStairs treats as running.
                case Game.Stairs:
                    SetFollowSpeed(0);
                    leftStep = GestureManager.instance.GetGestureProgress("stepleft");
                    rightStep = GestureManager.instance.GetGestureProgress("stepright");
                    currentStepHeight = Mathf.Max(lastStepHeight, Mathf.Max(leftStep, rightStep));
                    if (stepsBuffered > 0 || autoWalk)
                    {
                        if (!climbing)
                        {
                            if(autoWalk)
                            {
                                lastStepHeight = 5f;
                            }

                            stepsBuffered--;
                            StartCoroutine(StepUpStairs());
                        }
                    }

                    // Unless a new step pushes the timer forward, the stair and run animations are
                    // switched off once it expires.
                    stairAnimationResetTimer -= Time.deltaTime;
                    if(stairAnimationResetTimer < 0)
                    {
                        animator.SetBool("Stairs", false);
                        animator.SetBool("Run", false);
                    }
                    break;

                #endregion

                // No per-tick movement; steps arrive through OnGestureCompleted and TakeStep while
                // rockLiftCanMove allows them.
                case Game.RockLift:
                    break;
            }
        }

        /// <summary>
        /// Handles the Escape key and then shifts the lagging colliders, after all Update calls of
        /// the frame.
        /// </summary>
        void LateUpdate()
        {
            // Escape outside the idle screen acts like the absence timeout, but only in sessions
            // without an exercise list: coroutines stop, the game is logged as unfinished and the
            // player is reset to idle.
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                if (!uiController.uiIdleScreen.activeSelf)
                {
                    Time.timeScale = 1;
                    if (MibevikData.Instance.exercises == null)
                    {
                        StopAllCoroutines();
                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.GameEndUserLeft, "");
                        }
                        scoreController.StopTimer();
                        scoreController.LogUnfinishedGame();
                        ResetPlayer(false, true);
                        deltaTime = 0;
                    }
                }
            }

            // Each "Collider" child is first returned to its parent's origin and then moved
            // colliderLag behind along the player's forward. Resetting first keeps the offset from
            // piling up across frames; with 0.4 it sits 0.4 units behind.
            Collider[] colliders = GetComponentsInChildren<Collider>();
            foreach (Collider collider in colliders)
            {
                if (collider.transform.name == "Collider")
                {
                    collider.transform.localPosition = Vector3.zero;
                    Vector3 colliderLagOffset = -transform.forward * colliderLag;
                    collider.transform.position += colliderLagOffset;
                }
            }
        }

        /// <summary>
        /// Returns 0 in exercise sessions. Dynamic: grows 0.35 per six splines passed, so 14 gives
        /// 0.35 × 12 = 4.2; after a hit removes six (8 gives 2.1), the value is eased halfway to
        /// the 4.2 peak, giving 3.15; a new peak announces the next round. Otherwise: 0.2 per four
        /// splines, so 9 gives 1.6.
        /// </summary>
        private float GetDifficultyModifierFor(Game gamemode)
        {
            if(MibevikData.Instance.exercises != null)
            {
                return 0;
            }

            float difficulty = 0f;

            if (dynamicDifficulty)
            {
                int splinesPassed = trackDifficulty.splinesPassed % 6;
                difficulty = (0.35f * trackDifficulty.splinesPassed) - (splinesPassed * 0.35f);
                if (difficulty < highestDifficultyReached)
                {
                    difficulty = Mathf.Lerp(difficulty, highestDifficultyReached, 0.5f);
                }

                if (difficulty > highestDifficultyReached)
                {
                    uiGameplay.AnnounceRound(++round);
                    highestDifficultyReached = difficulty;
                }
            }
            else
            {
                int splinesPassed = trackDifficulty.splinesPassed % 4;
                difficulty = (0.2f * trackDifficulty.splinesPassed) - (splinesPassed * 0.2f);
            }

            return difficulty;
        }

        /// <summary>
        /// Unregisters so GestureManager stops calling back into a destroyed controller.
        /// </summary>
        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveListener(this);
            }
        }

        /// <summary>
        /// The resetting flag stops repeated calls from starting several scene loads. Score, save
        /// and UI data are cleared before the configured level scene loads.
        /// </summary>
        private void ClearDataAndReset()
        {
            if(resetting)
            {
                return;
            }
            resetting = true;
            scoreController.ClearData();
            saveController.ClearData();
            uiController.ClearData();
            uiController.RefreshUi();
            timerStarted = false;
            SceneController.instance.LoadScene(SceneController.instance.GetSceneByID(JSONHandler.instance.currentConfig.GameSettings.level), 0);
        }

        public void CampaignComplete(string questName)
        {
            if(uiGameplay)
            {
                uiGameplay.UpdateGemsText(scoreController.points);
            }
        }

        public double GetSplinePercent()
        {
            return splineFollower.clampedPercent;
        }

        public Vector2 GetSplineOffset()
        {
            return splineFollower.motion.offset;
        }

        public void FadeToNextScene()
        {
            if (SceneController.instance && !SceneController.instance.loadingScene)
            {
                SceneController.instance.LoadScene(SceneController.Scenes.Score, 0f);
            }
        }

        /// <summary>
        /// Allows 60 seconds per game: 60 for the first game, 120 for the second.
        /// </summary>
        public float GetParTime()
        {
            return 60f * (gameNumber + 1);
        }

        /// <summary>
        /// Trigger dispatch. The tag checks are independent, so several branches may run for one
        /// collider. The return statements in the MovableObject and PathSplitArea branches end the
        /// whole method.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            // Star notification trigger: it is disabled, an arm instruction is shown for 4 s, and
            // the trigger is destroyed. In the vertical layout, handIndex ≥ 0 asks for any arm and
            // a negative index asks to lower the arms. Otherwise 0–3 choose the side and movement,
            // and any other value asks to lower the arms.
            if(other.GetComponent<StarNotificationTrigger>())
            {
                other.enabled = false;

                if(uiController)
                {
                    if(uiController.GetComponentInChildren<UIQuestionFlexible>(true).vertical)
                    {
                        if (other.GetComponent<StarNotificationTrigger>().handIndex >= 0)
                        {
                            uiController.NotifyInstantly(LocalizationManager.instance.GetText("I_RAISE_ANY_ARM"), false, LocalizationManager.instance.GetLocalizedClip("Stars_Any"), null, null, 4f);
                        }
                        else
                        {
                            uiController.NotifyInstantly(LocalizationManager.instance.GetText("I_LOWER_ARMS"), false, LocalizationManager.instance.GetLocalizedClip("Stars_Done"), null, null, 4f);
                        }
                    }
                    else
                    {
                        switch (other.GetComponent<StarNotificationTrigger>().handIndex)
                        {
                            case 0:
                                uiController.NotifyInstantly(LocalizationManager.instance.GetText("I_RAISE_LEFT_ARM"), false, LocalizationManager.instance.GetLocalizedClip("Stars_Left"), null, null, 4f);
                                break;
                            case 1:
                                uiController.NotifyInstantly(LocalizationManager.instance.GetText("I_RAISE_RIGHT_ARM"), false, LocalizationManager.instance.GetLocalizedClip("Stars_Right"), null, null, 4f);
                                break;

                            case 2:
                                uiController.NotifyInstantly(LocalizationManager.instance.GetText("I_EXTEND_ARM_LEFT"), false, LocalizationManager.instance.GetLocalizedClip("Stars_River_Left"), null, null, 4f);
                                break;
                            case 3:
                                uiController.NotifyInstantly(LocalizationManager.instance.GetText("I_EXTEND_ARM_RIGHT"), false, LocalizationManager.instance.GetLocalizedClip("Stars_River_Right"), null, null, 4f);
                                break;

                            default:
                                uiController.NotifyInstantly(LocalizationManager.instance.GetText("I_LOWER_ARMS"), false, LocalizationManager.instance.GetLocalizedClip("Stars_Done"), null, null, 4f);
                                break;
                        }
                    }
                }

                Destroy(other.gameObject);
            }

            // The bench collider is disabled so it fires once per run; ResetPlayer re-enables it.
            // When the player can stand, or the bench asks a question, the player stops. A
            // question bench whose next minigame name contains "StayStill" loads that minigame
            // now. Otherwise the avatar turns to sit, with a sit prompt for standing players.
            if(other.CompareTag("Bench"))
            {
                other.enabled = false;

                Bench bench = other.transform.parent.GetComponent<Bench>();

                askQuestion = bench.askQuestion;

                if(canStand || askQuestion)
                {
                    splineFollower.followSpeed = 0;

                    MinigameLoader fm = FindObjectOfType<MinigameLoader>();
                    if (askQuestion && fm.GetNextMinigame().Contains("StayStill"))
                    {
                        fm?.LoadMinigame();
                    }
                    else
                    {
                        if (uiController && canStand)
                        {
                            uiController.Notify(LocalizationManager.instance.GetText("I_SIT"), 4f, false, LocalizationManager.instance.GetLocalizedClip("SitDown"), null);
                        }
                        
                        atBench = true;
                        avatar.GetComponent<GenericAvatar>().enabled = false;
                        animator.SetTrigger("Turn");
                    }
                }
            }

            // Entering a slope sets its direction and per-tick speed factor, defaulting to 1.015
            // downhill and 0.99 uphill without a SlopeArea. OnTriggerExit clears the flag but
            // leaves slopeSpeed as it was.
            if(other.CompareTag("SlopeDown"))
            {
                slopeDown = true;
                slopeUp = false;

                SlopeArea slope = other.gameObject.GetComponent<SlopeArea>();
                if(slope)
                {
                    slopeSpeed = slope.slopeSpeedAdjust;
                }
                else
                {
                    slopeSpeed = 1.015f;
                }
            }

            if (other.CompareTag("SlopeUp"))
            {
                slopeUp = true;
                slopeDown = false;

                SlopeArea slope = other.gameObject.GetComponent<SlopeArea>();
                if (slope)
                {
                    slopeSpeed = slope.slopeSpeedAdjust;
                }
                else
                {
                    slopeSpeed = 0.99f;
                }
            }

            // The fall flag drives both the Walk and Paddle fall code. fallingFollowSpeed, read
            // only by the Paddle fall, comes from the FallArea, or 1 without one.
            if (other.CompareTag("Fall"))
            {
                falling = true;

                FallArea fall = other.GetComponent<FallArea>();
                if(fall)
                {
                    fallingFollowSpeed = fall.followSpeed;
                }
                else
                {
                    fallingFollowSpeed = 1;
                }
            }

            // The trigger object is deactivated at once so it cannot fire again until a reset.
            // Difficulty advances for affectsDifficulty triggers, except seamless changes under
            // dynamic difficulty; then the mode and spline switch.
            if (other.CompareTag("SplineChange"))
            {
                SplineChange splineChange = other.gameObject.GetComponent<SplineChange>();
                other.gameObject.SetActive(false);
                
                if (splineChange)
                {
                    if (splineChange != lastSplineChange)
                    {
                        if(splineChange.splineComputer != null)
                        {
                            if(splineChange.affectsDifficulty && (!dynamicDifficulty || !splineChange.seamlessChange))
                            {
                                trackDifficulty?.SplineChanged(splineChange);
                            }
                            trackDifficulty.CustomDifficultyForSpline(splineChange.splineComputer.gameObject, Game.Walk);
                        }
                        GameModeAndSplineTo(splineChange);
                        lastSplineChange = splineChange;
                    }
                }
                else
                {
                    Debug.LogError("No SplineChange object found");
                }
            }

            // Head hits count only when useHeadColliderInSquat is set. The head collider is
            // disabled and the object two levels up is hit. The third child of the head's parent
            // is also disabled when it is tagged "ObstaclePass".
            if (other.CompareTag("ObstacleHead"))
            {
                if (useHeadColliderInSquat)
                {
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerHitSquatObstacle, "");
                    }

                    other.enabled = false;
                    HitObstacle(other.transform.parent.parent.gameObject);
                    Transform passCollide = other.transform.parent.GetChild(2);
                    if (passCollide && passCollide.CompareTag("ObstaclePass"))
                    {
                        passCollide.GetComponent<Collider>().enabled = false;
                    }
                }
            }

            // In RockLift, touching a movable that has not been thrown stops the player and blocks
            // steps until OnMovableDrop. A thrown one returns early, which skips the remaining tag
            // checks.
            if(other.CompareTag("MovableObject"))
            {
                if(game == Game.RockLift)
                {
                    if(other.transform.GetComponentInParent<MovableObject>().IsThrown())
                    {
                        return;
                    }

                    rockLiftCanMove = false;
                    SetFollowSpeed(0f);
                }
            }

            // Entering a different boost area restarts boost timing and shows the boost lines;
            // re-entering the active area changes nothing.
            if(other.CompareTag("SpeedBoostArea"))
            {
                SpeedBoostArea speedboost = other.GetComponent<SpeedBoostArea>();
                if (speedboost != null && speedboost != activeSpeedBoost)
                {
                    activeSpeedBoost = speedboost;
                    speedBoostStart = Time.time;

                    uiGameplay.EnableUIElement(uiGameplay.boostLines.gameObject, true);
                    uiGameplay.EnableUIElement(uiGameplay.boostSuperLines.gameObject, true);
                }
            }

            // On entering a path split, the area is recorded and the paddle exercise hint is
            // shown; the branch choice happens in OnTriggerExit.
            if (other.CompareTag("PathSplitArea"))
            {
                PathSplitArea pathSplit = other.GetComponent<PathSplitArea>();
                if (!pathSplit || pathSplit.paths == null || pathSplit.paths.Length == 0)
                {
                    Debug.LogError("PathSplit error: no paths found");
                    return;
                }
                
                if(activePathSplit != pathSplit)
                {
                    activePathSplit = pathSplit;
                    uiGameplay.ShowExerciseForGamemode(Game.Paddle);
                }
            }
        }

        /// <summary>
        /// Clears slope and fall flags on leaving their areas, and resolves an active path split.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("SlopeDown"))
            {
                slopeDown = false;
            }

            if (other.CompareTag("SlopeUp"))
            {
                slopeUp = false;
            }

            if (other.CompareTag("Fall"))
            {
                falling = false;
            }

            if (other.CompareTag("PathSplitArea"))
            {
                PathSplitArea pathSplit = other.GetComponent<PathSplitArea>();
                if (!pathSplit || pathSplit.paths == null || pathSplit.paths.Length == 0)
                {
                    Debug.LogError("PathSplit error: no paths found");
                    return;
                }

                // Scores are updated first, then the lean picks the branch. With three paths, lean
                // below −0.3 takes the first and above 0.3 the third; anything in between stays on
                // the current spline. With two paths nothing switches here. Afterwards the split
                // object is destroyed, the mode's exercise hint returns and the TrackGenerator
                // stops waiting.
                if (activePathSplit == pathSplit)
                {
                    // Update scores before changing direction
                    scoreController.OnPathSplit(game);

                    float lean = GestureManager.instance.GetGestureProgress("leanright");
                    Collider col = pathSplit.GetComponent<Collider>();

                    if (pathSplit.paths.Length == 3)
                    {
                        if (lean < -0.3f)
                        {
                            StartCoroutine(PathChange(pathSplit.paths[0]));
                        }
                        else if (lean > 0.3f)
                        {
                            StartCoroutine(PathChange(pathSplit.paths[2]));
                        }
                    }
                    else if (pathSplit.paths.Length != 2)
                    {
                        Debug.LogError("PathSplit error: incorrect number of paths: " + pathSplit.paths.Length.ToString());
                    }

                    activePathSplit = null;
                    Destroy(col.gameObject);
                    uiGameplay.ShowExerciseForGamemode(game);

                    FindObjectOfType<TrackGenerator>().waitingForSplit = false;
                }
            }
        }

        /// <summary>
        /// Contacts are ignored while jumping between splines. A Rock in Squat mode gives a little
        /// hop on a correct move and a hit otherwise. In Paddle it logs, hits and pushes the avatar
        /// aside; other modes hit without the fall animation. The rock's collider is then disabled,
        /// so each rock registers once.
        /// </summary>
        void OnCollisionEnter(Collision other)
        {
            if(jumping)
            {
                return;
            }

            if (other.gameObject.tag == "Obstacle")
            {
                if (isDodging())
                {
                    hasDodgedObstacle = true;
                }
            }
            else if (other.gameObject.tag == "Warning")
            {
                other.collider.enabled = false;
            }
            else if(other.gameObject.tag == "Rock")
            {
                switch(game)
                {
                    case Game.Squat:
                        if (correctMove)
                        {
                            StartCoroutine(Jump());
                        }
                        else
                        {
                            HitObstacle(other.transform.parent.gameObject);
                        }
                        break;
                    case Game.Paddle:
                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerHitRiverObstacle, "");
                        }

                        HitObstacle(other.transform.parent.gameObject);
                        StartCoroutine(RockCollision(other.gameObject));
                        break;
                    default:
                        HitObstacle(other.transform.parent.gameObject, true, true, false);
                        break;
                }

                other.collider.enabled = false;
            }
        }

        /// <summary>
        /// The dodge check repeats while contact lasts, so squatting during the contact still marks
        /// a dodge.
        /// </summary>
        void OnCollisionStay(Collision other)
        {
            if(other.gameObject.tag == "Obstacle")
            {
                if(isDodging())
                {
                    hasDodgedObstacle = true;
                }
            }
        }

        void OnCollisionExit(Collision other)
        {
            
        }

        public void EnableSplineFollower()
        {
            splineFollower.enabled = true;
            splineFollower.SetPercent(0);
        }

        /// <summary>
        /// Handles one step from a gesture or autoWalk. After the gates it counts the step,
        /// debounces at 0.15 s, and sets follow speed directly, without the minSpeed floor. Walking
        /// gives 4.5, or 6 if a run step came within 1.5 s; running gives 6. Half the difficulty
        /// modifier is added, and forced walking sets 3.
        /// </summary>
        public void TakeStep(bool usingHands)
        {
            if (!idleScreenController)
            {
                idleScreenController = FindObjectOfType<IdleScreenController>();
            }

            if (idleScreenController && !idleScreenController.allowOverlays)
            {
                return;
            }

            if (dialogueRunning)
            {
                return;
            }

            if (disableUpdate)
            {
                return;
            }

            if(falling || waitingForJump)
            {
                return;
            }

            bool overlayNotBlockingMovement = UIController.instance == null || !UIController.instance.IsOverlayBlockingMovement();
            if (atBench || !overlayNotBlockingMovement)
            {
                return;
            }

            // The step is counted and displayed before the debounce, so steps closer than 0.15 s
            // are counted without changing speed.
            stepCount++;
            scoreController.stepCount = stepCount;

            if (uiWalkGame)
            {
                uiWalkGame.UpdateStepText(stepCount);
            }

            if (uiGameplay && !trackMeters)
            {
                uiGameplay.UpdateActionText(stepCount);
            }

            float timeSinceLastStep = Time.time - lastStepTime;
            if (timeSinceLastStep < 0.15f)
            {
                return;
            }

            // Hand steps act as a step 0.7 s after the previous one with height 10. Since 0.7
            // exceeds both 0.45 and 0.675, they always take the walk branch.
            if(usingHands)
            {
                timeSinceLastStep = 0.7f;
                lastStepHeight = 10f;
            }

            // With full-body tracking, a step counts as walking if it comes more than 0.45 ×
            // timeModifier seconds after the last step or its height stayed under 2.75. That gap
            // is 0.45 s with a Kinect sensor and 0.675 s otherwise; anything else is a run step.
            // Upper-body tracking uses only the 0.45 s gap.
            float timeModifier = MibevikData.Instance.kinectSensor ? 1f : walkSpeedRetainTime;

            bool walk = true;
            if(upperBodyTracking)
            {
                walk = timeSinceLastStep > 0.45f;
            }
            else
            {
                walk = timeSinceLastStep > (0.45f * timeModifier) || lastStepHeight < 2.75f;
            }
            if (walk)
            {
                if (Time.time - lastRunStepTime < walkSpeedRetainTime)
                {
                    walkSpeed = 6;
                }
                else
                {
                    walkSpeed = 4.5f;
                }
            }
            else
            {
                walkSpeed = 6f;
                lastRunStepTime = Time.time;
            }

            // Example: a walk step with no recent run at level 1, without auto adjustment, gives
            // 4.5 − 0.6 = 3.9. Without a TrackDifficulty the modifier stays 1, adding 0.5.
            float difficultyModifier = 1;
            if (trackDifficulty)
            {
                if (trackDifficulty.adjustDifficulty)
                {
                    difficultyModifier = GetDifficultyModifierFor(game);
                }
                else
                {
                    difficultyModifier = 0.8f * currentDifficultyLevel - 2f;
                }
            }

            walkSpeed += difficultyModifier * 0.5f;

            if (MibevikData.Instance.forceWalk || !MibevikData.Difficulty.canRun)
            {
                walkSpeed = 3;
            }

            splineFollower.followSpeed = walkSpeed;
            lastStepTime = Time.time;

            // stepParticle must carry a ParticleEmitter component; each accepted step triggers it.
            if(stepParticle)
            {
                stepParticle.GetComponent<ParticleEmitter>().EmitParticlesForSeconds(7, 1f);
            }
        }

        /// <summary>
        /// Picks one clip at random from stepAudio and plays it at the player's position; it is
        /// silent while updates are disabled.
        /// </summary>
        public void PlayStepSound()
        {
            if (disableUpdate)
            {
                return;
            }

            if(stepAudio != null && stepAudio.Length > 0)
            {
                AudioController.PlayClipAt(stepAudio[UnityEngine.Random.Range(0, stepAudio.Length)], transform.position, 0.35f, 1.1f);
            }
        }

        /// <summary>
        /// The Stand trigger is reset first so a pending stand does not override the sit. Question
        /// benches load a minigame after 2 s; other benches go on to WaitForStandUp.
        /// </summary>
        public void SitDown()
        {
            sitting = true;
            animator.ResetTrigger("Stand");
            animator.SetTrigger("Sit");

            if (askQuestion)
            {
                MinigameLoader fm = FindObjectOfType<MinigameLoader>();
                if (fm != null)
                {
                    fm.StartCoroutine(fm.LoadMinigameDelayed(2f));
                }
            }
            else
            {
                StartCoroutine(WaitForStandUp());
            }
        }

        #region GAMEPLAY FUNCTIONS

        /// <summary>
        /// Adds boostAmount × 10 to speed (0.4 gives +4), capped at maxSpeed only when overspeed is
        /// disallowed. It also clears invincibility, resets the speed retain counter and replays
        /// the cart squat animation.
        /// </summary>
        public void Boost(float boostAmount)
        {
            invincible = false;

            if (gameObject.GetComponentInChildren<CartController>())
            {
                gameObject.GetComponentInChildren<CartController>().gameObject.GetComponent<Animator>().CrossFade("CartOnSquat", 0, 0);
            }

            speedRetainCounter = 0;

            SetFollowSpeed(splineFollower.followSpeed + (boostAmount * 10f));
            if (splineFollower.followSpeed > maxSpeed && !allowOverspeed)
            {
                SetFollowSpeed(maxSpeed);
            }

            if (uiGameplay)
            {
                uiGameplay.EnableUIElement(uiGameplay.squatImage.gameObject, false);
                if (game == Game.Squat)
                {
                    uiGameplay.EnableUIElement(uiGameplay.boostLines.gameObject, true);
                }
            }
        }

        /// <summary>
        /// Clears invincibility and keeps speed high for the given duration through SuperBoostFor.
        /// </summary>
        public void SuperBoost(float duration)
        {
            invincible = false;
            StartCoroutine(SuperBoostFor(duration));
        }

        /// <summary>
        /// Clears the pending-dodge flag, scores the dodge and shows a random dodge message.
        /// </summary>
        public void DodgeObstacle(GameObject obstacle)
        {
            hasDodgedObstacle = false;
            scoreController.ObstacleDodged(obstacle);
            UIController.instance.Notify(LocalizationManager.instance.GetRandomText("DODGE"), false, null);
        }

        /// <summary>
        /// Applies a hit unless the player is invincible or the game is finished. A null obstacle
        /// skips the obstacle effects, hit particles and fall animation. The three flags only
        /// switch off the notification, the sound and the fall animation.
        /// </summary>
        public void HitObstacle(GameObject obstacle, bool showNotification = true, bool playSound = true, bool playAnimation = true)
        {
            if(!invincible && !gameFinished)
            {
                hasDodgedObstacle = false;

                if (obstacle != null)
                {
                    if (hitObstacles == null)
                    {
                        hitObstacles = new List<GameObject>();
                    }

                    if (!hitObstacles.Contains(obstacle))
                    {
                        hitObstacles.Add(obstacle);
                    }

                    ObstacleEffect effect = obstacle.GetComponent<ObstacleEffect>();
                    if (effect)
                    {
                        effect.FlashColor(Color.red);
                        effect.HitParticles();
                    }
                }
                
                // Flashing red effect on player hit for gamemodes that don't use hitParticles
                if (playerGraphics)
                {
                    playerGraphics.FlashColor();
                }

                scoreController.ObstacleHit();
                scoreController.ObstacleHitInMode(game);
                // Invincibility starts at once, so a second contact within invincibleTime is
                // ignored entirely.
                StartCoroutine(BeInvincibleForAWhile());

                if(obsbtacleHitSFX)
                {
                    if(playSound)
                    {
                        AudioController.PlayClipAt(obsbtacleHitSFX, transform.position);
                    }
                }

                if (obstacleHitParticlePrefab && obstacle != null)
                {
                    GameObject opp = Instantiate(obstacleHitParticlePrefab, transform.position + Vector3.up * 1.2f - transform.forward * 0.9f, Quaternion.identity);
                    opp.transform.SetParent(transform);
                    Destroy(opp, 4f);
                }

                if (uiGameplay)
                {
                    uiGameplay.EnableUIElement(uiGameplay.HitFlash.gameObject, true);
                    if(failsEndGame)
                    {
                        uiGameplay.warningCards.LoseLife();
                    }
                }
            
                if (hitAnimationEnabled && playAnimation && obstacle != null && !jumping)
                {
                    StartCoroutine(FallDown());
                }

                if (cameraAnimator)
                {
                    if (game == Game.Squat)
                    {
                        cameraAnimator.HeadCollision();
                    }
                    else
                    {
                        cameraAnimator.SideCollision();
                    }
                }

                // Points lose pointLostOnHit, floored at 0.
                scoreController.points -= scoreController.pointLostOnHit;
                if (scoreController.points < 0)
                {
                    scoreController.points = 0;
                }

                if (uiGameplay)
                {
                    uiGameplay.UpdateGemsText(scoreController.points);
                }

                // The penalty halves the target speed for about a second, and current speed drops
                // by 3 × boostAmount (1.2 by default), floored by minSpeed.
                speedPenaltyMultiplier = 0.5f;
                SetFollowSpeed(splineFollower.followSpeed - boostAmount * 3f);

                // Under dynamic difficulty each hit removes six passed splines, which is one step
                // of the 0.35 staircase in GetDifficultyModifierFor.
                if(trackDifficulty.adjustDifficulty && dynamicDifficulty)
                {
                    trackDifficulty.splinesPassed -= 6;
                }

                if (failsEndGame)
                {
                    if(!gameFinished && !gameOver)
                    {
                        string name = "Null";
                        if (obstacle)
                        {
                            name = obstacle.name;
                        }

                        fails++;
                        // With maxFails 3 the third fail is fatal: death particles play, updates
                        // and timers stop, and SimpleFinish shows the loss and ends the track
                        // about three seconds later.
                        if (fails >= maxFails)
                        {
                            if (playerDeadParticlePrefab)
                            {
                                GameObject pdf = Instantiate(playerDeadParticlePrefab, transform.position + Vector3.up * 1.2f - transform.forward * 1.2f, Quaternion.identity);
                                pdf.transform.SetParent(transform);
                                Destroy(pdf, 4f);
                            }

                            gameOver = true;
                            disableUpdate = true;
                            SetFollowSpeed(0);
                            UIController.instance.CloseNotification();
                            scoreController.StopTimer();

                            if (program != Program.None && program != Program.Casual)
                            {
                                totalElapsed += elapsedTime;
                            }

                            gameFinished = true;

                            string message = new StringBuilder().AppendFormat("Player death at: {0}. Program: {1}. Exercise: {2}. Track segment: {3}. Obstacle: {4}",
                                Time.time.ToString("0.00"), program, game, splineFollower.computer.name, name).ToString();
                            Logger.instance.Log(LogLevel.Info, message, "");
                            StartCoroutine(SimpleFinish(LocalizationManager.instance.GetText("GAMEOVER_LOSE")));
                            if (GameEventManager.instance != null)
                            {
                                GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.GameEndComplete, "");
                            }
                        }
                        else
                        {
                            string message = new StringBuilder().AppendFormat("Player hit obstacle at: {0}. Program: {1}. Exercise: {2}. Track segment: {3}. Obstacle: {4}",
                                Time.time.ToString("0.00"), program, game, splineFollower.computer.name, name).ToString();
                            Logger.instance.Log(LogLevel.Info, message, "");

                            // Non-fatal hits pass callbacks that show and hide the warning icon
                            // with the message. Category-1 programs queue the star message for 3
                            // s; other programs show a random fail message right away for 1.2 s.
                            Action onWarningCardShow = uiGameplay.warningCards.ShowWarningIcon;
                            Action onWarningCardHide = uiGameplay.warningCards.HideWarningIcon;

                            if (ProgramMethods.GetCategory(program) == 1)
                            {
                                if (showNotification)
                                    UIController.instance.Notify(LocalizationManager.instance.GetText("F_STARS"), 3, false, null, onWarningCardShow, onWarningCardHide);
                            }
                            else
                            {
                                if (showNotification)
                                    UIController.instance.NotifyInstantly(LocalizationManager.instance.GetRandomText("FAIL"), false, null, onWarningCardShow, onWarningCardHide, 1.2f);
                            }
                        }
                    }
                }
                else
                {
                    // Without failsEndGame a hit costs points and speed but only notifies.
                    if(showNotification)
                        UIController.instance.Notify(LocalizationManager.instance.GetRandomText("FAIL"), 2, false, null);
                }
            }
        }

        /// <summary>
        /// The only speed setter that enforces minSpeed; with minSpeed 0, a request of −1.2 becomes
        /// 0.
        /// </summary>
        public void SetFollowSpeed(float speed)
        {
            splineFollower.followSpeed = speed;
            if (splineFollower.followSpeed < minSpeed)
            {
                splineFollower.followSpeed = minSpeed;
            }
        }

        /// <summary>
        /// Moves onto another branch without a visible jump. The follower switches to the target
        /// spline at the projected percent minus 0.01, while the avatar's and camera's world poses
        /// are restored. Both then ease to the mode offsets over 0.6 s. The lerp factor grows with
        /// time and is applied to the current value, so they converge faster near the end, and a
        /// final snap follows.
        /// </summary>
        IEnumerator PathChange(SplineComputer targetPath)
        {
            if(changingPath)
            {
                yield break;
            }

            changingPath = true;
            Vector3 startLocalPos = avatar.transform.position;
            Quaternion startLocalRot = avatar.transform.rotation;
            Vector3 avatarTargetLocal = GetAvatarOffsetForMode(game);
            Quaternion avatarTargetRot = Quaternion.Euler(GetRotationOffsetForMode(game));
            double nextPercent = targetPath.Project(transform.position, 3, 0, 1);
            // Requires a child named "CameraAnchorNew"; the camera anchor eases toward the same
            // target as the avatar.
            Transform cameraTransform = transform.Find("CameraAnchorNew");
            Vector3 startCamPos = cameraTransform.position;

            splineFollower.computer = targetPath;
            splineFollower.SetPercent(nextPercent - 0.01);
            avatar.transform.position = startLocalPos;
            avatar.transform.rotation = startLocalRot;

            cameraTransform.position = startCamPos;
            
            const float changeDuration = 0.6f;
            float timer = 0;
            var wait = new WaitForEndOfFrame();
            while (timer < changeDuration)
            {
                avatar.transform.localPosition = Vector3.Lerp(avatar.transform.localPosition, avatarTargetLocal, timer / changeDuration);

                if(game == Game.Paddle)
                {
                    paddle.transform.localPosition = new Vector3(avatar.transform.localPosition.x, paddle.transform.localPosition.y, avatar.transform.localPosition.z);
                }
                else if(game == Game.Squat)
                {
                    cart.transform.localPosition = new Vector3(avatar.transform.localPosition.x, cart.transform.localPosition.y, avatar.transform.localPosition.z);
                }
                avatar.transform.localRotation = Quaternion.Lerp(avatar.transform.localRotation, avatarTargetRot, timer / changeDuration);

                cameraTransform.localPosition = Vector3.Lerp(cameraTransform.localPosition, avatarTargetLocal, timer / changeDuration);
                cameraTransform.localRotation = avatar.transform.localRotation;
                timer += Time.deltaTime;
                yield return wait;
            }
            avatar.transform.localPosition = avatarTargetLocal;
            avatar.transform.localRotation = avatarTargetRot;
            changingPath = false;
        }

        /// <summary>
        /// Uses scaled time, so the window stretches when Time.timeScale is reduced.
        /// </summary>
        IEnumerator BeInvincibleForAWhile()
        {
            invincible = true;
            yield return new WaitForSeconds(invincibleTime);
            invincible = false;
        }

        /// <summary>
        /// Plays the fall animation over pose tracking. Tracking is disabled and reset, the
        /// animator is forced on, tracking is restored after 0.8 s, and the animator returns to its
        /// earlier state after another 0.3 s. It stops early, with the animator off, when the game
        /// finishes, and leaves the avatar to JumpToNextSpline when a jump starts.
        /// </summary>
        public IEnumerator FallDown()
        {
            if(usingGenericAvatar)
            {
                avatar.GetComponent<GenericAvatar>().enabled = false;
                avatar.GetComponent<GenericAvatar>().ResetPose();
            }
            else
            {
                avatar.GetComponent<AvatarSelector>().enabled = false;
                avatar.GetComponent<PoseNetAvatar>().enabled = false;
                GetComponentInChildren<PoseNetAvatar>().ResetPose();
            }

            bool animatorEnabled = animator.enabled;
            animator.enabled = true;
            animator.SetTrigger("Fall");
            yield return new WaitForSeconds(0.4f);

            if (gameFinished)
            {
                animator.enabled = false;
                yield break;
            }

            yield return new WaitForSeconds(0.4f);

            if (jumping)
            {
                yield break;
            }

            if (usingGenericAvatar)
            {
                avatar.GetComponent<GenericAvatar>().enabled = true;
            }
            else
            {
                avatar.GetComponent<AvatarSelector>().enabled = true;
            }

            yield return new WaitForSeconds(0.3f);

            if (jumping)
            {
                yield break;
            }
            animator.enabled = animatorEnabled;
        }

        /// <summary>
        /// Squat progress must be strictly above dodgeDifficulty (0.7 by default); without a
        /// GestureManager progress is 0 and nothing counts as dodging.
        /// </summary>
        bool isDodging()
        {
            float squat = 0f;

            if (GestureManager.instance)
            {
                squat = GestureManager.instance.GetGestureProgress("squat");
            }

            float minSquat = dodgeDifficulty;
            if (squat > minSquat)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Category-1 programs ignore passes. In Paddle mode the pass grants an invincibility
        /// window even before the duplicate check.
        /// </summary>
        public void OnObstaclePassed(GameObject obstacle)
        {
            if(ProgramMethods.GetCategory(program) == 1)
            {
                return;
            }

            if(game == Game.Paddle)
            {
                StartCoroutine(BeInvincibleForAWhile());
            }

            if (game == Game.Paddle && surfModePaddle)
            {
                if (GameEventManager.instance != null)
                {
                    GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerPassedRiverObstacle, "");
                }
            }
            else if(game == Game.Squat)
            {
                if (GameEventManager.instance != null)
                {
                    GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerPassedSquatObstacle, "");
                }
            }

            if (hitObstacles == null)
            {
                hitObstacles = new List<GameObject>();
            }

            // An object already in the list, whether it was hit or passed, is not credited again
            // on this spline.
            if (!hitObstacles.Contains(obstacle))
            {
                hitObstacles.Add(obstacle);

                uiGameplay.EnableUIElement(uiGameplay.boostLines.gameObject, true);

                ObstacleEffect effect = obstacle.GetComponent<ObstacleEffect>();
                
                // Keep looking for ObstacleEffect in parent objects if the current one doesn't have it.
                if(!effect)
                {
                    effect = obstacle.GetComponentInParent<ObstacleEffect>();
                }

                if (obstaclePassParticlePrefab != null)
                {
                    GameObject opp = Instantiate(obstaclePassParticlePrefab, transform);
                    opp.transform.position = transform.position + Vector3.up * 1.2f - transform.forward * 0.9f;
                    Destroy(opp, 5f);
                }
                
                // Progress increase after surf mode
                if (game == Game.Paddle && surfModePaddle)
                {
                    splineObstaclesPassed++;

                    if (!trackMeters)
                    {
                        uiGameplay.UpdateActionText(splineObstaclesPassed, splineObstacleCount);
                    }

                    // An avatar offset beyond 0.6, against the 0.7 clamp, counts as a perfect
                    // pass. The absolute offset is recorded as the "Bend" result.
                    if (Mathf.Abs(avatar.transform.localPosition.x) > 0.6f)
                    {

                        if (Time.time > positiveMessageTime + positiveMessageCooldown)
                        {
                            UIController.instance.Notify(LocalizationManager.instance.GetRandomText("PERFECT"), 0.7f, false, null, null, null, true);
                            positiveMessageTime = Time.time;
                        }

                        if (effect)
                        {
                            effect.SuccessfulPass(playerGraphics.outlineEffect);
                        }
                        scoreController.ObstaclePassed(true);
                    }
                    else
                    {
                        if(effect)
                        {
                            effect.SuccessfulPass(playerGraphics.outlineEffect);
                        }
                        scoreController.ObstaclePassed(false);
                    }
                    uiGameplay.uiCoach.CoachCheer();
                    scoreController.ObstaclePassedInMode(game);
                    MibevikData.Instance.AddResult("Bend", Mathf.Abs(avatar.transform.localPosition.x));

                    if (uiGameplay)
                    {
                        uiGameplay.UpdateGemsText(scoreController.points);
                    }
                }
                else if (game == Game.Walk)
                {
                    // Walk passes always score as normal and add a "Jump" result of 0.
                    splineObstaclesPassed++;

                    if (!trackMeters)
                    {
                        uiGameplay.UpdateActionText(splineObstaclesPassed, splineObstacleCount);
                    }
                    if (effect)
                    {
                        effect.SuccessfulPass(playerGraphics.outlineEffect);
                    }
                    scoreController.ObstaclePassed(false);
                    uiGameplay.uiCoach.CoachCheer();
                    scoreController.ObstaclePassedInMode(game);
                    MibevikData.Instance.AddResult("Jump", 0);
                    if (uiGameplay)
                    {
                        uiGameplay.UpdateGemsText(scoreController.points);
                    }
                }
                else
                {
                    // Only a pass with correctMove scores. Knee angle is the angle between the
                    // thigh and shin vectors, averaged over both legs. An average strictly between
                    // 85° and 115° is perfect: 92° and 104° give 98°. The average is recorded as
                    // the "Squat" result.
                    if (correctMove)
                    {
                        correctMove = false;

                        Vector3 upper = animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg).position - animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg).position;
                        Vector3 lower = animator.GetBoneTransform(HumanBodyBones.LeftFoot).position - animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg).position;
                        float leftAngle = Vector3.Angle(upper, lower);

                        Vector3 upperR = animator.GetBoneTransform(HumanBodyBones.RightLowerLeg).position - animator.GetBoneTransform(HumanBodyBones.RightUpperLeg).position;
                        Vector3 lowerR = animator.GetBoneTransform(HumanBodyBones.RightFoot).position - animator.GetBoneTransform(HumanBodyBones.RightLowerLeg).position;
                        float rightAngle = Vector3.Angle(upperR, lowerR);

                        float avgAngle = (leftAngle + rightAngle) * 0.5f;

                        if (System.Math.Abs(avgAngle - 100f) < 15f)
                        {
                            if (Time.time > positiveMessageTime + positiveMessageCooldown)
                            {
                                UIController.instance.Notify(LocalizationManager.instance.GetRandomText("PERFECT"), 0.7f, false, null, null, null, true);
                                positiveMessageTime = Time.time;
                            }

                            if (effect)
                            {
                                effect.SuccessfulPass(playerGraphics.outlineEffect);
                            }
                            scoreController.ObstaclePassed(true);
                        }
                        else
                        {
                            if (effect)
                            {
                                effect.SuccessfulPass(playerGraphics.outlineEffect);
                            }
                            scoreController.ObstaclePassed(false);
                        }
                        uiGameplay.uiCoach.CoachCheer();
                        scoreController.ObstaclePassedInMode(game);
                        MibevikData.Instance.AddResult("Squat", avgAngle);

                        if (uiGameplay)
                        {
                            uiGameplay.UpdateGemsText(scoreController.points);
                        }

                        if(game == Game.Squat)
                        {
                            splineObstaclesPassed++;

                            if (!trackMeters)
                            {
                                uiGameplay.UpdateActionText(splineObstaclesPassed, splineObstacleCount);
                            }
                        }
                    }
                    else if(game == Game.Squat)
                    {
                        // A squat pass without correctMove scores nothing. It starts the braking
                        // in FixedUpdate, shows the stopped message and turns off wheel particles.
                        correctMoveNotifying = true;
                        UIController.instance.Notify(LocalizationManager.instance.GetText("F_STOPPED"), 3, false, null, null, null, false);
                        Debug.Log("Incorrectly passed squat obstacle at: " + Time.time);

                        foreach (ParticleSystem wheel in cartParticles)
                        {
                            wheel.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records when and on which spline the star was taken, which the category-1 check in
        /// GameModeAndSplineTo needs, and refreshes both the gameplay and the walk-game counters.
        /// </summary>
        public void OnGemCollect(int gemValue = 1)
        {
            if (GameEventManager.instance != null)
            {
                GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerTakeStar, "");
            }

            scoreController.GemCollected(gemValue);
            lastStarCollectTime = Time.time;
            lastStarSpline = splineFollower.computer;

            if (uiGameplay)
            {
                uiGameplay.UpdateGemsText(scoreController.points);
            }

            if (uiWalkGame)
            {
                uiWalkGame.UpdateBenchText(scoreController.points);
            }
        }

        public void OnGemMissed()
        {
            if (GameEventManager.instance != null)
            {
                GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerMissStar, "");
            }

            scoreController.GemMissed();
        }

        /// <summary>
        /// The bomb shows its own notification, so the hit is applied without notification or
        /// sound; with a null obstacle no fall animation plays.
        /// </summary>
        public void OnHarmfulPickupCollect()
        {
            if (GameEventManager.instance != null)
            {
                GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerHitBombObstacle, "");
            }
            Action onWarningCardShow = uiGameplay.warningCards.ShowWarningIcon;
            Action onWarningCardHide = uiGameplay.warningCards.HideWarningIcon;
            UIController.instance.Notify(LocalizationManager.instance.GetText("F_HARM_BOMB"), 1.2f, false, null, onWarningCardShow, onWarningCardHide);
            HitObstacle(null, false, false);
        }

        public void OnHarmfulPickupPassed()
        {
            if (GameEventManager.instance != null)
            {
                GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerPassedBombObstacle, "");
            }
        }

        /// <summary>
        /// A held cart stays active, so Update can keep it in place behind the player.
        /// </summary>
        private void DisableAvatarObjects()
        {
            if (!holdCart)
            {
                cart.SetActive(false);
            }
            paddle.SetActive(false);
        }

        public void OnMovablePickup()
        {
            Debug.Log("Movable pick up");
            this.rockLiftCanMove = false;
        }

        /// <summary>
        /// Flight and any other unlisted mode log an error and return before the held-cart check.
        /// </summary>
        private void EnableAvatarObjectsForMode(Game gamemode)
        {
            switch (gamemode)
            {
                case Game.Squat:
                    cart.SetActive(true);
                    paddle.SetActive(false);
                    break;
                case Game.Walk:
                case Game.RockLift:
                case Game.Climb:
                case Game.Stairs:
                    cart.SetActive(false);
                    paddle.SetActive(false);
                    break;
                case Game.Paddle:
                    cart.SetActive(false);
                    paddle.SetActive(true);
                    break;
                case Game.HandPedal:
                    cart.SetActive(false);
                    paddle.SetActive(false);
                    break;
                default:
                    Debug.LogError("Unknown gamemode: " + gamemode);
                    return;
            }
            if(holdCart)
            {
                cart.SetActive(true);
            }
        }

        public void OnMovableDrop()
        {
            Debug.Log("Movable drop");
            this.rockLiftCanMove = true;
        }

        /// <summary>
        /// Waits one second, shows the game-over message, waits two more seconds, then ends the
        /// track.
        /// </summary>
        IEnumerator SimpleFinish(string message)
        {
            if(game == Game.Squat)
            {
                foreach (ParticleSystem wheel in cartParticles)
                {
                    wheel.gameObject.SetActive(false);
                }
            }

            MuteAmbientAudio();

            yield return new WaitForSeconds(1f);

            UIController.instance.CloseNotification();
            disableUpdate = true;
            UIController.instance.GameOver(message);
            
            yield return new WaitForSeconds(2f);

            TrackEnd();
        }

        /// <summary>
        /// Fades out, then places the player stopped on finishSpline at percent 0 in Walk mode.
        /// Animator and avatar are configured as for Squat, the objects as for Walk, and then
        /// GameOverScreen runs.
        /// </summary>
        IEnumerator FadeToFinish(string message)
        {
            yield return new WaitForSeconds(1);
            UIController.instance.CloseNotification();
            uiController.TransitionFade();
            yield return new WaitForSecondsRealtime(UIController.instance.screenTransitionDuration);

            playerGraphics.StopEffects();
            splineFollower.computer = finishSpline;
            splineFollower.SetPercent(0);

            var newMode = Game.Walk;
            Vector2 splineOffset = new Vector2(0, 0.05f);
            Vector3 rotationOffset = GetRotationOffsetForMode(newMode);
            splineFollower.motion.offset = splineOffset;
            splineFollower.motion.rotationOffset = rotationOffset;

            SetFollowSpeed(0);

            avatar.transform.localPosition = GetAvatarOffsetForMode(newMode);

            game = newMode;
            SetAnimatorAndAvatarForGamemode(Game.Squat);
            EnableAvatarObjectsForMode(newMode);
            disableUpdate = true;
            StartCoroutine(GameOverScreen(message));
        }


        public bool IsDialogueRunning()
        {
            return false;
        }

        /// <summary>
        /// Climb pulls the avatar back 0.08, Stairs moves it forward 0.2 and down 0.02, and every
        /// other mode lowers it 0.02. The Walk value's y is also the landing height for walk falls.
        /// </summary>
        private Vector3 GetAvatarOffsetForMode(Game gamemode)
        {
            Vector3 offset = Vector3.zero;
            switch (gamemode)
            {
                case Game.Climb:
                    offset = new Vector3(0, 0f, -0.08f);
                    break;
                case Game.Stairs:
                    offset = new Vector3(0, -0.02f, 0.2f);
                    break;
                case Game.Squat:
                case Game.Walk:
                case Game.Paddle:
                default:
                    offset = new Vector3(0, -0.02f, 0);
                    break;
            }
            return offset;
        }

        /// <summary>
        /// Only Climb rotates the follower's output, by 90° about X; every other mode gets no
        /// rotation.
        /// </summary>
        private Vector3 GetRotationOffsetForMode(Game gamemode)
        {
            Vector3 offset = Vector3.zero;
            switch (gamemode)
            {
                case Game.Climb:
                    offset = new Vector3(90, 0, 0);
                    break;
            }
            return offset;
        }

        /// <summary>
        /// Moves to the trigger's spline with a jump: an optional wait for the jump gesture, then
        /// cart handling and the par-time reward. An arc animates in world space while the follower
        /// is off. Finally the follower attaches to the new spline with carried-over speed, and the
        /// mode's avatar, UI and tutorial are set up.
        /// </summary>
        IEnumerator JumpToNextSpline(SplineChange splineChange)
        {
            waitingForJump = false;
            // The jump threshold is 1 with a Kinect sensor and 0.8 otherwise. The player keeps
            // moving until farther than stopAfterDistance from the trigger; then waitingForJump
            // holds speed at zero, canHurt adds a silent hit, and forceJump jumps anyway. A
            // trigger whose spline disappears aborts the coroutine.
            if (splineChange.waitForJump)
            {
                uiGameplay.ShowExerciseForGamemode(Game.Jump);

                float jumpThreshold = MibevikData.Instance.kinectSensor ? 1f : 0.8f;
                while (GestureManager.instance.GetGestureProgress("jump") < 1f * jumpThreshold)
                {
                    if(!splineChange.splineComputer)
                    {
                        waitingForJump = false;
                        yield break;
                    }
                    if (!waitingForJump)
                    {
                        float distance = Vector3.Distance(transform.position, splineChange.transform.position);
                        if (distance > splineChange.stopAfterDistance)
                        {
                            waitingForJump = true;
                            if (splineChange.canHurt)
                            {
                                HitObstacle(null, false, false, false);
                            }

                            if (splineChange.forceJump)
                            {
                                break;
                            }

                            foreach (ParticleSystem wheel in cartParticles)
                            {
                                wheel.gameObject.SetActive(false);
                            }
                        }
                    }
                    yield return new WaitForEndOfFrame();
                }
                waitingForJump = false;
            }

            // Disable wheel particles and stop hit animation
            if(game == Game.Squat)
            {
                // When leaving Squat mode, the cart keeps its world pose, held in place by Update,
                // while the player jumps away. When entering Squat from another mode, the cart is
                // reset and hidden until EnableAvatarObjectsForMode shows it.
                holdCart = true;
                cartHoldPosition = cart.transform.position;
                cartHoldRotation = cart.transform.rotation;

                foreach (ParticleSystem wheel in cartParticles)
                {
                    wheel.gameObject.SetActive(false);
                }
            }
            else if(splineChange.gamemode == Game.Squat)
            {
                holdCart = false;
                cart.transform.localPosition = Vector3.zero;
                cart.transform.localRotation = Quaternion.identity;
                cart.SetActive(false);
            }

            // Segment speed bonus
            if(game == Game.Walk || game == Game.Stairs)
            {
                // A Walk or Stairs segment finished within parTime seconds of segmentStartTime
                // earns the speed reward. The TrackSegment is looked up on the spline, then on its
                // parent.
                TrackSegment oldSegment = GetSplineComputer().GetComponent<TrackSegment>();
                if(oldSegment == null)
                {
                    oldSegment = GetSplineComputer().transform.parent?.GetComponent<TrackSegment>();
                }
                if(oldSegment)
                {
                    float par = oldSegment.parTime;

                    if (Time.time < segmentStartTime + par)
                    {
                        var achievements = UIController.instance.GetComponent<AchievementController>();
                        achievements.uiRewardNotification.text = LocalizationManager.instance.GetText("UI_SPEED_REWARD");
                        achievements.uiQuestRewardText.text = "10";
                        achievements.uiQuestReward.SetActive(true);
                        scoreController.TimeUnderPar();
                        if (uiGameplay)
                        {
                            uiGameplay.UpdateGemsText(scoreController.points);
                        }
                    }
                }
            }
            jumping = true;
            // The landing percent is at least 0.015, so the player lands just past the start of
            // the new spline.
            float percentage = Mathf.Max(Mathf.Max(splineChange.startPercentage, 0.015f));
            var oldGamemode = game;
            // game switches before the arc; oldGamemode decides the jump style and how speed
            // carries over.
            game = splineChange.gamemode;
            Vector3 to = Vector3.zero;
            Vector3 from = transform.position;
            Quaternion fromRotation = transform.rotation;

            Vector2 offset = GetOffsetForMode(game);
            Vector3 avatarOffset = GetAvatarOffsetForMode(game);
            Vector3 rotationOffset = GetRotationOffsetForMode(game);

            SplineResult targetLocation;
            // Landing pose: the spline position at the landing percent, raised by the mode's
            // offset y and shifted by the mode's avatar offset, rotated with the avatar's current
            // rotation. The landing rotation includes the mode's rotation offset.
            targetLocation = splineChange.splineComputer.Evaluate(percentage);
            to = targetLocation.position;
            to.y += offset.y;
            to += avatar.transform.rotation * avatarOffset;
            Quaternion toRotation = targetLocation.rotation;
            toRotation *= Quaternion.Euler(rotationOffset);

            float oldFollowSpeed = splineFollower.followSpeed;
            float jumpDifficulty = 0;

            // The arc is animated only when an animator is assigned; otherwise the follower
            // attaches to the new spline at once.
            if (animator)
            {
                if (usingGenericAvatar)
                {
                    avatar.GetComponent<GenericAvatar>().trackFeet = false;
                    avatar.GetComponent<GenericAvatar>().enabled = false;
                    avatar.GetComponent<GenericAvatar>().ResetPose();
                }
                else
                {
                    avatar.GetComponent<AvatarSelector>().enabled = false;
                    avatar.GetComponent<PoseNetAvatar>().enabled = false;
                    GetComponentInChildren<PoseNetAvatar>().ResetPose();
                }

                animator.enabled = true;
                SetFollowSpeed(0);
                
                // With updates and the follower disabled, this coroutine has sole control of the
                // transform during the arc. The jumping flag set above also makes OnCollisionEnter
                // ignore contacts and makes FallDown stop early.
                disableUpdate = true;
                var wait = new WaitForEndOfFrame();
                splineFollower.enabled = false;
                DisableAvatarObjects();

                animator.ResetTrigger("Fall");
                animator.ResetTrigger("Jump");
                animator.ResetTrigger("JumpFromWall");
                if (oldGamemode == Game.Climb)
                {
                    animator.SetTrigger("JumpFromWall");
                }
                else
                {
                    animator.SetTrigger("Jump");
                }


                animator.SetBool("Climbing", false);
                animator.SetBool("Stairs", false);
                animator.speed = 1;

                transform.position = from;

                jumpDifficulty = 0;

                // A normal arc lasts 0.83 s and reaches 1.5 (walkSpeedRetainTime) at its midpoint
                // through a sine curve. A jump onto a climb wall lasts 0.6 s and peaks at 0.2.
                // Progress advances by deltaTime / duration each frame.
                float duration = 0.83f;
                float jumpHeight = walkSpeedRetainTime;
                if (splineChange.gamemode == Game.Climb)
                {
                    animator.SetBool("Climbing", true);
                    duration = 0.6f;
                    jumpHeight = 0.2f;
                }

                float avatarStartX = avatar.transform.localPosition.x;
                while (jumpDifficulty < 1f)
                {
                    // Jumping off a climb wall takes 1.133 s, in phases of progress. From 0 to 0.1
                    // the player rises 0.5 along the spline's up, from 0.1 to 0.5 up to 2, and
                    // holds until 0.6. From 0.6 to 0.9 it moves to the landing point, and it stays
                    // there afterwards because Slerp clamps.
                    if (oldGamemode == Game.Climb)
                    {
                        Vector3 up = GetSplineComputer().transform.up;
                        Vector3 climbUp = from + up * 2f;
                        duration = 1.133f;
                        if (jumpDifficulty < 0.1f)
                        {
                            transform.position = Vector3.Slerp(from, climbUp - up * walkSpeedRetainTime, jumpDifficulty / 0.1f);
                        }
                        else if (jumpDifficulty < 0.5f)
                        {
                            transform.position = Vector3.Slerp(climbUp - up * walkSpeedRetainTime, climbUp, (jumpDifficulty - 0.1f) / 0.4f);
                        }
                        else if (jumpDifficulty > 0.6f)
                        {
                            transform.position = Vector3.Slerp(climbUp, to, (jumpDifficulty - 0.6f) / 0.3f);
                        }

                        avatar.transform.localPosition = new Vector3(Mathf.Lerp(avatarStartX, 0, jumpDifficulty), avatar.transform.localPosition.y, avatar.transform.localPosition.z);
                    }
                    else
                    {
                        float heightOffset = Mathf.Sin(jumpDifficulty * Mathf.PI) * jumpHeight;

                        Vector3 position = Vector3.Lerp(from, to, jumpDifficulty);
                        position.y += heightOffset;
                        transform.position = position;
                        transform.rotation = Quaternion.Lerp(fromRotation, toRotation, jumpDifficulty);

                        avatar.transform.localPosition = new Vector3(Mathf.Lerp(avatarStartX, 0, jumpDifficulty), avatar.transform.localPosition.y, avatar.transform.localPosition.z);

                        // Pose tracking resumes from 95% progress, so the avatar blends into the
                        // landing, except when landing on a climb wall.
                        if (jumpDifficulty > 0.95f && game != Game.Climb)
                        {
                            if (usingGenericAvatar)
                            {
                                avatar.GetComponent<GenericAvatar>().enabled = true;
                                avatar.GetComponent<GenericAvatar>().trackFeet = true;
                                avatar.GetComponent<GenericAvatar>().keepGrounded = false;
                            }
                            else
                            {
                                avatar.GetComponent<AvatarSelector>().enabled = true;
                                avatar.GetComponent<PoseNetAvatar>().walk = false;
                                avatar.GetComponent<PoseNetAvatar>().keepGrounded = false;
                            }
                        }
                    }

                    jumpDifficulty += Time.deltaTime / duration;
                    yield return wait;
                }

                if (game != Game.Climb)
                {
                    if (usingGenericAvatar)
                    {
                        avatar.GetComponent<GenericAvatar>().enabled = true;
                        avatar.GetComponent<GenericAvatar>().trackFeet = true;
                        avatar.GetComponent<GenericAvatar>().keepGrounded = false;
                    }
                    else
                    {
                        avatar.GetComponent<AvatarSelector>().enabled = true;
                        avatar.GetComponent<PoseNetAvatar>().walk = false;
                        avatar.GetComponent<PoseNetAvatar>().keepGrounded = false;
                    }
                }

                transform.position = to;
                transform.rotation = toRotation;

                // keepGrounded is off only when landing in Walk mode.
                bool groundEnabled = game == Game.Walk ? false : true;
                if (usingGenericAvatar)
                {
                    avatar.GetComponent<GenericAvatar>().keepGrounded = groundEnabled;
                }
                else
                {
                    avatar.GetComponent<PoseNetAvatar>().keepGrounded = groundEnabled;
                }

                animator.ResetTrigger("Jump");
            }
            splineFollower.enabled = true;
            splineFollower.motion.offset = offset;
            splineFollower.motion.rotationOffset = rotationOffset;
            splineFollower.computer = splineChange.splineComputer;
            splineFollower.SetPercent(percentage);

            // Speed carries over in full from walk to walk. Other non-climb targets keep 25% (4
            // becomes 1), and climbing starts at 0.
            if(splineChange.gamemode == Game.Walk && oldGamemode == Game.Walk)
            {
                SetFollowSpeed(oldFollowSpeed);
            }
            else if (splineChange.gamemode != Game.Climb)
            {
                SetFollowSpeed(oldFollowSpeed * 0.25f);
            }
            else
            {
                SetFollowSpeed(0);
            }

            speedRetainCounter = 0;

            SetAnimatorAndAvatarForGamemode(game);
            uiGameplay.ShowExerciseForGamemode(splineChange.gamemode);
            disableUpdate = false;
            EnableAvatarObjectsForMode(game);
            if(game == Game.Squat && !trackMeters)
            {
                uiGameplay.UpdateActionText(0, splineObstacleCount);
            }
            else if (game == Game.Paddle && surfModePaddle && !trackMeters)
            {
                uiGameplay.UpdateActionText(0, splineObstacleCount);
            }

            // The landing spline's CartPlacer is hidden; ResetPlayer shows it again.
            Transform cartPlacer = splineChange.splineComputer.transform.FindChildByRecursive("CartPlacer");
            if(cartPlacer)
            {
                cartPlacer.gameObject.SetActive(false);
            }

            hitObstacles?.Clear();

            jumping = false;
            lastStepTime = Time.time;
            // Par timing restarts only at triggers flagged startMeasuringTime.
            if(splineChange.startMeasuringTime)
            {
                segmentStartTime = Time.time;
            }

            // If the new spline contains a path split, the TrackGenerator is told and marked
            // waiting until OnTriggerExit releases it.
            if(splineChange.splineComputer.GetComponentInChildren<PathSplitArea>())
            {
                TrackGenerator trackGenerator = FindObjectOfType<TrackGenerator>();
                trackGenerator.waitingForSplit = true;
                trackGenerator.OnPathSplit();
            }

            StartCoroutine(ShowExerciseTutorial());
        }

        /// <summary>
        /// Animator-driven modes (Climb, Stairs, Walk, RockLift) switch the animator on.
        /// Pose-driven modes (Squat, Paddle, HandPedal, Flight) switch it off and track the feet.
        /// Unlisted modes change only the animator bools and the avatar offset.
        /// </summary>
        private void SetAnimatorAndAvatarForGamemode(Game gamemode)
        {
            animator.SetBool("Climbing", false);
            animator.SetBool("Stairs", false);
            switch (gamemode)
            {
                case Game.Squat:
                    
                    if(usingGenericAvatar)
                    {
                        avatar.GetComponent<GenericAvatar>().trackFeet = true;
                    }
                    else
                    {
                        avatar.GetComponent<PoseNetAvatar>().walk = false;
                    }
                    avatar.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    avatar.GetComponent<GenericAvatar>().enabled = true;
                    animator.enabled = false;
                    break;
                case Game.Climb:
                    avatar.GetComponent<GenericAvatar>().enabled = false;
                    animator.enabled = true;
                    animator.SetBool("Climbing", true);
                    lastClimbTime = Time.time;
                    break;
                case Game.Stairs:
                    avatar.GetComponent<GenericAvatar>().enabled = true;
                    avatar.GetComponent<GenericAvatar>().trackFeet = false;
                    avatar.GetComponent<RunAnimation>().enabled = false;
                    animator.enabled = true;
                    lastClimbTime = Time.time;
                    avatar.transform.localRotation = Quaternion.Euler(6.2f, 0, 0);
                    break;
                case Game.Walk:
                case Game.RockLift:
                    if (usingGenericAvatar)
                    {
                        avatar.GetComponent<GenericAvatar>().trackFeet = false;
                    }
                    else
                    {
                        avatar.GetComponent<PoseNetAvatar>().walk = true;
                    }
                    avatar.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    avatar.GetComponent<GenericAvatar>().enabled = true;
                    avatar.GetComponent<RunAnimation>().enabled = true;
                    animator.enabled = true;
                    break;
                case Game.Paddle:
                    if (usingGenericAvatar)
                    {
                        avatar.GetComponent<GenericAvatar>().trackFeet = true;
                    }
                    else
                    {
                        avatar.GetComponent<PoseNetAvatar>().walk = false;
                    }
                    avatar.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    avatar.GetComponent<GenericAvatar>().enabled = true;
                    animator.enabled = false;
                    break;
                case Game.HandPedal:
                    if (usingGenericAvatar)
                    {
                        avatar.GetComponent<GenericAvatar>().trackFeet = true;
                    }
                    else
                    {
                        avatar.GetComponent<PoseNetAvatar>().walk = false;
                    }
                    avatar.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    avatar.GetComponent<GenericAvatar>().enabled = true;
                    animator.enabled = false;
                    break;
                case Game.Flight:
                    if (usingGenericAvatar)
                    {
                        avatar.GetComponent<GenericAvatar>().trackFeet = true;
                    }
                    else
                    {
                        avatar.GetComponent<PoseNetAvatar>().walk = false;
                    }
                    avatar.transform.localRotation = Quaternion.Euler(30, 0, 0);
                    avatar.GetComponent<GenericAvatar>().enabled = true;
                    animator.enabled = false;
                    break;
            }

            // The Sit program overrides the mode: feet are not tracked and the animator stays on.
            if(program == Program.Sit)
            {
                if (usingGenericAvatar)
                {
                    avatar.GetComponent<GenericAvatar>().trackFeet = false;
                }
                else
                {
                    avatar.GetComponent<PoseNetAvatar>().walk = true;
                }
                animator.enabled = true;
            }

            avatar.transform.localPosition = GetAvatarOffsetForMode(gamemode);
        }

        /// <summary>
        /// Climbs one rung. The animation speed fits the clip length to the climb interval clamped
        /// to 0.2–0.8 s; a 1 s clip with climbs 0.5 s apart plays at speed 2. The player rises 0.32
        /// along the spline's up. A jump that starts meanwhile stops the loop and leaves the
        /// position to JumpToNextSpline.
        /// </summary>
        IEnumerator ClimbUp()
        {
            if(!idleScreenController)
            {
                idleScreenController = FindObjectOfType<IdleScreenController>();
            }

            if (idleScreenController && !idleScreenController.allowOverlays)
            {
                yield break;
            }

            if (dialogueRunning)
            {
                yield break;
            }

            if (climbing)
            {
                yield break;
            }

            climbing = true;

            animator.SetTrigger("Climb");
            float heightOffset = 0.32f;
            float animationDuration = animator.GetCurrentAnimatorClipInfo(0)[0].clip.length;
            float duration = Mathf.Clamp(climbDelta, 0.2f, 0.8f);

            animator.speed = animationDuration / duration;
            float progress = 0f;
            Vector3 up = GetSplineComputer().transform.up;
            Vector3 startPosition = transform.position;
            Vector3 targetPosition = startPosition + up * heightOffset;
            while(progress < 1f && !jumping)
            {
                transform.position = Vector3.Slerp(startPosition, targetPosition, progress);
                progress += Time.deltaTime / duration;
                yield return new WaitForEndOfFrame();
            }
            animator.speed = 1;
            if (!jumping)
            {
                transform.position = targetPosition;
            }
            climbing = false;
        }

        /// <summary>
        /// A walking step rises 0.2, moves 1 along world +X and uses a 0.6 s animation. A step
        /// higher than 4 runs instead: 0.4 up, 2 forward, 0.433 s. Duration is the gap between the
        /// last two step gestures, clamped to 0.3–0.7 s.
        /// </summary>
        IEnumerator StepUpStairs()
        {
            if (disableUpdate)
            {
                yield break;
            }

            if (!idleScreenController)
            {
                idleScreenController = FindObjectOfType<IdleScreenController>();
            }

            if (idleScreenController && !idleScreenController.allowOverlays)
            {
                yield break;
            }

            if (dialogueRunning)
            {
                yield break;
            }

            if (climbing)
            {
                yield break;
            }

            if (UIController.instance.IsOverlayBlockingMovement())
            {
                yield break;
            }

            climbing = true;

            bool running = lastStepHeight > 4f;
            animator.SetBool("Run", running);
            animator.SetTrigger("Climb");
            animator.SetBool("Stairs", true);
            float heightOffset = 0.2f;
            float forwardOffset = 1f;
            float animationDuration = 0.6f;
            if (running)
            {
                heightOffset = 0.4f;
                forwardOffset = 2f;
                animationDuration = 0.433f;
            }
            float duration = Mathf.Clamp(climbDelta, 0.3f, 0.7f);
            // Keeps the stair animation on 0.3 s beyond the step, so steps in quick succession
            // flow together.
            stairAnimationResetTimer = duration + 0.3f;

            animator.speed = animationDuration / duration;
            float progress = 0f;
            
            Vector3 startPosition = transform.position;
            Vector3 targetPosition = startPosition + Vector3.up * heightOffset + Vector3.right * forwardOffset;
            while (progress < 1f)
            {
                Vector3 horizontalDelta = Vector3.Lerp(startPosition, new Vector3(targetPosition.x, startPosition.y, targetPosition.z), progress);
                // The rise uses progress × 1.5, so it finishes at two thirds of the step while the
                // forward motion continues to the end.
                Vector3 verticalOffset = Vector3.Slerp(Vector3.zero, Vector3.up * (targetPosition.y - startPosition.y), progress * walkSpeedRetainTime);
                transform.position = horizontalDelta + verticalOffset;

                progress += Time.deltaTime / duration;
                yield return new WaitForEndOfFrame();
            }
            animator.speed = 1;
            transform.position = targetPosition;
            climbing = false;
        }

		/// <summary>
		/// Shown once per mode for Squat and Paddle. It is skipped if the player is already doing
		/// the movement. Otherwise it halts the player through waitingForJump and enlarges the
		/// instructions to 1.75× at 10 per second of unscaled time, about 0.075 s. It then waits
		/// for squat ≥ 0.9 or |lean| ≥ 0.5, restores speed and shrinks the instructions back.
		/// </summary>
		IEnumerator ShowExerciseTutorial()
		{
            if (MibevikData.Instance.exercises == null) yield break; // Should only show tutorials when using rehaboo exercises

			if(game != Game.Squat && game != Game.Paddle)
			{
				yield break;
			}

            if(MibevikData.Difficulty.cognitiveDifficulty <= 0.4f) yield break; // Tutorial pieces that can get skipped to match difficulty

			if(tutorialsDone[(int)game])
			{
				yield break;
			}

			yield return new WaitForSecondsRealtime(0.5f);

			switch(game)
			{
				case Game.Squat:
					if(GestureManager.instance.GetGestureProgress("squat") > 0.9f)
					{
						yield break;
					}
					break;
				case Game.Paddle:
					if(MibevikData.Difficulty.bendDifficulty <= 0.1f || GestureManager.instance.GetGestureProgress("leanright") > 0.5f || GestureManager.instance.GetGestureProgress("leanright") < -0.5f)
					{
						yield break;
					}
					break;
			}

			var wait = new WaitForEndOfFrame();
			// Speed is captured before halting and restored afterwards, so the tutorial does not
			// cost momentum.
			float followSpeed = splineFollower.followSpeed;
			waitingForJump = true;

			foreach (ParticleSystem wheel in cartParticles)
			{
				wheel.gameObject.SetActive(false);
			}

			float animDuration = 0.1f;
			float animScale = 1.75f;

			// Scale the instructions.
            float aspect = (float)Screen.width / (float)Screen.height;
            if (aspect > 1)
            {
                while (uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale.x < animScale)
                {
                    uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale += Vector3.one * Time.unscaledDeltaTime / animDuration;
                    if (uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale.x > animScale)
                    {
                        uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale = Vector3.one * animScale;
                    }
                    yield return wait;
                }
            }
            else
            {
                while (uiGameplay.uiCoach.portraitExerciseInstructions.transform.localScale.x < animScale)
                {
                    uiGameplay.uiCoach.portraitExerciseInstructions.transform.localScale += Vector3.one * Time.unscaledDeltaTime / animDuration;
                    if (uiGameplay.uiCoach.portraitExerciseInstructions.transform.localScale.x > animScale)
                    {
                        uiGameplay.uiCoach.portraitExerciseInstructions.transform.localScale = Vector3.one * animScale;
                    }
                    yield return wait;
                }
            }

			switch(game)
			{
				case Game.Squat:
					while(GestureManager.instance.GetGestureProgress("squat") < 0.9f)
					{
						yield return wait;
					}
					break;
				case Game.Paddle:
					while(GestureManager.instance.GetGestureProgress("leanright") < 0.5f && GestureManager.instance.GetGestureProgress("leanright") > -0.5f)
					{
						yield return wait;
					}
					break;
			}

			tutorialsDone[(int)game] = true;
			waitingForJump = false;
			splineFollower.followSpeed = followSpeed;
			foreach (ParticleSystem wheel in cartParticles)
			{
				wheel.gameObject.SetActive(true);
			}

			// Scale them back down
            if (aspect > 1)
            {
                while (uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale.x > 1)
                {
                    uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale -= Vector3.one * Time.unscaledDeltaTime / animDuration;
                    if (uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale.x < 1)
                    {
                        uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale = Vector3.one;
                    }
                    yield return wait;
                }
                uiGameplay.uiCoach.landscapeExerciseInstructions.transform.localScale = Vector3.one;
            }
            else
            {
                while (uiGameplay.uiCoach.portraitExerciseInstructions.transform.localScale.x > 1)
                {
                    uiGameplay.uiCoach.portraitExerciseInstructions.transform.localScale -= Vector3.one * Time.unscaledDeltaTime / animDuration;
                    if (uiGameplay.uiCoach.portraitExerciseInstructions.transform.localScale.x < 1)
                    {
                        uiGameplay.uiCoach.portraitExerciseInstructions.transform.localScale = Vector3.one;
                    }
                    yield return wait;
                }
                uiGameplay.uiCoach.portraitExerciseInstructions.transform.localScale = Vector3.one;
            }
        }

		/// <summary>
		/// Asks whether to continue when the track length range is open and enough minigames are
		/// done: with min 2 and max 4, after two minigames. A timeout or "no" ends the run.
		/// Otherwise standing players are prompted and awaited until squat progress drops to 0.9 or
		/// below. The avatar stands and gets tracking back 2.8 s later.
		/// </summary>
		IEnumerator WaitForStandUp()
		{
            bool continuePossible = false;
            if(MibevikData.Difficulty.trackLengthMin < MibevikData.Difficulty.trackLengthMax && minigamesDone >= MibevikData.Difficulty.trackLengthMin)
            {
                continuePossible = true;
            }

            if (continuePossible)
            {
                UIQuestionFlexible continueQuestion = UIController.instance.GetComponentInChildren<UIQuestionFlexible>(true);
                continueQuestion.EnableWithQuestion(LocalizationManager.instance.GetText("UI_WANT_TO_CONTINUE"), "ContinueGame", false, MibevikData.Instance.verticalSelection);
                while (!continueQuestion.selectionDone)
                {
                    if (continueQuestion.timedOut)
                    {
                        continueQuestion.gameObject.SetActive(false);
                        animator.SetTrigger("Stand");
                        avatar.GetComponent<GenericAvatar>().enabled = true;
                        atBench = false;
                        sitting = false;
                        TrackEndInstant();
                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.GameEndUserLeft, "");
                        }
                        yield break;
                    }
                    yield return null;
                }

                if (!continueQuestion.selection)
                {
                    continueQuestion.gameObject.SetActive(false);
                    animator.SetTrigger("Stand");
                    avatar.GetComponent<GenericAvatar>().enabled = true;
                    atBench = false;
                    sitting = false;
                    TrackEndInstant();
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerEndGame, "");
                    }
                    yield break;
                }
                else
                {
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.PlayerContinueGame, "");
                    }
                }
            }

            if (canStand)
            {
                if(uiController)
                {
                    uiController.Notify(LocalizationManager.instance.GetText("I_STAND"), 4, false, LocalizationManager.instance.GetLocalizedClip("StandUp"));
                }
                

                WaitForEndOfFrame wait = new WaitForEndOfFrame();
                if (GestureManager.instance.GetGestureProgress("squat") > 0.9f)
                {
                    while (GestureManager.instance.GetGestureProgress("squat") > 0.9f)
                    {
                        yield return wait;
                    }
                }
            }

            animator.SetTrigger("Stand");
            yield return new WaitForSeconds(2.8f);
            avatar.GetComponent<GenericAvatar>().enabled = true;
            atBench = false;
            sitting = false;

            if(uiController)
            {
                uiController.Notify(LocalizationManager.instance.GetText("I_WALK_CONTINUE"), 2, false, LocalizationManager.instance.GetLocalizedClip("Continue"));
            }
        }

        /// <summary>
        /// An answer of −1 resets the session. 0 marks the user as sitting and any other answer as
        /// standing. Then the robot is hidden, the dialogue ends, the timer starts, and the pose
        /// manager recalibrates if needed.
        /// </summary>
        public void OnStandQuestionComplete(int answer)
        {
            if (answer == -1)
            {
                ClearDataAndReset();
            }
            else
            {
                robotController.gameObject.SetActive(false);
                dialogueRunning = false;
                scoreController.startTimer();

                GenericPoseManager.instance.sitting = (answer == 0) ? true : false;
                if (GenericPoseManager.instance.IsRecalibrationRequired())
                {
                    GenericPoseManager.instance.Recalibrate();
                }
            }
        }

        /// <summary>
        /// Waits until the follower reaches the end of the current spline, then switches spline and
        /// mode at percent 0 without a jump. It leaves the avatar, animator and objects untouched.
        /// </summary>
        IEnumerator SeamlessChangeToNextSpline(SplineChange splineChange)
        {
            Game newGamemode = splineChange.gamemode;
            SplineComputer newComputer = splineChange.splineComputer;
            Debug.Log("seamless change to " + newGamemode + ". Computer: " + newComputer?.ToString());

            var wait = new WaitForEndOfFrame();
            while(splineFollower.clampedPercent < 1)
            {
                yield return wait;
            }

            splineFollower.computer = newComputer;
            splineFollower.SetPercent(0);
            game = newGamemode;
            if(game == Game.Squat && !trackMeters)
            {
                uiGameplay.UpdateActionText(0, splineObstacleCount);
            }
            else if (game == Game.Paddle && surfModePaddle && !trackMeters)
            {
                uiGameplay.UpdateActionText(0, splineObstacleCount);
            }

            if (splineChange.splineComputer.GetComponentInChildren<PathSplitArea>())
            {
                TrackGenerator trackGenerator = FindObjectOfType<TrackGenerator>();
                trackGenerator.waitingForSplit = true;
                trackGenerator.OnPathSplit();
            }
        }

        /// <summary>
        /// Vertical follower offsets per mode. Modes not listed get zero.
        /// </summary>
        private Vector2 GetOffsetForMode(Game gamemode)
        {
            Vector2 offset = Vector2.zero;
            switch (gamemode)
            {
                case Game.Squat:
                    offset = new Vector2(0, 0.438f);
                    break;
                case Game.Walk:
                    offset = new Vector2(0, 0.05f);
                    break;
                case Game.Paddle:
                    offset = new Vector2(0, 0.065f);
                    break;
                case Game.Climb:
                    offset = new Vector2(0, -0.1f);
                    break;
                case Game.Stairs:
                    // The Vector3 converts implicitly to a Vector2, giving (0, 0.18).
                    offset = new Vector3(0, 0.18f);
                    break;
            }
            return offset;
        }

        /// <summary>
        /// Hides the avatar and slides the separate sitting model to the sit point over one second.
        /// It then waits for full squat progress of 1 before calling SitDown. Relies on booModelSit
        /// found in Start; a null sit point skips the slide.
        /// </summary>
        IEnumerator MoveModelToBench(Transform sitpoint)
        {
            cameraController.FaceTransform(sitpoint);
            float moveTime = 1f;
            avatarSplinePos = avatar.transform.position;
            avatarSplineRotation = avatar.transform.rotation;
            if(sitpoint != null)
            {
                var wait = new WaitForEndOfFrame();
                avatar.SetActive(false);
                booModelSit.SetActive(true);
                float dt = 0;
                while (dt < moveTime)
                {
                    dt += Time.deltaTime;
                    booModelSit.transform.position = Vector3.Slerp(avatarSplinePos, sitpoint.position, dt / moveTime);
                    booModelSit.transform.rotation = Quaternion.Slerp(avatarSplineRotation, sitpoint.rotation, dt / moveTime);
                    yield return wait;
                }
                booModelSit.transform.position = sitpoint.position;
                booModelSit.transform.rotation = sitpoint.rotation;
            }
            

            var waitForSquat = new WaitForEndOfFrame();
            while(GestureManager.instance.GetGestureProgress("squat") < 1)
            {
                yield return waitForSquat;
            }

            SitDown();
        }

        /// <summary>
        /// For the given seconds, it keeps speed at least 1.2 × maxSpeed (6 with maxSpeed 5), keeps
        /// the retain counter at zero and shows the super-boost lines.
        /// </summary>
        IEnumerator SuperBoostFor(float time)
        {
            float startTime = Time.time;
            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            while (Time.time - startTime < time)
            {
                speedRetainCounter = 0;
                if (splineFollower.followSpeed < maxSpeed * 1.2f)
                {
                    SetFollowSpeed(maxSpeed * 1.2f);
                }
                if (uiGameplay)
                {
                    uiGameplay.EnableUIElement(uiGameplay.squatImage.gameObject, false);
                    uiGameplay.EnableUIElement(uiGameplay.boostSuperLines.gameObject, true);
                }
                yield return wait;
            }
            yield return null;
        }

        /// <summary>
        /// Shows the game-over message, stops pose tracking and plays the run animation while the
        /// follower moves at 2 for two seconds. Then tracking is restored, the animator is switched
        /// off and the track ends.
        /// </summary>
        IEnumerator GameOverScreen(string message)
        {
            UIController.instance.GameOver(message);

            if (animator)
            {
                if (usingGenericAvatar)
                {
                    avatar.GetComponent<GenericAvatar>().trackFeet = false;
                    avatar.GetComponent<GenericAvatar>().enabled = false;
                    avatar.GetComponent<GenericAvatar>().ResetPose();
                }
                else
                {
                    avatar.GetComponent<AvatarSelector>().enabled = false;
                    avatar.GetComponent<PoseNetAvatar>().enabled = false;
                    GetComponentInChildren<PoseNetAvatar>().ResetPose();
                }

                animator.enabled = true;
                SetFollowSpeed(2f);
                disableUpdate = true;
                DisableAvatarObjects();

                animator.ResetTrigger("Fall");
                animator.ResetTrigger("Jump");
                animator.SetBool("Run", true);
            }

            yield return new WaitForSeconds(2f);

            if (usingGenericAvatar)
            {
                avatar.GetComponent<GenericAvatar>().enabled = true;
                avatar.GetComponent<GenericAvatar>().trackFeet = true;
                avatar.GetComponent<GenericAvatar>().keepGrounded = false;
            }
            else
            {
                avatar.GetComponent<AvatarSelector>().enabled = true;
                avatar.GetComponent<PoseNetAvatar>().walk = false;
                avatar.GetComponent<PoseNetAvatar>().keepGrounded = true;
            }

            if (animator)
            {
                animator.enabled = false;
            }
            TrackEnd();
        }

        /// <summary>
        /// A rock under a parent named "Left" pushes the avatar to +0.7, any other rock to −0.7.
        /// The lerp factor, timer × 3, reaches 1 at 0.333 s, and the paddle follows the avatar's x.
        /// </summary>
        IEnumerator RockCollision(GameObject rock)
        {
            Vector3 targetOffset = Vector3.zero;
            if(rock.transform.parent.parent.name == "Left")
            {
                targetOffset = new Vector3(0.7f, avatar.transform.localPosition.y, avatar.transform.localPosition.z);
            }
            else
            {
                targetOffset = new Vector3(-0.7f, avatar.transform.localPosition.y, avatar.transform.localPosition.z);
            }
            Vector3 startOffset = avatar.transform.localPosition;

            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            float timer = 0;

            const float duration = 0.333f;
            while (timer < duration)
            {
                timer += Time.deltaTime;
                avatar.transform.localPosition = Vector3.Lerp(startOffset, targetOffset, timer * 3);

                paddle.transform.localPosition = new Vector3(avatar.transform.localPosition.x, paddle.transform.localPosition.y, paddle.transform.localPosition.z);
                yield return wait;
            }
        }

        /// <summary>
        /// A 0.4-high sine hop over 0.5 s for the avatar and cart together, returning both to their
        /// starting offsets.
        /// </summary>
        IEnumerator Jump()
        {
            float targetHeight = 0.4f;
            float animDuration = 0.5f;
            float animProgress = 0;

            Vector3 startOffset = avatar.transform.localPosition;
            Vector3 cartStartOffset = cart.transform.localPosition;
            
            while (animProgress < 1)
            {
                float heightOffset = Mathf.Sin(animProgress * Mathf.PI) * targetHeight;
                avatar.transform.localPosition = new Vector3(startOffset.x, startOffset.y + heightOffset, startOffset.z);
                cart.transform.localPosition = new Vector3(cartStartOffset.x, cartStartOffset.y + heightOffset, cartStartOffset.z);

                animProgress += Time.deltaTime / animDuration;
                yield return new WaitForEndOfFrame();
            }

            avatar.transform.localPosition = startOffset;
            cart.transform.localPosition = cartStartOffset;
        }

        /// <summary>
        /// Ramps Time.timeScale to 0 over one unscaled second, fades, and shows the move
        /// instructions until they close. It then ramps timeScale back to 1 over another second.
        /// </summary>
        IEnumerator PauseAndShowInstructions()
        {
            float slowDownDuration = 1f;
            UIController.instance.StopNotifications();
            while (Time.timeScale > 0)
            {
                Time.timeScale = Mathf.Max(Time.timeScale - Time.unscaledDeltaTime / slowDownDuration, 0f);
                yield return new WaitForEndOfFrame();
            }

            UIController.instance.TransitionFade();
            yield return new WaitForSecondsRealtime(UIController.instance.screenTransitionDuration);

            if (uiGameplay)
            {
                uiGameplay.moveInstructions.gameObject.SetActive(true);
            }
            while (uiGameplay.moveInstructions.gameObject.activeInHierarchy)
            {
                yield return new WaitForEndOfFrame();
            }

            while (Time.timeScale < 1)
            {
                Time.timeScale = Mathf.Min(Time.timeScale + Time.unscaledDeltaTime / slowDownDuration, 1f);
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Eases the avatar's height to 0.5 over one second with a cosine curve, stopping early if
        /// the mode leaves Flight. The sink rate then restarts from 0.
        /// </summary>
        IEnumerator FlapWings()
        {
            flapping = true;
            float height = avatar.transform.localPosition.y;
            float targetHeight = 0.5f;
            float timer = 0;
            while (timer < 1f && game == Game.Flight)
            {
                Vector3 avatarPosition = avatar.transform.localPosition;
                float easeInOut = -Mathf.Cos(timer * Mathf.PI) * 0.5f + 0.5f;
                avatarPosition.y = Mathf.Lerp(height, targetHeight, easeInOut);
                avatar.transform.localPosition = avatarPosition;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            flapping = false;
            flightFallSpeed = 0;
        }

        /// <summary>
        /// Samples the peak foot-step progress, at least 1, for 0.3 s. The new height is the larger
        /// of that peak and the midpoint between the old height and the peak: old 4 with peak 2
        /// gives 3. In Stairs mode it also requests a climb and sets the reset timer to the
        /// interval, clamped to 0.3–1 s, plus 0.5.
        /// </summary>
        IEnumerator TrackStepHeight()
        {
            float maxFootHeight = 1f;
            float heightCheckDuration = 0.3f;
            float heightCheckStartTime = Time.time;
            while (Time.time < heightCheckStartTime + heightCheckDuration)
            {
                float leftStep = GestureManager.instance.GetGestureProgress("stepleft");
                float rightStep = GestureManager.instance.GetGestureProgress("stepright");
                maxFootHeight = Mathf.Max(maxFootHeight, Mathf.Max(leftStep, rightStep));

                yield return new WaitForEndOfFrame();
            }

            float newHeight = Mathf.Max(maxFootHeight, Mathf.Lerp(lastStepHeight, maxFootHeight, 0.5f));
            lastStepHeight = newHeight;

            if(game == Game.Stairs)
            {
                climbRequested = true;
                climbDelta = Time.time - lastClimbTime;
                lastClimbTime = Time.time;
                animator.SetBool("Stairs", true);
                float duration = Mathf.Clamp(climbDelta, 0.3f, 1f);
                stairAnimationResetTimer = duration + 0.5f;
            }
        }

        /// <summary>
        /// Routes each completed gesture by mode and ignores all of them while updates are
        /// disabled. In Walk and RockLift, foot steps count except in the Sit program, and hand
        /// walking counts only in the Sit and Stand programs. lastStepHeight drops back to 1 after
        /// each step, so the next step's height is measured from scratch.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if(disableUpdate)
            {
                return;
            }

            switch (game)
            {
                case Game.Squat:
                    break;

                case Game.Walk:
                    switch (gesture.Name)
                    {
                        case "stepleft":
                            if (program != Program.Sit)
                            {
                                TakeStep(false);
                                lastStepHeight = 1f;
                            }
                            break;

                        case "stepright":
                            if (program != Program.Sit)
                            {
                                TakeStep(false);
                                lastStepHeight = 1f;
                            }
                            break;

                        case "handwalk":
                            if (program == Program.Sit || program == Program.Stand)
                            {
                                TakeStep(true);
                                lastStepHeight = 1f;
                            }
                            break;

                        case "squat":
                            if (atBench && canStand && !sitting)
                            {
                                SitDown();

                                if (GameEventManager.instance != null)
                                {
                                    GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseSquat, "");
                                }
                            }
                            break;
                    }
                    break;

                case Game.Paddle:
                    break;

                case Game.HandPedal:
                    if (gesture.Name == "handpedal")
                    {
                        SetFollowSpeed(splineFollower.followSpeed + 1);
                    }
                    break;

                case Game.RockLift:
                    if (rockLiftCanMove)
                    {
                        switch (gesture.Name)
                        {
                            case "stepleft":
                                if (program != Program.Sit)
                                {
                                    TakeStep(false);
                                    lastStepHeight = 1f;
                                }
                                break;

                            case "stepright":
                                if (program != Program.Sit)
                                {
                                    TakeStep(false);
                                    lastStepHeight = 1f;
                                }
                                break;

                            case "handwalk":
                                if (program == Program.Sit || program == Program.Stand)
                                {
                                    TakeStep(true);
                                    lastStepHeight = 1f;
                                }
                                break;
                        }
                    }
                    break;

                case Game.Flight:
                    if (gesture.Name == "flap")
                    {
                        StartCoroutine(FlapWings());
                    }
                    break;

                case Game.Climb:
                    if (gesture.Name == "climb")
                    {
                        climbRequested = true;
                        climbDelta = Time.time - lastClimbTime;
                        lastClimbTime = Time.time;
                    }
                    break;

                case Game.Stairs:
                    if (gesture.Name == "stepleft" || gesture.Name == "stepright")
                    {
                        if (program != Program.Sit)
                        {
                            // Queued steps are capped at 2. The peak height since the last step
                            // becomes lastStepHeight for StepUpStairs' running check, and the
                            // interval sets the stair step duration.
                            stepsBuffered = Mathf.Min(stepsBuffered + 1, 2);
                            lastStepHeight = currentStepHeight;
                            currentStepHeight = 1f;
                            climbDelta = Time.time - lastClimbTime;
                            lastClimbTime = Time.time;
                        }
                    }
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
            
        }

        public float getFollowSpeed()
        {
            return splineFollower.followSpeed;
        }

        public SplineComputer GetSplineComputer()
        {
            return splineFollower.computer;
        }

        /// <summary>
        /// Switches the follower's spline and places it at the given percent, without changing the
        /// mode or the offsets.
        /// </summary>
        public void SetSplineComputer(SplineComputer computer, float percent = 0)
        {
            splineFollower.computer = computer;
            splineFollower.SetPercent(percent);
        }

        #endregion
    }

}
