/*
 * Runs a timed skiing round in which the avatar follows a spline at a speed the player builds up
 * with throw gestures and that decays by itself. Start registers the two throw gestures and places
 * four checkpoint or obstacle objects along the spline. The tutorial, or a direct StartGame call
 * from the manager, leads to StartGameDelayed, which arms the countdown that Timer checks each
 * frame. When time runs out, OnGameEnd shows the end screen and passes scoretextint to
 * SkiingMinigameManager. Speed lives in skispeed: gesture callbacks add to it, and Update copies
 * it to the spline follower, decays it and clamps it.
 */
using Dreamteck.Splines;
using System.Collections;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Mibelia
{
    public class SkiingMiniGame : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// This serialized default is always replaced in Start, because Start picks normal
        /// difficulty and sets 38 seconds.
        /// </summary>
        [SerializeField]
        private float gametime = 60;
        private bool tutorialshowing;
        private float starttime;

        public int scoretextint;

        UIMinigameCanvas minigamecanvas;
        bool gamestarted;
        PoseNetPoseDecoder posenet;

        public TextMeshProUGUI notification;

        public bool customerrighthandOK;

        public bool customerlefthandOK;

        public bool easygame;

        public bool normalgame;

        public bool hardgame;


        public PlayerGraphics playerGraphics;
        public GameObject avatar;
        public Animator animator;
        public float skispeed;
        public SplineFollower spline;

        public bool throwleft;
        public bool throwright;

        public GameObject checkpoint;

        public GameObject obstacleHitParticlePrefab;
        public AudioClip obsbtacleHitSFX;
        public GameObject obstacle;

        public bool gameended;

        private bool callgameend;

        public GameObject obstacles;

        // Start is called before the first frame update
        void Start()
        {
            // This flag lets OnGameEnd run its ending only once, even though Timer keeps calling
            // it every frame after time is up.
            callgameend = true;

            notification.enabled = false;
            
            // Register to gesture manager
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new HighThrowLeftGesture());
                GestureManager.instance.RegisterGesture(new HighThrowRightGesture());
            }
            

            // Get reference to minigame canvas
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }


            customerlefthandOK = true;
            customerrighthandOK = true;

            // The difficulty is fixed here, so with these values only the normal branches below
            // run in Start: 38 seconds and checkpoint objects.
            easygame = false;
            normalgame = true;
            hardgame = false;

            if (easygame == true && normalgame == false && hardgame == false)
            {
                gametime = 50;
            }

            else if (normalgame == true && easygame == false && hardgame == false)
            {
                gametime = 38;
            }



            if (easygame == true && normalgame == false && hardgame == false)
            {
                double co1 = 0;
                // Evaluates the spline at 0, 0.25, 0.5 and 0.75 of its length, which places four
                // objects evenly from the start, none at the very end.
                for (int i = 0; i < 4; i++)
                {
                    SplineResult result = spline.computer.Evaluate(co1);

                    var nObst = Instantiate(checkpoint, result.position, result.rotation);
                    nObst.transform.SetParent(obstacles.transform);
                    co1 += 0.25;
                }
            }

            else if (normalgame == true && hardgame == false && easygame == false)
            {
                double co2 = 0;
                for (int i = 0; i < 4; i++)
                {
                    SplineResult result = spline.computer.Evaluate(co2);

                    var nObst = Instantiate(checkpoint, result.position, result.rotation);
                    nObst.transform.SetParent(obstacles.transform);
                    co2 += 0.25;
                }
            }

            else if (hardgame == true && normalgame == false && easygame == false)
            {
                double co3 = 0;
                for (int i = 0; i < 4; i++)
                {
                    SplineResult result = spline.computer.Evaluate(co3);

                    // Hard difficulty places the obstacle prefab in place of the checkpoint. Every
                    // placed object is parented under the obstacles container.
                    var nObst = Instantiate(obstacle, result.position, result.rotation);
                    nObst.transform.SetParent(obstacles.transform);
                    co3 += 0.25;
                }

            }
        }

        // Update is called once per frame
        void Update()
        {
            if (gamestarted && !gameended)
            {
                Timer();
            }

            // The follower gets this frame's value before the decay and clamps below, so it always
            // uses the speed as it stood at the end of the previous frame plus any gesture boosts
            // since.
            spline.followSpeed = skispeed;

            if (skispeed > 0) {
                // Decays by 2 units per second, so a single +6 boost from a gesture fades to 0 in
                // about 3 seconds.
                skispeed -= Time.deltaTime * 2f;

            }
            if (skispeed < 0) {
                skispeed = 0;
            }

            // Caps the speed at 20, which is reached after four quick boosts of 6 (24 clamped to
            // 20).
            if(skispeed >= 20) {
                skispeed = 20f;
            }
        }


        /// <summary>
        /// Plays the hit feedback for a collision with an obstacle: red flash and particles on the
        /// obstacle if it has an ObstacleEffect, a flash on the player graphics, the hit sound
        /// unless playSound is false, and a particle burst. It then knocks the avatar down. The
        /// showNotification and playAnimation parameters are not read here.
        /// </summary>
        public void HitObstacle(GameObject obstacle, bool showNotification = true, bool playSound = true, bool playAnimation = true)
        {
            if (obstacle != null)
            {
                ObstacleEffect obstacleEffect = obstacle.GetComponent<ObstacleEffect>();

                if (obstacleEffect)
                {
                    obstacleEffect.FlashColor(Color.red);
                    obstacleEffect.HitParticles();
                }
            }

            if (playerGraphics) playerGraphics.FlashColor();

            if (obsbtacleHitSFX)
            {
                if (playSound) AudioController.PlayClipAt(obsbtacleHitSFX, transform.position);
            }

            if (obstacleHitParticlePrefab)
            {
                Debug.Log("obastcle hit");
                // The burst spawns 2 units above and 3 units ahead of the avatar. It is parented
                // to this object and destroyed after 4 seconds.
                GameObject particle = Instantiate(obstacleHitParticlePrefab,
                    avatar.transform.position + Vector3.up * 2 + avatar.transform.forward * 3, Quaternion.identity);

                particle.transform.SetParent(transform);
                Debug.Log(particle);
                Destroy(particle, 4f);
            }

            StartCoroutine(FallDown());

        }


        /// <summary>
        /// Hands the avatar to the Animator for a short fall. The pose-driven GenericAvatar is
        /// switched off and reset, and the Fall trigger fires. Pose control returns after 0.4
        /// seconds, and the Animator goes back to its previous enabled state after another 0.3
        /// seconds, 0.7 seconds in total.
        /// </summary>
        public IEnumerator FallDown()
        {
            var embodiedAvatar = avatar.GetComponent<GenericAvatar>();
            embodiedAvatar.enabled = false;
            embodiedAvatar.ResetPose();

            // The Animator's enabled state is remembered so the end of the fall restores it rather
            // than leaving it forced on.
            bool animatorEnabled = animator.enabled;

            animator.enabled = true;
            animator.SetTrigger("Fall");

            yield return new WaitForSeconds(0.4f);

            embodiedAvatar.enabled = true;
            yield return new WaitForSeconds(0.3f);

            animator.enabled = animatorEnabled;
        }

        /// <summary>
        /// Shows a fixed text prompt for 2 seconds and then hides it again.
        /// </summary>
        public IEnumerator PrintNotification()
        {

            notification.text = $"SQUAT!".ToString();
            notification.enabled = true;

            yield return new WaitForSeconds(2f);
            notification.enabled = false;
        }

        public void ShowTutorial()
        {
            // Get reference to minigame canvas
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            // Start the tutorial
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        /// <summary>
        /// Loops until StartGame stops all coroutines: it shows the instruction for 4 seconds and
        /// then the raise-hand prompt for 4 seconds. Realtime waits keep the cycle running even if
        /// the time scale is zero.
        /// </summary>
        IEnumerator Tutorial()
        {
            tutorialshowing = true;

            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();

            while (true)
            {
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_SKIING"));
                minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_SKIING_ARMS"));
                AudioController.instance.PlayLocalizedVoice("Skiing_Tutorial");

                yield return new WaitForSecondsRealtime(4f);

                minigamecanvas.ShowRaiseHandPrompt();

                yield return new WaitForSecondsRealtime(4f);
            }
        }

        IEnumerator TutorialCloseChecker()
        {
            // Skips one frame before polling, so the canvas has opened the tutorial before the
            // check runs.
            yield return null;

            while (tutorialshowing)
            {
                if (minigamecanvas.PlayerClosedTutorial())
                {
                    // StartGame stops every coroutine on this component, both this checker and the
                    // Tutorial loop, so the yield break only ends the current step.
                    StartGame();

                    yield break;
                }

                yield return null;
            }
        }


        public void StartGame()
        {
            // Clears the tutorial coroutines, and any earlier start sequence, before starting
            // fresh.
            StopAllCoroutines();

            StartCoroutine(StartGameDelayed());
        }

        IEnumerator StartGameDelayed()
        {
            minigamecanvas.OpenGameScreen();

            minigamecanvas.ShowTimer();
            // Shows the full time, e.g. "38.0", while the countdown is still frozen.
            minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));

            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
            minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_SKIING_MOVE"));
            
            yield return new WaitForSeconds(1f);

            // The countdown starts 1 second after the game screen opens: starttime and gamestarted
            // are only set after that wait.
            starttime = Time.time;
            
            gamestarted = true;
            tutorialshowing = false;
            yield return new WaitForSeconds(2f);
        }


        /// <summary>
        /// Updates the on-screen countdown from starttime and ends the game when it runs out.
        /// </summary>
        void Timer()
        {

            // E.g. with gametime 38 and starttime 10, at Time.time 30 the else branch shows
            // "18.0", and from Time.time 48 on this branch runs.
            if ((Time.time - starttime) >= gametime) // MYÖS NÄYTTÖ MERKIN PÄIVITYS
            {
                gameended = true;
                minigamecanvas.SetTimerText("0.0");

                // Timer keeps running on later frames until gameended stops it in Update, and the
                // callgameend check keeps OnGameEnd from restarting the ending.
                if (callgameend) {
                    OnGameEnd();
                }
            }
            else
            {
                minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
            }

        }



        /// <summary>
        /// Shows the end screen with stars from scoretextint, waits 3 seconds, closes the canvas
        /// and passes the score to SkiingMinigameManager. That manager forwards the score to the
        /// callback it stored, if one is present.
        /// </summary>
        IEnumerator GameEnding()
        {
            //Game ended and start off by showing how many points were garnered
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3);
            minigamecanvas.DisableCanvas();

            SkiingMinigameManager manager = FindObjectOfType<SkiingMinigameManager>();

            if (manager != null)
            {
                manager.MinigameEnd(scoretextint);
            }
        }

        public void StopGame()
        {
        }

        public void OnGameEnd()
        {
            // Clearing the flag before starting the coroutine makes later calls return at once, so
            // GameEnding starts only once.
            if (!callgameend) return;
            callgameend = false;
            // Zeroing skispeed stops the skier, because Update copies it to the spline follower.
            skispeed = 0;
            StartCoroutine(GameEnding());
        }

        void OnDestroy()
        {
            // Unregister from gesture manager
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveListener(this);
            }
        }

        ///-----------------------------------------HANDLERS

        /// gestureluistelija seuraa onko gestureja suoritettu ja onnistuiko se, jos onnistui niin mitä halutaan tapahtuvan.


        public void OnGestureCompleted(GenericGesture gesture)
        {
            // The two gesture flags persist across callbacks, so a left throw and a right throw
            // arriving in separate calls, in either order, can combine.
            switch (gesture.Name)
            {
                case ("highthrowleft"):
                    throwleft = true;
                    break;
                case ("highthrowright"):
                    throwright = true;
                    break;
            }

            // Normal and hard need both throws before a boost: e.g. a left throw only sets
            // throwleft, and the following right throw adds 6 and clears both flags.
            if (normalgame == true && hardgame == false && easygame == false)
            {
                if (throwright && throwleft && gameended == false)
                {
                    skispeed += 6;
                    throwleft = false;
                    throwright = false;
                }
            }

            if (hardgame == true && normalgame == false && easygame == false)
            {
                if (throwright && throwleft && gameended == false)
                {
                    skispeed += 6;
                    throwleft = false;
                    throwright = false;
                }
            }

            // Easy counts each throw on its own: every completed throw adds 6 and clears both
            // flags.
            if (easygame == true && normalgame == false && hardgame == false)
            {
                if (throwleft)
                {
                    skispeed += 6;
                    throwleft = false;
                    throwright = false;
                }

                if (throwright && gameended == false)
                {
                    skispeed += 6;
                    throwleft = false;
                    throwright = false;
                }
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }






    }
}    
