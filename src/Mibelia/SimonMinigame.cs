/*
 * Plays a Simon-style sequence game with three buttons. Next adds a random button to the sequence
 * and replays the whole sequence, flashing each button with its own pitched tone. Keypad keys and
 * recognized arm gestures feed PressButton, which checks each press against the expected step.
 * Repeating the whole sequence scores a point and starts the next, longer playback; a wrong press
 * plays a fail sound and reports points to SimonManager one second later.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class SimonMinigame : MonoBehaviour, GestureListener
    {
        public List<Image> buttons;
        /// <summary>
        /// activeColors, inactiveColors and pitches are indexed by button number 0 to 2, in step
        /// with the buttons list.
        /// </summary>
        Color[] activeColors = { Color.red, Color.yellow, Color.green };
        Color[] inactiveColors = { new Color(0.8f, 0, 0), new Color(0.8f, 0.8f, 0), new Color(0, 0.8f, 0) };
        float[] pitches = { 1.2599063f, 1.05946f, 0.84090376f };
        public TextMeshProUGUI debugText;
        public AudioClip failSound;

        AudioSource audioSource;

        /// <summary>
        /// The buttons to repeat, growing by one each turn; currentIndex is the next step the
        /// player must match.
        /// </summary>
        List<int> sequence;
        int currentIndex = 0;
        /// <summary>
        /// Counts fully repeated sequences: failing while repeating the fourth playback gives 3.
        /// </summary>
        int points = 0;
        /// <summary>
        /// Once set, all further presses are ignored.
        /// </summary>
        bool gameOver = false;

        // Start is called before the first frame update
        void Start()
        {
            audioSource = GetComponent<AudioSource>();
            RegisterGestures();

            sequence = new List<int>();
            StartCoroutine(Next());
        }

        // Update is called once per frame
        void Update()
        {
            // DEBUG
            if (Input.GetKeyDown(KeyCode.Keypad8))
            {
                StartCoroutine(PressButton(0));
            }
            if (Input.GetKeyDown(KeyCode.Keypad6))
            {
                StartCoroutine(PressButton(1));
            }
            if (Input.GetKeyDown(KeyCode.Keypad4))
            {
                StartCoroutine(PressButton(2));
            }

            if (debugText)
            {
                // Shows the live progress of the extend-right-arm gesture when a debug label is
                // assigned.
                debugText.text = GestureManager.instance?.GetLastKnownGestureProgress("extendRightArm").ToString();
            }
        }

        void RegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());
                GestureManager.instance.RegisterGesture(new RaiseLeftHandGesture());
                GestureManager.instance.RegisterGesture(new ExtendRightArmGesture());
                GestureManager.instance.RegisterGesture(new ExtendLeftArmGesture());
            }
        }

        IEnumerator Next()
        {
            // The 1.5 s lead-in lets the 0.5 s flash from the last correct press finish before
            // playback; each step then lights for 0.5 s with a 0.5 s gap.
            yield return new WaitForSeconds(1.5f);

            sequence.Add(Random.Range(0, 3));
            foreach (var i in sequence)
            {
                audioSource.pitch = pitches[i];
                audioSource.Play();

                buttons[i].color = activeColors[i];
                yield return new WaitForSeconds(0.5f);
                buttons[i].color = inactiveColors[i];

                yield return new WaitForSeconds(0.5f);
            }
        }

        IEnumerator PressButton(int i)
        {
            if (gameOver)
                yield break;
            if (i == sequence[currentIndex])
            {
                currentIndex++;
                // A correct final step scores and resets currentIndex before this press's own
                // flash, so the next playback is already scheduled.
                if (currentIndex >= sequence.Count)
                {
                    points++;
                    currentIndex = 0;
                    StartCoroutine(Next());
                }

                audioSource.pitch = pitches[i];
                audioSource.Play();

                buttons[i].color = activeColors[i];
                yield return new WaitForSeconds(0.5f);
                buttons[i].color = inactiveColors[i];
            }
            else
            {
                gameOver = true;
                // The fail sound plays at normal pitch, and the end is delayed 1 s so it can be
                // heard.
                audioSource.pitch = 1;
                audioSource.PlayOneShot(failSound);
                StartCoroutine(EndGameDelayed());
            }
        }

        IEnumerator EndGameDelayed()
        {
            yield return new WaitForSeconds(1.0f);
            FindObjectOfType<SimonManager>()?.MinigameEnd(points);
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Both raise-hand gestures map to button 0; extending the right arm is button 1 and
            // extending the left arm is button 2.
            switch (gesture.Name)
            {
                case "raiseLeftHand":
                    StartCoroutine(PressButton(0));
                    break;
                case "raiseRightHand":
                    StartCoroutine(PressButton(0));
                    break;
                case "extendRightArm":
                    StartCoroutine(PressButton(1));
                    break;
                case "extendLeftArm":
                    StartCoroutine(PressButton(2));
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }
    }
}
