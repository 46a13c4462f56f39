/*
 * Shows a question with left and right answer buttons that can be pressed directly or chosen by
 * raising a hand. LeftHandUp and RightHandUp track each hand, move the UI selection and restart
 * the hold timer. Update fills the raised side's hover image and presses its button once only that
 * hand has been up longer than half a second. Presses record the answer as 0 for left and 1 for
 * right. SetDialogue sets the text and plays an optional clip.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia {
    /// <summary>
    /// Manages dialog window.
    /// </summary>
    public class UIDialog : MonoBehaviour
    {
        public Text dialogText;
		public Button rightButton,leftButton;

        public GameObject buttonParent;
        public GameObject dialogGuide;

        private AudioSource audioSource;
        private PlayerController playerController;
        private ScoreController scoreController;
        private bool buttonPressed;
        private UIButtonHover leftButtonHover;
        private UIButtonHover rightButtonHover;

        /// <summary>
        /// Not read by any code shown here.
        /// </summary>
        private float dialogueShowTime = 4.0f;

        private bool rightHandUp;
        private bool leftHandUp;
        private float handUpTime;

        private RobotController robotController;
        /// <summary>
        /// Set to 0 by the left press and 1 by the right press; -1 until one happens.
        /// </summary>
        private int playerAnswer = -1;
        private bool dialogueRunning;
        private bool answeredCorrectly;


        private void Start ()
		{
            scoreController = FindObjectOfType<ScoreController>();
        }

        private void Update ()
		{
            // Counts how long the current hand state has lasted; reset when both hands or neither
            // are up.
            handUpTime += Time.deltaTime;
            // Past 0.5 s the matching press repeats on every frame while the hand stays up.
            if(handUpTime > 0.5f)
            {
                if(rightHandUp && !leftHandUp)
                {
                    OnRightButtonPress();
                }
                if (leftHandUp && !rightHandUp)
                {
                    OnLeftButtonPress();
                }
            }

            if (rightHandUp && !leftHandUp)
            {
                // The fill grows at half the elapsed time, so it reads 0.25 when the press first
                // fires.
                rightButtonHover.fillImage.fillAmount = handUpTime / 2f;
            }
            else if (!rightHandUp && leftHandUp)
            {
                leftButtonHover.fillImage.fillAmount = handUpTime / 2f;
            }
            else
            {
                handUpTime = 0;
                rightButtonHover.fillImage.fillAmount = 0.0f;
                leftButtonHover.fillImage.fillAmount = 0.0f;
            }
        }

        void OnDisable()
        {
            dialogueRunning = false;
            dialogGuide.SetActive(false);
        }

        /// <summary>
        /// OnEnable runs before Start on first activation, so the hover components are fetched here
        /// before Update reads their fill images.
        /// </summary>
        private void OnEnable ()
		{
            if(!scoreController)
            {
                scoreController = FindObjectOfType<ScoreController>();
            }
            if (!leftButtonHover)
            {
                leftButtonHover = leftButton.gameObject.GetComponent<UIButtonHover>();
            }
            if (!rightButtonHover)
            {
                rightButtonHover = rightButton.gameObject.GetComponent<UIButtonHover>();
            }
            if (!audioSource)
            {
                audioSource = GetComponent<AudioSource>();
            }
        }

        public void SetDialogue(string message, AudioClip clip = null)
		{
            if (dialogText)
            {
				dialogText.text = message;
			}
			if (audioSource)
			{
				audioSource.PlayOneShot(clip);
			}
        }

        public void SetButtonTexts(string left, string right)
        {
            leftButton.GetComponentInChildren<Text>(true).text = left;
            rightButton.GetComponentInChildren<Text>(true).text = right;
        }

        public void OnLeftButtonPress()
        {
            playerAnswer = 0;
            buttonPressed = true;
        }

        public void OnRightButtonPress()
        {
            playerAnswer = 1;
            buttonPressed = true;
        }

        public void LeftHandUp(bool up)
        {
            // The timer restarts only when this hand was down, so repeated calls while it is
            // raised keep the hold going.
            if(!leftHandUp)
            {
                handUpTime = 0;
            }
            leftHandUp = up;

            if (up)
            {
                leftButton.Select();
            }
            else
            {
                // When a hand drops, the other raised button takes the selection, or the selection
                // is cleared.
                leftButtonHover.SelectButton(false);
                if (rightHandUp)
                {
                    rightButton.Select();
                }
                else
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        public void RightHandUp(bool up)
        {
            if (!rightHandUp)
            {
                handUpTime = 0;
            }
            rightHandUp = up;

            if (up)
            {
                rightButton.Select();
            }
            else
            {
                rightButtonHover.SelectButton(false);
                if (leftHandUp)
                {
                    leftButton.Select();
                }
                else
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }
    }
}
