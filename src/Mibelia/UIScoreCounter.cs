/*
 * Plays the end-of-run score tally: when enabled it picks whichever of three info panels is
 * showing, fills it with the latest stars, meters and seconds from MibevikData, and after a short
 * delay counts stars and then meters off the panel into the large total. OnEnable has to run
 * first, because it sets currentInfo, textColor and fadedColor, which the coroutines then read.
 * StartDelayed only waits and then hands over to ScoreCalculationAnimation. That coroutine steps
 * the counts frame by frame, switches the panel's particle objects and the animator's pulse flag,
 * and ends by writing the final totals and fading the panel figures.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UIScoreCounter : MonoBehaviour
    {
        public UIScoreOtherInfo infoLandscape;
        public UIScoreOtherInfo infoPortrait;
        public UIScoreOtherInfo infoMeters;
        public TextMeshProUGUI scoreText;
        public Animator scoreAnimator;

        private float startDelay = 0.7f;
        private float fireworksDelay = 0.2f; // from title to fireworks
        private float actionsAnimationDuration = 2.0f;
        private float starsAnimationDuration = 2.0f;
        private float metersAnimationDuration = 3.0f;

        private bool scoreAnimation;
        private GameSave gameSave;
        /// <summary>
        /// Panel being animated. It is assigned in OnEnable, and only when a save is available;
        /// Update and the coroutine both read it.
        /// </summary>
        public UIScoreOtherInfo currentInfo;
        private float startTime;
        /// <summary>
        /// Looked up by scene object name on the first enable that has a save, and kept afterwards;
        /// when no such object exists, every emission call below is skipped.
        /// </summary>
        private ParticleEmitter particleEffect;
        private ParticleEmitter plusStream;
        private Color textColor;
        /// <summary>
        /// Copy of textColor with alpha 0.5, used to dim a panel figure once its amount has been
        /// counted into the total.
        /// </summary>
        private Color fadedColor;

        private void Update()
        {
            // Runs only while scoreAnimation is set and the meters panel is current; it computes
            // the same tally from elapsed time since startTime rather than from a per-frame timer.
            if (scoreAnimation && currentInfo == infoMeters)
            {
                // The 3.0 s duration is split in half: stars move during the first 1.5 s and
                // meters during the second.
                float metersStartTime = startTime + metersAnimationDuration * 0.5f;
                if (startTime + metersAnimationDuration > Time.time)
                {
                    // Progress runs from 0 to 1 over the whole duration, and each half rescales
                    // its share back to 0..1.
                    float metersProgress = (Time.time - startTime) / metersAnimationDuration;
                    currentInfo.timeText.text = ((int)MibevikData.Instance.latestSeconds).ToString() + " s";
                    currentInfo.metersText.color = textColor;
                    currentInfo.scoreText.color = textColor;
                    // Worked example with 40 stars: at 0.75 s the progress is 0.25, so 2 × 0.25 ×
                    // 40 = 20 stars are shown as moved and 20 remain on the panel.
                    if (metersStartTime > Time.time)
                    {
                        // First part, stars to total
                        int transferedStars = (int)(2*metersProgress*MibevikData.Instance.latestStars);
                        currentInfo.scoreText.text = (MibevikData.Instance.latestStars - transferedStars).ToString();
                        currentInfo.metersText.text = MibevikData.Instance.latestMeters.ToString();
                        scoreText.text = transferedStars.ToString();
                    }
                    else
                    {
                        // Second part, meters to total
                        int transferedMeters = (int)((metersProgress - 0.5f) * 2 * MibevikData.Instance.latestMeters);
                        // Meters use (progress − 0.5) × 2; at 2.25 s with 300 meters that is 0.25
                        // × 2 × 300 = 150 moved, and the total shows them plus all the stars.
                        currentInfo.scoreText.text = MibevikData.Instance.latestStars.ToString();
                        currentInfo.scoreText.color = fadedColor;
                        currentInfo.metersText.text = (MibevikData.Instance.latestMeters - transferedMeters).ToString();
                        scoreText.text = (transferedMeters + MibevikData.Instance.latestStars).ToString();
                    }
                }
                else
                {
                    // End of animation
                    currentInfo.metersText.text = MibevikData.Instance.latestMeters.ToString();
                    currentInfo.scoreText.text = MibevikData.Instance.latestStars.ToString();
                    // After the duration the exact final values are written, because the scaled
                    // counts truncate and can stop short; clearing scoreAnimation ends this
                    // branch.
                    currentInfo.metersText.color = fadedColor;
                    currentInfo.scoreText.color = fadedColor;
                    scoreText.text = (MibevikData.Instance.latestMeters + MibevikData.Instance.latestStars).ToString();
                    if (plusStream)
                    {
                        plusStream.StopEmission();
                    }
                    scoreAnimation = false;
                }
                if (particleEffect)
                {
                    particleEffect.EmitParticles(2, 4);
                }
            }
        }

        private void OnEnable()
        {
            // Resets the flag and the pulse so a re-enabled counter starts from rest before the
            // new tally begins.
            scoreAnimation = false;
            scoreAnimator?.SetBool("pulse", false);
            if (SaveController.instance)
            {
                gameSave = SaveController.instance.gameSave;
            }
            // Without a save nothing is set up and no tally starts.
            if (gameSave != null)
            {
                if (!particleEffect)
                {
                    GameObject go = GameObject.Find("Stars UIParticleCamera");
                    if (go)
                    {
                        particleEffect = go.GetComponentInChildren<ParticleEmitter>(true);
                    }
                }
                // Panel priority is meters, then landscape, then portrait; portrait is chosen
                // whenever the other two are inactive, whether or not it is active itself.
                if (infoMeters.gameObject.activeSelf)
                {
                    currentInfo = infoMeters;
                }
                else if (infoLandscape.gameObject.activeSelf)
                {
                    currentInfo = infoLandscape;
                }
                else
                {
                    currentInfo = infoPortrait;
                }
                // The total starts at 0 and climbs, while the panel starts with its full figures.
                scoreText.text = 0.ToString();
                currentInfo.metersText.text = MibevikData.Instance.latestMeters.ToString();
                currentInfo.scoreText.text = MibevikData.Instance.latestStars.ToString();
                currentInfo.timeText.text = ((int)MibevikData.Instance.latestSeconds).ToString() + " s";
                // Both colours come from the time text's current colour, so the time figure sets
                // the tone for the meters and score figures.
                textColor = currentInfo.timeText.color;
                currentInfo.metersText.color = textColor;
                currentInfo.scoreText.color = textColor;
                fadedColor = new Color(textColor.r, textColor.g, textColor.b, 0.5f);
                // With startDelay at 0.7 the delayed path is taken; the direct start only runs if
                // the delay is zero or less.
                if(startDelay > 0f)
                {
                    StartCoroutine(StartDelayed());
                }
                else
                {
                    StartCoroutine(ScoreCalculationAnimation());
                }
            }
        }

        IEnumerator StartDelayed()
        {
            yield return new WaitForSeconds(startDelay);

            StartCoroutine(ScoreCalculationAnimation());
        }

        /// <summary>
        /// Frame-by-frame tally that leaves the panel and total in their final state when it
        /// returns. It first switches off every fireworks and plus particle object so a replay
        /// starts clean.
        /// </summary>
        IEnumerator ScoreCalculationAnimation()
        {
            // Reset animation
            foreach (GameObject go in currentInfo.fireworksParticles)
            {
                go.SetActive(false);
            }
            foreach (GameObject go in currentInfo.plusParticles)
            {
                go.SetActive(false);
            }
            float animationTimer;
            float partDuration;
            
            // Stars part
            animationTimer = 0f;
            // Each part lasts half of metersAnimationDuration, which is 1.5 s with the 3.0 value.
            partDuration = metersAnimationDuration * 0.5f;
            // startTime is recorded here for the time-based tally in Update.
            startTime = Time.time;
            currentInfo.timeText.text = ((int)MibevikData.Instance.latestSeconds).ToString() + " s";
            currentInfo.metersText.text = MibevikData.Instance.latestMeters.ToString();
            currentInfo.scoreText.text = MibevikData.Instance.latestStars.ToString();
            currentInfo.metersText.color = textColor;
            currentInfo.scoreText.color = textColor;
            // Particle objects are switched only when a panel has exactly three of each; otherwise
            // both parts run without them and without the 0.2 s fireworks waits.
            if(currentInfo.fireworksParticles.Length == 3)
            {
                currentInfo.fireworksParticles[0].SetActive(true);
                yield return new WaitForSeconds(fireworksDelay); // title -> fireworks
            }
            if(currentInfo.plusParticles.Length == 3)
            {
                currentInfo.plusParticles[0].SetActive(true);
            }
            scoreAnimator?.SetBool("pulse", true);
            while (animationTimer < partDuration)
            {
                if (particleEffect)
                {
                    particleEffect.EmitParticles(2, 4);
                }
                // Worked example with 40 stars: after 0.75 s, 0.75 / 1.5 × 40 = 20, so the panel
                // shows 20 and the total 20. The timer grows after the texts are set, so the loop
                // can end before the full count appears.
                int transferedStars = (int)(animationTimer / partDuration * MibevikData.Instance.latestStars);
                currentInfo.scoreText.text = (MibevikData.Instance.latestStars - transferedStars).ToString();
                scoreText.text = transferedStars.ToString();
                animationTimer += Time.deltaTime;
                yield return null;
            }
            // Restores the full star figure and fades it, marking the stars as counted.
            currentInfo.scoreText.text = MibevikData.Instance.latestStars.ToString();
            currentInfo.scoreText.color = fadedColor;
            
            // Meters part
            if(currentInfo.plusParticles.Length == 3)
            {
                currentInfo.plusParticles[0].SetActive(false);
            }
            // For the meters part, the fireworks move from the first object to the second.
            if(currentInfo.fireworksParticles.Length == 3)
            {
                currentInfo.fireworksParticles[0].SetActive(false);
                currentInfo.fireworksParticles[1].SetActive(true);
                yield return new WaitForSeconds(fireworksDelay); // title -> fireworks
            }
            if(currentInfo.plusParticles.Length == 3)
            {
                currentInfo.plusParticles[1].SetActive(true);
            }
            animationTimer = 0f;
            while (animationTimer < partDuration)
            {
                if (particleEffect)
                {
                    particleEffect.EmitParticles(2, 4);
                }
                // With 40 stars and 300 meters, after 1.2 s the moved meters are 0.8 × 300 = 240,
                // so the panel shows 60 and the total 280.
                int transferedMeters = (int)(animationTimer / partDuration * MibevikData.Instance.latestMeters);
                currentInfo.metersText.text = (MibevikData.Instance.latestMeters - transferedMeters).ToString();
                scoreText.text = (transferedMeters + MibevikData.Instance.latestStars).ToString();
                animationTimer += Time.deltaTime;
                yield return null;
            }
            if(currentInfo.plusParticles.Length == 3)
            {
                currentInfo.plusParticles[1].SetActive(false);
            }
            // Final values are written directly: 300 meters and 40 stars give a total of 340,
            // whatever the last truncated frame showed.
            scoreAnimator?.SetBool("pulse", false);
            currentInfo.metersText.text = MibevikData.Instance.latestMeters.ToString();
            currentInfo.scoreText.text = MibevikData.Instance.latestStars.ToString();
            currentInfo.metersText.color = fadedColor;
            currentInfo.scoreText.color = fadedColor;
            scoreText.text = (MibevikData.Instance.latestMeters + MibevikData.Instance.latestStars).ToString();
        }
    }
}
