/*
 * Lets a raised hand press a button. Once the user is calibrated, it reads raise-left and
 * raise-right progress from the gesture manager and grows the button slightly as progress nears 1.
 * When either hand holds full progress for more than 0.8 seconds, it triggers the Select animation
 * and invokes the click after a realtime delay. Input is armed only after both hands are below
 * 0.85, or once timeShown exceeds autoActivateDelay, and it disarms after each press.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIButtonHandRaise : MonoBehaviour, GestureListener
{
    public Button button;
    public Animator animator;
    public Image progressImage;
    public float delay;

    private float holdDuration = 0.8f;
    private float autoActivateDelay = 2f;
    
    public bool trackRightHand = true;
    public bool trackLeftHand = true;

    bool active;
    float timeHeld;
    float timeShown = 0f;

    const float minProgress = 0.85f;
    const float animScale = 0.1f;
    const float smoothing = 5f;

    void Start()
    {
        // Registration happens once here, while OnEnable runs again on every enable.
        GestureManager.instance.RegisterGesture(new RaiseLeftHandGesture());
        GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());
        GestureManager.instance.RegisterListener(this);
    }

    private void OnEnable()
    {
        // Each enable shows the button and disarms it.
        animator.SetBool("Show", true);
        active = false;
        timeShown = 0f;
    }

    void Update()
    {
        var gestureManager = GestureManager.instance;

        if (gestureManager && GenericPoseManager.instance.UserCalibrated)
        {
            float leftHandProgress = trackLeftHand ? gestureManager.GetGestureProgress("raiseLeftHand") : 0f;
            float rightHandProgress = trackRightHand ? gestureManager.GetGestureProgress("raiseRightHand") : 0f;

            // A hand already raised when the button appears cannot press it until both hands drop
            // below 0.85.
            if(leftHandProgress < minProgress && rightHandProgress < minProgress || timeShown > autoActivateDelay)
            {
                active = true;
            }

            if (active)
            {
                float progress = Mathf.Max(leftHandProgress, rightHandProgress);

                // Remaps 0.85..1 to 0..1: raw 0.925 becomes 0.5.
                progress = Mathf.Clamp01((progress - minProgress) / (1f - minProgress));

                var prevScale = transform.localScale;
                Vector3 targetScale = Vector3.one;

                // The remapped value is compared with 0.85 again, so growth starts at raw progress
                // of about 0.9775. At full progress the target scale is 1.1.
                if (progress > minProgress)
                {
                    targetScale = Vector3.one * (progress * animScale + 1f);
                }

                // Scale eases toward the target at 5 times unscaled delta per frame, so it keeps
                // animating while time scale is 0.
                transform.localScale = Vector3.Lerp(prevScale, targetScale, Time.unscaledDeltaTime * smoothing);

                // Hold time accumulates only while a hand is at full progress; any dip resets it.
                if (leftHandProgress >= 1f || rightHandProgress >= 1f)
                {
                    timeHeld += Time.unscaledDeltaTime;
                }
                else
                {
                    timeHeld = 0f;
                }

                if (timeHeld > holdDuration)
                {
                    animator.SetTrigger("Select");
                    StartCoroutine(InvokeDelayed());
                    timeHeld = 0;
                    active = false;
                }
            }
        }

        if(progressImage)
        {
            // The fill shows the held fraction: 0.4 seconds held gives 0.5.
            progressImage.fillAmount = timeHeld / holdDuration;
        }
    }

    /// <summary>
    /// Waits in realtime, so the click still fires after delay seconds while the game is paused.
    /// </summary>
    IEnumerator InvokeDelayed()
    {
        yield return new WaitForSecondsRealtime(delay);

        button.onClick.Invoke();
    }

    public void OnGestureCompleted(GenericGesture gesture)
    {
    }

    public void OnGestureEnded(GenericGesture gesture)
    {
    }
}
