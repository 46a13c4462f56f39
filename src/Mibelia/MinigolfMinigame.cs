/*
 * Runs a two-stage minigolf game. Each frame an aim line swings back and forth, and a shot (Space
 * key or a registered low-throw gesture) pushes the ball along the aim line's forward direction.
 * Every shot starts SpeedDown, which damps the ball until it is slow enough to stop, and CoolDown,
 * which blocks shooting for five seconds and hides one ball icon. Once shotsleft hits zero, or
 * CoolDown's icon index reaches 6, issecondgameactive switches everything to the second camera,
 * ball and aim line. The tutorial coroutines lead to StartGame, and Timer opens the end screen
 * once gametime has run out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;
using System.Runtime.ConstrainedExecution;

namespace Mibelia
{
    /// <summary>
    /// Implements GestureListener so the gesture manager can deliver the two throw gestures that
    /// Start registers to OnGestureCompleted.
    /// </summary>
    public class MinigolfMinigame : MonoBehaviour, GestureListener

    {
        /// <summary>
        /// Guards Timer so OnGameEnd runs only once after time runs out, even though Timer keeps
        /// being called every frame.
        /// </summary>
        public bool callgameend = true;
        private bool tutorialshowing = false;
        private float starttime;
        /// <summary>
        /// Shown as end stars and passed to MinigolfManager in GameEnding; this class reads it but
        /// never adds to it.
        /// </summary>
        public int scoretextint = 0;

        private UIMinigameCanvas minigamecanvas;

        /// <summary>
        /// Length of the round in seconds; Timer counts down from it.
        /// </summary>
        [SerializeField] private float gametime;

        private bool gamestarted = false;
        private PoseNetPoseDecoder posenet;

        public TextMeshProUGUI notification;

        //pallon määrä
        public GameObject[] icons;

        public bool customerrighthandOK;
        public bool customerlefthandOK;

        public GameObject ball;
        public GameObject ball2;
        public Transform throwpoint;
        public Transform throwpoint2;
        public Transform aimline;
        public Transform aimline2;

        bool lineAim = true;
        bool lineAim2 = true;

        /// <summary>
        /// The swing is bounded to ±20 degrees at 10 degrees per second, so a full sweep from -20
        /// to 20 takes 4 seconds. At 60 fps each frame adds about 0.167 degrees.
        /// </summary>
        private float maxAimLineRotationAngle = 20f;
        /// <summary>
        /// Both aim lines share this angle and direction, so the second stage's line starts
        /// wherever the first one stopped.
        /// </summary>
        public float currentAimLineRotationAngle = 0f;
        private float aimLineRotationDirection = 1;
        private float aimLineSpeed = 10f;

        /// <summary>
        /// Impulse magnitude along the aim line; the ball's velocity changes by shotspeed divided
        /// by its Rigidbody mass.
        /// </summary>
        public float shotspeed = 6f;

        public bool collision;
        public GameObject hole;
        public GameObject hole2;
        public float speed;
        public float speed2;
        /// <summary>
        /// Starts at 5, and the first stage ends when it reaches 0. During the second stage Update
        /// resets it to 4 every frame.
        /// </summary>
        public int shotsleft = 5;
        /// <summary>
        /// Cleared by CoolDown when a shot fires and set again five seconds later; every shot path
        /// checks it.
        /// </summary>
        public bool canshoot = true;

        public Rigidbody rb;
        public Rigidbody rb2;

        public MinigolfCollisionCheck collisioncheck;
        public MinigolfCollisionCheck2 collisioncheck2;

        public bool issecondgameactive;

        public Camera firstcam;
        public Camera secondcam;

        public AudioSource audiosource;
        public AudioClip audioclip;

        public bool ballstopped = false;

        /// <summary>
        /// Makes the icon re-enable in Update happen only on the first frame of the second stage.
        /// </summary>
        private bool setballsonce = true;

        public int secondgameindex;
        /// <summary>
        /// Unlike secondgameindex, this starts at 0 and is not exposed to the inspector.
        /// </summary>
        int firstgameindex = 0;
        public AudioClip canShootClip;
        public AudioClip shotClip;
        void Start()
        {
            // Gesture registration is skipped when there is no GestureManager; the Space key still
            // works then.
            if (GestureManager.instance) {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
                GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
            }

            // The icons are hidden here and only shown by StartGameDelayed, so the ball count
            // appears once the game screen opens.
            notification.enabled = false;

            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].SetActive(false);
            }

            customerlefthandOK = true;
            customerrighthandOK = true;
            firstcam.enabled = true;
            secondcam.enabled = false;
            issecondgameactive = false;
            callgameend = true;
        }

        private void Update()
        {
            if (gamestarted)
            {
                Timer();
            }

            if (!issecondgameactive) // EKA PALLO PELI AKTIIVINEN??
            {
                // speed is only sampled while the first stage is active; SpeedDown's first-stage
                // loop uses it to decide when to stop the ball.
                speed = ball.GetComponent<Rigidbody>().velocity.magnitude;

                if (lineAim) // JOS HEITTOVIIVA AKTIIVISENA 
                {
                    // When the angle overshoots a bound it is clamped back and the direction
                    // flips. For example, 20.1 becomes 20 with direction -1, and the next frame
                    // moves it to about 19.83.
                    if (currentAimLineRotationAngle > maxAimLineRotationAngle)
                    {
                        this.aimLineRotationDirection = -1f;
                        currentAimLineRotationAngle = maxAimLineRotationAngle;
                    }
                    if (currentAimLineRotationAngle < -maxAimLineRotationAngle)
                    {
                        this.aimLineRotationDirection = 1f;
                        currentAimLineRotationAngle = -maxAimLineRotationAngle;
                    }
                    this.currentAimLineRotationAngle += this.aimLineSpeed * Time.deltaTime * this.aimLineRotationDirection;
                    this.aimline.localRotation = Quaternion.Euler(0f, this.currentAimLineRotationAngle, 0f);
                }

                if (shotsleft == 0) //JOS PALLOJA 0 VAIHA SECOND GAME PÄÄLLE
                {
                    issecondgameactive = true;
                }

            }

            if (issecondgameactive)
            {
                // Runs only on the first frame of the second stage, showing every icon again for
                // the new set of balls.
                if (setballsonce)
                {
                    foreach (GameObject i in icons)
                    {
                        i.gameObject.SetActive(true);
                    }
                    setballsonce = false;
                }

                shotsleft = 4; //PALLOJA HEITTÄJÄÄN 
                firstcam.enabled = false;
                secondcam.enabled = true;

                // Clamps only upward: a ball above 2.28 is pulled down to it, while a ball below
                // is left alone.
                if (ball2.transform.position.y >= 2.28f) // Pitää pallon samalla korkeudella 
                {
                    Vector3 pos = ball2.transform.position;
                    pos.y = 2.28f;
                    ball2.transform.position = pos;
                }

                speed2 = ball2.GetComponent<Rigidbody>().velocity.magnitude;
                // Below 0.4 the second ball is stopped outright on every frame, without waiting
                // for SpeedDown's lower threshold.
                if (speed2 <= 0.4)
                {
                    ball2.GetComponent<Rigidbody>().velocity = Vector3.zero;

                }

                if (lineAim2) // JOS HEITTÄJÄN AMMUNTALINJA AKTIIVINEN
                {
                    if (currentAimLineRotationAngle > maxAimLineRotationAngle)
                    {
                        this.aimLineRotationDirection = -1f;
                        currentAimLineRotationAngle = maxAimLineRotationAngle;
                    }
                    if (currentAimLineRotationAngle < -maxAimLineRotationAngle)
                    {
                        this.aimLineRotationDirection = 1f;
                        currentAimLineRotationAngle = -maxAimLineRotationAngle;
                    }
                    this.currentAimLineRotationAngle += this.aimLineSpeed * Time.deltaTime * this.aimLineRotationDirection;
                    // Unlike the first aim line, this one is tilted 2 degrees about x.
                    this.aimline2.localRotation = Quaternion.Euler(2f, this.currentAimLineRotationAngle, 0f);
                }

            }


            if (Input.GetKeyDown(KeyCode.Space)) //NÄPPÄINSYÖTE
            {
                speed = 1;
                speed2 = 1;
                // Only one of the two branches can fire per press. StartCoroutine runs CoolDown up
                // to its first yield at once, so canshoot is already false when the second branch
                // checks it, even if CoolDown has just switched stages.
                if (issecondgameactive == false && canshoot && gamestarted == true) //AMMU PALLOA 
                {
                    audiosource.PlayOneShot(shotClip);
                    // ForceMode.Impulse applies the whole push at once, in the direction the
                    // swinging aim line currently faces.
                    ball.GetComponent<Rigidbody>().AddForce(aimline.forward * shotspeed, ForceMode.Impulse);
                    throwpoint.gameObject.SetActive(false);
                    shotsleft -= 1;

                    StartCoroutine(SpeedDown());
                    StartCoroutine(CoolDown());

                    // The aim line is shortened to 0.83 on z after the first shot, and nothing in
                    // this class restores it.
                    aimline.transform.localScale = new Vector3(1, 1, 0.83f);
                }

                if (issecondgameactive == true && canshoot && gamestarted == true) //AMMU PALLOA 2
                {
                    audiosource.PlayOneShot(shotClip);
                    ball2.GetComponent<Rigidbody>().AddForce(aimline2.forward * shotspeed, ForceMode.Impulse);
                    throwpoint2.gameObject.SetActive(false);

                    shotsleft -= 1;

                    StartCoroutine(SpeedDown());
                    StartCoroutine(CoolDown());

                    aimline2.transform.localScale = new Vector3(1, 1, 0.83f);
                }
            }
        }

        /// <summary>
        /// Waits 0.5 s, then multiplies the active ball's velocity by 0.9 every 0.2 s (first stage)
        /// or 0.3 s (second) until the sampled speed falls below its threshold, then zeroes it. For
        /// example, from a speed of 6 with no other drag, 6 × 0.9^n drops below 0.07 after 43
        /// steps, about 8.6 s. The counter limits the loop to about 10,000 steps.
        /// </summary>
        IEnumerator SpeedDown()
        {
            yield return new WaitForSeconds(0.5f);
            // The stage is read after the initial wait. Because the two checks are separate ifs, a
            // stage switch during the first loop makes the second loop run afterwards.
            if (issecondgameactive == false)
            {

                for (double i = 0; i < 1000; i += 0.1)
                {
                    yield return new WaitForSeconds(0.2f);
                    ball.GetComponent<Rigidbody>().velocity = ball.GetComponent<Rigidbody>().velocity * 0.9f;

                    if (speed <= 0.07)
                    {
                        ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
                        break;
                    }
                }
            }

            if (issecondgameactive == true)
            {

                for (double i = 0; i < 1000; i += 0.1)
                {
                    yield return new WaitForSeconds(0.3f);

                    ball2.GetComponent<Rigidbody>().velocity = ball2.GetComponent<Rigidbody>().velocity * 0.9f;

                    // Uses speed2, which Update refreshes every frame of the second stage.
                    if (speed2 <= 0.025)
                    {
                        ball2.GetComponent<Rigidbody>().velocity = Vector3.zero;
                        break;
                    }
                }
            }
        }

        public void ShowTutorial()
        {
            // Fetches the canvas here as well, because ShowTutorial may be called before Start has
            // looked it up.
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        /// <summary>
        /// Loops until StartGame stops it, alternating the instruction text and voice with the
        /// raise-hand prompt every 4 seconds. Real-time waits keep it running even if the time
        /// scale is zero.
        /// </summary>
        IEnumerator Tutorial()
        {
            tutorialshowing = true;
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();

            while (true)
            {
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_MINIGOLF"));
                minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_MINIGOLF_TUTORIAL"));
                AudioController.instance.PlayLocalizedVoice("Minigolf_Tutorial");
                yield return new WaitForSecondsRealtime(4);

                minigamecanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }

        IEnumerator TutorialCloseChecker()
        {
            yield return null;
            // Polls once per frame; when the player closes the tutorial it calls StartGame and
            // exits.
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
            // Ends the endless Tutorial loop and the close checker before the game screen is
            // built.
            StopAllCoroutines();
            minigamecanvas.ShowPoseView();
            StartCoroutine(StartGameDelayed());

        }

        /// <summary>
        /// Lays out the game screen, then waits one second before setting starttime and
        /// gamestarted, so the clock and shots start only after the screen is shown.
        /// </summary>
        IEnumerator StartGameDelayed()
        {
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenGameScreen();
            minigamecanvas.ShowTimer();
            minigamecanvas.HideHearts();
            minigamecanvas.ShowPoseView();
            foreach (GameObject i in icons)
            {
                i.gameObject.SetActive(true);
            }
            // F1 with the invariant culture always uses a dot separator, so 60 shows as "60.0".
            minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));
            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
            minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_MINIGOLF_HIT"));

            yield return new WaitForSeconds(1f);

            starttime = Time.time;
            gamestarted = true;
            tutorialshowing = false;

            yield return new WaitForSeconds(2f);
        }

        /// <summary>
        /// Called every frame once gamestarted is set, and it never clears gamestarted. Remaining
        /// time is gametime minus elapsed time: with gametime 60 and 12.34 s elapsed it shows
        /// "47.7". After time is up it writes "0.0" each frame.
        /// </summary>
        void Timer()
        {
            if ((Time.time - starttime) >= gametime)
            {
                minigamecanvas.SetTimerText("0.0");
                if (callgameend)
                {
                    OnGameEnd();
                    callgameend = false;
                    return;
                }
            }
            else
            {
                minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
            }
        }

        IEnumerator GameEnding()
        {
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3);
            // FindObjectOfType returns null when no MinigolfManager is in the scene, and the ?.
            // then skips the call.
            FindObjectOfType<MinigolfManager>()?.MinigameEnd(scoretextint);
        }

        public void StopGame()
        {
        }

        public void OnGameEnd()
        {
            StartCoroutine(GameEnding());
        }

        /// <summary>
        /// Clears canshoot immediately, hides the icon for this shot and advances its index, waits
        /// five seconds, then allows shooting again. If the first-stage index has reached 6, the
        /// stage flips here, and the separate second check then also hides icons[secondgameindex]
        /// in the same call.
        /// </summary>
        IEnumerator CoolDown()
        {
            canshoot = false;

            if (issecondgameactive == false)
            {
                if (firstgameindex == 6)
                {
                    issecondgameactive = true;
                }

                icons[firstgameindex].gameObject.SetActive(false);
                firstgameindex += 1;

            }

            if (issecondgameactive == true)
            {
                icons[secondgameindex].gameObject.SetActive(false);
                secondgameindex += 1;

                Debug.Log(secondgameindex);
                Debug.Log(issecondgameactive);
                Debug.Log(callgameend);
            }

            yield return new WaitForSeconds(5f);
            canshoot = true;

            // The "Shoot!" prompt and sound play only when collisioncheck2 does not deny shooting,
            // but canshoot is re-enabled either way.
            if (collisioncheck2.shootDenied == false)
            {
                audiosource.PlayOneShot(canShootClip);
                notification.text = ("Shoot!").ToString();
                notification.enabled = true;
                yield return new WaitForSeconds(1.5f);
                notification.enabled = false;
            }

        }

        /// <summary>
        /// Both gestures repeat the Space-key shot logic with the same guards. The right-hand
        /// branch plays no shot sound, and in the first stage it starts CoolDown before SpeedDown.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            switch (gesture.Name)
            {
                case "lowthrowleft":
                    speed = 1;
                    speed2 = 1;
                    // Records whether a shot actually fired, so an exercise event is logged only
                    // for throws that counted.
                    bool leftthrown = false;
                    if (issecondgameactive == false && canshoot && gamestarted)
                    {
                        audiosource.PlayOneShot(shotClip);
                        ball.GetComponent<Rigidbody>().AddForce(aimline.forward * shotspeed, ForceMode.Impulse);
                        throwpoint.gameObject.SetActive(false);
                        shotsleft -= 1;

                        StartCoroutine(SpeedDown());
                        StartCoroutine(CoolDown());

                        aimline.transform.localScale = new Vector3(1, 1, 0.83f);
                        leftthrown = true;
                    }

                    if (issecondgameactive == true && canshoot && gamestarted)
                    {
                        audiosource.PlayOneShot(shotClip);
                        ball2.GetComponent<Rigidbody>().AddForce(aimline2.forward * shotspeed, ForceMode.Impulse);
                        throwpoint2.gameObject.SetActive(false);
                        shotsleft -= 1;

                        StartCoroutine(SpeedDown());
                        StartCoroutine(CoolDown());

                        aimline2.transform.localScale = new Vector3(1, 1, 0.83f);
                        leftthrown = true;
                    }

                    if (leftthrown && GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseLowThrowLeft, "");
                    }
                    break;

                case "lowthrowright":
                    speed = 1;
                    speed2 = 1;
                    bool rightthrown = false;
                    if (issecondgameactive == false && canshoot && gamestarted)
                    {
                        ball.GetComponent<Rigidbody>().AddForce(aimline.forward * shotspeed, ForceMode.Impulse);
                        throwpoint.gameObject.SetActive(false);
                        shotsleft -= 1;

                        StartCoroutine(CoolDown());
                        StartCoroutine(SpeedDown());

                        aimline.transform.localScale = new Vector3(1, 1, 0.83f);
                        rightthrown = true;
                    }

                    if (issecondgameactive == true && canshoot && gamestarted)
                    {
                        ball2.GetComponent<Rigidbody>().AddForce(aimline2.forward * shotspeed, ForceMode.Impulse);
                        throwpoint2.gameObject.SetActive(false);

                        shotsleft -= 1;

                        StartCoroutine(SpeedDown());
                        StartCoroutine(CoolDown());

                        aimline2.transform.localScale = new Vector3(1, 1, 0.83f);
                        rightthrown = true;
                    }

                    if (rightthrown && GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseLowThrowRight, "");
                    }
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
    }
}
