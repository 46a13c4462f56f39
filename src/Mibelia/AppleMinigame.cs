/*
 * Runs an apple-picking exercise driven by pose gestures. After the tutorial is dismissed, an
 * apple jumps every few seconds to a random spawn point, and raising the hand on that point's side
 * plays a particle burst, drops the apple and adds a point. Gesture callbacks set hand-raise
 * flags, and the spawn coroutine reads them at the next jump to decide whether a heart is lost.
 * Control runs Start, ShowTutorial, TutorialCloseChecker, StartGame, StartGameDelayed and then the
 * self-restarting Spawner, and these coroutines keep running until StopAllCoroutines. The game
 * ends when time runs out or hearts reach zero, then shows stars for the score and passes it to
 * AppleMinigameManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Mibelia
{
    public class AppleMinigame : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// Spawn points are split into sides by index: 0, 2, 3, 5 and 6 count as left, and 1 and 4
        /// as right, as tested in Spawner.
        /// </summary>
        public Transform[] spawnplace ;
        public GameObject apple;
        public int spawnindex;
        /// <summary>
        /// The score: one point per accepted hand raise, shown as end stars and passed to
        /// AppleMinigameManager.
        /// </summary>
        public int scoretextint;
        public Vector3 startpos;
        public Vector3 targetpos;
        public float smoothtime;
        /// <summary>
        /// These flags say which hand currently catches the apple. Spawner sets them from the spawn
        /// index, and OnGestureCompleted only accepts a raise whose flag is true.
        /// </summary>
        public bool isleft = true;
        public bool isright = true;
        /// <summary>
        /// Remaining lives: each unanswered jump costs one, and Update ends the game at zero or
        /// below.
        /// </summary>
        public int heartamounts = 3;
        private PoseNetPoseDecoder posenet;
        public UIMinigameCanvas minigamecanvas;
        /// <summary>
        /// Set when a hand raise catches the apple and cleared when that gesture ends; Spawner
        /// reads it at the next jump.
        /// </summary>
        public bool isrighthandraise;
        public bool islefthandraise;
        public int oldspawnindex;
        public bool dropping;
        public Renderer applerenderer;
        public Color[] colors;
        public int colorvalue;
        private bool gamestarted;
        [SerializeField]
        private float gametime;
        private int points;
        private bool tutorialshowing;
        private float starttime;
        /// <summary>
        /// Once set, Update skips the heart check on every later frame.
        /// </summary>
        public bool isgameended;
        public GameObject appleparticle;
        public bool isappleparticle;
        public ParticleSystem particlesystem;
        /// <summary>
        /// One-shot guard so OnGameEnd runs once, whichever of the heart check or Timer reaches the
        /// end first.
        /// </summary>
        public bool callgameend;

        void Start()
        {
            callgameend = true;
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);

                GestureManager.instance.RegisterGesture(new RaiseLeftHandGesture());
                GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());
            }
            
            if (!posenet)
            {
                posenet = FindObjectOfType<PoseNetPoseDecoder>();
            }
            // posenet is looked up in the scene when it is not assigned, and pose detection is
            // launched before the tutorial starts.
            posenet.LaunchPoseNet(-1);

            GenericPoseManager.instance?.Recalibrate();
            
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            ShowTutorial();
            isrighthandraise = false;
            islefthandraise = false;
        }

        void Update()
        {
            // Timer runs before the isgameended return, so it is still called after the end;
            // callgameend keeps it from ending the game a second time.
            if (gamestarted)
            {
                Timer();
            }

            if (isgameended)
            {
                return;
            }

            if (heartamounts <= 0 && callgameend)
            {
                isgameended = true;
                minigamecanvas.OpenEndScreen("");
                OnGameEnd();
                this.callgameend = false;
            }
        }
        IEnumerator Spawner(GameObject box)
        {
            yield return new WaitForSeconds(1);
            // Indices above 2 fall back to 0, so only the first three colors appear and index 0
            // comes up more often; with five colors, a roll of 3 or 4 gives 0.
            colorvalue = UnityEngine.Random.Range(0, colors.Length);
            
            if(colorvalue>2)
            {
                colorvalue = 0;
            }

            // The previous index is kept so that drawing the same index twice in a row skips the
            // heart check.
            oldspawnindex = spawnindex;

            spawnindex = UnityEngine.Random.Range(0, spawnplace.Length);

            // The heart check reads the hand flag for the side of the newly drawn index and counts
            // the apple as missed while it is still above 2.33, that is, not dropped. Example: new
            // index 2 after 4, no left raise and the apple still above 2.33 costs one heart.
            if (spawnindex == 0 || spawnindex == 2 || spawnindex == 3 || spawnindex == 5 || spawnindex == 6)
            {
                if (oldspawnindex != spawnindex)
                {
                    if (islefthandraise == false)
                    {
                        if (apple.transform.position.y > 2.33f)
                        {
                            heartamounts = heartamounts - 1;
                            minigamecanvas.LoseHeart();
                        }
                    }
                }
            }
            if (spawnindex == 1 || spawnindex == 4)
            {
                if (oldspawnindex != spawnindex)
                {
                    if (isrighthandraise == false)
                    {
                        if (apple.transform.position.y > 2.33f)
                        {
                            heartamounts = heartamounts - 1;
                            minigamecanvas.LoseHeart();
                        }
                    }
                }
            }

            applerenderer.material.color = colors[colorvalue];
            
            // The apple moves only after the heart check, so the check sees where the previous
            // jump or drop left it.
            box.transform.position = spawnplace[spawnindex].position;
            
            if(spawnindex ==0 || spawnindex==2 || spawnindex==3 || spawnindex==5 || spawnindex==6)
            {
                isleft = true;
            }
            else
            {
                isleft = false;
            }
            if(spawnindex == 1 || spawnindex == 4)
            {
                isright = true;
            }
            else
            {
                isright = false;
            }

            if (spawnindex >= spawnplace.Length)
            {
                spawnindex = 0;
            }

            // Each cycle lasts about 4 s, 1 s before the jump and 3 s after it, and ends by
            // starting a fresh Spawner, so the loop runs until StopAllCoroutines.
            yield return new WaitForSeconds(3f);
            StartCoroutine(Spawner(apple));
        }

        /// <summary>
        /// Drops the caught apple 30 units straight down after a 0.4 s pause, clearing the particle
        /// burst first; Spawner later moves it back to a spawn point.
        /// </summary>
        IEnumerator DropApple(GameObject box)
        {
            yield return new WaitForSeconds(0.4f);
            particlesystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            
            targetpos = apple.transform.position;
            startpos = box.transform.position;
            targetpos.y = targetpos.y - 30;
            smoothtime = 0f;

            float velocity = 0f;

            while (smoothtime < 0.8)
            {
                // The lerp starts from where the apple was caught and the factor reaches 1 in 0.8 s.
                box.transform.position = Vector3.Lerp(startpos, targetpos, velocity);

                smoothtime = smoothtime + Time.deltaTime;
                // velocity is the lerp factor rather than a speed; at 60 frames per second it
                // grows by about 0.021 a frame.
                velocity = velocity + Time.deltaTime / 0.8f;

                yield return null;
            }

            
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveListener(this);
            }
        }

        /// <summary>
        /// Gestures are matched by their Name string, and any raise before gamestarted is ignored.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (!gamestarted)
            {
                return;
            }
            if (gesture.Name == "raiseLeftHand")
            {
                if (isleft == true)
                {
                    // In the left-hand branch the burst is moved to the apple and played again
                    // after this check in either case.
                    if (apple.transform.position.y > 18.5)
                    {
                        particlesystem.transform.position = apple.transform.position;
                        particlesystem.Play();
                    }

                    else if (apple.transform.position.y < 18.5)
                    {
                        particlesystem.Play();
                    }
                    particlesystem.transform.position = apple.transform.position;
                    particlesystem.Play();
                    islefthandraise = true;
                    StartCoroutine(DropApple(apple));
                    scoretextint++;
                }
            }

            if (gesture.Name == "raiseRightHand")
            {
                if (isright == true)
                {
                    // For the right hand the burst is repositioned only above 18; below that it
                    // plays where it was last placed, and at exactly 18 neither branch plays it.
                    if (apple.transform.position.y > 18)
                    {
                        particlesystem.transform.position = apple.transform.position;
                        particlesystem.Play();
                    }

                    else if (apple.transform.position.y < 18)
                    {
                        particlesystem.Play();
                    }
                    isrighthandraise = true;
                    StartCoroutine(DropApple(apple));
                    scoretextint++;
                }
            }
        }

        public void Latelefthandfalse()
        {
            islefthandraise = false;
        }

        public void Laterighthandfalse()
        {
            isrighthandraise = false;
        }

        /// <summary>
        /// Because the flags are cleared here, they stay true only while the raise gesture lasts.
        /// </summary>
        public void OnGestureEnded(GenericGesture gesture)
        {
            switch(gesture.Name)
            {
                case "raiseLeftHand":
                    islefthandraise = false;

                break;
                case "raiseRightHand":
                    isrighthandraise = false;

                    break;
            }
        }

        public void ShowTutorial()
        {
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            StartCoroutine(Tutorial());
            
            StartCoroutine(TutorialCloseChecker());
        }


        /// <summary>
        /// Loops until stopped, alternating the written instruction and a raise-hand prompt every 4
        /// s of real time, so it keeps going even when the time scale is zero.
        /// </summary>
        IEnumerator Tutorial()
        {
            tutorialshowing = true;
            
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();
            while (true)
            {
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle("Omenan poiminta");
                minigamecanvas.SetTutorialExplanation("POIMI OMENOITA NOSTAMALLA VASEN TAI OIKEAA KÄTTÄ");
                
                yield return new WaitForSecondsRealtime(4f);
                
                minigamecanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before polling. When PlayerClosedTutorial reports true, the
            // StopAllCoroutines in StartGame also ends this coroutine and the tutorial loop.
            yield return null;
            while (tutorialshowing)
            {
                if (minigamecanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        public void StartGame()
        {
            // Stopping all coroutines here ends the tutorial loop and the close checker before the
            // game screen opens.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        IEnumerator StartGameDelayed()
        {
            minigamecanvas.OpenGameScreen();
            minigamecanvas.ShowTimer();
            minigamecanvas.SetTimerText(this.gametime.ToString("F1", CultureInfo.InvariantCulture));
            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
            minigamecanvas.SetCornerExerciseText("NOSTA VASEN TAI OIKEAA KÄTTÄ");
 
            // starttime is taken after this 1 s pause, so the countdown begins when gamestarted
            // turns on. The first apple jump comes 2 s later, plus the 1 s wait inside Spawner.
            yield return new WaitForSeconds(1);
            starttime = Time.time;
            gamestarted = true;
            tutorialshowing = false;
            
            yield return new WaitForSeconds(2);
            StartCoroutine(Spawner(apple));
        }

        /// <summary>
        /// Stops every coroutine, including the Spawner loop, without showing the end screen.
        /// </summary>
        public void StopGame()
        {
            this.StopAllCoroutines();
        }
        void OnGameEnd()
        {
            // Stops the Spawner loop and any drop in progress before the end sequence starts.
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            // The end screen stays up for 3 s before the canvas is closed; if no
            // AppleMinigameManager is in the scene, the score is not passed on.
            yield return new WaitForSeconds(3);
            minigamecanvas.DisableCanvas();
            
            FindObjectOfType<AppleMinigameManager>()?.MinigameEnd(scoretextint);
        }

        /// <summary>
        /// Counts down from gametime in scaled time. Example: with gametime 60 and 15.3 s since
        /// starttime, it shows "44.7"; the invariant culture keeps the decimal separator a dot.
        /// </summary>
        void Timer()
        {
            if (Time.time - starttime >= gametime)
            {
                minigamecanvas.SetTimerText("0.0");
                if (callgameend)
                {
                    OnGameEnd();
                    this.callgameend = false;
                }
            }
            else
            {
                minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
            }
        }
    }
}
