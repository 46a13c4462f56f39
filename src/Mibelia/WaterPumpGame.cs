/*
 * Runs a water-pump minigame driven by gestures. After the tutorial and StartGame, high-throw
 * gestures start PumpWater under a cooldown, and each run raises the bucket water's target height
 * by 0.05; hand-lift gestures only play an animation and log an event. The game ends once, guarded
 * by callgameend: at 30 points when the bucket water reaches local y 1.9, or at 15 when the timer
 * runs out. GameEnding then shows stars and passes the score to WaterPumpManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Globalization;
using PriteFen;
namespace Mibelia
{
    public class WaterPumpGame : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// Lets OnGameEnd run only once; whichever of the full-bucket check or the timer comes
        /// first clears it.
        /// </summary>
        private bool callgameend = true;
        private bool tutorialshowing;        
        private float starttime;
        /// <summary>
        /// Final score, set just before OnGameEnd: 30 for a full bucket, 15 on timeout.
        /// </summary>
        public int scoretextint;
        private UIMinigameCanvas minigamecanvas;
        

        
        [SerializeField] private float gametime;    
        private bool gamestarted;
        private bool setvectoronce = true;
        
        private PoseNetPoseDecoder posenet;

        public TextMeshProUGUI notification;
        public bool customerrighthandOK;
        public bool customerlefthandOK;

        /// <summary>
        /// Set by OnGameEnd; PumpWater does nothing after that.
        /// </summary>
        private bool gameended;

        public GameObject lever;
        public GameObject piston;
        public GameObject pumpwater;
        public GameObject bucketwater;

        /// <summary>
        /// Target that the bucket water eases toward, raised by waterupsize on each pump; from y
        /// 1.258 in steps of 0.05 it first passes 1.9 on the 13th pump (1.908), so a full bucket
        /// needs at least 13 pumps.
        /// </summary>
        Vector3 waterupposition = new Vector3(190.3451f, 1.258f, 78.35461f);

        private float waterupsize = 0.05f;
        private float targetrotation;
        /// <summary>
        /// 0-to-1 progress counter, reset and reused by each animation phase of PumpWater.
        /// </summary>
        private float smoothtime;

        public Animator pumpinganimator;

        /// <summary>
        /// Incremented once per PumpWater run that passes the gameended check.
        /// </summary>
        public int pumpcounter;

        public AudioSource audiosource;

        public AudioClip waterclip;

        /// <summary>
        /// This flag and the next are the two cooldown gates toggled by CoolDown and read in
        /// OnGestureCompleted.
        /// </summary>
        public bool canpump;
        public bool canstartocorutine;


        void Start()
        {
            pumpinganimator = GetComponent<Animator>();
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new HighThrowLeftGesture());
                GestureManager.instance.RegisterGesture(new HighThrowRightGesture());
                GestureManager.instance.RegisterGesture(new FishingHandLiftLeftGesture());
                GestureManager.instance.RegisterGesture(new FishingHandLiftRightGesture());
            }

            // get PoseNet decoder
            if (!posenet)
            {
                posenet = FindObjectOfType<PoseNetPoseDecoder>();
            }

            if(minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            // Both gates start open, so the first throw can pump.
            callgameend = true;
            canpump = true;
            canstartocorutine = true;
        }

        // Update is called once per frame
        void Update()
        {
            // Check if we have begun the game,
            // and if so increment the timer
            if( gamestarted )
            {
                // Runs from the moment StartGameDelayed sets gamestarted and keeps running after
                // the end, where callgameend prevents a second end.
                Timer();
            }

            // The Space key starts a pump directly, without the gamestarted check or the cooldown.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                StartCoroutine(PumpWater());
            }

            // From the ninth pump the bucket water gets a fixed scale, set again every frame.
            if (pumpcounter >= 9)
            {
                bucketwater.transform.localScale = new Vector3(0.59f, 0.5f, 5.47f);
            }

            // bucket is full, end the game
            if (bucketwater.transform.localPosition.y >= 1.9f && callgameend)
            {
                // The score is set before OnGameEnd so that GameEnding shows and reports it.
                scoretextint = 30;
                OnGameEnd();
                callgameend = false;
            }

            // Clamped every frame, so the water never shows above 1.9 even while a lerp pushes
            // past it.
            if (bucketwater.transform.localPosition.y >= 1.9f)
            {
                Vector3 clampedposition = bucketwater.transform.localPosition;
                clampedposition.y = 1.9f;
                bucketwater.transform.localPosition = clampedposition;
            }
        }

        IEnumerator PumpWater()
        {
            // Once the game has ended, a pump does nothing and is not counted.
            if(!gameended)
            {
                pumpcounter += 1;

                Vector3 scalechange = new Vector3(1f, 2.35f, 0.9f);
                Vector3 stopwaterscale = new Vector3(0.99f, 0.19f, 0.9f);
                Vector3 pumpwaterdefaultposition = new Vector3(189.8531f, 2.92f, 78.3116f);
                Vector3 pumpwatertargetpositiondown = new Vector3(189.8531f, 1.125f, 78.3116f);

                int speedtime = 2;

                //GETTING DEFAULT VALUES OF HANDLE AND WATERS
                //counting how much to rotate the lever
                targetrotation = (lever.transform.localRotation.eulerAngles.x) + 40;

                smoothtime = 0f;

                // After this 0.9 s wait the sound plays and the stream grows over about 0.2 s,
                // since progress rises at five times the frame delta.
                yield return new WaitForSeconds(0.9f);

                var pumpwaterdefaultscale = pumpwater.transform.localScale;

                audiosource.PlayOneShot(waterclip);
                while (smoothtime < 1f) 
                {
                    pumpwater.transform.localScale = Vector3.Lerp(pumpwaterdefaultscale, scalechange, smoothtime);
                    smoothtime += Time.deltaTime * 5;
                    yield return null;
                }

                smoothtime = 0f;

                waterupposition.y += waterupsize;

                // Eases the bucket water for about one second, each frame covering 2×deltaTime of
                // the remaining distance, so it gets close to the target without reaching it
                // exactly.
                while (smoothtime < 1f) 
                {
                    bucketwater.transform.localPosition = Vector3.Lerp(bucketwater.transform.localPosition, waterupposition, speedtime * Time.deltaTime);
                    smoothtime += Time.deltaTime * 1;
                    yield return null;
                }   
                yield return new WaitForSeconds(0.9f);

                smoothtime = 0f;

                // The stream drops over about 1/12 s, then its scale and position snap back to
                // resting values for the next pump.
                while (smoothtime < 1f) 
                {
                    pumpwater.transform.localPosition = Vector3.Lerp(pumpwaterdefaultposition, pumpwatertargetpositiondown, smoothtime);
                    smoothtime += Time.deltaTime * 12;
                    yield return null;
                }

                pumpwater.transform.localScale = stopwaterscale;
                pumpwater.transform.localPosition = pumpwaterdefaultposition;
            }
        }

        // Show the tutorial view
        public void ShowTutorial()
        {
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            // Both coroutines run until StartGame's StopAllCoroutines, and the checker is what
            // calls StartGame.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        } 

        // Tutorial view coroutine, show explanation on screen,
        // Until the player is ready, and proceed to start game
        private IEnumerator Tutorial()
        {
            tutorialshowing = true;
            
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();

            // Repeats every 8 real-time seconds, replaying the voice line each time, until
            // StopAllCoroutines ends it.
            while (true)
            {
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_WATERPUMP"));
                minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_WATERPUMP_TUTORIAL"));
                AudioController.instance.PlayLocalizedVoice("Waterpump_Tutorial");
                yield return new WaitForSecondsRealtime(4.0f);
                minigamecanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4.0f);
            }
        }

        // Checks if the player has pressed the "Let's play!" button
        private IEnumerator TutorialCloseChecker()
        {
            // Skips one frame before polling the canvas.
            yield return null;
            while (tutorialshowing)
            {
                // Check if player wants to play (presses button, uses gesture or voice command)
                if (minigamecanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        // Start the game
        public void StartGame()
        {
            // Stops the tutorial loop and checker, and also any pump or cooldown still running.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        private IEnumerator StartGameDelayed()
        {
            minigamecanvas.OpenGameScreen();
            // These calls leave the game screen open with the timer and pose view shown and the
            // hearts and corner exercise hidden.
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenGameScreen();
            minigamecanvas.ShowTimer();
            minigamecanvas.ShowHearts();
            minigamecanvas.HideCornerExercise();
            minigamecanvas.HideHearts();
            minigamecanvas.ShowPoseView();
            
            // Invariant culture keeps a period as the decimal separator whatever the device
            // locale, so 30 shows "30.0".
            minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture)); 
            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
            minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_WATERPUMP_PUMP"));

            yield return new WaitForSeconds(1.0f);

            // The clock starts after the 1 s delay, together with gamestarted, which lets gestures
            // count.
            starttime = Time.time;
        
            // and START THE GAME!!
            gamestarted = true;
            tutorialshowing = false;

            yield return new WaitForSeconds(2.0f);
        }
        
        private void Timer()
        {   
            // Continue increment
            if( ( Time.time - starttime ) >= gametime )
            {
                // Once time is up the text is pinned at "0.0" every frame, and the game ends only
                // on the first such frame.
                minigamecanvas.SetTimerText("0.0");
                
                // stop timer and show game end menu
                if( callgameend )
                {
                    scoretextint = 15;
                    OnGameEnd();
                    callgameend = false;
                }
            }
            else
            {
                // Example: gametime 30 with 12.34 s elapsed shows "17.7".
                minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
            }
        }
    
        private IEnumerator GameEnding()
        {
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3.0f);
            // After 3 s passes the score to the first WaterPumpManager found; with none in the
            // scene nothing is reported.
            FindObjectOfType<WaterPumpManager>()?.MinigameEnd(scoretextint);
        }

        /// <summary>
        /// Has no body; WaterPumpManager calls it on unload.
        /// </summary>
        public void StopGame()
        {
        }

        public void OnGameEnd()
        {
            // gamestarted stays true, so gestures still trigger animations and events after the
            // end, though pumps no longer change anything.
            gameended = true;
            StartCoroutine(GameEnding());
        }

        void OnDestroy()
        {
            // have to make sure we remove the listener
            // when the object is no longer being used.
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveListener(this);
            }
        }

        /// <summary>
        /// For one throw at t = 0, throws before t = 1 are ignored, while throws from 1 to 3.5
        /// start a new cooldown and log an event but do not pump. Pumping is possible again from
        /// 3.5 if nothing intervened.
        /// </summary>
        IEnumerator CoolDown()
        {
            canstartocorutine = false;
            yield return new WaitForSeconds(1f);
            canstartocorutine = true;
            canpump = false;
            yield return new WaitForSeconds(2.5f);
            canpump = true;
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            switch (gesture.Name)
            {
                // Right and left hand lifts behave the same apart from the event they log.
                case "fishinghandliftright":
                if(gamestarted)
                {
                    pumpinganimator.SetTrigger("WaterPumpingDown");
                    if(GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(MibevikEvent.ExerciseHandRaiseRight);
                    }
                }
                break;

                case "fishinghandliftleft":
                if(gamestarted)
                {
                    pumpinganimator.SetTrigger("WaterPumpingDown");
                    if(GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(MibevikEvent.ExerciseHandRaiseLeft);
                    }
                }
                break;

                case "highthrowleft":
                if(gamestarted)
                {
                    // The pump-back animation plays on every throw; the pump, cooldown and event
                    // only happen when the first cooldown gate is open.
                    pumpinganimator.SetTrigger("WaterPumpingBack");
                    if (canstartocorutine)
                    {
                        if (canpump)
                        {
                            StartCoroutine(PumpWater());
                        }
                        StartCoroutine(CoolDown());
                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(MibevikEvent.ExerciseHighThrowLeft);
                        }
                    }
                }
                break;

                case "highthrowright":
                if(gamestarted)
                {
                    pumpinganimator.SetTrigger("WaterPumpingBack");
                    if (canstartocorutine)
                    {
                        if (canpump)
                        {
                            StartCoroutine(PumpWater());
                        }

                        StartCoroutine(CoolDown());
                        if (GameEventManager.instance != null)
                        {

                            GameEventManager.instance.AddEvent(MibevikEvent.ExerciseHighThrowRight);
                        }
                    }
                }
                break;

                default:
                break;
            }
        }

        /// <summary>
        /// Required by GestureListener; nothing happens when a gesture ends.
        /// </summary>
        public void OnGestureEnded(GenericGesture gesture)
        {
        }

       


    }
}
