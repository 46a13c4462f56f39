/*
 * Runs a simpler boxing loop that uses debugText's contents as its state: the text holds the
 * prompt, "GOOD!", "TOO SLOW!" or "YOU LOST!", and both Update and OnGestureCompleted branch on
 * it. NextGesture waits a second, picks a random hook or dodge and resets the timer. Update counts
 * down only while a prompt is shown and after the first correct gesture. OnGestureCompleted
 * accepts an exact name match and shortens the interval by 0.25, down to 1.5.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using PriteFen;

namespace Mibelia
{
    public class BoxingTest : MonoBehaviour, GestureListener
    {
        public TextMeshProUGUI debugText;
        public TextMeshProUGUI hookDebugText;
        public GameObject poseView;
        public List<Image> hearts;
        public Image timerBar;
        public Animator boxerAnimator;
        public ParticleSystem hitRight;
        public ParticleSystem hitLeft;
        public Image failFlash;

        private string currentGesture;
        private int health;
        private bool started;

        private float interval = 3;
        private float timer = 3;

        private void Start()
        {
            GestureManager.instance.RegisterListener(this);

            // Only the right-hook gesture is given hookDebugText to write to.
            var rightHook = new RightHookGesture();
            rightHook.debugText = hookDebugText;

            GestureManager.instance.RegisterGesture(rightHook);
            GestureManager.instance.RegisterGesture(new LeftHookGesture());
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

            StartCoroutine(NextGesture());
        }

        private void Update()
        {
            if (!started || debugText.text == "YOU LOST!")
            {
                return;
            }

            // The timer pauses while feedback text is shown. NextGesture's new prompt text, one
            // second later, restarts it.
            if (debugText.text != "GOOD!" && debugText.text != "TOO SLOW!")
            {
                timer -= Time.deltaTime;
            }

            if (timer <= 0)
            {
                debugText.text = "TOO SLOW!";
                timer = interval;
                boxerAnimator.SetTrigger("Punch");
                StartCoroutine(Flash());
                health--;
                for (int i = 0; i < 3; i++)
                {
                    hearts[i].enabled = (i < health);
                }
                if (health <= 0)
                {
                    debugText.text = "YOU LOST!";
                }
                else
                {
                    StartCoroutine(NextGesture());
                }
            }

            timerBar.fillAmount = timer / interval;
        }
        IEnumerator NextGesture()
        {
            string[] gestures = new string[] { "righthook", "lefthook", "squat" };
            string[] gesturesPretty = new string[] { "RIGHT HOOK!", "LEFT HOOK!", "DODGE!" };

            boxerAnimator.SetInteger("Index", -1);
            yield return new WaitForSeconds(1f);
            // Random.Range(0, 3) yields 0, 1 or 2, so a dodge can be prompted from the very first
            // prompt, and that first prompt must be matched before any countdown starts.
            int index = Random.Range(0, gestures.Length);
            currentGesture = gestures[index];
            debugText.text = gesturesPretty[index];
            boxerAnimator.SetInteger("Index", index);
            timer = interval;
        }

        /// <summary>
        /// Waits 0.4 seconds, then fades the overlay from opaque to transparent at 2 alpha per
        /// second, about half a second.
        /// </summary>
        IEnumerator Flash()
        {
            yield return new WaitForSeconds(0.4f);
            Color color = failFlash.color;
            color.a = 1;
            while (color.a > 0)
            {
                color.a -= Time.deltaTime * 2;
                failFlash.color = color;
                yield return new WaitForEndOfFrame();
            }
            color.a = 0;
            failFlash.color = color;
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {

            // Requires an exact name match while a prompt is displayed, so a gesture during
            // feedback or after losing is ignored.
            if (gesture.Name == currentGesture && debugText.text != "GOOD!" && debugText.text != "TOO SLOW!" && debugText.text != "YOU LOST!")
            {
                if (started)
                {
                    // After the first hit the interval shortens by 0.25 per hit, 3 then 2.75 and
                    // so on, and reaches the 1.5 floor after six hits.
                    interval = Mathf.Max(interval - 0.25f, 1.5f);
                }
                else
                {
                    started = true;
                }


                if (gesture.Name == "squat")
                {
                    boxerAnimator.SetTrigger("Punch");
                }
                else if (gesture.Name == "righthook")
                {
                    hitRight.Play();
                }
                else if (gesture.Name == "lefthook")
                {
                    hitLeft.Play();
                }

                debugText.text = "GOOD!";
                StartCoroutine(NextGesture());
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

    }

}
