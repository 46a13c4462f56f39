/*
 * Fills the score, time and meters texts from SaveController.instance's gameSave.playDataGame each
 * time the object is enabled, and can reveal the entries one after another. With walk set, only
 * currency and playtime are written, and the method returns before the reveal setup. Otherwise
 * meters are written too. When animate is set, all three objects are hidden, the score is shown at
 * once, and Update shows meters after popupDelay and time after twice that.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIScoreOtherInfo : MonoBehaviour
    {
        /// <summary>
        /// This class is used primariliy in Walk OutroScreen for summary.
        /// </summary>


        public Text scoreText;
        public Text timeText;
        public Text metersText;
        private GameSave gameSave;

        /**
         * These game objects only used for showing this components repated, with delay.
         */
        public GameObject scoreGameObject;
        public GameObject metersGameObject;
        public GameObject timeGameObject;
        public GameObject[] fireworksParticles;
        public GameObject[] plusParticles;

        // This changes if side containing window has walk texts on it.
        public bool walk;

        // This changes if visually added between texts with small delay.
        public bool animate;
        private float startTime;
        /// <summary>
        /// With 0.2, meters appear 0.2 s and time 0.4 s after enable, in unscaled time, so the
        /// reveal also runs while the game is paused.
        /// </summary>
        private float popupDelay = 0.2f;

        private void Update()
        {
            if (animate)
            {
                // Keeps calling SetActive(true) on every frame after the delay has passed.
                if (metersGameObject && Time.unscaledTime > startTime + popupDelay)
                {
                    metersGameObject.SetActive(true);
                }

                if (timeGameObject && Time.unscaledTime > startTime + popupDelay * 2.0f)
                {
                    timeGameObject.SetActive(true);
                }
            }
        }

        private void OnEnable()
        {
            if (SaveController.instance)
            {
                gameSave = SaveController.instance.gameSave;
            }

            // With no save, no text is written, but the reveal setup below still runs.
            if (gameSave != null)
            {
                if (walk)
                {
                    if (scoreText)
                    {
                        scoreText.text = gameSave.playDataGame.currency.ToString();
                    }
                    if (timeText)
                    {
                        // The (int) cast drops the fraction, so a playtime of 12.9 shows as "12
                        // s".
                        timeText.text = ((int)gameSave.playDataGame.playtime).ToString() + " s";
                    }
                    // Returning here skips the animate block, so walk panels never hide or reveal
                    // their objects.
                    return;
                }
                else
                {
                    if (scoreText)
                    {
                        scoreText.text = gameSave.playDataGame.currency.ToString();
                    }
                    if (timeText)
                    {
                        timeText.text = ((int)gameSave.playDataGame.playtime).ToString() + " s";
                    }
                    if (metersText)
                    {
                        metersText.text = gameSave.playDataGame.meters.ToString();
                    }
                }
            }

            if (animate)
            {
                if (scoreGameObject)
                {
                    scoreGameObject.SetActive(false);
                }
                if (metersGameObject)
                {
                    metersGameObject.SetActive(false);
                }
                if (timeGameObject)
                {
                    timeGameObject.SetActive(false);
                }

                // The score is visible right away, while meters and time wait for Update to
                // compare against startTime.
                scoreGameObject?.SetActive(true);
                startTime = Time.unscaledTime;
            }
        }
    }
}
