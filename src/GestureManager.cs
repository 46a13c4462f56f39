/*
 * A single persistent component that each frame polls every registered gesture against the pose
 * manager and records its progress. It notifies listeners when a gesture reaches the completion
 * threshold, and again when it later falls below the end threshold. Calibration takes the highest
 * score across all tracked users, while other gestures use the single current pose. After every
 * Update, LateUpdate runs swipe detection, which clears the swipe flags and then sums recent hand
 * motion from a timed history. Gestures and listeners can be registered before Start, because both
 * collections are created on demand.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class GestureManager : MonoBehaviour{
    public static GestureManager instance = null;
    /// <summary>
    /// A gesture counts as completed once its progress reaches this value and ends once it drops
    /// below endProgress. Values in between leave its state unchanged, so noise near one threshold
    /// cannot toggle it.
    /// </summary>
    public float completeProgress = 1.0f;
    public float endProgress = 0.1f;

    private Dictionary<string, GenericGesture> gestures;
    public GenericPoseManager poseManager;

    private Dictionary<int, Dictionary<string, GenericGesture>> userGestures;

    /// <summary>
    /// Names of gestures currently in the completed state. Each name appears at most once, which
    /// keeps a held gesture from firing every frame.
    /// </summary>
    private List<string> completedGestures;
    private List<GestureListener> listeners;

    /// <summary>
    /// Last progress computed in Update for each non-calibration gesture, read by
    /// GetLastKnownGestureProgress.
    /// </summary>
    private Dictionary<string, float> gestureProgress;

    public Text debugGestureText;

    /// <summary>
    /// Set when a null listener is seen during notification. Removal waits until the start of the
    /// next Update rather than happening inside the foreach that is walking the list.
    /// </summary>
    private bool shouldCleanListeners = false;

    // metrics for swipe detection
    private float swipeDuration = 0.4f; // Must swipe in this amount of time to be considered a swipe (seconds)
    private float swipeSensitivity = 1.0f; // Should be higher on higher resolution displays and vice versa
    private float swipeCooldown = 0.3f; // Swipe interval (seconds)

    /// <summary>
    /// Summed displacement of each hand over the history window, rebuilt on each swipe check and
    /// shown in the debug text.
    /// </summary>
    private Vector2 leftHandSwipe = Vector2.zero;
    private Vector2 rightHandSwipe = Vector2.zero;


    /// <summary>
    /// Set in LateUpdate and reset at the start of the next LateUpdate, so scripts reading them in
    /// Update see each swipe for exactly one frame.
    /// </summary>
    public bool swipeUp = false;
    public bool swipeDown = false;
    public bool swipeLeft = false;
    public bool swipeRight = false;

    /// <summary>
    /// Half swipes use half the full threshold and never start the cooldown or clear the history.
    /// </summary>
    public bool halfSwipeUp = false;
    public bool halfSwipeDown = false;
    public bool halfSwipeLeft = false;
    public bool halfSwipeRight = false;


    /// <summary>
    /// Unscaled time of the last full swipe. Checks are skipped for swipeCooldown seconds after it.
    /// </summary>
    private float lastSwipe = 0;
    private float swipeStarted = 0;
    /// <summary>
    /// The newest samples sit at the front and the oldest at the back, so trimming by age removes
    /// from the back.
    /// </summary>
    private LinkedList<(float timeStamp, Vector2 position)> leftHandPositionHistory;
    private LinkedList<(float timeStamp, Vector2 position)> rightHandPositionHistory;

    private bool debugSwipeWithMouse = false;

    /// <summary>
    /// The first manager to wake becomes the instance and survives scene loads; any other copy
    /// destroys its own game object.
    /// </summary>
    private void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        } else if (instance != this) {
            Destroy(gameObject);
        }
    }


	// Use this for initialization
	private void Start () {
        // RegisterListener may have run before Start, so the list is only created when it is
        // missing.
        if (listeners == null) {
            listeners = new List<GestureListener>();
        }
        
        completedGestures = new List<string>();

        leftHandPositionHistory = new LinkedList<(float, Vector2)>();
        rightHandPositionHistory = new LinkedList<(float, Vector2)>();

        // Calibration is registered by default, and Update handles it separately by its name.
        RegisterGesture(new CalibrationGesture());

        gestureProgress = new Dictionary<string, float>();
    }


	// Update is called once per frame
	void Update () {
        // Null entries are removed here rather than inside the notification loops, because
        // changing a List during foreach throws.
        if (shouldCleanListeners) {
            listeners.RemoveAll(listener => listener == null);
            shouldCleanListeners = false;
        }


        if (debugGestureText) {
            debugGestureText.text = "";
        }
        
        foreach(KeyValuePair<string, GenericGesture> gesture in gestures) {
            GenericGesture currentGesture = gesture.Value;

	        float progress = 0.0f;
            // Calibration uses the maximum over every tracked user's pose, so one calibrating user
            // is enough. Its value is never stored in gestureProgress.
            if (currentGesture.Name == "calibration") {
                foreach (GenericPoseData pose in poseManager.poses.Values) {
                    float calibrationProgress = currentGesture.GetProgress(pose);
                    progress = Mathf.Max(progress, calibrationProgress);

                    if (debugGestureText) {
                        debugGestureText.text += Environment.NewLine + "User " + pose.userIndex.ToString() + " calibration " + calibrationProgress.ToString();
                    }
                }
            } else {
                // Every other gesture is evaluated once per frame on the current pose and its
                // result is cached by name.
                progress = currentGesture.GetProgress(poseManager.Pose);
                if (gestureProgress.ContainsKey(currentGesture.Name)) {
                    gestureProgress[currentGesture.Name] = progress;
                } else {
                    gestureProgress.Add(currentGesture.Name, progress);
                }
            }
            

            if (debugGestureText) {
                debugGestureText.text += Environment.NewLine + currentGesture.Name + " " + progress.ToString("0.00");
            }


            // Completion fires once per entry into the completed state. For example, progress 0.5
            // changes nothing, 1.0 marks the gesture and notifies listeners, and progress must
            // fall below 0.1 before it can complete again.
            if (progress >= completeProgress) {
                if (!completedGestures.Contains(currentGesture.Name)) {
                    completedGestures.Add(currentGesture.Name);

                    // Listeners are told only when a user is both detected and calibrated. The
                    // gesture is marked completed either way, so that completion is never reported
                    // later.
                    if (poseManager.UserDetected && poseManager.UserCalibrated) {
                        foreach (GestureListener listener in listeners) {
                            if (listener != null) {
                                listener.OnGestureCompleted(currentGesture);
                            } else {
                                shouldCleanListeners = true;
                            }
                        }
                    }
                }

                
                
            } else if (progress < endProgress) {
                // Only gestures marked completed can end, and removing the mark lets a new
                // completion fire.
                if (completedGestures.Contains(currentGesture.Name)) {
                    completedGestures.Remove(currentGesture.Name);

                    // Like completion, this loop skips null listeners, but calibration
                    // is not required.
                    if (poseManager.UserDetected) {
                        foreach (GestureListener listener in listeners) {
                            if (listener != null) {
                                listener.OnGestureEnded(currentGesture);
                            } else {
                                shouldCleanListeners = true;
                            }
                        }
                    }
                }
            }
        }

        if (debugGestureText) {
            debugGestureText.text += Environment.NewLine + "LHSwipe: " + leftHandSwipe.ToString();
            debugGestureText.text += Environment.NewLine + "RHSwipe: " + rightHandSwipe.ToString();
            debugGestureText.text += Environment.NewLine + "SwipeUp: " + swipeUp.ToString();
            debugGestureText.text += Environment.NewLine + "SwipeDown: " + swipeDown.ToString();
            debugGestureText.text += Environment.NewLine + "SwipeLeft: " + swipeLeft.ToString();
            debugGestureText.text += Environment.NewLine + "SwipeRight: " + swipeRight.ToString();
        }
    }

    // late update is called at the end of a frame. This is important for gestures
    // as we want to evaluate before clearing the swipe booleans.
    private void LateUpdate () {
        CheckSwipes();
    }

    /// <summary>
    /// Clears every swipe flag, and outside the cooldown trims each hand's history to the last
    /// swipeDuration seconds. It then sums frame-to-frame displacement from newest to oldest,
    /// raising flags when the sum passes the thresholds, and finally stores this frame's positions
    /// for the next check.
    /// </summary>
    private void CheckSwipes() {
        // Without a pose manager the flags keep their previous values, because the reset below is
        // skipped.
        if (!poseManager) return;

        // reset swipes
        swipeRight = false;
        swipeLeft = false;
        swipeUp = false;
        swipeDown = false;
        halfSwipeRight = false;
        halfSwipeLeft = false;
        halfSwipeUp = false;
        halfSwipeDown = false;


        // During cooldown the flags are already cleared and no sample is recorded, so the history
        // refills only after the cooldown.
        if (Time.unscaledTime < lastSwipe + swipeCooldown) {
            return;
        }

        // Only the x and y of each hand take part in swipe detection.
        Vector2 curLeftHandWorldPos = poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector();
        Vector2 curRightHandWorldPos = poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector();

        // for debugging
        if (debugSwipeWithMouse) {
            // When the debug flag is on, the mouse position in pixels times 0.001 replaces the
            // right hand position.
            curRightHandWorldPos = Input.mousePosition * 0.001f;
        }

        // Delete queue items that are older than swipeDuration
        while (leftHandPositionHistory.Last != null && leftHandPositionHistory.Last.Value.timeStamp < Time.unscaledTime - swipeDuration) {
            leftHandPositionHistory.RemoveLast();
        }
        while (rightHandPositionHistory.Last != null && rightHandPositionHistory.Last.Value.timeStamp < Time.unscaledTime - swipeDuration) {
            rightHandPositionHistory.RemoveLast();
        }
        leftHandSwipe = Vector2.zero;
        rightHandSwipe = Vector2.zero;

        // Sum position changes of all queue items and compare to initial values
        var itemToCheckToPop = 1.0f / swipeSensitivity;
        // Walking from newest to older, each step adds newer minus older position, so the sum is
        // the displacement from the oldest sample reached to the newest. For example, samples at x
        // 0.0, 0.4 and 1.1 sum to (1.1, 0), a right swipe.
        for (var item = leftHandPositionHistory.First; item != null; item = item.Next)
        {
            if (item.Next != null) {
                leftHandSwipe += item.Value.position - item.Next.Value.position;
            }
            
            if (leftHandSwipe.magnitude > itemToCheckToPop * 0.5f)
            {
                // The larger axis decides the direction, and a tie goes to the vertical branch.
                if (Mathf.Abs(leftHandSwipe.x) > Mathf.Abs(leftHandSwipe.y))
                {
                    if (leftHandSwipe.x > 0)
                    {
                        halfSwipeRight = true;
                    }
                    else
                    {
                        halfSwipeLeft = true;
                    }
                }
                else
                {
                    if (leftHandSwipe.y > 0)
                    {
                        halfSwipeUp = true;
                    }
                    else
                    {
                        halfSwipeDown = true;
                    }
                }
            }
            if (leftHandSwipe.magnitude > itemToCheckToPop)
            {
                if (Mathf.Abs(leftHandSwipe.x) > Mathf.Abs(leftHandSwipe.y))
                {
                    if (leftHandSwipe.x > 0)
                    {
                        swipeRight = true;
                    }
                    else
                    {
                        swipeLeft = true;
                    }
                }
                else
                {
                    if (leftHandSwipe.y > 0)
                    {
                        swipeUp = true;
                    }
                    else
                    {
                        swipeDown = true;
                    }
                }

                // A full swipe clears both histories, starts the cooldown and stops scanning, so
                // one motion yields one swipe.
                leftHandPositionHistory.Clear();
                rightHandPositionHistory.Clear();
                lastSwipe = Time.unscaledTime;
                break;
            }
        }

        // The right hand is scanned the same way and sets the same flags. After a left swipe its
        // history is already empty, so this loop reads nothing.
        for (var item = rightHandPositionHistory.First; item != null; item = item.Next)
        {
            if (item.Next != null)
            {
                rightHandSwipe += item.Value.position - item.Next.Value.position;
            }

            if (rightHandSwipe.magnitude > itemToCheckToPop * 0.5f)
            {
                if (Mathf.Abs(rightHandSwipe.x) > Mathf.Abs(rightHandSwipe.y))
                {
                    if (rightHandSwipe.x > 0)
                    {
                        halfSwipeRight = true;
                    }
                    else
                    {
                        halfSwipeLeft = true;
                    }
                }
                else
                {
                    if (rightHandSwipe.y > 0)
                    {
                        halfSwipeUp = true;
                    }
                    else
                    {
                        halfSwipeDown = true;
                    }
                }
            }

            if (rightHandSwipe.magnitude > itemToCheckToPop)
            {
                if (Mathf.Abs(rightHandSwipe.x) > Mathf.Abs(rightHandSwipe.y))
                {
                    if (rightHandSwipe.x > 0)
                    {
                        swipeRight = true;
                    }
                    else
                    {
                        swipeLeft = true;
                    }
                }
                else
                {
                    if (rightHandSwipe.y > 0)
                    {
                        swipeUp = true;
                    }
                    else
                    {
                        swipeDown = true;
                    }
                }

                leftHandPositionHistory.Clear();
                rightHandPositionHistory.Clear();
                lastSwipe = Time.unscaledTime;
                break;
            }
        }


        // Samples are added after the scan, so this frame's positions are first compared on the
        // next check. This also runs on a swipe frame, so the fresh history starts with them.
        leftHandPositionHistory.AddFirst((Time.unscaledTime, curLeftHandWorldPos));
        rightHandPositionHistory.AddFirst((Time.unscaledTime, curRightHandWorldPos));
    }


    /// <summary>
    /// Names are the keys, so registering another gesture under an existing name is ignored and the
    /// first one stays.
    /// </summary>
    public void RegisterGesture(GenericGesture gesture) {
        if (gestures == null) {
            gestures = new Dictionary<string, GenericGesture>();
        }

        if (!gestures.ContainsKey(gesture.Name)) {
            gestures.Add(gesture.Name, gesture);
        }
    }

    /// <summary>
    /// Removal goes by name, so it drops whichever gesture currently holds that name.
    /// </summary>
    public void RemoveGesture(GenericGesture gesture) {
        if (gestures != null) {
            gestures.Remove(gesture.Name);
        }
    }

    /// <summary>
    /// The same listener can be added more than once and is then notified once per entry.
    /// </summary>
    public void RegisterListener(GestureListener listener) {
        if (listeners == null) {
            listeners = new List<GestureListener>();
        }

        listeners.Add(listener);
    }

    /// <summary>
    /// List.Remove drops only the first matching entry.
    /// </summary>
    public void RemoveListener(GestureListener listener) {
        if (listeners != null) {
            listeners.Remove(listener);
        }
    }

    /// <summary>
    /// An unknown name throws KeyNotFoundException. This calls GetProgress again, which for
    /// gestures that keep state between calls also advances that state outside the Update pass.
    /// </summary>
    public float GetGestureProgress(string gestureName) {
        GenericGesture gesture = gestures[gestureName];
        float progress = gesture.GetProgress(poseManager.Pose);
        return progress;
    }

    /// <summary>
    /// Returns the value stored by the last Update, or 0 for unknown names and for calibration,
    /// which is never stored.
    /// </summary>
    public float GetLastKnownGestureProgress(string gestureName) {
        if(gestureProgress.ContainsKey(gestureName)) {
            return gestureProgress[gestureName];
        } else {
            return 0.0f;
        }
        
    }

}
