/*
 * Plays a counting "+1, +2, … +N" effect for a star award. Each step shows the count and plays a
 * sound at a slightly higher pitch. The steps are spread evenly over effectDuration in real time.
 * After a final wait it hides the elements and sets effectFinished, which callers can poll.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIPlusStarsCounterEffect : MonoBehaviour
    {
        public AudioSource audioSource;
        public AudioClip pointSound;
        public TextMeshProUGUI scoreText;
        public Image scoreImage;

        public float effectDuration = 2f;
        public float waitAfterEffect = 1f;

        public bool effectFinished;

        private void Start()
        {
            scoreImage.gameObject.SetActive(false);
            scoreText.gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void PlayEffect(int stars)
        {
            // A zero or negative duration skips the effect, and effectFinished keeps its previous
            // value.
            if (effectDuration <= 0) return;

            effectFinished = false;

            // Starting again cancels any running count, so only one effect plays at a time.
            StopAllCoroutines();
            StartCoroutine(PlayEffectCoroutine(stars));
        }

        IEnumerator PlayEffectCoroutine(int stars)
        {
            audioSource.pitch = 0.95f;
            float pitchStep = 0.025f;
            // Large counts use a smaller step so the pitch climbs more slowly. For example, 10
            // stars end at 0.95+10×0.025=1.2, and 40 stars at 0.95+40×0.008=1.27, both capped at
            // 1.5.
            if (stars > 30)
            {
                pitchStep = 0.008f;
            }
            for (int i = 1; i <= stars; i++)
            {
                scoreImage.gameObject.SetActive(true);
                scoreText.gameObject.SetActive(true);
                scoreText.text = "+" + i.ToString();
                scoreImage.GetComponent<UITextEffect>()?.Animate();
                scoreText.GetComponent<UITextEffect>()?.Animate();

                audioSource.pitch = Mathf.Min(audioSource.pitch + pitchStep, 1.5f);

                audioSource.PlayOneShot(pointSound);

                // Each step waits duration/stars: 2 s over 10 stars is 0.2 s per step. With 0
                // stars the loop is skipped.
                yield return new WaitForSecondsRealtime(effectDuration / stars);

            }
            yield return new WaitForSecondsRealtime(waitAfterEffect);            
            audioSource.pitch = 1.0f;
            scoreImage.gameObject.SetActive(false);
            scoreText.gameObject.SetActive(false);
            effectFinished = true;
        }
    }
}
