/*
 * On enable, gathers the completed achievements and plays them through two banner objects. The
 * list comes from the AchievementController, or from four test instances when debugAchievements is
 * set. Slot 0 shows the current achievement and slot 1 the previous one, moved by the "Right" and
 * "Left" animator bools. animationDone becomes true when there is nothing to show, or after the
 * last banner leaves. OnDisable stops the coroutine, so disabling mid-sequence leaves
 * animationDone false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIScoreAchievement : MonoBehaviour
    {
        public GameObject[] achievementObjects;
        private RectTransform[] rects;
        private Animator[] animators;
        public Text[] texts;
        public Image[] icons;
        /// <summary>
        /// How long each achievement holds. With 3 achievements the sequence lasts about 1.5 × 4 =
        /// 6 s, plus a few frames.
        /// </summary>
        private readonly float stayTime = 1.5f;
        public bool animationDone;
        private List<Achievement> achievements;
        private int RightParameterId;
        private int LeftParameterId;
        private bool debugAchievements = false;
        void Start()
        {
        }

        private void OnEnable()
        {
            // The parameter names are hashed once per enable, and the animators are driven through
            // these ids.
            RightParameterId = Animator.StringToHash("Right");
            LeftParameterId = Animator.StringToHash("Left");
            animationDone = false;
            // There are exactly two banner slots, so achievementObjects needs at least two
            // entries.
            rects = new RectTransform[2];
            rects[0] = achievementObjects[0].GetComponent<RectTransform>();
            rects[1] = achievementObjects[1].GetComponent<RectTransform>();
            animators = new Animator[2];
            animators[0] = achievementObjects[0].GetComponent<Animator>();
            animators[1] = achievementObjects[1].GetComponent<Animator>();
            achievementObjects[0].SetActive(false);
            achievementObjects[1].SetActive(false);

            if (debugAchievements)
            {
                achievements = new List<Achievement>();
                achievements.Add(new DiamondSeeker());
                achievements.Add(new SquatBeginner());
                achievements.Add(new SquatMaster());
                achievements.Add(new SquatChampion());

                for (int i = 0; i < achievements.Count; i++)
                {
                    achievements[i].Check();
                }
            }
            else
            {
                AchievementController ac = FindObjectOfType<AchievementController>();
                // The AchievementController must exist in the scene; a null or empty result ends
                // the sequence at once through the check below.
                achievements = ac.GetCompleted(true);
            }

            if (achievements == null || achievements.Count == 0)
            {
                animationDone = true;
                return;
            }

            StartCoroutine(AnimateAchievements());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        // Update is called once per frame
        void Update()
        {

        }

        private IEnumerator AnimateAchievements()
        {
            if (achievements != null && achievements.Count > 0)
            {
                WaitForEndOfFrame endFrame = new WaitForEndOfFrame();
                WaitForSeconds wfs = new WaitForSeconds(stayTime);
                achievementObjects[0].SetActive(true);
                achievementObjects[1].SetActive(false);
                UITextBarSizer barsizer0 = achievementObjects[0].GetComponentInChildren<UITextBarSizer>();
                UITextBarSizer barsizer1 = achievementObjects[1].GetComponentInChildren<UITextBarSizer>();
                animators[0].SetBool(RightParameterId, true);

                yield return endFrame;
                yield return endFrame;

                for (int i = 0; i < achievements.Count; i++)
                {
                    // From the second achievement on, the previous one is copied into slot 1 so
                    // that it can animate out while the new one comes in.
                    if (i > 0)
                    {
                        texts[1].text = LocalizationManager.instance.GetText(achievements[i-1].name);
                        icons[1].sprite = achievements[i - 1].icon;
                        achievementObjects[1].SetActive(true);
                        animators[1].SetBool(LeftParameterId, false);

                       // Resizes the bar after its text changes so that the background fits the
                       // new localized name.
                       barsizer1.ForceResize();
                    }

                    texts[0].text = LocalizationManager.instance.GetText(achievements[i].name);
                    icons[0].sprite = achievements[i].icon;
                    animators[0].SetBool(RightParameterId, true);

                    barsizer0.ForceResize();

                    yield return endFrame;
                    // One frame after slot 0 is set, its Right flag clears and slot 1's Left flag
                    // is set; the two bools switch the banners' animations.
                    animators[0].SetBool(RightParameterId, false);
                    animators[1].SetBool(LeftParameterId, true);
                    yield return wfs;
                }
                // After the loop, slot 1 is hidden and slot 0 is sent out with Left, with one more
                // stayTime wait before finishing.
                achievementObjects[1].SetActive(false);
                animators[0].SetBool(LeftParameterId, true);
                yield return wfs;
            }
            
            yield return null;
            animationDone = true;
        }
    }
}
