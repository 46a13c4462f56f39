/*
 * Runs a 45-second tennis rally against a launched ball. Gesture callbacks open short swing
 * windows that record the peak gesture progress. When the ball reaches the player, HitBallDelayed
 * samples those windows and returns the ball with that force. A missed ball or one reaching the
 * far end is raised back to the launch point and relaunched. Points grow per hit and per far-end
 * ball, and three times that total goes to the end stars and the manager.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Mibelia
{
    public class TennisMinigame : MonoBehaviour, GestureListener, IMinigame
    {
        public TextMeshProUGUI debugText;
        public TextMeshProUGUI debug2Text;
        public Transform launchPoint;
        public Transform tennisBall;
        public Rigidbody tennisBallRb;
        public AudioSource tennisAudio;
        public AudioClip[] hitClips;
        public GameObject scoreParticle;
        public ParticleSystem launchParticleSystem;
        public int points;

        PoseNetPoseDecoder poseNet;
        /// <summary>
        /// Stays -1 until StartDelay sets it, and Timer does nothing while it is not positive.
        /// </summary>
        float gameStartTime = -1;
        readonly float gameDuration = 45;
        bool rightSwing = false;
        bool leftSwing = false;
        float rightForce = 0;
        float leftForce = 0;
        /// <summary>
        /// Seconds a swing window stays open while its peak progress is tracked.
        /// </summary>
        readonly float swingDuration = 0.5f;
        /// <summary>
        /// Set three seconds in the past so the 0.5 second hit cooldown never blocks the first hit.
        /// </summary>
        float lastHitTime = 0;
        UIMinigameCanvas minigameCanvas;
        /// <summary>
        /// Also set during StartGame's one-second delay, which holds the timer.
        /// </summary>
        bool tutorialShowing;
        /// <summary>
        /// Keeps Timer from ending the game twice.
        /// </summary>
        bool gameEnding;

        void Start()
        {
            RegisterGestures();
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }
            poseNet.LaunchPoseNet();
            if (GenericPoseManager.instance)
                GenericPoseManager.instance.Recalibrate();

            if (tennisBall)
            {
               
                tennisBallRb = tennisBall.GetComponent<Rigidbody>();
            }

            lastHitTime = Time.time - 3;

            if(EnvironmentController.instance != null)
                EnvironmentController.instance.InstantTransitionToNight();
        }

        void RegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new RightHookGesture());
                GestureManager.instance.RegisterGesture(new LeftHookGesture());
                GestureManager.instance.RegisterGesture(new LeftOutwardSwing());
                GestureManager.instance.RegisterGesture(new RightOutwardSwing());
            }
        }

        void OnDestroy()
        {
            if (GestureManager.instance)
            {
                // Passes new instances of the four gesture types registered in RegisterGestures,
                // then drops the listener.
                GestureManager.instance.RemoveGesture(new RightHookGesture());
                GestureManager.instance.RemoveGesture(new LeftHookGesture());
                GestureManager.instance.RemoveGesture(new LeftOutwardSwing());
                GestureManager.instance.RemoveGesture(new RightOutwardSwing());
                GestureManager.instance.RemoveListener(this);
            }
        }

        void Update()
        {
            if (tutorialShowing)
                return;

            Timer();
        }

        void LaunchBall()
        {
            tennisBall.transform.position = launchPoint.transform.position;
            tennisBallRb.velocity = Vector3.zero;
            // The direction is a random point on a cap around the launch point's rotation, and the
            // impulse scales it by 3.5.
            Vector3 launchVelocity = MibevikMath.GetPointOnUnitSphereCap(launchPoint.rotation, 2f);
            tennisBallRb.AddForce(launchVelocity * 3.5f, ForceMode.Impulse);
            launchParticleSystem.Play();
            PlayHitAudio();
        }

        void HitBall(float force)
        {
            // At most one hit every 0.5 seconds, which also collapses HitBallDelayed's three
            // checks into one hit.
            if (Time.time - lastHitTime < 0.5f)
                return;

            debug2Text.text = string.Format("Hit: {0}", force.ToString("F3"));
            // Sends the ball back along its incoming line; the unit vector makes the impulse size
            // equal force, such as a 0.8 swing peak tripled to 2.4.
            Vector3 oldVelocity = tennisBallRb.velocity.normalized;
            tennisBallRb.velocity = Vector3.zero;
            tennisBallRb.AddForce(oldVelocity * -1 * force, ForceMode.Impulse);

            lastHitTime = Time.time;

            points++;

            PlayHitAudio();
        }

        void PlayHitAudio()
        {
            // Integer Random.Range excludes the upper bound, so any clip index can be picked.
            tennisAudio.PlayOneShot(hitClips[Random.Range(0, hitClips.Length)]);
        }

        public void BallMissed()
        {
            debug2Text.text = "Missed";
            StartCoroutine(LaunchBallDelayed());
        }

        IEnumerator LaunchBallDelayed()
        {
            yield return new WaitForSeconds(1);

            // Kinematic during the rise so physics leaves the hand-placed ball alone; it rises
            // from one unit below the launch point over about a second, waits one to two seconds,
            // then launches.
            tennisBallRb.isKinematic = true;
            Vector3 riseStart = launchPoint.position;
            riseStart.y -= 1;
            tennisBall.position = riseStart;
            float timer = 0;

            while (timer < 1)
            {
                timer += Time.deltaTime;
                // Lerp clamps t, so a last frame past 1 still ends exactly on the launch point.
                tennisBall.transform.position = Vector3.Lerp(riseStart, launchPoint.position, timer);
                yield return null;
            }

            yield return new WaitForSeconds(Random.Range(1f, 2f));
            tennisBallRb.isKinematic = false;
            LaunchBall();

        }

        public void BallOtherEnd()
        {
            // The effect is parented to this object, placed at the ball and destroyed after three
            // seconds.
            var particle = Instantiate(scoreParticle, this.transform);
            particle.transform.position = tennisBall.position;
            Destroy(particle, 3);
            StartCoroutine(LaunchBallDelayed());
            points++;
        }

        public void BallNearPlayer()
        {
            StartCoroutine(HitBallDelayed());
        }

        IEnumerator HitBallDelayed()
        {
            // Checks three times, 0.02 seconds apart, so a swing starting just after the ball
            // enters still counts; the right swing wins when both sides are active.
            for(int i = 0; i < 3; i++)
            {
                yield return new WaitForSeconds(0.02f);
                if (rightSwing)
                {
                    HitBall(rightForce * 3);
                }
                else if (leftSwing)
                {
                    HitBall(leftForce * 3);
                }
            }
        }

        IEnumerator LeftSwingForce(string gestureName)
        {
            // Marks the left swing active and keeps the highest progress seen during swingDuration
            // in leftForce; maxForce holds only the latest sample.
            leftSwing = true;
            leftForce = GestureManager.instance.GetGestureProgress(gestureName);
            float maxForce = 0;
            float timer = 0;
            while (timer < swingDuration)
            {
                timer += Time.deltaTime;
                maxForce = GestureManager.instance.GetGestureProgress(gestureName);
                if (maxForce > leftForce)
                {
                    leftForce = maxForce;
                }
                yield return null;
            }
            leftSwing = false;
        }

        IEnumerator RightSwingForce(string gestureName)
        {
            // Right-hand twin of LeftSwingForce, writing rightSwing and rightForce.
            rightSwing = true;
            rightForce = GestureManager.instance.GetGestureProgress(gestureName);
            float maxForce = 0;
            float timer = 0;
            while (timer < swingDuration)
            {
                timer += Time.deltaTime;
                maxForce = GestureManager.instance.GetGestureProgress(gestureName);
                if (maxForce > rightForce)
                {
                    rightForce = maxForce;
                }
                yield return null;
            }
            rightSwing = false;
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            switch (gesture.Name)
            {
                // Hooks and outward swings on one side share a window; a gesture while that window
                // is open is ignored instead of restarting it.
                case "righthook":
                case "rightoutwardswing":
                    if (rightSwing)
                        return;
                    StartCoroutine(RightSwingForce(gesture.Name));
                    break;

                case "lefthook":
                case "leftoutwardswing":
                    if (leftSwing)
                        return;
                    StartCoroutine(LeftSwingForce(gesture.Name));
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }

        void Timer()
        {
            if (gameEnding)
                return;

            if (gameStartTime > 0)
            {
                // Shows seconds left with one decimal: started at 10.0 and now 30.0 gives "25.0".
                minigameCanvas.SetTimerText((gameDuration - (Time.time - gameStartTime)).ToString("0.0"));
            }
            // After 45 seconds the display is pinned to 0.0 and the game ends.
            if (gameStartTime > 0 && Time.time - gameStartTime > gameDuration)
            {
                minigameCanvas.SetTimerText("0.0");
                OnGameEnd();
            }
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        void OnGameEnd()
        {
            gameEnding = true;
            minigameCanvas.OpenEndScreen();
            // Stars and the reported score both use points times three, so 5 points gives 15.
            minigameCanvas.SetEndStars(points * 3);
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            // The end screen shows for four scaled seconds before the canvas closes and the score
            // goes to any GenericMinigameManager on this object.
            yield return new WaitForSeconds(4);
            minigameCanvas.DisableCanvas();
            GetComponent<GenericMinigameManager>()?.MinigameEnd(points * 3);
        }

        public void ShowTutorial()
        {
            StopAllCoroutines();
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            minigameCanvas.EnableCanvas();
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator TutorialCloseChecker()
        {
            yield return null;
            // When the player closes the tutorial, this closes the panel and starts the game,
            // whose StopAllCoroutines also ends the tutorial loop.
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

        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.OpenTutorial();

            while(tutorialShowing)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle("Tennis");
                minigameCanvas.SetTutorialExplanation("Lyö tennispallo takaisin");
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Sauna");
                yield return new WaitForSecondsRealtime(4f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }

            tutorialShowing = false;

            StartGame();
        }

        public void StartGame()
        {
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            // Stopping coroutines also ends any swing windows mid-way, which is why both swing
            // flags are cleared just after.
            StopAllCoroutines();
            rightSwing = false;
            leftSwing = false;
            // Holds the timer for StartDelay's one second.
            tutorialShowing = true;
            StartCoroutine(StartDelay());
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.ShowTimer();
            minigameCanvas.SetCornerExerciseText("Lyö palloa");
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Sauna");
        }

        IEnumerator StartDelay()
        {
            // After one second the rise-and-launch sequence starts, the clock begins and the hit
            // cooldown is reset against the new start.
            yield return new WaitForSeconds(1);
            StartCoroutine(LaunchBallDelayed());
            gameStartTime = Time.time;
            lastHitTime = Time.time - 3;
            tutorialShowing = false;
        }
    }
}
