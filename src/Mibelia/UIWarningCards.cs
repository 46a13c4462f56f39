/*
 * Manages the warning card and the heart display. Start picks the landscape or portrait heart
 * images by aspect ratio and caches their effects in parallel arrays. warningLevel counts lost
 * lives: NextWarning (through ShowWarning) and LoseLife both increment it and redraw the hearts as
 * 3 minus the level, and at level 2 Update makes the first heart beat. SetHeartsGained separately
 * fills hearts from a count. ShowWarning shows a glow and then the card for 5 seconds, and
 * ShowWarningIcon and HideWarningIcon toggle the exclamation after the glow.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIWarningCards : MonoBehaviour
    {
        public UICoach uiCoach;
        public Image backgroundImage;
        public GameObject warningExclamation;
        public Image warningImage;
        public Sprite[] warningSprites;
        public UIGlowFlash uiGlowFlash;
        public UIAnimatorEffect warningCardEffect;
        /// <summary>
        /// Public, but Start and OnEnable overwrite it whenever the "Hearts UIParticleCamera"
        /// object is found.
        /// </summary>
        public ParticleEmitter particleEffect;

        public Sprite fullHeart;
        public Sprite fullHeartBright;
        public Sprite emptyHeart;
        public Image[] heartImages;
        public Image[] landscapeHeartImages;
        /// <summary>
        /// Null until Start runs; only HideHearts and ShowHearts guard against that.
        /// </summary>
        Image[] currentHeartImages;
        /// <summary>
        /// Rebuilt in Start so that index i matches currentHeartImages[i].
        /// </summary>
        public UIAnimatorEffect[] heartEffects;
        UITextEffect warningTextEffect;

        /// <summary>
        /// 0 means no life lost; gainedHearts starts at -1 so the first SetHeartsGained call, even
        /// with 0, is never skipped as a duplicate.
        /// </summary>
        int warningLevel = 0;
        int gainedHearts = -1;
        float heartBeatTimer = 0;

        private void Start()
        {
            // hide every visible thing
            warningImage.enabled = false;
            backgroundImage.enabled = false;
            uiGlowFlash.gameObject.SetActive(false);

            var gObj = GameObject.Find("Hearts UIParticleCamera");
            if (gObj)
            {
                particleEffect = gObj.GetComponentInChildren<ParticleEmitter>(true);
            }

            float ratio = (float)Screen.width / Screen.height;
            if (ratio > 1)
            {
                heartEffects = new UIAnimatorEffect[landscapeHeartImages.Length];
                for (int i = 0; i < landscapeHeartImages.Length; i++)
                {
                    heartEffects[i] = landscapeHeartImages[i].GetComponent<UIAnimatorEffect>();
                }
                currentHeartImages = landscapeHeartImages;
            }
            else
            {
                heartEffects = new UIAnimatorEffect[heartImages.Length];
                for (int i = 0; i < heartImages.Length; i++)
                {
                    heartEffects[i] = heartImages[i].GetComponent<UIAnimatorEffect>();
                }
                currentHeartImages = heartImages;
            }
        }

        void OnEnable()
        {
            // hide every visible thing
            warningImage.enabled = false;
            backgroundImage.enabled = false;
            uiGlowFlash.gameObject.SetActive(false);

            var gObj = GameObject.Find("Hearts UIParticleCamera");
            if (gObj)
            {
                particleEffect = gObj.GetComponentInChildren<ParticleEmitter>(true);
            }
        }

        private void Update()
        {
            // Level 2 leaves one full heart (3 - 2), which beats by showing the bright sprite for
            // 0.2 s and the normal one until 0.8 s, then restarts and animates.
            if (warningLevel == 2)
            {
                heartBeatTimer += Time.deltaTime;
                if (heartBeatTimer < 0.2f)
                {
                    currentHeartImages[0].sprite = fullHeartBright;
                }
                else if (heartBeatTimer < 0.8f)
                {
                    currentHeartImages[0].sprite = fullHeart;
                }
                else
                {
                    heartBeatTimer = 0;
                    heartEffects[0].Animate();
                }
            }
        }

        public void HideHearts()
        {
            if (currentHeartImages == null)
            {
                return;
            }
            // Hides the object two levels above the first heart image, rather than each heart.
            currentHeartImages[0].transform.parent.parent.gameObject.SetActive(false);
        }

        public void ShowHearts()
        {
            if (currentHeartImages == null)
            {
                return;
            }
            currentHeartImages[0].transform.parent.parent.gameObject.SetActive(true);

        }

        public void SetHeartsGained(int number)
        {
            // Repeated counts and negative counts are ignored, so the full hearts only animate
            // when the count changes.
            if (number == gainedHearts || number < 0)
            {
                return;
            }
            gainedHearts = number;

            for (int i = 0; i < currentHeartImages.Length; i++)
            {
                if (i < gainedHearts)
                {
                    currentHeartImages[i].sprite = fullHeart;
                    heartEffects[i].Animate();
                }
                else
                {
                    currentHeartImages[i].sprite = emptyHeart;
                }
            }
        }

        public void NextWarning()
        {
            if (!warningImage || warningSprites == null)
            {
                return;
            }
            // Also cancels any pending icon coroutines and an earlier warning, so the card's
            // 5-second display restarts.
            StopAllCoroutines();
            StartCoroutine(ShowWarning());
        }

        public void LoseLife()
        {
            warningLevel++;

            // Unlike NextWarning, this redraws the hearts and emits a particle but shows no card.
            SetHeartNumber(warningLevel);

            particleEffect.EmitParticle();
        }

        public void ResetWarnings()
        {
            warningImage.enabled = false;
            warningLevel = 0;
            // Resetting gainedHearts ensures the next SetHeartsGained call redraws even with the
            // same number.
            gainedHearts = -1;
            SetWarningText(warningLevel);
            for (int i = 0; i < currentHeartImages.Length; i++)
            {
                currentHeartImages[i].sprite = fullHeart;
            }
        }

        void SetHeartNumber(int number)
        {
            // Example: number 1 leaves 2, so hearts 0 and 1 are full and the rest are empty; every
            // empty heart animates on each call, including ones that were already empty, and 3 or
            // more leaves all empty.
            int left = 3 - number;
            for (int i = 0; i < currentHeartImages.Length; i++)
            {
                if (i < left)
                {
                    currentHeartImages[i].sprite = fullHeart;
                }
                else
                {
                    currentHeartImages[i].sprite = emptyHeart;
                    heartEffects[i].Animate();
                }
            }
        }

        void SetWarningText(int number)
        {
            if (warningTextEffect)
            {
                warningTextEffect.Animate();
            }
        }

        IEnumerator ShowWarning()
        {
            // The sprite is chosen before the increment, so the first warning uses sprite 0;
            // beyond the array's end the previous sprite is kept.
            if (warningSprites.Length > warningLevel)
            {
                warningImage.sprite = warningSprites[warningLevel];
            }
            warningLevel++;
            SetWarningText(warningLevel);

            SetHeartNumber(warningLevel);

            uiCoach.HideExercise();
            uiGlowFlash.gameObject.SetActive(true);
            // WaitForSeconds uses scaled time, so this pause and the 5-second display stretch or
            // stop with Time.timeScale.
            yield return new WaitForSeconds(uiGlowFlash.glowAppearTime);
            warningImage.enabled = true;
            backgroundImage.enabled = true;

            if (particleEffect)
                particleEffect.EmitParticles(6, 8);

            if (warningCardEffect)
            {
                warningCardEffect.Animate();
            }
            yield return new WaitForSeconds(5);

            warningImage.enabled = false;
            backgroundImage.enabled = false;
            
        }

        public void ShowWarningIcon()
        {
            StartCoroutine(ShowWarningStart());
        }

        public void HideWarningIcon()
        {
            StartCoroutine(ShowWarningEnd());
        }

        /// <summary>
        /// Each call starts a new coroutine without stopping earlier ones, so overlapping show and
        /// hide calls finish in start order.
        /// </summary>
        IEnumerator ShowWarningStart()
        {
            uiGlowFlash.gameObject.SetActive(true);
            yield return new WaitForSeconds(uiGlowFlash.glowAppearTime);
            warningExclamation.SetActive(true);
            warningImage.enabled = true;
            backgroundImage.enabled = true;
        }

        IEnumerator ShowWarningEnd()
        {
            uiGlowFlash.gameObject.SetActive(true);
            yield return new WaitForSeconds(uiGlowFlash.glowAppearTime);
            warningExclamation.SetActive(false);
            warningImage.enabled = false;
            backgroundImage.enabled = false;
        }
    }
}
