/*
 * Alternates an idle screen between a promo text and a score list on a timer. OnEnable resets the
 * screen to the promo and finds a UIScoreList among the parent's children once. It also shows or
 * hides the ad from the current config. Update then switches to the scores after promoTime seconds
 * and back after scoreTime seconds, refreshing the scores each time they appear.
 */
using UnityEngine;

namespace Mibelia
{
    public class UIVideoOverlay : MonoBehaviour
    {
        public float promoTime = 10f;
        public float scoreTime = 5f;
        public GameObject scoreList;
        public GameObject promoText;
        public bool showScores = true;
        public GameObject ad;

        /// <summary>
        /// True while the score list is shown; it decides which duration the timer is compared
        /// with.
        /// </summary>
        bool scoreOnScreen;
        float timer;
        UIScoreList uiScoreList;

        void Start()
        {

        }

        void Update()
        {
            if (scoreOnScreen)
            {
                if (timer > scoreTime)
                {
                    scoreList.SetActive(false);
                    promoText.SetActive(true);
                    scoreOnScreen = false;
                    timer = 0f;
                }
            }
            else
            {
                // With the defaults, the promo shows for about 10 s and the scores for about 5 s,
                // repeating. When showScores is false the timer only resets and the promo stays
                // up.
                if (timer > promoTime)
                {
                    if (showScores)
                    {
                        if (uiScoreList)
                        {
                            uiScoreList.UpdateIdleScreenScores();
                        }
                        scoreList.SetActive(true);
                        promoText.SetActive(false);
                        scoreOnScreen = true;
                    }
                    timer = 0f;
                }
            }
            // Added after the checks and using scaled time, so the cycle stops while timeScale is
            // 0.
            timer += Time.deltaTime;
        }

        void OnEnable()
        {
            if (!uiScoreList)
            {
                // Searches the parent's children, including inactive ones, only while the
                // reference is still unset.
                uiScoreList = transform.parent.gameObject.GetComponentInChildren<UIScoreList>(true);
            }
            scoreList.SetActive(false);
            promoText.SetActive(true);
            scoreOnScreen = false;
            timer = 0f;

            // When no JSONHandler exists, the ad keeps its current active state.
            if (JSONHandler.instance)
            {
                ad.SetActive(JSONHandler.instance.currentConfig.AdditionalSettings.showAd);
            }
        }
    }
}
