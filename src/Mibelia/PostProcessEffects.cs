/*
 * Sweeps the color-grading temperature of a post-processing profile back and forth while a game
 * runs. Start subscribes to PlayerController's start, end and reset events. Update then moves the
 * temperature each frame between the minimum and the maximum, reversing at each bound. Reset and
 * destroy put the temperature back to 0. Without a profile or a PlayerController in the scene, the
 * component disables itself.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

namespace Mibelia
{
    public class PostProcessEffects : MonoBehaviour
    {
        public float maxColorTemperature = 30.0f;

        public float minColorTemperature = -30.0f;

        /// <summary>
        /// Temperature units per second. At 0.5, a sweep from 0 to 30 takes 60 s, and a full pass
        /// from 30 down to −30 takes 120 s.
        /// </summary>
        public float colorTemperatureChangeSpeed = 0.5f;

        public PostProcessingProfile postProcessProfile = null;

        ColorGradingModel colorGrading = null;

        private bool increasing = true;

        /// <summary>
        /// The profile is an asset that may be shared, so the temperature is written back to this
        /// value on reset and destroy.
        /// </summary>
        private float resetTemperature;

        bool running;
        bool paused;

        // Start is called before the first frame update
        void Start()
        {
            if (!postProcessProfile)
            {
                this.enabled = false;
                return;
            }

            colorGrading = postProcessProfile.colorGrading;
            resetTemperature = 0.0f;

            PlayerController player = FindObjectOfType<PlayerController>();
            if (player)
            {
                player.onGameEnd += OnGameEnd;
                player.onGameStart += OnGameStart;
                player.onGameReset += OnGameReset;
            }
            else
            {
                this.enabled = false;
            }
        }

        /// <summary>
        /// Looks up PlayerController again to unsubscribe. If it is already gone, the handlers are
        /// simply not removed.
        /// </summary>
        private void OnDestroy()
        {
            PlayerController player = FindObjectOfType<PlayerController>();
            if (player)
            {
                player.onGameEnd -= OnGameEnd;
                player.onGameStart -= OnGameStart;
                player.onGameReset -= OnGameReset;
            }

            if (colorGrading != null)
            {
                var settings = colorGrading.settings;
                settings.basic.temperature = resetTemperature;
                colorGrading.settings = settings;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!postProcessProfile)
            {
                return;
            }

            if (!running)
            {
                return;
            }

            if (paused)
            {
                return;
            }

            // settings is a struct, so it is copied, changed and assigned back. Without the
            // assignment the change would not reach the profile.
            var settings = colorGrading.settings;

            if (increasing)
            {                
                settings.basic.temperature += Time.deltaTime * colorTemperatureChangeSpeed;
                // An overshoot past a bound is clamped to that bound, and the direction flips for
                // the next frame.
                if (settings.basic.temperature > maxColorTemperature)
                {
                    settings.basic.temperature = maxColorTemperature;
                    increasing = false;
                }
            }
            else
            {
                settings.basic.temperature -= Time.deltaTime * colorTemperatureChangeSpeed;
                if (settings.basic.temperature < minColorTemperature)
                {
                    settings.basic.temperature = minColorTemperature;
                    increasing = true;
                }
            }

            colorGrading.settings = settings;
        }

        public void OnGameStart()
        {
            running = true;
        }

        public void OnGameEnd()
        {
            running = false;
        }

        /// <summary>
        /// Stops the sweep so that the next game start restarts it upward from 0.
        /// </summary>
        public void OnGameReset()
        {
            running = false;
            paused = false;
            increasing = true;
            var settings = colorGrading.settings;
            settings.basic.temperature = resetTemperature;
            colorGrading.settings = settings;
        }

        /// <summary>
        /// Pausing only halts Update. The running flag and the current temperature are kept for
        /// unpause.
        /// </summary>
        public void OnGamePause()
        {
            paused = true;
        }

        public void OnGameUnpause()
        {
            paused = false;
        }
    }
}
