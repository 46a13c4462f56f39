/*
 * Runs a three-stage repair minigame, and each stage is viewed through its own camera in cams. In
 * stage 0 the player turns a valve ring by lowering one hand relative to the other; in stages 1
 * and 2, raising the right or left hand swings a wrench. Each successful move lowers watervalue,
 * which RunWater feeds to the water particles every frame. CameraSwitchCheck polls every 0.2 s
 * and, once the water reaches 0, advances the stage or, after stage 2, ends the game. Timer ends
 * the game at gametime, and callgameendonce limits the end to one run.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Mibelia
{
	public class FixingMinigame : MonoBehaviour, GestureListener
    {
        public GameObject ring;
        public GameObject ringCylinder;
        public float value;

        public ParticleSystem partsys;

        /// <summary>
        /// Water strength for the current stage. It starts at 5.29, drops by 1 or 1.35 per move, is
        /// clamped at 0 by RunWater, and is reset to 5.29 on each stage change.
        /// </summary>
        public float watervalue = 5.29f;

        private PoseNetPoseDecoder posenet;

        public UIMinigameCanvas minigamecanvas;
        private float starttime;

        private bool tutorialshowing;

        [SerializeField]
        private float gametime = 60;

        private bool gamestarted = false;

        /// <summary>
        /// Score, one point per wrench animation.
        /// </summary>
        public int scoretextint;

        /// <summary>
        /// True for 1.5 s after each water decrease; it blocks further decreases until it clears.
        /// </summary>
        public bool iswaterdown;

        public bool isgameended;

        public GameObject place;

        public bool place1destroyed = false;

        private float armsTimer;

        private float oldrotation;
        private float newrotation;
        private float rotation;

        public TextMeshProUGUI notification;

        /// <summary>
        /// Armed in Start and cleared when the game ends; after that, gestures are ignored and the
        /// end cannot run again.
        /// </summary>
        public bool callgameendonce = true;

        public GameObject rightwrench;

        public float wrenchrotation;

        /// <summary>
        /// Stage cameras, one for each index from 0 to 2; Start needs at least three entries.
        /// </summary>
        public Camera[] cams;

        /// <summary>
        /// Shared by all four wrench coroutines, together with smoothtime, so a new swing resets
        /// the same progress counter.
        /// </summary>
        public float targetrotation;

        public float smoothtime;

        public float velocity;

        /// <summary>
        /// Counts wrench-stage raises that passed the cooldown check, whether or not the water
        /// dropped.
        /// </summary>
        public int howmanytimeshandsraised = 0;

        /// <summary>
        /// Current stage: 0 is the valve ring, 1 the right wrench, 2 the left wrench.
        /// </summary>
        private int index;

        public GameObject leftwrench;

        /// <summary>
        /// Each wrench flag is cleared for 0.7 s after that wrench is lowered, so a quick re-raise
        /// is ignored.
        /// </summary>
        private bool canwrenchleft;

        private bool canwrenchright;

        public AudioSource audiosource;

        public AudioClip audioClip;

        public AudioClip valveClip;

        public bool playCoroutine = false;

        public bool callonce = false;

        /// <summary>
        /// Swing offset used by WrenchAxleLeftComeUp and WrenchAxleRight.
        /// </summary>
        public float wrenchaxle = -94f;

        // In the new training system decide if the player has customer's right hand or left hand
        [Header("Is Customers Hands OK")]
        public bool customerrighthandOK;
        public bool customerlefthandOK;

        /// <summary>
        /// Minimum distance between the hand joints for the valve ring to respond.
        /// </summary>
        private float minHandDistance = 1f;

        public bool gesturedown = false;

        // Start is called before the first frame update
        void Start()
        {
            canwrenchleft = true;
            canwrenchright = true;
            callgameendonce = true;
            // Overrides any serialized round length.
            gametime = 60f;

            // Register to get notifications on gesture events
            if (GestureManager.instance)
            {
                // Raise gestures drive the wrench stages, and high-throw gestures can lower the
                // water in the valve stage.
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new RaiseLeftHandGesture());
                GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());
                GestureManager.instance.RegisterGesture(new HighThrowRightGesture());
                GestureManager.instance.RegisterGesture(new HighThrowLeftGesture());
            }

            if (!posenet)
            {
                posenet = FindObjectOfType<PoseNetPoseDecoder>();
            }
                       
            ShowTutorial();
            posenet.LaunchPoseNet(-1);
            if(GenericPoseManager.instance != null)
            {
                GenericPoseManager.instance.Recalibrate();
            }
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            // Only the stage 0 camera starts enabled.
            cams[0].enabled = true;
            cams[1].enabled = false;
            cams[2].enabled = false;

            customerlefthandOK = true;
            customerrighthandOK = true;

            place1destroyed = false;

            // The wrenches stay hidden until their stage begins.
            rightwrench.SetActive(false);
            leftwrench.SetActive(false);


            playCoroutine = false;
            // Starts stage-change polling; StartGame restarts it after its StopAllCoroutines.
            StartCoroutine(CameraSwitchCheck());
        }


        // Update is called once per frame
        void Update()
        {
            Debug.Log(canwrenchright);
            if (gamestarted)
            {
                Timer();
            }

            // Ends the game once the water is gone in stage 2 while the right-hand flag is off, in
            // the same way as the end branches of CameraSwitchCheck.
            if (customerrighthandOK == false && index == 2 && watervalue <= 0 && callgameendonce)
            {
                partsys.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                isgameended = true;
                minigamecanvas.OpenEndScreen("");
                OnGameEnd();
                callgameendonce = false;
            }

            // Clamps the water and applies it to the particles every frame.
            RunWater();

            Vector3 righthandpos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
            Vector3 lefthandpos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();

            float dist = (righthandpos - lefthandpos).magnitude;

            // Valve stage with both hands: rotation = (left.y − right.y) × −40, and the ring turns
            // only when rotation falls, so it moves in one direction. Example: left 0.9 and right
            // 0.1 give −32, which is below −30, so a water decrease starts unless one is already
            // running.
            if (dist >= minHandDistance && customerlefthandOK == true && customerrighthandOK == true && index == 0)
            {
                oldrotation = rotation;
                rotation = ((-righthandpos.y) + lefthandpos.y) * -40;

                if (oldrotation - rotation > 0)
                {

                    newrotation -= oldrotation - rotation;
                    ring.transform.rotation = Quaternion.Euler(newrotation, -90, -90);
                    armsTimer = 0;

                    if (rotation < -30 && !iswaterdown)
                        StartCoroutine(SetWaterValue());
                }
            }

            else if (dist >= minHandDistance && customerlefthandOK == false && customerrighthandOK == true && index == 0)
            {
                // The one-hand variants use only the usable hand's height. They turn the ring but
                // never lower the water; the high-throw gestures do that instead.
                oldrotation = rotation;
                rotation = ((-righthandpos.y)) * -40;

                if (oldrotation - rotation > 0)
                {

                    newrotation -= oldrotation - rotation;
                    ring.transform.rotation = Quaternion.Euler(newrotation, -90, -90);
                    armsTimer = 0;
                }
            }

            else if (dist >= minHandDistance && customerlefthandOK == true && customerrighthandOK == false && index == 0)
            {
                oldrotation = rotation;
                rotation = ((lefthandpos.y)) * -40;

                if (oldrotation - rotation > 0)
                {

                    newrotation -= oldrotation - rotation;
                    ring.transform.rotation = Quaternion.Euler(newrotation, -90, -90);
                    armsTimer = 0;
                }
            }
        }

        public IEnumerator CameraSwitchCheck()
        {
            // After the last stage, the next poll that finds no water ends the game and stops the
            // polling chain.
            if (index == 2 && watervalue <= 0 && callgameendonce)
            {
                partsys.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                isgameended = true;
                minigamecanvas.OpenEndScreen("");
                OnGameEnd();
                callgameendonce = false;
                yield break;
            }

            // Stage finished: stop the water, wait 2 s, then move to the next stage with a
            // refilled valve.
            if (watervalue <= 0)
            {

                partsys.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                yield return new WaitForSeconds(2f);
                canwrenchleft = true;
                cams[index].enabled = false;
                index++;
                watervalue = 5.29f;

                // Without the right hand, the right-wrench stage is skipped.
                if (customerrighthandOK == false && index == 1)
                {
                    index = 2;
                }
            
                // Without the left hand there is no left-wrench stage, so the game ends instead.
                if (customerlefthandOK == false && index == 2 && callgameendonce)
                {
                    partsys.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    isgameended = true;
                    minigamecanvas.OpenEndScreen("");
                    OnGameEnd();
                    callgameendonce = false;
                    yield break;
                }

                // Stage 1 removes the valve ring and shows the right wrench; stage 2 swaps it for
                // the left wrench.
                if (index == 1)
                {
                    ring.gameObject.SetActive(false);
                    ringCylinder.SetActive(false);

                    rightwrench.SetActive(true);
                    leftwrench.SetActive(false);
                }


                if (index == 2)
                {
                    rightwrench.SetActive(false);
                    leftwrench.SetActive(true);
                }
                cams[index].enabled = true;

                place1destroyed = true;
                // Restarts the water for the new stage.
                partsys.Play();
            }
            yield return new WaitForSeconds(0.2f);
            // Polls again in 0.2 s by starting a fresh copy of itself; StopAllCoroutines ends the
            // chain.
            StartCoroutine(CameraSwitchCheck());
        }

        public IEnumerator WrenchAxleLeft()
        {
            // Each of the four wrench coroutines adds one point, so a raise followed by a lowering
            // normally scores two.
            scoretextint++;
            audiosource.PlayOneShot(audioClip);
            smoothtime = 0;
            // With the wrench's x Euler angle at 0 the end angle is −94. The z rotation lerps from
            // there back to 0 over about 0.67 s, because progress grows by 1.5 per second.
            targetrotation = leftwrench.transform.rotation.eulerAngles.x - 94;

            while (smoothtime < 1)
            {
                leftwrench.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(targetrotation, 0, smoothtime));
                smoothtime += Time.deltaTime * 1.5f;
                yield return null;
            }
        }

        public IEnumerator WrenchAxleLeftComeUp()
        {
            scoretextint++;
            audiosource.PlayOneShot(audioClip);
            smoothtime = 0;
            // Raises the left wrench on z from 0 toward −94, which is the x Euler angle plus
            // wrenchaxle.
            targetrotation = leftwrench.transform.rotation.eulerAngles.x + wrenchaxle;

            while (smoothtime < 1)
            {
                leftwrench.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(0, targetrotation, smoothtime));
                smoothtime += Time.deltaTime * 1.5f;
                yield return null;
            }

        }

        public IEnumerator WrenchAxleRight()
        {
            scoretextint++;
            audiosource.PlayOneShot(audioClip);
            smoothtime = 0;
            // Subtracting wrenchaxle (−94) adds 94, so the right wrench swings from 94 back to 0.
            targetrotation = rightwrench.transform.rotation.eulerAngles.x - wrenchaxle;

            while (smoothtime < 1)
            {
                rightwrench.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(targetrotation, 0, smoothtime));
                smoothtime += Time.deltaTime * 1.5f;
                yield return null;
            }

        }

        public IEnumerator WrenchAxleRightComeUp()
        {
            scoretextint++;
            audiosource.PlayOneShot(audioClip);
            // Raises the right wrench on z from 0 toward the x Euler angle plus 94.
            targetrotation = rightwrench.transform.rotation.eulerAngles.x + 94;
            smoothtime = 0;

            while (smoothtime < 1)
            {
                rightwrench.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(0, targetrotation, smoothtime));
                smoothtime += Time.deltaTime * 1.5f;
                yield return null;
            }

        }

        public IEnumerator SetWaterValue()
        {
            // A player using only one hand removes 1.35 per move instead of 1. A full valve of
            // 5.29 therefore needs 4 moves instead of 6 (5.29 − 6 × 1 = −0.71, which RunWater
            // clamps to 0).
            if (customerlefthandOK == false || customerrighthandOK == false)
            {
                iswaterdown = true;
                watervalue = watervalue - 1.35f;
                // Because iswaterdown stays set for 1.5 s, moves are counted at most once every
                // 1.5 s.
                yield return new WaitForSeconds(1.5f);
                iswaterdown = false;
            }

            else
            {
                iswaterdown = true;
                watervalue = watervalue - 1f;


                // The valve sound plays only in stage 0.
                if (index == 0)
                {
                    audiosource.PlayOneShot(valveClip);
                }


                yield return new WaitForSeconds(1.5f);
                iswaterdown = false;
            }
        }

        public void RunWater()
        {
            // Clamps negative values left by the fixed decrements, so the particle speed never
            // goes below 0.
            if (watervalue < 0)
            {
                watervalue = 0;
            }

            var startspeed = partsys.main;
            startspeed.startSpeed = watervalue;
        }


        private IEnumerator CoolDownForleft()
        {
            canwrenchleft = false;
            yield return new WaitForSeconds(0.7f);
            canwrenchleft = true;
        }

        private IEnumerator CoolDownForRight()
        {
            canwrenchright = false;
            yield return new WaitForSeconds(0.7f);
            canwrenchright = true;
        }


        private IEnumerator ShowNotification(string notification, float duration)
        {
            this.notification.text = notification;

            yield return new WaitForSecondsRealtime(duration);

            this.notification.text = "";
        }

        #region Gesture methods
        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Ignored after the game has ended.
            if (!callgameendonce) return;
            string gestureName = gesture.Name;

            // User raising hand moves the right wrench
            if (gestureName == "raiseRightHand" && canwrenchright && gamestarted == true && index == 1)
            {
                // Raising the right hand in stage 1 always counts the raise. Unless a decrease is
                // still running, it also lowers the water and lifts the wrench.
                howmanytimeshandsraised++;
                if (iswaterdown == false)
                {
                    StartCoroutine(SetWaterValue());
                    gesturedown = true;
                    StartCoroutine(WrenchAxleRightComeUp());
                }
            }
            // User raising hand moves the left wrench
            else if (gestureName == "raiseLeftHand" && canwrenchleft && index == 2)
            {
                howmanytimeshandsraised++;
                if (iswaterdown == false)
                {
                    StartCoroutine(SetWaterValue());
                    StartCoroutine(WrenchAxleLeftComeUp());
                }
            }
            // User high throwing on the first step in the minigame just opens the water like when they raise their hand
            else if (gestureName == "highthrowright" && index == 0 && iswaterdown == false)
            {
                // In the valve stage this gesture can be used instead of turning the ring; only
                // the right throw ignores the hand flags.
                StartCoroutine(SetWaterValue());
            }
            // Or high throwing with the opposite hand
            else if (gestureName == "highthrowleft" && index == 0 && customerlefthandOK == true && customerrighthandOK == false && iswaterdown == false)
            {
                // The left throw counts only when the left hand is usable and the right hand is
                // not.
                StartCoroutine(SetWaterValue());
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
            if (!callgameendonce) return;
            string gestureName = gesture.Name;

            if (gestureName == "raiseRightHand")
            {
                // Lowering the hand swings the wrench back and starts the 0.7 s cooldown that
                // OnGestureCompleted checks.
                if (index == 1 && canwrenchright)
                {
                    StartCoroutine(CoolDownForRight());
                    StartCoroutine(WrenchAxleRight());
                }
            }
            else if (gestureName == "raiseLeftHand")
            {
                if (index == 2 && canwrenchleft)
                {
                    StartCoroutine(CoolDownForleft());
                    StartCoroutine(WrenchAxleLeft());
                }
            }
        }
        #endregion

        #region Minigame lifecycle methods
        public void ShowTutorial()
        {
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            // Tutorial repeats the instructions every 8 s, while TutorialCloseChecker waits for
            // the player to close them and then calls StartGame.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator Tutorial()
        {
            tutorialshowing = true;
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();

            while (true)
            {
                // Show text instructions when tutorial is active
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_REPAIR"));
                minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_REPAIR_TUTORIAL"));
                yield return new WaitForSecondsRealtime(4f);
                minigamecanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        private IEnumerator TutorialCloseChecker()
        {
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

            // Stops the tutorial and the polling started in Start, then restarts the polling.
            // iswaterdown is cleared in case a stopped SetWaterValue left it set.
            StopAllCoroutines();
            iswaterdown = false;
            StartCoroutine(CameraSwitchCheck());
            StartCoroutine(StartGameDelayed());
        }

        // Minigame UI is shown only when the game actually starts
        private IEnumerator StartGameDelayed()
        {
            minigamecanvas.OpenGameScreen();
            minigamecanvas.HideHearts();
            minigamecanvas.ShowTimer();
            minigamecanvas.SetTimerText(gametime.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
            minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_REPAIR_ARM"));

            yield return new WaitForSeconds(1f);
            // The countdown starts one second after the game screen opens, at the same moment as
            // gamestarted.
            starttime = Time.time;
            gamestarted = true;
            tutorialshowing = false;
            yield return new WaitForSeconds(2f);
        }

        private IEnumerator GameEnding()
        {
            // Shows stars from the score, waits 3 s, hides the canvas, then reports the score to
            // the manager if one exists.
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3f);
            minigamecanvas.DisableCanvas();

            FixingMinigameManager m = FindObjectOfType<FixingMinigameManager>();
            if (m) m.MinigameEnd(scoretextint);
        }

        public void StopGame()
        {
            // Called by the manager on unload.
            StopAllCoroutines();
        }
        #endregion

        private void OnGameEnd()
        {
            // StopAllCoroutines also ends CameraSwitchCheck's chain and any wrench or water
            // coroutine that is running.
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }


        private void OnDestroy()
        {
            if (GestureManager.instance)
                GestureManager.instance.RemoveListener(this);
        }

        private void Timer()
        {

            // Example: with gametime 60 and 45.2 s elapsed, the timer shows "14.8". At 60 s it
            // shows "0.0" and ends the game once.
            if (Time.time - starttime >= gametime)
            {
                minigamecanvas.SetTimerText("0.0");

                if (callgameendonce)
                {
                    OnGameEnd();
                    callgameendonce = false;
                }
            }

            else
            {
                minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
