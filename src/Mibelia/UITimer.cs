/*
 * Shows a whole-seconds counter on a legacy Text and/or a TextMeshPro label on the same object.
 * Nothing updates until TimerRunning(true) is called; StartCountingDown then counts a stored value
 * down to zero, while CountUp shows the seconds elapsed since the ScoreController's startTime.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UITimer : MonoBehaviour
    {
        ScoreController scoreController = null;

        Text text = null;
        TextMeshProUGUI tmText = null;

        bool running = false;
        bool countingDown = false;
        float timerSeconds = 0;

        // Start is called before the first frame update
        void Start()
        {
            // Fetches both label kinds; either may be absent, so each write below is guarded.
            scoreController = FindObjectOfType<ScoreController>();
            text = GetComponent<Text>();
            tmText = GetComponent<TextMeshProUGUI>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!running)
            {
                return;
            }
            if (countingDown)
            {
                timerSeconds -= Time.deltaTime;
                // Clamps at zero and keeps running, so the label stays at "0" until the timer is
                // stopped.
                if (timerSeconds < 0)
                {
                    timerSeconds = 0;
                }
                if (tmText)
                {
                    // The countdown writes only the TextMeshPro label; the cast truncates, so 2.9
                    // seconds left shows "2".
                    tmText.text = ((int)timerSeconds).ToString();
                }
            }
            else
            {
                if (!scoreController)
                {
                    // Retried every frame until a ScoreController exists.
                    scoreController = FindObjectOfType<ScoreController>();
                }

                // A startTime of 0 is treated as not started, and the label keeps its previous
                // text.
                if (scoreController && scoreController.startTime != 0)
                {
                    int time = (int)(Time.time - scoreController.startTime);
                    if (text)
                    {
                        text.text = time.ToString();
                    }
                    if (tmText)
                    {
                        tmText.text = time.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Only sets the mode and value; the timer still needs TimerRunning(true) to advance.
        /// </summary>
        public void StartCountingDown(float seconds)
        {
            timerSeconds = seconds;
            countingDown = true;
        }

        public void CountUp()
        {
            countingDown = false;
        }

        public void TimerRunning(bool running)
        {
            this.running = running;
        }

        public void ClearText()
        {
            if (text)
            {
                text.text = "0";
            }
            if (tmText)
            {
                tmText.text = "0";
            }
        }
    }
}
