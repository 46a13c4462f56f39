/*
 * Runs a pose-controlled minigame in which rings of wall segments and stars slide toward the
 * player, who turns a cylinder by leaning. Start sets up pose tracking and gestures and opens a
 * looping tutorial. Once the canvas reports the tutorial closed, StartGame builds three wall
 * rings, and Update takes over after a three-second countdown. Each frame Update advances walls
 * and stars, recycles the ones that pass the player back to the far end, and turns lean gestures
 * into 45° cylinder turns. The run ends after 45 seconds or on the last lost heart, and GameEnding
 * shows the score and hands it to HoleInTheWallManager.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using System.Globalization;

namespace Mibelia
{
    /// <summary>
    /// HoleMovingWall and HolePickup call back into this class through WallHit, ShowArrows,
    /// HideArrows and PickupHit. The callgameend flag makes sure the game ends at most once, and
    /// tutorialshowing gates Update.
    /// </summary>
    public class HoleInTheWallMinigame : MonoBehaviour, GestureListener
    {
        public bool gamestarting = false;
        public bool gamestarted = false;
        public bool gameended = false;

        public bool tutorialshowing = false;
        public UIMinigameCanvas minigamecanvas = null;
        /// <summary>
        /// Alpha of the rotation arrows when fully shown; HideRotationArrows fades from this value
        /// down to zero.
        /// </summary>
        private readonly float targetAlpha = 0.5f;
        private readonly float fadeTime = 0.1f;
        public float starttime = 35f;
        public int scoretextint = 0;
        /// <summary>
        /// Set true at the end of Start and cleared by whichever caller of OnGameEnd comes first,
        /// so the time-out, the last heart or Timer can end the game only once; while it is true,
        /// walls keep moving.
        /// </summary>
        public bool callgameend = false;
        /// <summary>
        /// Seconds shown on the canvas countdown by StartGameDelayed and Timer; it is separate from
        /// gameDuration, which Update uses.
        /// </summary>
        [SerializeField] private int gametime;

        public UnityEngine.UI.Image[] heartImages;
        public TextMeshProUGUI notification;
        public TextMeshProUGUI timerText;
        public UIPlusStarsCounterEffect plusStarsEffect;

        public SpriteRenderer rightRotationSprite;
        public SpriteRenderer leftRotationSprite;
        /// <summary>
        /// True while either arrow fade runs; a show or hide request that arrives meanwhile is
        /// dropped rather than queued.
        /// </summary>
        bool rotationSpritesFading = false;

        public GameObject[] movingWallPrefabs;
        public GameObject starPrefab;
        public Transform cylinder;
        public Transform movingWallsParent;
        public Transform movingStarsParent;
        public float wallMoveSpeed = 4f;
        public float cylinderRotationDuration = 1f;
        private bool rotating;
        /// <summary>
        /// Filled by CreateWalls; Update replaces entries in place as walls are recycled, so the
        /// array length stays fixed.
        /// </summary>
        public Transform[] currentMovingWalls;
        public List<Transform> currentStars;

        public GameObject player;
        public ParticleSystem playerHitParticles;
        public GameObject starParticlePrefab;

        public bool standalone = true;
        public AudioListener audioListener;
        public AudioSource audioSource;
        public AudioClip playerHit;
        public AudioClip starHit;

        PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Degrees per cylinder turn; CreateWalls overwrites it with 360 / ring size (45 for eight
        /// segments) so one turn lines up with one segment.
        /// </summary>
        private float rotateStep = 15f;
        /// <summary>
        /// Hearts left; the heart-hiding loop in WallHit assumes three to start with.
        /// </summary>
        private int hitPoints = 3;
        private float latestHitTime = 0f;
        /// <summary>
        /// After a counted hit, further hits within this many seconds are ignored.
        /// </summary>
        private float graceTime = 1f;

        private bool gameRunning = false;
        private bool gameEnding = false;
        /// <summary>
        /// Grows only on frames where a user is detected, so the 3 s countdown pauses while nobody
        /// is tracked.
        /// </summary>
        private float startTimer = 0f;
        private float gameTimer = 0f;
        private readonly float gameDuration = 45f;

        private float latestUnpassable = 0;
        private float gameStarTime = 0;


        private bool tutorialShowing = false;


        void Start()
        {
            if (!standalone && audioListener != null)
            {
                audioListener.enabled = false;
            }

            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }

            // poseNet must be assigned or present in the scene by this point.
            poseNet.LaunchPoseNet(-1);
            GenericPoseManager.instance?.Recalibrate();
            // Raised smoothing for this minigame; OnDestroy sets it back to 0.
            MibevikData.Instance.posenetSmoothFactor = 4;

            if (GestureManager.instance != null)
            {
                // Update reads "leanright" and "squat" progress from these registrations and uses
                // GestureManager.instance without a null check, so the manager has to exist once
                // play begins.
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LeanRightGesture());
                GestureManager.instance.RegisterGesture(new SquatGesture());
            }

            rotating = false;
            notification.text = "Get ready";
            leftRotationSprite.color = new Color(1, 1, 1, 0);
            rightRotationSprite.color = new Color(1, 1, 1, 0);

            ShowTutorial();
            // Arms the once-only end guard; walls move only while it is true.
            callgameend = true;
        }

        /// <summary>
        /// Puts the shared smoothing factor back to 0 and unregisters this listener and the lean
        /// gesture from the global GestureManager.
        /// </summary>
        private void OnDestroy()
        {
            MibevikData.Instance.posenetSmoothFactor = 0;

            if (GestureManager.instance != null)
            {
                GestureManager.instance.RemoveGesture(new LeanRightGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }


        /// <summary>
        /// Embedded (non-standalone) mode turns this scene's AudioListener off, and standalone mode
        /// turns it back on; Unity expects one active listener.
        /// </summary>
        public void SetStandAlone(bool standalone)
        {
            this.standalone = standalone;
            if (!standalone && audioListener != null)
            {
                audioListener.enabled = false;
            }
            else if (standalone && audioListener != null)
            {
                audioListener.enabled = true;
            }
        }

        private void Update()
        {
            if (tutorialshowing) return;
            // Nothing runs while no user is tracked, neither the countdown nor wall movement, so
            // the game freezes in place.
            if (!GenericPoseManager.instance.UserDetected) return;

            // Pre-game countdown: after three seconds of a detected user, the game clock starts
            // from zero.
            if (!gameRunning && !gameEnding)
            {
                startTimer += Time.deltaTime;
                if (startTimer > 3)
                {
                    notification.text = "Don't hit walls";
                    gameRunning = true;
                    gameTimer = 0;
                }
            }

            if (gameRunning)
            {
                gameTimer += Time.deltaTime;
                // Counts up with one decimal, e.g. 12.34 s shows as "12.3".
                timerText.text = gameTimer.ToString("0.0");

                // Time-out path: after 45 s the game ends once, and the guard stops later frames
                // and WallHit from ending it again.
                if(gameTimer > gameDuration && callgameend)
                {
                    OnGameEnd();
                    callgameend = false;
                    return;
                }

                // Rotation input is read only when no turn is in progress and the arrows are
                // visible, which happens while the player is inside a wall segment's trigger.
                if(!rotating && rightRotationSprite.color.a > 0)
                {
                    float leanProgress = GestureManager.instance.GetGestureProgress("leanright");
                    // A lean above 0.4 turns by +rotateStep and one below -0.4 by -rotateStep,
                    // both only while squat progress stays under 0.5; e.g. lean 0.6 with squat 0.2
                    // calls RotateLeft.
                    if (leanProgress > 0.4f && GestureManager.instance.GetGestureProgress("squat") < 0.5f)
                    {
                        RotateLeft();
                    }
                    else if (leanProgress < -0.4f && GestureManager.instance.GetGestureProgress("squat") < 0.5f)
                    {
                        RotateRight();
                    }
                }

                // Speed grows with play time: at 20 s it is 4 + 20 × 0.045 = 4.9 units per second
                // with the default wallMoveSpeed. OnGameEnd sets wallMoveSpeed to zero, which
                // leaves only the time term.
                float moveSpeed = wallMoveSpeed + gameTimer * 0.045f;

                // Walls advance only until the game has ended.
                if (callgameend)
                {
                    for (int i = 0; i < currentMovingWalls.Length; i++)
                    {
                        currentMovingWalls[i].transform.Translate(Vector3.back * Time.deltaTime * moveSpeed);
                        // A wall past local z -8 is destroyed and replaced by a fresh random
                        // segment at z 21 with the same x, y and angle, so each slot keeps a wall;
                        // a segment hidden by a hit comes back this way.
                        if (currentMovingWalls[i].transform.localPosition.z < -8)
                        {
                            var position = new Vector3(currentMovingWalls[i].transform.localPosition.x, currentMovingWalls[i].transform.localPosition.y, 21f);
                            var rotation = currentMovingWalls[i].transform.localRotation;
                            Destroy(currentMovingWalls[i].gameObject);
                            currentMovingWalls[i] = CreateNewWallAt(position, rotation).transform;
                        }
                    }
                }

               

                // Stars are recycled the same way, including ones hidden by HolePickup.
                for (int i = 0; i < currentStars.Count; i++)
                {
                    currentStars[i].transform.Translate(Vector3.back * Time.deltaTime * moveSpeed);
                    if (currentStars[i].transform.localPosition.z < -8)
                    {
                        var position = new Vector3(currentStars[i].transform.localPosition.x, currentStars[i].transform.localPosition.y, 21f);
                        var rotation = currentStars[i].transform.localRotation;
                        Destroy(currentStars[i].gameObject);
                        GameObject newStar = Instantiate(starPrefab, movingStarsParent);
                        newStar.transform.localPosition = position;
                        newStar.transform.localRotation = rotation;
                        currentStars[i] = newStar.transform;
                    }
                }
            }
        }

        /// <summary>
        /// Recycled walls may be unpassable no matter how many others in their ring already are;
        /// the spawn time of the latest unpassable one is kept in latestUnpassable.
        /// </summary>
        private GameObject CreateNewWallAt(Vector3 position, Quaternion rotation)
        {
            GameObject newWall = InstantiateWallSegment(true);
            if (!newWall.GetComponent<HoleMovingWall>().isPassable)
            {
                latestUnpassable = Time.time;
            }
            newWall.transform.localPosition = position;
            newWall.transform.localRotation = rotation;
            return newWall;
        }

        /// <summary>
        /// Picks a uniformly random prefab; with allowUnpassable false it redraws until it hits a
        /// passable one, so movingWallPrefabs must be non-empty and hold at least one passable
        /// prefab.
        /// </summary>
        private GameObject InstantiateWallSegment(bool allowUnpassable)
        {
            int wallIndex = UnityEngine.Random.Range(0, movingWallPrefabs.Length);

            if (allowUnpassable)
            {
              return Instantiate(movingWallPrefabs[wallIndex], movingWallsParent);
            }
            else
            {
                if (movingWallPrefabs[wallIndex].GetComponent<HoleMovingWall>().isPassable)
                {
                    return Instantiate(movingWallPrefabs[wallIndex], movingWallsParent);
                }
                else
                {
                    return InstantiateWallSegment(allowUnpassable);
                }
            }

        }

        /// <summary>
        /// Builds three rings of eight segments at z 2, 17 and 32. Each segment is turned j × 45°
        /// about z and pushed 5 units outward along its own up axis, forming a tube around the
        /// player.
        /// </summary>
        private void CreateWalls()
        {
            int wallRingCount = 8;
            float ringWeight = 5;
            rotateStep = 360 / wallRingCount;

            float ringStartZ = 2f;
            float ringGrowthZ = 15f;

            // Each ring gets at most two unpassable segments: once two are placed, the rest are
            // drawn passable only. E.g. if segments 1 and 4 come out unpassable, segments 5 to 7
            // are forced passable.
            int tripleCount = 2;
            int unpassableCount = 0;

            List<Transform> wallsCreated = new List<Transform>(12);

            for (int i = 0; i < 3; i++)
            {
                unpassableCount = 0;
                for (int j = 0; j < wallRingCount; j++)
                {
                    GameObject wall = InstantiateWallSegment(unpassableCount < tripleCount);
                    if (!wall.GetComponent<HoleMovingWall>().isPassable)
                    {
                        unpassableCount += 1;
                    }
                    wall.transform.localPosition = Vector3.zero;
                    wall.transform.localRotation = Quaternion.Euler(0, 0, j * rotateStep);
                    wall.transform.localPosition = new Vector3(0, 0, ringStartZ + ringGrowthZ * i);
                    wall.transform.Translate(Vector3.up * ringWeight, Space.Self);
                    wallsCreated.Add(wall.transform);

                    // Half the segments on average get a star with the same x, y and angle,
                    // halfway to the next ring (ring z + 7.5).
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        GameObject star = Instantiate(starPrefab, movingStarsParent);
                        star.transform.localPosition = new Vector3(wall.transform.localPosition.x, wall.transform.localPosition.y, ringStartZ + ringGrowthZ * i + ringGrowthZ * 0.5f);
                        star.transform.localRotation = wall.transform.localRotation;
                        currentStars.Add(star.transform);
                    }
                }
            }

            currentMovingWalls = wallsCreated.ToArray();
        }


        private void RotateRight()
        {
            StartCoroutine(RotateToDir(-1));
        }

        private void RotateLeft()
        {
            StartCoroutine(RotateToDir(1));
        }

        private IEnumerator RotateToDir(int dir)
        {
            // Any direction other than ±1 is treated as +1.
            if(dir != 1 && dir != -1)
            {
                dir = 1;
            }

            rotating = true;
            float startRotation = cylinder.rotation.eulerAngles.z;
            // The target is one rotateStep from the current z angle; e.g. from 315° a +1 turn aims
            // at 360°.
            float targetRotation = cylinder.rotation.eulerAngles.z + rotateStep * dir;

            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            float timer = 0;

            while (timer < cylinderRotationDuration)
            {
                timer += Time.deltaTime;
                // Eases out along a quarter sine of elapsed seconds. With the default 1 s duration
                // the factor is about 0.71 at 0.5 s, so 71% of the 45° turn is done at half time.
                cylinder.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(startRotation, targetRotation, Mathf.Sin(timer * Mathf.PI * 0.5f)));
                yield return wait;
            }

            // Snaps to the exact target because the last frame's timer usually overshoots the
            // duration.
            cylinder.rotation = Quaternion.Euler(0f, 0f, targetRotation);

            // Keeps rotating set for another half second so a lean still held after the turn does
            // not start a second turn at once.
            yield return new WaitForSeconds(0.5f);
            rotating = false;
        }

        /// <summary>
        /// Reloads the active scene after five seconds, which restarts everything from Start.
        /// </summary>
        IEnumerator ResetGame()
        {
            yield return new WaitForSeconds(5);
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        public void WallHit()
        {
            // Hits within graceTime of the last counted hit are ignored, so one collision burst
            // costs one heart.
            if(Time.time - latestHitTime > graceTime)
            {
                latestHitTime = Time.time;
                hitPoints--;
                playerHitParticles.Play();

                if (hitPoints >= 0)
                {
                    // Hides the first 3 - hitPoints hearts: heart 0 at 2 hit points, hearts 0 to 2
                    // at 0. heartImages needs at least three entries.
                    for (int i = 0; i < 3 - hitPoints; i++)
                    {
                        heartImages[i].enabled = false;
                    }

                    audioSource.PlayOneShot(playerHit);
                }

                // Losing the last heart ends the game through the same once-only guard as the
                // time-out.
                if (hitPoints == 0 && callgameend) // Game failed
                {
                    OnGameEnd();
                    callgameend = false;
                }
            }
        }

        public void PickupHit()
        {
            // Only plays the sound; HolePickup hides the star and spawns its particles.
            audioSource.PlayOneShot(starHit);
        }


        IEnumerator GameTutorial()
        {
            yield return null;
            tutorialShowing = false;
        }


        /// <summary>
        /// Called from HoleMovingWall trigger events; the coroutine decides whether a fade actually
        /// runs.
        /// </summary>
        public void ShowArrows()
        {
            StartCoroutine(ShowRotationArrows());
        }

        public void HideArrows()
        {
            StartCoroutine(HideRotationArrows());
        }

        IEnumerator ShowRotationArrows()
        {
            if (rotationSpritesFading) yield break;
            // Both arrows are always given the same alpha, so checking the left one is enough to
            // see they are already shown.
            if (leftRotationSprite.color.a >= targetAlpha) yield break;

            rotationSpritesFading = true;
            float timer = 0;

            while (timer < fadeTime)
            {
                // Linear fade-in: with fadeTime 0.1 s, 0.05 s in gives alpha 0.25.
                float alpha = timer / fadeTime * targetAlpha;
                leftRotationSprite.color = new Color(1, 1, 1, alpha);
                rightRotationSprite.color = new Color(1, 1, 1, alpha);
                timer += Time.deltaTime;
                yield return null;
            }

            leftRotationSprite.color = new Color(1, 1, 1, targetAlpha);
            rightRotationSprite.color = new Color(1, 1, 1, targetAlpha);
            rotationSpritesFading = false;
        }

        IEnumerator HideRotationArrows()
        {
            if (rotationSpritesFading) yield break;
            // The exact zero test works because both fades end by writing exact values.
            if (leftRotationSprite.color.a == 0) yield break;

            rotationSpritesFading = true;
            float timer = 0;

            while (timer < fadeTime)
            {
                // Mirror of the fade-in, going from targetAlpha down toward 0.
                float targetAlpha = this.targetAlpha - timer / fadeTime * this.targetAlpha;
                leftRotationSprite.color = new Color(1, 1, 1, targetAlpha);
                rightRotationSprite.color = new Color(1, 1, 1, targetAlpha);
                timer += Time.deltaTime;
                yield return null;
            }

            leftRotationSprite.color = new Color(1, 1, 1, 0);
            rightRotationSprite.color = new Color(1, 1, 1, 0);
            rotationSpritesFading = false;
        }

        #region Canvas
        /// <summary>
        /// Falls back to the UIController's canvas when none is assigned; the two coroutines
        /// started here run until StartGame stops them.
        /// </summary>
        public void ShowTutorial()
        {
            if (minigamecanvas == null)
            {
                if(UIController.instance != null)
                    minigamecanvas = UIController.instance.GetMinigameCanvas();
            }
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator Tutorial()
        {
            tutorialshowing = true;

            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();
            // Repeats the instruction, voice line and raise-hand prompt every 8 s of real time,
            // unaffected by Time.timeScale. The loop has no exit and ends only through
            // StopAllCoroutines.
            while (true)
            {
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_GOALKEEPER"));
                minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_GOALKEEPER_TUTORIAL"));
                AudioController.instance.PlayLocalizedVoice("Goalkeeper_Tutorial");
                yield return new WaitForSecondsRealtime(4f);
                minigamecanvas.ShowRaiseHandPrompt();
                
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        private IEnumerator TutorialCloseChecker()
        {
            // The first check happens one frame after ShowTutorial.
            yield return null;
            while (tutorialshowing)
            {
                if (minigamecanvas.PlayerClosedTutorial())
                {
                    // StartGame stops this loop together with the tutorial loop.
                    StartGame();
                    break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Order matters: StopAllCoroutines ends the tutorial coroutines before the start sequence
        /// is launched. The walls are built at once but stay still until Update's countdown
        /// finishes.
        /// </summary>
        public void StartGame()
        {
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
            gamestarted = true;
            CreateWalls();
        }

        private IEnumerator StartGameDelayed()
        {
            minigamecanvas.OpenGameScreen();
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenGameScreen();
            minigamecanvas.ShowTimer();
            minigamecanvas.HideCornerExercise();
            minigamecanvas.HideHearts();
            // Formats gametime with one decimal in invariant culture, e.g. 45 becomes "45.0" with
            // a dot on every locale.
            minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));

            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("I_HANDBALL");
            minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_HANDBALL_THROW"));
            yield return new WaitForSeconds(1f);

            // starttime becomes the reference for Timer's countdown, and clearing tutorialshowing
            // one second in lets Update begin its countdown.
            starttime = Time.time;
            gamestarted = true;
            tutorialshowing = false;
            yield return new WaitForSeconds(2f);
        }

        /// <summary>
        /// Counts gametime down from starttime; e.g. gametime 45 with 12.3 s elapsed shows "32.7".
        /// At zero it shows "0.0" and ends the game once.
        /// </summary>
        private void Timer()
        {
            if (Time.time - starttime >= gametime)
            {
                minigamecanvas.SetTimerText("0.0");
                if (callgameend)
                {
                    OnGameEnd();
                    callgameend = false;
                }
            }
            else
            {
                minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
            }
        }

        
        /// <summary>
        /// Shows the end screen with the score as stars. After 3 s it hides the canvas and hands
        /// the score to a HoleInTheWallManager, if one exists in the scene.
        /// </summary>
        IEnumerator GameEnding()
        {
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3f);
            minigamecanvas.DisableCanvas();
            HoleInTheWallManager mgm = FindObjectOfType<HoleInTheWallManager>();
            mgm?.MinigameEnd(scoretextint);
        }

        public void StopGame()
        {
        }
        #endregion
        /// <summary>
        /// Stopping coroutines first halts any arrow fade, turn or tutorial; GameEnding is started
        /// afterwards so it is not stopped too.
        /// </summary>
        public void OnGameEnd()
        {
            StopAllCoroutines();
            wallMoveSpeed = 0;

            // Scores 1.5 points per second survived plus 10 per heart left: 45 s with two hearts
            // gives 67 + 20 = 87, and a loss at 20 s gives 30.
            scoretextint = (int)(gameTimer * 1.5f) + hitPoints * 10;

            StartCoroutine(GameEnding());
        }

        #region GestureMethods
        public void OnGestureCompleted(GenericGesture gesture)
        {

        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }
        #endregion
    }
}
