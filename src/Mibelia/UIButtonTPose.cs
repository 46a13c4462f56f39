/*
 * Lets a user press a UI button by holding a T-pose, reading the pose's progress from
 * GestureManager each frame once the user is calibrated. Progress must first fall below 0.85 to
 * arm the button. The button then grows as progress nears full, and progress must stay full for
 * 0.5 s of unscaled time. After that the Select animation plays and onClick is invoked after delay
 * real-time seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Mibelia
{
    public class UIButtonTPose : MonoBehaviour, GestureListener
    {
        public Button button;
        public Animator animator;
        public Image progressImage;
        public float delay;
        bool active;
        float timeHeld;
        float timeShown;

        float holdDuration = 0.5f;
        const float minProgress = 0.85f;
        float autoActivateDelay = 1f;

        const float animScale = 0.1f;
        const float smoothing = 5;

        void Start()
        {
            // Registers the T-pose gesture and this listener in Start, so GestureManager.instance
            // must already exist at that point.
            GestureManager.instance.RegisterGesture(new TPoseGesture());
            GestureManager.instance.RegisterListener(this);
        }

        private void OnEnable()
        {
            animator.SetBool("Show", true);

            active = false;
            timeShown = 0;
        }

        // Update is called once per frame
        void Update()
        {
            GestureManager gestureManager = GestureManager.instance;

            if (gestureManager && GenericPoseManager.instance.UserCalibrated)
            {
                float progress = gestureManager.GetGestureProgress("tpose");

                if(progress < minProgress || timeShown > autoActivateDelay)
                    active = true;

                if (active)
                {
                    float animProgress = progress;
                    // Maps progress 0.85..1 onto 0..1, so a progress of 0.97 gives 0.8. The scale
                    // only changes once that value passes 0.85 and reaches 1.1 at full progress.
                    animProgress = Mathf.Clamp01((animProgress - minProgress) / (1 - minProgress));

                    Vector3 previousScale = transform.localScale;
                    Vector3 newScale = Vector3.one;


                    if (animProgress > minProgress)
                    {
                        newScale = Vector3.one * ((animProgress) * animScale + 1f);
                    }

                    transform.localScale = Vector3.Lerp(previousScale, newScale, Time.unscaledDeltaTime * smoothing);

                    if (progress >= 1)
                    {
                        timeHeld += Time.unscaledDeltaTime;
                    }
                    else
                    {
                        timeHeld = 0;
                    }

                    // Disarming after firing means the pose must drop below 0.85 again before
                    // another press can count.
                    if (timeHeld > holdDuration)
                    {
                        animator.SetTrigger("Select");
                        StartCoroutine(InvokeDelayed());
                        timeHeld = 0;
                        active = false;
                    }
                }
            }

            // Shows how long the pose has been held; for example, 0.25 s fills half the image.
            if(progressImage)
                progressImage.fillAmount = timeHeld / holdDuration;
        }

        IEnumerator InvokeDelayed()
        {
            yield return new WaitForSecondsRealtime(delay);

            button.onClick.Invoke();

            yield break;
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }
    }
}
