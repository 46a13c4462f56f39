/*
 * Holds day and night lighting presets and switches between them either at once or by a timed
 * blend run in a coroutine. The switch covers the scene's skybox, ambient light, fog colour and
 * the MainTrackLight's colour. isDay records which preset was last chosen and decides what
 * ToggleNight does. The first instance survives scene loads, and later copies destroy their
 * GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class EnvironmentController : MonoBehaviour
    {
        public static EnvironmentController instance;
        /// <summary>
        /// Colours are given as 0 to 255 channel values divided by 255 to fit Unity's 0 to 1 range.
        /// </summary>
        public Color dayAmbient = new Color(204f/255f, 190/255f, 164/255f);
        public Color dayLight = new Color(255/255f, 244/255f, 214/255f);
        public Color dayFog = new Color(218/255f, 248/255f, 253/255f);
        public Color nightAmbient = new Color(0.256579f, 0.256579f, 0.5f);
        public Color nightLight = new Color(0.4069565f, 0.4069565f, 0.8f);
        public Color nightFog = new Color(0.09176471f, 0.09176471f, 39/255f);
        public Material daySkybox;
        public Material nightSkybox;
        public bool isDay = true;

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(this.gameObject);
                return;
            }
            else if (instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
        }

        #region day/night control
        public void InstantTransitionToDay()
        {
            // Returns early when already day, so repeated calls do not reassign the settings.
            if (isDay)
            {
                return;
            }
            RenderSettings.skybox = daySkybox;
            // The null-conditional lets a scene without a MainTrackLight still get the skybox,
            // ambient and fog change; only the light colour is skipped.
            Light light = FindObjectOfType<MainTrackLight>()?.transform.GetComponent<Light>();
            RenderSettings.ambientLight = dayAmbient;
            RenderSettings.fogColor = dayFog;
            if(light != null)
            {
                light.color = dayLight;
            }
            isDay = true;
        }

        public void InstantTransitionToNight()
        {
            if (!isDay)
            {
                return;
            }
            RenderSettings.skybox = nightSkybox;
            Light light = FindObjectOfType<MainTrackLight>()?.transform.GetComponent<Light>();
            RenderSettings.ambientLight = nightAmbient;
            RenderSettings.fogColor = nightFog;
            if (light != null)
            {
                light.color = nightLight;
            }
            isDay = false;
        }

        public void ToggleNight(float duration)
        {
            // Chooses by isDay, which the transition coroutines set at their first step, so a
            // second toggle during a blend starts the opposite transition.
            if (isDay)
            {
                StartTransitionToNight(duration);
            }
            else
            {
                StartTransitionToDay(duration);
            }
        }

        public void StartTransitionToNight(float duration)
        {
            StartCoroutine(TransitionToNight(duration));
        }

        IEnumerator TransitionToNight(float duration)
        {
            // isDay flips before the blend begins, and the skybox changes at once rather than
            // blending.
            isDay = false;
            float progress = 0f;
            RenderSettings.skybox = nightSkybox;
            // A MainTrackLight carrying a Light component must be present in the scene for this
            // lookup.
            Light light = FindObjectOfType<MainTrackLight>().transform.GetComponent<Light>();
            while (progress < 1f)
            {
                // Progress grows by the frame's share of the duration: with a 2 second duration at
                // 60 frames per second it rises about 0.0083 per frame and ends after about 120
                // frames. The last step can pass 1, which Color.Lerp clamps.
                progress += Time.deltaTime / duration;

                RenderSettings.ambientLight = Color.Lerp(dayAmbient, nightAmbient, progress);
                RenderSettings.fogColor = Color.Lerp(dayFog, nightFog, progress);
                light.color = Color.Lerp(dayLight, nightLight, progress);

                yield return new WaitForEndOfFrame();
            }
        }

        public void StartTransitionToDay(float duration)
        {
            StartCoroutine(TransitionToDay(duration));
        }

        IEnumerator TransitionToDay(float duration)
        {
            isDay = true;
            float progress = 0f;
            RenderSettings.skybox = daySkybox;
            Light light = FindObjectOfType<MainTrackLight>().transform.GetComponent<Light>();
            while (progress < 1f)
            {
                // Uses the same stepping as the night blend, with each colour lerped from its
                // night value to its day value.
                progress += Time.deltaTime / duration;

                RenderSettings.ambientLight = Color.Lerp(nightAmbient, dayAmbient, progress);
                RenderSettings.fogColor = Color.Lerp(nightFog, dayFog, progress);
                light.color = Color.Lerp(nightLight, dayLight, progress);

                yield return new WaitForEndOfFrame();
            }
        }
        #endregion

    }
}
