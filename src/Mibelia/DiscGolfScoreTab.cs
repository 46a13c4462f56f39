/*
 * Shows one row of a score table. SetResult fills in the hole, throws and time (one decimal place)
 * and sets the row's opacity, and FadeIn raises the opacity over 0.25 s after a delay.
 */
namespace Mibelia
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using TMPro;

    public class DiscGolfScoreTab : MonoBehaviour
    {
        public TextMeshProUGUI hole;
        public TextMeshProUGUI throws;
        public TextMeshProUGUI time;
        public CanvasGroup canvasGroup;

        public void SetResult(int hole, int throws, float time, float alpha = 1f)
        {
            this.hole.text = hole.ToString();
            this.throws.text = throws.ToString();
            this.time.text = time.ToString("0.0");
            this.canvasGroup.alpha = alpha;
        }

        public void FadeIn(float delay)
        {
            StartCoroutine(Fade(delay));
        }

        private IEnumerator Fade(float delay)
        {
            yield return new WaitForSeconds(delay);
            float fadeTime = 0.25f;
            float timer = 0f;

            while (timer < fadeTime)
            {
                timer += Time.deltaTime;
                // Overwrites any alpha set by SetResult, starting close to 0 on the first frame.
                this.canvasGroup.alpha = timer / fadeTime;
                yield return null;
            }
        }
    }
}
