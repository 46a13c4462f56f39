/*
 * Switches one AudioSource between ambient loops for each game mode, fading the volume over
 * fadeTime seconds. AmbientAudioChange stores the chosen clip in currentClip. If there is no clip
 * it fades the current sound out. If the source is silent it starts the clip with a fade-in;
 * otherwise it fades out and then back in on the same source. Each coroutine start is preceded by
 * StopAllCoroutines, so only one fade drives the volume. Start must run first, because it sets
 * maxVolume, the ceiling every fade returns to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class AmbientAudio : MonoBehaviour
    {
        public AudioSource audioSource;
        public AudioClip railAmbient;
        public AudioClip surfAmbient;
        public AudioClip walkAmbient;

        AudioClip currentClip;
        float maxVolume;
        float fadeTime = 1f; //1 second crossfade
        void Start()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }

            if (audioSource)
            {
                // The starting volume becomes the fade target; without it maxVolume stays 0 and
                // every fade is silent.
                maxVolume = audioSource.volume;
            }
        }

        public void AmbientAudioChange(Game gamemode)
        {
            switch (gamemode)
            {
                case Game.Squat:
                    {
                        currentClip = railAmbient;
                        break;
                    }
                case Game.Paddle:
                    {
                        currentClip = surfAmbient;
                        break;
                    }
                case Game.Walk:
                    {
                        currentClip = walkAmbient;
                        break;
                    }
                default:
                    {
                        currentClip = null;
                        break;
                    }
            }

            // Modes that fall to the default branch, or whose clip field is unassigned, fade the
            // current ambience out instead of playing.
            if (currentClip == null)
            {
                MuteAmbientAudio();
                return;
            }

            //crossfade
            if (audioSource.isPlaying)
            {
                StopAllCoroutines();
                StartCoroutine(FadeToNext());
            }
            else
            {
                PlayAmbientAudio();
            }

        }

        public void MuteAmbientAudio()
        {
            if (!audioSource.isPlaying)
            {
                return;
            }

            StopAllCoroutines();
            StartCoroutine(Mute());
        }

        public void PlayAmbientAudio()
        {
            if (currentClip == null)
            {
                return;
            }

            StopAllCoroutines();
            StartCoroutine(Play());
        }

        IEnumerator Mute()
        {
            float timer = 0;
            while (timer < fadeTime)
            {
                timer += Time.deltaTime;
                // Linear ramp down: with maxVolume 0.8 and fadeTime 1, after 0.25 s the volume is
                // 0.8 - 0.25*0.8 = 0.6.
                audioSource.volume = maxVolume - (timer / fadeTime) * maxVolume;
                yield return null;
            }

            // The timer usually ends a little past fadeTime, so the end volume is set exactly
            // before stopping.
            audioSource.volume = 0;
            audioSource.Stop();
        }

        IEnumerator Play()
        {
            audioSource.clip = currentClip;
            audioSource.volume = 0;
            audioSource.Play();
            float timer = 0;
            while (timer < fadeTime)
            {
                timer += Time.deltaTime;
                audioSource.volume = (timer / fadeTime) * maxVolume;
                yield return null;
            }

            audioSource.volume = maxVolume;
        }

        IEnumerator FadeToNext()
        {
            float timer = 0;
            while (timer < fadeTime)
            {
                timer += Time.deltaTime;
                audioSource.volume = maxVolume - (timer / fadeTime) * maxVolume;
                yield return null;
            }
            audioSource.volume = 0;
            // The clip is swapped only once the volume reaches zero, so the change is not heard;
            // Play then starts the new clip from its beginning.
            audioSource.clip = currentClip;
            audioSource.Play();
            timer = 0;
            while (timer < fadeTime)
            {
                timer += Time.deltaTime;
                audioSource.volume = (timer / fadeTime) * maxVolume;
                yield return null;
            }

            audioSource.volume = maxVolume;
        }

    }
}
