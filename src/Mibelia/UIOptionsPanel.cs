/*
 * Keeps an options screen's five difficulty toggles and its volume slider in step with the saved
 * game and the audio output. Start finds a SaveController and an AudioController if none are
 * assigned. It then pushes the saved volume onto both the slider and AudioListener, and turns on
 * the one toggle that matches the saved difficulty level. Update compares the slider with the last
 * applied value and calls AudioSlider when they differ. UpdateDifficultyValue reads the toggles
 * back into the save and into JSONHandler's current config.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIOptionsPanel : MonoBehaviour
    {
        public Toggle veryEasy;
        public Toggle easy;
        public Toggle normal;
        public Toggle hard;
        public Toggle veryHard;
        public SaveController saveController;
        public Slider audioVolume;
        public AudioController audioController;
        /// <summary>
        /// Clears all five toggles so that Start, which runs after Awake, is left to turn on
        /// exactly one.
        /// </summary>
        private void Awake()
        {
            veryEasy.isOn = false;
            easy.isOn = false;
            hard.isOn = false;
            veryHard.isOn = false;
            normal.isOn = false;
       
        }

        /// <summary>
        /// The volume last sent to the AudioController; Update compares the slider against it every
        /// frame to notice a change.
        /// </summary>
        private float lastVolumeAmount = 0.5f;
        private void Start()
        {
           
            if (audioVolume)
            {
                // Seeds the comparison with the slider's starting value. If the save then holds a
                // different volume (slider 0.5, save 0.8), the next Update sees 0.5 != 0.8 and
                // calls AudioSlider, which passes the saved volume to the AudioController.
                lastVolumeAmount = audioVolume.value;
            }
            
            if (!saveController)
            {
                saveController = FindObjectOfType(typeof(SaveController)) as SaveController;
            }

            if (!audioController)
            {
                audioController = FindObjectOfType(typeof(AudioController)) as AudioController;
            }

            if (saveController)
            {
                if (audioVolume)
                {
                    // Chained assignment: the saved volume goes to AudioListener.volume first, and
                    // the same value then goes to the slider.
                    audioVolume.value = AudioListener.volume = saveController.gameSave.volumeAmount;
                }
                
                // Levels 1 to 5 map to veryEasy, easy, normal, hard and veryHard; each case clears
                // the other four before turning its own toggle on.
                switch (saveController.gameSave.difficultyLevel)
                {
                    case 1:
                        easy.isOn = false;
                        hard.isOn = false;
                        veryHard.isOn = false;
                        normal.isOn = false;
                        veryEasy.isOn = true;
                        break;

                    case 2:
                        veryEasy.isOn = false;
                        hard.isOn = false;
                        veryHard.isOn = false;
                        normal.isOn = false;
                        easy.isOn = true;
                        break;

                    case 3:
                        veryEasy.isOn = false;
                        easy.isOn = false;
                        hard.isOn = false;
                        veryHard.isOn = false;
                        normal.isOn = true;
                        break;

                    case 4:
                        veryEasy.isOn = false;
                        easy.isOn = false;
                        veryHard.isOn = false;
                        normal.isOn = false;
                        hard.isOn = true;
                        break;
                    case 5:
                        veryEasy.isOn = false;
                        easy.isOn = false;
                        hard.isOn = false;
                        normal.isOn = false;
                        veryHard.isOn = true;
                        break;
                    // Any other stored level, such as 0 or 6, shows as normal.
                    default:
                        veryEasy.isOn = false;
                        easy.isOn = false;
                        hard.isOn = false;
                        veryHard.isOn = false;
                        normal.isOn = true;
                        break;
                }
            }
            else
            {
                // With no SaveController in the scene, the panel shows normal.
                veryEasy.isOn = false;
                easy.isOn = false;
                hard.isOn = false;
                veryHard.isOn = false;
                normal.isOn = true;
            }
        }

        private void Update()
        {
            if (audioVolume && lastVolumeAmount != audioVolume.value)
            {
                AudioSlider();
            }
        }

        /// <summary>
        /// The first toggle found on, in the order veryEasy to veryHard, decides the value. If none
        /// is on, the value is 0, and Start's default case would later show 0 as normal.
        /// </summary>
        public void UpdateDifficultyValue()
        {
            if (!saveController)
            {
                saveController = FindObjectOfType(typeof(SaveController)) as SaveController;
            }

            if (saveController)
            {
                int difficultyValue = 0;
                if (veryEasy.isOn)
                    difficultyValue = 1;
                else if (easy.isOn)
                    difficultyValue = 2;
                else if (normal.isOn)
                    difficultyValue = 3;
                else if (hard.isOn)
                    difficultyValue = 4;
                else if (veryHard.isOn)
                    difficultyValue = 5;

                saveController.gameSave.difficultyLevel = difficultyValue;
                // Mirrors the level into JSONHandler's config; JSONHandler.instance and its
                // currentConfig are used without a null check.
                JSONHandler.instance.currentConfig.GameSettings.difficultyLevel = difficultyValue;
            }
        }

        /// <summary>
        /// Applies the slider value to the audio and records it in the save; lastVolumeAmount only
        /// moves when an AudioController is present.
        /// </summary>
        public void AudioSlider()
        {
            if (audioController)
            {
                audioController.UpdateAudioVolume(audioVolume.value);
                lastVolumeAmount = audioVolume.value;
            }
            if (saveController)
            {
                saveController.gameSave.volumeAmount = audioVolume.value;
            }
        }
    }
}
