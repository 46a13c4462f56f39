/*
 * Runs a throwing minigame driven by tracked hand motion: a recognised low-throw gesture spawns a
 * physics log aimed from recent hand movement and pushed harder the fuller an oscillating force
 * bar is. FixedUpdate keeps a rolling history of both hand positions, and ThrowLog reads it to
 * choose a direction. Each throw starts ResolveThrow, which switches to the target camera, waits
 * for every target to settle, adds up the fallen ones and raises them again. After the last
 * allowed throw the end screen is shown and the result is either reset locally (standalone) or
 * handed to MolkkyManager. Tutorial and start screens go through the shared minigame canvas, and
 * StartGame briefly blocks gestures before play begins.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    /// <summary>
    /// Receives gesture events through GestureListener; resolvingThrow and tutorialShowing are the
    /// two flags that make OnGestureCompleted ignore input.
    /// </summary>
    public class MolkkyMinigame : MonoBehaviour, GestureListener
    {
        public float forceBarSpeed = 1.0f;
        /// <summary>
        /// Direction of the force bar sweep: true while fillAmount rises, false while it falls.
        /// </summary>
        private bool barFilling = true;

        public Camera gameCamera;
        public Camera targetCamera;

        public GameObject throwIconsLayout;
        /// <summary>
        /// Throw limit per game; Start also trims the icon list to this many.
        /// </summary>
        private int maxThrows = 3;
        public List<Transform> throwIcons;

        public AudioListener listener;

        public GameObject logPrefab;
        public GameObject latestThrowLog;
        /// <summary>
        /// Counts throws made this game; it picks the next icon to animate and is compared with
        /// maxThrows to end the game.
        /// </summary>
        private int throwNumber = 0;
        private int points = 0;


        public GameObject targetsParent;
        public List<MolkkyTarget> targets;

        private bool latestThrowRight = true;

        public TextMeshProUGUI notification;

        public Image fillBar;

        public Transform throwPosition;

        /// <summary>
        /// Rolling histories of hand positions, capped at 50 samples each by FixedUpdate.
        /// </summary>
        private Queue<Vector3> rightHandMovement;
        private Queue<Vector3> leftHandMovement;

        private bool resolvingThrow;
        private bool tutorialShowing;

        private PoseNetPoseDecoder poseNet;
        public bool standalone;
        private UIMinigameCanvas minigameCanvas;


        void Start()
        {
            // Gestures are registered only when a GestureManager exists; FixedUpdate still reads
            // GestureManager.instance without that check.
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
                GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
            }
            gameCamera.enabled = true;
            targetCamera.enabled = false;

            // Only a standalone game starts pose tracking itself and keeps its own AudioListener
            // on; otherwise the listener is disabled.
            if (standalone)
            {
                if (!poseNet)
                {
                    poseNet = FindObjectOfType<PoseNetPoseDecoder>();
                }

                poseNet.LaunchPoseNet(-1);
                GenericPoseManager.instance?.Recalibrate();
                listener.enabled = true;
            }
            else
            {
                listener.enabled = false;
            }


            rightHandMovement = new Queue<Vector3>(50);
            leftHandMovement = new Queue<Vector3>(50);

            targets = new List<MolkkyTarget>();
            targets.AddRange(targetsParent.GetComponentsInChildren<MolkkyTarget>());

            throwIcons = new List<Transform>();
            foreach (Transform t in throwIconsLayout.transform)
            {
                throwIcons.Add(t);
            }

            // Hides and drops icons past index maxThrows one at a time, so with 5 child icons and
            // maxThrows 3 the fourth and fifth are hidden and the list keeps 3.
            while (throwIcons.Count > maxThrows)
            {
                throwIcons[maxThrows].gameObject.SetActive(false);
                throwIcons.RemoveAt(maxThrows);
            }

            if (standalone)
            {
                ShowTutorial();
            }
        }

        void OnDestroy()
        {
            UnRegisterGestures();
        }

        /// <summary>
        /// Moves the force bar back and forth between empty and full; at forceBarSpeed 1 a full
        /// sweep in one direction takes about one second.
        /// </summary>
        void Update()
        {
            if (barFilling)
            {
                fillBar.fillAmount += Time.deltaTime * forceBarSpeed;
                if (fillBar.fillAmount >= 1.0f)
                {
                    barFilling = false;
                }
            }
            else
            {
                fillBar.fillAmount -= Time.deltaTime * forceBarSpeed;
                if (fillBar.fillAmount <= 0.0f)
                {
                    barFilling = true;
                }
            }
        }

        private void FixedUpdate()
        {
            if (!GenericPoseManager.instance.UserDetected)
            {
                return;
            }

            // Dequeuing before enqueueing keeps each queue at 50 samples, so the history covers
            // the last 50 physics steps while a user is detected.
            if (rightHandMovement.Count >= 50)
            {
                rightHandMovement.Dequeue();
            }

            if (leftHandMovement.Count >= 50)
            {
                leftHandMovement.Dequeue();
            }

            rightHandMovement.Enqueue(GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3());
            leftHandMovement.Enqueue(GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3());
        }

        /// <summary>
        /// Sets every target upright and back to the fixed height 200.3, keeping its x and z, so a
        /// target knocked over earlier does not score again on the next throw.
        /// </summary>
        public void RaiseFallenTargets()
        {
            foreach (MolkkyTarget target in targets)
            {
                target.transform.rotation = Quaternion.identity;
                target.transform.position = new Vector3(target.transform.position.x, 200.3f, target.transform.position.z);
            }
        }

        /// <summary>
        /// Runs after each throw: it blocks new throws, waits 0.5 s, shows the target camera, waits
        /// 1.5 s, then polls each frame until every target reports HasStopped, then waits 1 s more
        /// before scoring.
        /// </summary>
        IEnumerator ResolveThrow()
        {
            resolvingThrow = true;
            yield return new WaitForSeconds(0.5f);
            gameCamera.enabled = false;
            targetCamera.enabled = true;
            yield return new WaitForSeconds(1.5f);
            bool allTargetsStill = false;

            while (!allTargetsStill)
            {
                bool stillTargets = true;
                for (int i = 0; i < targets.Count; i++)
                {
                    if (!targets[i].HasStopped())
                    {
                        stillTargets = false;
                        break;
                    }
                }

                if (stillTargets)
                {
                    allTargetsStill = true;
                }
                else
                {
                    yield return null;
                }
            }

            yield return new WaitForSeconds(1f);

            gameCamera.enabled = true;
            targetCamera.enabled = false;

            // The thrown log is removed before scoring so the next throw starts without it.
            if (latestThrowLog != null)
            {
                latestThrowLog.SetActive(false);
                Destroy(latestThrowLog);
            }

            int scoreThisRound = 0;
            // Each target adds its own GetScore, so the round score is the number of targets lying
            // on their side times their point value.
            for (int i = 0; i < targets.Count; i++)
            {
                scoreThisRound += targets[i].GetScore();
            }

            notification.text = "+" + scoreThisRound;

            points += scoreThisRound;

            // On the final throw resolvingThrow stays true and targets are not raised, which keeps
            // further throws blocked until ResetGame clears it.
            if (throwNumber >= maxThrows)
            {
                OnGameEnd();
                yield break;
            }

            RaiseFallenTargets();
            resolvingThrow = false;
        }

        /// <summary>
        /// Shrinks the icon image from full size to 0.01 while turning it towards 120° over 0.5 s.
        /// It then hides the image's parent and restores scale and rotation, so the icon is ready
        /// when ResetGame shows it again.
        /// </summary>
        IEnumerator ThrowIconAnimation(Transform imageTransform)
        {
            float animationTime = 0;
            float animationDuration = 0.5f;
            Vector3 targetScale = new Vector3(0.01f, 0.01f, 0.01f);
            Quaternion startRotation = imageTransform.localRotation;
            Quaternion targetRotation = Quaternion.Euler(0, 0, 120);

            float progress = 0;
            while (animationTime < animationDuration)
            {
                progress = animationTime / animationDuration;
                imageTransform.localScale = Vector3.Lerp(Vector3.one, targetScale, progress);
                imageTransform.localRotation = Quaternion.Lerp(startRotation, targetRotation, progress);
                animationTime += Time.deltaTime;
                yield return null;
            }

            imageTransform.parent.gameObject.SetActive(false);
            imageTransform.localScale = Vector3.one;
            imageTransform.localRotation = startRotation;
        }


        /// <summary>
        /// Throws are refused while one is being resolved or once every icon has been used, so
        /// fewer icons than maxThrows also means fewer throws.
        /// </summary>
        public void ThrowLog()
        {
            if (resolvingThrow)
            {
                return;
            }
            if (throwNumber >= throwIcons.Count)
            {
                return;
            }

            // Icons are used from the end of the list: with 3 icons the first throw animates index
            // 2, then 1, then 0.
            StartCoroutine(ThrowIconAnimation(throwIcons[throwIcons.Count - 1 - throwNumber].GetComponentInChildren<Image>().transform));

            GameObject throwLog = Instantiate(logPrefab);
            throwLog.transform.position = throwPosition.position;
            throwLog.transform.SetParent(transform);

            Vector3 a = GetThrowDirection();

            // Impulse strength ranges from 3.2 with an empty bar to 4.7 with a full one; a
            // half-full bar gives 3.2 + 0.75 = 3.95.
            throwLog.GetComponent<Rigidbody>().AddForce(a * (3.2f + (1.5f * fillBar.fillAmount)), ForceMode.Impulse);
            throwLog.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(-0.2f, 0.2f), 0, Random.Range(-0.5f, 0.5f)));
            latestThrowLog = throwLog;

            throwNumber++;
            StartCoroutine(ResolveThrow());
        }

        /// <summary>
        /// Builds the aim from the throwing hand's sideways movement. The hand displacement's x
        /// becomes a yaw angle, which is shifted by one degree by hand and clamped to ±8°. A
        /// randomised pitch is based on throwPosition, and MibevikMath spreads the resulting
        /// rotation within a cone of 1 to give the final direction.
        /// </summary>
        private Vector3 GetThrowDirection()
        {
            Vector3 handDirection = GetHandDirection(latestThrowRight);
            // The angle of (x, 0, 1) from forward around up: x = 0.5 gives about 26.6°, which the
            // clamp below cuts to 8°.
            float rotationY = Vector3.SignedAngle(Vector3.forward, new Vector3(handDirection.x, 0, 1), Vector3.up);

            float handbias = -1;

            // With handbias −1 a right-hand throw turns 1° one way and a left-hand throw 1° the
            // other.
            if (latestThrowRight)
            {
                rotationY += handbias;
            }
            else
            {
                rotationY -= handbias;
            }

            rotationY = Mathf.Clamp(rotationY, -8, 8);
            Quaternion a = Quaternion.Euler(throwPosition.rotation.eulerAngles.x + MibevikMath.RandomGaussian(-5, 5), rotationY, 0);

            float spreadCone = 1;
            Vector3 v = MibevikMath.GetPointOnUnitSphereCap(a, spreadCone);
            return v;
        }

        /// <summary>
        /// Returns the newest sample minus the one a third of the way into the history; with 50
        /// samples that is index 49 minus index 16, the movement over the last 33 physics steps. It
        /// needs the chosen queue to hold samples, and FixedUpdate adds them only while a user is
        /// detected.
        /// </summary>
        private Vector3 GetHandDirection(bool right)
        {
            Vector3[] queue;
            if (right)
            {
                queue = rightHandMovement.ToArray();
            }
            else
            {
                queue = leftHandMovement.ToArray();
            }
            return queue[queue.Length - 1] - queue[queue.Length / 3];
        }

        /// <summary>
        /// Stops any running flow, fetches the canvas on first use, then runs the looping tutorial
        /// together with a checker that starts the game when the player closes it.
        /// </summary>
        public void ShowTutorial()
        {
            StopAllCoroutines();
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            minigameCanvas.EnableCanvas();

            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }
        IEnumerator TutorialCloseChecker()
        {
            yield return null;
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

            // Repeats the instruction and the raise-hand prompt every 8 real-time seconds, so it
            // keeps going even when the game's time scale is paused; StartGame's StopAllCoroutines
            // ends it.
            while (tutorialShowing)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle("Mölkky");
                minigameCanvas.SetTutorialExplanation("Heitä mölkkyä. Kaada mahdollisimman monta kohdetta.");

                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Sauna");
                yield return new WaitForSecondsRealtime(4f);

                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }

            tutorialShowing = false;
            StartGame();
        }


        /// <summary>
        /// StopAllCoroutines here also ends the tutorial coroutines. tutorialShowing is set true so
        /// gestures stay ignored until ThrowDelay clears it one second later.
        /// </summary>
        public void StartGame()
        {
            StopAllCoroutines();
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            tutorialShowing = true;
            StartCoroutine(ThrowDelay());

            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            minigameCanvas.SetCornerExerciseText("Heitä mölkkyä");
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Sauna");
        }

        IEnumerator ThrowDelay()
        {
            yield return new WaitForSeconds(1f);
            tutorialShowing = false;
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Stars are three times the points, the same figure later passed to MolkkyManager.
        /// </summary>
        void OnGameEnd()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points * 3);

            if (latestThrowLog != null)
            {
                Destroy(latestThrowLog);
            }

            StartCoroutine(GameEnding());
        }

        /// <summary>
        /// Holds the end screen for 4 seconds. A standalone game then restarts itself, while an
        /// embedded one hides the canvas and reports to MolkkyManager if one is found.
        /// </summary>
        IEnumerator GameEnding()
        {
            yield return new WaitForSeconds(4f);
            if (standalone)
            {
                ResetGame();
            }
            else
            {
                minigameCanvas.DisableCanvas();
                FindObjectOfType<MolkkyManager>()?.MinigameEnd(points * 3);
            }
        }

        /// <summary>
        /// Restores targets to their start positions after raising them, clears the throw state and
        /// shows every icon again before starting a new game.
        /// </summary>
        void ResetGame()
        {
            RaiseFallenTargets();
            resolvingThrow = false;
            throwNumber = 0;
            points = 0;
            foreach (Transform icon in throwIcons)
            {
                // Icons were hidden by ThrowIconAnimation disabling the image's parent, which is the
                // icon itself, so the icon is what gets re-enabled.
                icon.gameObject.SetActive(true);
            }
            foreach (MolkkyTarget target in targets)
            {
                target.ResetToStartPosition();
            }
            StartGame();
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (resolvingThrow)
            {
                return;
            }
            if (tutorialShowing)
            {
                return;
            }
            // Only the two low-throw gesture names lead to a throw; each first records which
            // hand's history GetThrowDirection should read.
            switch (gesture.Name)
            {
                case "lowthrowright":
                    latestThrowRight = true;
                    ThrowLog();
                    break;

                case "lowthrowleft":
                    latestThrowRight = false;
                    ThrowLog();
                    break;

                default:
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }

        /// <summary>
        /// Removes gestures using new instances of the same gesture types that were registered in
        /// Start, then removes this listener.
        /// </summary>
        private void UnRegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new LowThrowRightGesture());
                GestureManager.instance.RemoveGesture(new LowThrowLeftGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }
    }
}
