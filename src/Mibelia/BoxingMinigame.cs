/*
 * Runs a timed boxing round driven by pose gestures. An intro loop demonstrates the moves until
 * the player closes the tutorial. After that, NextGesture picks a prompt, Update counts its timer
 * down and costs a heart when it expires, and OnGestureCompleted scores a matching gesture and
 * asks for the next one. The round clock starts only on the first correct gesture, and once
 * gameDuration has passed the next prompt becomes a knockout wait that a hook ends. The fields
 * currentGesture, timerRunning, started and waitingForKnockout decide which callbacks act, and
 * points flows to the end screen and BoxingManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using PriteFen;

namespace Mibelia
{
    public class BoxingMinigame : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// Sprite shown on the tutorial panel during the highlights step of ShowIntro.
        /// </summary>
        public Sprite tutorialCustomImage;

        [Header("Instructions")]
        public GameObject portraitInstructions;
        public GameObject landscapeInstructions;
        public TextMeshProUGUI portraitInstructionText;
        public GameObject portraitInstructionImage;
        public TextMeshProUGUI landscapeInstructionText;
        public GameObject landscapeInstructionImage;

        [Header("Minigame")]
        public TextMeshProUGUI hookDebugText;
        public GameObject poseView;
        /// <summary>
        /// Needs at least three entries: Start and Flash index hearts 0 to 2 and enable only those
        /// below health.
        /// </summary>
        public List<Image> hearts;
        public Image portraitTimerBar;
        public Image landscapeTimerBar;

        public Animator boxerAnimator;
        public ParticleSystem hitRight;
        public ParticleSystem hitLeft;
        public ParticleSystem hitJab;
        public GameObject targetLeft;
        public GameObject targetRight;
        public GameObject targetJab;
        public Image failFlash;
        public TextMeshProUGUI pointsText;
        /// <summary>
        /// Moved down and back up by Dodge; the new modifier hides an inherited member of the same
        /// name.
        /// </summary>
        public new Camera camera;
        public TextMeshProUGUI knockoutScoreText;
        public Image knockoutScoreImage;

        [Header("Intro")]
        public GameObject intro;
        public Animator instructionAnimator;
        public TextMeshProUGUI instructionText;
        public TextMeshProUGUI knockoutInstructions;

        [Header("Sounds")]
        public AudioSource audioSource;
        public AudioClip bellSound;
        public AudioClip hitSound;
        public AudioClip missSound;
        public AudioClip pointSound;

        /// <summary>
        /// Name of the prompted gesture; OnGestureCompleted accepts any gesture whose name contains
        /// it. It is null until the first prompt and empty after the game ends.
        /// </summary>
        private string currentGesture;
        /// <summary>
        /// Hearts left: starts at 3 and loses one per expired prompt. At 0 Update stops counting
        /// down.
        /// </summary>
        private int health;
        private int points = 0;
        /// <summary>
        /// True only while a prompt is waiting for an answer. NextGesture clears it during the
        /// pause between prompts, so the timer stands still and answers are refused.
        /// </summary>
        private bool timerRunning;
        /// <summary>
        /// Set by the first correct gesture. Until then Update does not count down, so the opening
        /// right-hook prompt waits as long as the player needs.
        /// </summary>
        private bool started;

        /// <summary>
        /// Seconds allowed per prompt: 3.5 by default, 5 at low cognitive difficulty. Each correct
        /// gesture after the first shortens it by 0.2, down to 1, so 3.5 reaches the floor after 13
        /// more hits.
        /// </summary>
        private float interval = 3.5f;
        /// <summary>
        /// Remaining seconds on the current prompt, reset to interval whenever a prompt is issued
        /// or expires.
        /// </summary>
        private float timer = 3.5f;

        /// <summary>
        /// Seconds after startTime at which NextGesture switches to the knockout wait; the last 15
        /// of them prompt hooks only.
        /// </summary>
        private float gameDuration = 30;
        /// <summary>
        /// Time.time of the first correct gesture, which starts the round clock.
        /// </summary>
        private float startTime;

        /// <summary>
        /// True from the end of the round until the first hook. While it is set, Update samples
        /// hook progress and OnGestureCompleted reacts only to hooks.
        /// </summary>
        private bool waitingForKnockout = false;
        /// <summary>
        /// Highest hook progress seen during the knockout wait; Knockout turns it into bonus
        /// points.
        /// </summary>
        private float knockoutStrength = 0;

        private PlayerController player;
        private UIMinigameCanvas minigameCanvas;

        /// <summary>
        /// Caches the minigame canvas when a UI controller exists; ShowIntro retries the lookup if
        /// it is still null.
        /// </summary>
        private void Awake()
        {
            if(UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            
        }
        /// <summary>
        /// Registers this listener and five gestures, shows the pose view, fills three hearts and
        /// picks the instruction layout by screen orientation. At a cognitive difficulty of 0.4 or
        /// lower it widens the prompt interval to 5 seconds.
        /// </summary>
        private void Start()
        {
            GestureManager.instance.RegisterListener(this);
            GestureManager.instance.RegisterGesture(new RightHookGesture());
            GestureManager.instance.RegisterGesture(new LeftHookGesture());
            GestureManager.instance.RegisterGesture(new RightJabGesture());
            GestureManager.instance.RegisterGesture(new LeftJabGesture());
            GestureManager.instance.RegisterGesture(new SquatGesture());

            if (poseView)
            {
                poseView.SetActive(true);
            }

            health = 3;
            for (int i = 0; i < 3; i++)
            {
                hearts[i].enabled = (i < health);
            }

            // Only a screen wider than tall counts as landscape; a square screen uses the portrait
            // layout.
            if(Screen.width > Screen.height)
            {
                portraitInstructions.SetActive(false);
                landscapeInstructions.SetActive(true);
            }
            else
            {
                portraitInstructions.SetActive(true);
                landscapeInstructions.SetActive(false);
            }

            if(MibevikData.Difficulty.cognitiveDifficulty <= 0.4f)
            {
                interval = 5;
            }

            // Set after the difficulty check so the first prompt gets the full, possibly widened,
            // time.
            timer = interval;
        }
        private void Update()
        {
            // Keeps a running maximum of right- and left-hook progress over every frame of the
            // wait. Knockout later converts it to points.
            if(waitingForKnockout)
            {
                knockoutStrength = Mathf.Max(knockoutStrength, GestureManager.instance.GetLastKnownGestureProgress("righthook"), GestureManager.instance.GetLastKnownGestureProgress("lefthook"));
            }

            hookDebugText.text = GestureManager.instance.GetLastKnownGestureProgress("righthook").ToString();

            // The countdown runs only during an active prompt of a started round with hearts left.
            // It stops here before the first correct gesture, between prompts and during the
            // knockout wait.
            if (!started || health <= 0 || !timerRunning)
            {
                return;
            }
            timer -= Time.deltaTime;

            // An expired prompt costs a heart. The boxer returns to normal speed and punches
            // unless the prompt was a dodge, the screen flashes, and the game either ends after
            // one second or moves on to the next prompt.
            if (timer <= 0)
            {

                portraitInstructionText.text = LocalizationManager.instance.GetText("I_TOOSLOW");
                landscapeInstructionText.text = LocalizationManager.instance.GetText("I_TOOSLOW");

                minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_TOOSLOW"));

                timer = interval;

                // A dodge prompt leaves the animator slowed by NextGesture, so its speed is
                // restored here; for a dodge no Punch trigger is set.
                boxerAnimator.speed = 1;
                if (currentGesture != "squat")
                {
                    boxerAnimator.SetTrigger("Punch");
                }
                StartCoroutine(Flash());
                // health drops at once, while Flash redraws the heart icons 0.2 seconds later.
                health--;
                minigameCanvas.LoseHeart();
                if (health <= 0)
                {
                    StartCoroutine(EndGameDelayed(1));
                }
                else
                {
                    StartCoroutine(NextGesture());
                }
            }

            // The bar shows the fraction of time left: 1.75 of 3.5 seconds fills it halfway.
            portraitTimerBar.fillAmount = timer / interval;
            landscapeTimerBar.fillAmount = timer / interval;
        }

        private void RegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new RightHookGesture());
                GestureManager.instance.RegisterGesture(new LeftHookGesture());
                GestureManager.instance.RegisterGesture(new RightJabGesture());
                GestureManager.instance.RegisterGesture(new LeftJabGesture());
                GestureManager.instance.RegisterGesture(new SquatGesture());
            }
        }

        /// <summary>
        /// Called from OnDestroy. The GestureManager check lets teardown go ahead when the manager
        /// no longer exists.
        /// </summary>
        private void UnregisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new RightHookGesture());
                GestureManager.instance.RemoveGesture(new LeftHookGesture());
                GestureManager.instance.RemoveGesture(new RightJabGesture());
                GestureManager.instance.RemoveGesture(new LeftJabGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        private void OnDestroy()
        {
            UnregisterGestures();
        }

        /// <summary>
        /// Starts the looping demo and, alongside it, the poll that starts the game once the player
        /// closes the tutorial.
        /// </summary>
        public void ShowExerciseInstructions()
        {
            StartCoroutine(ShowIntro());
            StartCoroutine(TutorialCloseChecker());
        }

        /// <summary>
        /// Enters the game without the tutorial. Unlike StartGame, it also enables the canvas and
        /// looks up the player, whose canStand the started branch of NextGesture reads.
        /// </summary>
        public void SkipExerciseInstructions()
        {
            player = FindObjectOfType<PlayerController>();
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenGameScreen();
            minigameCanvas.ShowHearts();
            minigameCanvas.HideTimer();

            audioSource.PlayOneShot(bellSound);

            StartCoroutine(NextGesture());
        }

        /// <summary>
        /// Polls once per frame, starting one frame after launch. StartGame stops every coroutine
        /// on this component, which ends the intro loop and this poll together.
        /// </summary>
        IEnumerator TutorialCloseChecker()
        {
            yield return null;
            while(true)
            {
                if(minigameCanvas.PlayerClosedTutorial())
                {
                    minigameCanvas.CloseTutorial();
                    StartGame();
                    yield break;
                }

                yield return null;
            }  
        }

        /// <summary>
        /// Loops until stopped. Each cycle plays the punch and dodge demo twice, at 13 real-time
        /// seconds per pass, then shows the raise-hand prompt for 4 seconds, so one cycle lasts 30
        /// seconds. Realtime waits keep it running even when Time.timeScale is 0.
        /// </summary>
        IEnumerator ShowIntro()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            Animator animator = minigameCanvas.GetTutorialExerciseAnimator();

            minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_BOXING_GAME"));

            // The title voice line plays only for players who cannot stand. The player reference
            // found here is also read later by NextGesture.
            player = FindObjectOfType<PlayerController>();
            if (!player.canStand)
            {
                AudioController.instance.PlayLocalizedVoice("Boxing_Title");
            }

            while (true)
            {
                for (int i = 0; i < 2; i++)
                {
                    minigameCanvas.ShowTutorialExerciseInstruction();
                    minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_BOXING_PUNCHES"));
                    animator.SetTrigger("RightHook");
                    yield return new WaitForSecondsRealtime(1);

                    animator.SetTrigger("LeftHook");
                    yield return new WaitForSecondsRealtime(1);

                    animator.SetTrigger("RightHook");
                    yield return new WaitForSecondsRealtime(1);


                    minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_BOXING_HIGHLIGHTS"));
                    minigameCanvas.ShowTutorialCustomImage(tutorialCustomImage);
                    yield return new WaitForSecondsRealtime(5);

                    minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_BOXING_DODGE"));
                    minigameCanvas.ShowTutorialExerciseInstruction();

                    animator.SetTrigger("Dodge");
                    yield return new WaitForSecondsRealtime(5);
                }

                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }

        /// <summary>
        /// StopAllCoroutines ends the intro loop and the close checker, along with any other
        /// coroutine of this component, before the first prompt is issued.
        /// </summary>
        private void StartGame()
        {
            StopAllCoroutines();
            minigameCanvas.OpenGameScreen();
            minigameCanvas.ShowHearts();
            minigameCanvas.HideTimer();

            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("RightHook");
            minigameCanvas.SetCornerExerciseText("");

            audioSource.PlayOneShot(bellSound);

            StartCoroutine(NextGesture());
        }

        IEnumerator Temp()
        {
            string[] triggers = new string[] { "LeftHook", "RightHook", "Dodge" };
            string[] instructions = new string[] { LocalizationManager.instance.GetText("I_LEFTHOOK"), LocalizationManager.instance.GetText("I_RIGHTHOOK"), LocalizationManager.instance.GetText("I_DODGE")};

            int repeat = 3;

            instructionAnimator.SetTrigger("RightHook");
            instructionText.text = "";

            yield return new WaitForSecondsRealtime(0.6f);

            for (int i = 0; i < repeat; i++)
            {
                for (int j = 0; j < triggers.Length; j++)
                {
                    instructionAnimator.SetTrigger(triggers[j]);
                    instructionText.text = instructions[j];

                    yield return new WaitForSecondsRealtime(1);
                }
            }
        }

        /// <summary>
        /// Clears the targets and timerRunning before any yield, so the old prompt can neither
        /// expire nor be answered during the pause. Three cases follow. After gameDuration it arms
        /// the knockout wait and issues no prompt. During the round it waits half an interval and
        /// picks a random move. Before the round starts it prompts a right hook at once, and
        /// completing that hook sets started.
        /// </summary>
        IEnumerator NextGesture()
        {
            string[] gestures = new string[] { "righthook", "lefthook", "squat", "jab" };
            string[] gesturesPretty = new string[] { LocalizationManager.instance.GetText("I_RIGHTHOOK"), LocalizationManager.instance.GetText("I_LEFTHOOK"), LocalizationManager.instance.GetText("I_DODGE"), "Jab"};
            string[] triggers = new string[] { "RightHook", "LeftHook", "Dodge", "Jab" };

            targetRight.SetActive(false);
            targetLeft.SetActive(false);
            targetJab.SetActive(false);
            timerRunning = false;

            boxerAnimator.SetInteger("Index", -1);
            // Once the round time has passed, the next prompt is replaced by the knockout wait:
            // a hook then knocks the boxer out.
            if (started && Time.time > startTime + gameDuration)
            {
                waitingForKnockout = true;
                knockoutInstructions.gameObject.SetActive(true);
            }
            else if (started)
            {
                // Scaled-time pause between prompts: 1.75 seconds at an interval of 3.5.
                yield return new WaitForSeconds(interval * 0.5f);
                int index = 0;
                // Random.Range with int bounds excludes the maximum. (0, 2) yields only the two
                // hooks and is used in the last 15 seconds of the round and for players who cannot
                // stand; (0, 3) adds the dodge.
                if(Time.time > startTime + gameDuration - 15)
                {
                    index = Random.Range(0, 2);
                }
                else if (!player.canStand)
                {
                    index = Random.Range(0, 2);
                }
                else
                {
                    index = Random.Range(0, 3);
                }
                

                // The gesture name, label, corner animation and boxer Index all come from the same
                // index, so the four arrays must stay aligned.
                currentGesture = gestures[index];
                minigameCanvas.SetCornerExerciseText(gesturesPretty[index]);
                minigameCanvas.GetCornerExerciseAnimator().SetTrigger(triggers[index]);

                boxerAnimator.SetInteger("Index", index);
                timer = interval;
                timerRunning = true;


                if (index == 0)
                {
                    targetRight.SetActive(true);
                    if (MibevikData.Difficulty.enableVoiceInstructions)
                    {
                        AudioController.instance.PlayLocalizedVoice("Boxing_Right_Hook");
                    }
                }
                else if (index == 1)
                {
                    targetLeft.SetActive(true);
                    if (MibevikData.Difficulty.enableVoiceInstructions)
                    {
                        AudioController.instance.PlayLocalizedVoice("Boxing_Left_Hook");
                    }
                }
                else if (index == 2)
                {
                    // The boxer's speed scales inversely with the interval: 0.2 / 3.5 gives about
                    // 0.057, so a longer prompt gives a slower incoming punch. Dodge or an expired
                    // timer sets the speed back to 1.
                    boxerAnimator.speed = 0.2f / interval;
                }
                else if (index == 3)
                {
                    targetJab.SetActive(true);
                }
            }
            else
            {
                // Before the round starts the prompt is always index 0, the right hook, with no
                // pause.
                int index = 0;
                currentGesture = gestures[index];
                minigameCanvas.SetCornerExerciseText(gesturesPretty[index]);
                minigameCanvas.GetCornerExerciseAnimator().SetTrigger(triggers[index]);

                boxerAnimator.SetInteger("Index", index);
                timer = interval;
                timerRunning = true;


                if (index == 0)
                {
                    targetRight.SetActive(true);
                    if (MibevikData.Difficulty.enableVoiceInstructions)
                    {
                        AudioController.instance.PlayLocalizedVoice("Boxing_Right_Hook");
                    }
                }
                else if (index == 1)
                {
                    targetLeft.SetActive(true);
                    if (MibevikData.Difficulty.enableVoiceInstructions)
                    {
                        AudioController.instance.PlayLocalizedVoice("Boxing_Left_Hook");
                    }
                }
                else if (index == 2)
                {
                    boxerAnimator.speed = 0.2f / interval;
                }
                else if (index == 3)
                {
                    targetJab.SetActive(true);
                }
            }
        }
        /// <summary>
        /// Runs after a missed prompt. After 0.2 seconds it syncs the hearts with health, plays the
        /// hit sound and makes the fail overlay fully opaque. It holds for 0.1 seconds, then fades
        /// alpha by 2 per second, about half a second, and ends at exactly 0.
        /// </summary>
        IEnumerator Flash()
        {
            yield return new WaitForSeconds(0.2f);
            for (int i = 0; i < 3; i++)
            {
                hearts[i].enabled = (i < health);
            }

            audioSource.PlayOneShot(hitSound);

            Color color = failFlash.color;
            color.a = 1;
            failFlash.color = color;

            yield return new WaitForSeconds(0.1f);

            while (color.a > 0)
            {
                color.a -= Time.deltaTime * 2;
                failFlash.color = color;

                yield return new WaitForEndOfFrame();
            }
            color.a = 0;
            failFlash.color = color;
        }

        /// <summary>
        /// Started on a successful squat. It restores animator speed and lowers the camera 0.2
        /// units at 1 unit per second, then plays the miss sound, waits 0.2 seconds and raises the
        /// camera back. Every position is an offset from the one captured at the start.
        /// </summary>
        public IEnumerator Dodge()
        {
            boxerAnimator.speed = 1;
            float camHeight = 0;
            Vector3 cameraPos = camera.transform.position;
            while (camHeight > -0.2f)
            {
                camHeight = Mathf.Max(camHeight - Time.deltaTime, -0.2f);
                camera.transform.position = cameraPos + new Vector3(0, camHeight, 0);

                yield return new WaitForEndOfFrame();
            }

            audioSource.PlayOneShot(missSound);
            yield return new WaitForSeconds(0.2f);

            while (camHeight < 0)
            {
                camHeight = Mathf.Min(camHeight + Time.deltaTime, 0);
                camera.transform.position = cameraPos + new Vector3(0, camHeight, 0);

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Reached when the hearts run out. It clears currentGesture and timerRunning first, so
        /// with started already true no later gesture passes OnGestureCompleted's check. It shows
        /// the end screen with stars for points at once and reports the result after delay seconds.
        /// </summary>
        IEnumerator EndGameDelayed(float delay)
        {
            targetRight.SetActive(false);
            targetLeft.SetActive(false);
            targetJab.SetActive(false);

            // update ui elements
            currentGesture = "";
            timerRunning = false;
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);

            yield return new WaitForSeconds(delay);
            OnGameEnd();
        }

        /// <summary>
        /// Shared by both endings. The BoxingManager lookup is null-conditional, so without a
        /// manager the points are not reported.
        /// </summary>
        private void OnGameEnd()
        {
            minigameCanvas.DisableCanvas();

            FindObjectOfType<BoxingManager>()?.MinigameEnd(points);
        }

        /// <summary>
        /// Accumulates points; the score text is refreshed only when one is assigned.
        /// </summary>
        public void AddPoints(int pointsToAdd)
        {
            points += pointsToAdd;
            if (pointsText) { pointsText.text = points.ToString(); }
        }



        /// <summary>
        /// Clears waitingForKnockout before its first yield, which runs inside StartCoroutine, so a
        /// second hook cannot start another knockout. It hides the targets, the instructions and
        /// both timer bars with their parents, then adds (int)(knockoutStrength * 3) points: a
        /// strength of 0.8 gives 2.4, truncated to 2.
        /// </summary>
        IEnumerator Knockout()
        {
            waitingForKnockout = false;

            targetRight.SetActive(false);
            targetLeft.SetActive(false);
            targetJab.SetActive(false);
            knockoutInstructions.gameObject.SetActive(false);
            portraitTimerBar.gameObject.SetActive(false);
            portraitTimerBar.transform.parent.gameObject.SetActive(false);

            landscapeTimerBar.gameObject.SetActive(false);
            landscapeTimerBar.transform.parent.gameObject.SetActive(false);


            boxerAnimator.SetTrigger("Knockout");
            yield return new WaitForSecondsRealtime(0.2f);

            // Plays the knockout almost frozen; speed goes back to 1 just before the game ends.
            boxerAnimator.speed = 0.05f;

            int knockoutPoints = (int)(knockoutStrength * 3);
            Debug.Log("Knockout strength: " + knockoutStrength + ", points: " + knockoutPoints);

            if (MibevikData.Difficulty.enableVoiceInstructions)
            {
                yield return new WaitForSecondsRealtime(0.5f);
                AudioController.instance.PlayLocalizedVoice("Boxing_Win");
            }

            AddPoints(knockoutPoints);

            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);

            yield return new WaitForSecondsRealtime(1);
            boxerAnimator.speed = 1f;
            OnGameEnd();
        }

        /// <summary>
        /// Listener callback for completed gestures. During the knockout wait only hooks count.
        /// Otherwise a gesture is accepted when the round has not started or a prompt is running,
        /// and its name contains currentGesture.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (waitingForKnockout)
            {
                if(gesture.Name == "righthook")
                {
                    hitRight.Play();
                    // The rotation depends on which hook landed: 160 degrees for a right hook, 200
                    // for a left. A left hook also shifts both knockout score displays 400 units
                    // to the left.
                    boxerAnimator.transform.localRotation = Quaternion.Euler(0, 160, 0);
                }
                else if (gesture.Name == "lefthook")
                {
                    hitLeft.Play();
                    boxerAnimator.transform.localRotation = Quaternion.Euler(0, 200, 0);
                    knockoutScoreImage.transform.parent.localPosition -= new Vector3(400, 0, 0);
                    knockoutScoreText.transform.parent.localPosition -= new Vector3(400, 0, 0);
                }
                else
                {
                    return;
                }

                audioSource.PlayOneShot(hitSound);
                portraitInstructionText.text = LocalizationManager.instance.GetText("I_KNOCKOUT");
                landscapeInstructionText.text = LocalizationManager.instance.GetText("I_KNOCKOUT");
                StartCoroutine(Knockout());
                return;
            }

            if (!started || timerRunning)
            {
                // Matching uses Contains rather than equality, so any gesture name that includes
                // the prompt matches. The null check covers the moment before the first prompt.
                if (currentGesture != null && gesture.Name.Contains(currentGesture))
                {
                    // The first match only starts the round clock. Each later match shortens the
                    // interval by 0.2 seconds, floored at 1.
                    if (started)
                    {
                        interval = Mathf.Max(interval - 0.2f, 1);
                    }
                    else
                    {
                        started = true;
                        startTime = Time.time;
                    }

                    // A dodge is recognised by the gesture's own name, while hooks and jab are
                    // recognised by the prompted name.
                    if (gesture.Name == "squat")
                    {
                        StartCoroutine(Dodge());
                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(MibevikEvent.ExerciseSquat);
                        }
                    }
                    else if (currentGesture == "righthook")
                    {
                        hitRight.Play();
                        audioSource.PlayOneShot(hitSound);
                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(MibevikEvent.ExerciseBoxingHookRight);
                        }
                        if (MibevikData.Difficulty.enableVoiceInstructions)
                        {
                            // Cuts whatever the UI controller's AudioSource is playing before the
                            // praise line starts.
                            UIController.instance.GetComponent<AudioSource>().Stop();
                            AudioController.instance.PlayLocalizedVoice("Boxing_Good");
                        }
                    }
                    else if (currentGesture == "lefthook")
                    {
                        hitLeft.Play();
                        audioSource.PlayOneShot(hitSound);
                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(MibevikEvent.ExerciseBoxingHookLeft);
                        }
                        if (MibevikData.Difficulty.enableVoiceInstructions)
                        {
                            UIController.instance.GetComponent<AudioSource>().Stop();
                            AudioController.instance.PlayLocalizedVoice("Boxing_Good");
                        }
                    }
                    else if (currentGesture == "jab")
                    {
                        hitJab.Play();
                        audioSource.PlayOneShot(hitSound);
                    }
                    portraitInstructionText.text = LocalizationManager.instance.GetText("I_GOOD");
                    landscapeInstructionText.text = LocalizationManager.instance.GetText("I_GOOD");
                    // Every accepted gesture, including the first, is worth 2 points.
                    AddPoints(2);
                    audioSource.PlayOneShot(pointSound);
                    StartCoroutine(NextGesture());
                }
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

    }

}
