/*
 * Runs a countdown from countdownDuration on this text label, then shows GO! for goDuration. Each
 * digit pulses in scale as it changes. After GO, countdownDone is set and the grandparent panel is
 * deactivated. Enabling the object restarts the countdown, and the GO phase starts the
 * ScoreController timer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UICountdown : MonoBehaviour
	{
        ScoreController scoreController;

		public float countdownDuration = 3f;
		public float goDuration = 1f;

		private TextMeshProUGUI countdownText;

		// Timers
		private float timerSpeed = 2f;
		private float appearDuration = 0.1f;
		private float disappearDuration = 0.1f;

		public bool countdownDone = false;
        public float countdownLeft = 0f;
		private float goLeft = 0f;

		private bool appearing;
		private bool disappearing;
		private bool displaying;

		private float currentScale;

		private Image circle;

		private bool countdownRunning;

        void Start()
        {
            
        }

        void Update()
        {
            DoCountdown();
        }

		void OnEnable()
		{
            if (circle == null)
            {
                circle = transform.parent.GetComponent<Image>();
            }

            if (!scoreController)
            {
                scoreController = FindObjectOfType<ScoreController>();
            }

            StartCountdown();
		}

        public void CancelCountdown()
        {
            // Resets both timers so that a later enable starts from the full durations, then hides
            // the grandparent panel.
            countdownLeft = countdownDuration;
            goLeft = goDuration;

            countdownRunning = false;

            transform.parent.parent.gameObject.SetActive(false);
        }

		public void StartCountdown()
		{
			countdownLeft = countdownDuration;
			goLeft = goDuration;

            // Relies on circle, which is fetched in OnEnable.
            circle.enabled = true;

			countdownRunning = true;
		}

		public void DoCountdown()
		{
			if(!countdownRunning)
			{
				return;
			}

			if(!countdownText)
			{
				countdownText = gameObject.GetComponent<TextMeshProUGUI>();
			}

			float targetScale = 1f;
			
            // Count down
			if(countdownLeft > 0f)
			{
				countdownLeft -= Time.deltaTime * timerSpeed;
				// CeilToInt keeps the first digit on screen from the start; for example, 2.4
				// displays as 3.
				countdownText.text = Mathf.CeilToInt(countdownLeft).ToString();

                // The scale dips to 0 at each whole number. A fraction of 0.1 gives 0.5, and a
                // fraction of 0.9 gives 1 - 0.1/0.2 = 0.5. Anything between 0.2 and 0.8 stays at
                // 1.
                float toNextSecond = countdownLeft - Mathf.Floor(countdownLeft);

                if (toNextSecond < 0.2f)
                {
                    targetScale = toNextSecond / 0.2f;
                }
                else if (toNextSecond > 0.8f)
                {
                    targetScale = 1f - (toNextSecond - 0.8f) / 0.2f;
                }
            }
            // GO!
			else if(goLeft > 0)
			{
				goLeft -= Time.deltaTime;
				countdownText.text = "GO!";
                // Called on every frame of the GO phase, not just once.
                scoreController.startTimer();

                float toNextSecond = goLeft - Mathf.Floor(goLeft);

                if (toNextSecond < 0.1f)
                {
                    targetScale = toNextSecond / 0.1f;
                }
                else if (toNextSecond > 0.9f)
                {
                    targetScale = 1f - (toNextSecond - 0.9f) / 0.1f;
                }
			}
			// Countdown done
			else
			{
                countdownDone = true;
                // Deactivating the grandparent also stops this Update; the scale of 1 is applied
                // on this last frame.
                transform.parent.parent.gameObject.SetActive(false);
			}
            
            transform.localScale = new Vector3(targetScale, targetScale, targetScale);
        }
	}
}
