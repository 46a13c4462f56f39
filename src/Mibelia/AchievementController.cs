/*
 * Runs in-game achievements and one daily quest during a run. Start picks a portrait or landscape
 * set of pop-up objects once, builds the achievement list and picks a quest by day of year. While
 * SetGameRunning has set gameRunning, Update checks both every checkInterval seconds. An
 * achievement that passes its Check is recorded in completed, shown with a scale-in/scale-out
 * pop-up, and may add a next level to the active list. A completed quest runs its own pop-up,
 * which ends by revealing the reward panel. All pop-ups share this component's coroutines, so
 * StopAllCoroutines in one display path cancels the other's animation.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace Mibelia {
public class AchievementController : MonoBehaviour
{
    /// <summary>
    /// Seconds for a pop-up to scale from 0 to 1. Each frame adds deltaTime divided by this, so 0.1
    /// at 60 fps takes about 6 frames.
    /// </summary>
    public float appearDuration = 0.1f;
    public float disappearDuration = 0.1f;
    /// <summary>
    /// Seconds a pop-up stays after it starts to appear, before its shrink starts. Quest displays
    /// also wait this long again before hiding the reward panel.
    /// </summary>
    public float displayDuration = 1f;
    /// <summary>
    /// Minimum seconds between two CheckAll runs while the game is running.
    /// </summary>
    public float checkInterval = 1f;

    public GameObject uiQuestReward;
    public TextMeshProUGUI uiQuestRewardText;
    public TextMeshProUGUI uiRewardNotification;

    [Header("Portrait")]
    public GameObject uiQuestPopup;
    public GameObject uiAchievement;
    public Image uiAchievementIcon;
    public TextMeshProUGUI uiAchievementTitle;
    public TextMeshProUGUI uiAchievementText;

    [Header("Landscape")]
    public GameObject landscapeQuestPopup;
    public GameObject landscapeAchievement;
    public TextMeshProUGUI landscapeAchievementTitle;
    public TextMeshProUGUI landscapeAchievementText;

    /// <summary>
    /// These point at either the portrait or the landscape objects, chosen once in Start. The
    /// display coroutines and ClearData only touch these, so Start must run before any of them.
    /// </summary>
    GameObject currentQuestPopup;
    GameObject currentAchievement;
    TextMeshProUGUI currentAchievementTitle;
    TextMeshProUGUI currentAchievementText;

    /// <summary>
    /// allAchievements holds every defined achievement. achievements is the subset being checked,
    /// which can grow with next levels. completed collects each passed instance once, in order.
    /// </summary>
    List<Achievement> allAchievements;
    List<Achievement> achievements;
    List<Achievement> completed;

    /// <summary>
    /// Scratch list filled during one CheckAllAchievements pass, so the achievements list is not
    /// changed while it is being enumerated.
    /// </summary>
    List<Achievement> nextAchievements;

    List<Quest> quests;

    ScoreController scoreController;
    UIGameplay uiGameplay;

    [Space]
    public float lastCheck = 0f;
    public bool gameRunning;

    // Start is called before the first frame update
    void Start()
    {
        // Width over height above 1 picks landscape, e.g. 1920x1080 gives 1.78. A square or taller
        // screen uses portrait. The other layout's objects are hidden so only one set shows.
        if ((float)Screen.width / (float)Screen.height > 1f) {
            currentQuestPopup = landscapeQuestPopup;
            currentAchievement = landscapeAchievement;
            currentAchievementTitle = landscapeAchievementTitle;
            currentAchievementText = landscapeAchievementText;

            uiQuestPopup.SetActive(false);
            uiAchievement.SetActive(false);

        } else {
            currentQuestPopup = uiQuestPopup;
            currentAchievement = uiAchievement;
            currentAchievementTitle = uiAchievementTitle;
            currentAchievementText = uiAchievementText;
            
            landscapeQuestPopup.SetActive(false);
            landscapeAchievement.SetActive(false);
        }

        // Passing true also finds an inactive UIGameplay. It can still be null, hence the
        // null-conditional calls on its glow objects.
        uiGameplay = GetComponentInChildren<UIGameplay>(true);

        achievements = new List<Achievement>();
        completed = new List<Achievement>();
        nextAchievements = new List<Achievement>();
        allAchievements = new List<Achievement>();

        // Stars and dodge achievements are registered at several targets, as separate instances of
        // one type.
        allAchievements.Add(new DiamondSeeker());

        allAchievements.Add(new StarsAmount(100));
        allAchievements.Add(new StarsAmount(250));
        allAchievements.Add(new StarsAmount(1000));

        allAchievements.Add(new SquatDodgeAmount(6));
        allAchievements.Add(new SquatDodgeAmount(12));
        allAchievements.Add(new PaddleDodgeAmount(6));
        allAchievements.Add(new PaddleDodgeAmount(12));

        SelectAllAchievements();

        QuestData data = new QuestData();
        data.questName = "Get 200 Stars and travel 340 Meters";
        data.starsRequired = 200;
        data.metersRequired = 340;

        Quest quest = new QuestMetersStars();
        quest.data = data;

        QuestData data2 = new QuestData();
        data2.questName = "Survive 90 seconds with full health";
        data2.timeToFirstHitRequired = 90f;

        Quest quest2 = new QuestSurvivalFirstHit();
        quest2.data = data2;

        QuestData data3 = new QuestData();
        data3.questName = "Dodge 30 obstacles";
        data3.totalObstaclesPassed = 30;

        Quest quest3 = new QuestObstaclePass();
        quest3.data = data3;

        quests = new List<Quest>();
        // One quest is used, rotated by UTC day of year: e.g. day 45 gives remainder 0 and the
        // stars-and-meters quest, day 46 the survival quest, day 47 the obstacle quest.
        if (System.DateTime.UtcNow.DayOfYear % 3 == 0) {
            quests.Add(quest);
        } else if (System.DateTime.UtcNow.DayOfYear % 3 == 1) {
            quests.Add(quest2);
        } else {
            quests.Add(quest3);
        }
        
        // quests[0] is always set by the branch above.
        UIController.instance.SetQuestInfo(quests[0]);
    }

    // Update is called once per frame
    void Update()
    {
        // With checkInterval 1, a game running from Time.time 10.0 checks at the first frame after
        // 11.0, then one second after that frame's time.
        if (gameRunning && Time.time > lastCheck + checkInterval) {
            CheckAll();
            lastCheck = Time.time;
        }
    }

    public void SetGameRunning(bool running) {
        // When achievements are disabled or an exercise list is set, gameRunning keeps its old
        // value. The second case also hides any achievement pop-up.
        if (!MibevikData.Difficulty.enableAchievements) { return; }
        if (MibevikData.Instance.exercises != null) { if (currentAchievement != null) { currentAchievement.SetActive(false); } return; }
        gameRunning = running;
        // Starting a run hides a leftover achievement pop-up; stopping leaves it to its own
        // coroutine.
        if (running) {
            if (currentAchievement != null) {
                currentAchievement.SetActive(false);
            }
        }
        Debug.Log("ACHI GAME RUNNING: " + running.ToString());
    }

    /// <summary>
    /// Resets every achievement and makes all of them active, dropping any next levels added during
    /// play.
    /// </summary>
    public void SelectAllAchievements() {
        foreach (Achievement achievement in allAchievements) {
            achievement.Reset();
        }

        achievements.Clear();

        achievements.AddRange(allAchievements);
    }

    public void SelectRandomAchievements() {
        foreach (Achievement achievement in allAchievements) {
            achievement.Reset();
        }

        achievements.Clear();

        // Random entries are removed until two remain, so with the 8 registered achievements six
        // removals happen; with two or fewer nothing is removed.
        int amount = 2;

        achievements.AddRange(allAchievements);
        
        while (achievements.Count > amount) {
            achievements.RemoveAt(Random.Range(0, achievements.Count));
        }
    }

    public void ClearData() {
        // Stopping coroutines first keeps a running Appear or Disappear from resizing or
        // re-showing objects after they are hidden.
        StopAllCoroutines();

        currentAchievement.SetActive(false);
        currentQuestPopup.SetActive(false);
        uiQuestReward.SetActive(false);

        SelectAllAchievements();

        completed.Clear();
        
        foreach (Quest quest in quests) {
            quest.Reset();
        }
    }

    /// <summary>
    /// Works on the completed list itself and returns it, so the filtering stays for later callers.
    /// </summary>
    public List<Achievement> GetCompleted(bool removeLowerLevel) {
        if (removeLowerLevel) {
            // Every pair is tested both ways. An entry is nulled when it is a lower level of
            // another, e.g. a completed SquatBeginner beside a completed SquatMaster is dropped.
            // Nulling instead of removing keeps the indexes stable inside the loops.
            for (int i = 0; i < completed.Count; i++) {
                for (int i2 = 0; i2 < completed.Count; i2++) {
                    if (completed[i2] != null && completed[i] != null && completed[i2].IsLowerLevelOf(completed[i])) {
                        completed[i2] = null;
                    }
                }
            }

            completed.RemoveAll(item => item == null);
        }

        return completed;
    }

    void CheckAll() {
        if (!MibevikData.Difficulty.enableAchievements) { return; }
        CheckAllAchievements();
        CheckAllQuests();
    }

    void CheckAllQuests() {
        // ScoreController is looked up lazily; until one exists quests are not checked.
        if (!scoreController) {
            scoreController = FindObjectOfType<ScoreController>();
            if (scoreController == null) { return; }
        }

        foreach (Quest quest in quests) {
            // Completing a quest cancels any running pop-up and sets the reward text to 100 before
            // the quest display starts.
            if (!quest.IsCompleted() && quest.CheckStatus(scoreController)) {
                StopAllCoroutines();

                if (uiQuestRewardText) {
                    uiQuestRewardText.text = 100.ToString();
                }

                DisplayQuestStart(quest);
            }
        }
    }

    void CheckAllAchievements() {
        nextAchievements.Clear();

        // Already achieved entries are skipped, so each one is displayed and yields its next level
        // once per reset.
        foreach (Achievement achievement in achievements) {
            if (
                !achievement.IsAchieved() && achievement.Check()
            ) {
                // completed keeps one entry per instance, even if an achievement passes again
                // after a reset without ClearData.
                if (completed.IndexOf(achievement) < 0) {
                    completed.Add(achievement);
                }

                // DisplayAchievementStart may drop this pop-up, but the completion is recorded
                // either way.
                DisplayAchievementStart(achievement);

                Achievement next = achievement.GetNextLevel();

                if (next != null) {
                    nextAchievements.Add(next);
                }
            }
        }

        // A next level is added only if no achievement of the same runtime type is active, and the
        // one that produced it stays in the list. So a type already present, such as one of the
        // StarsAmount entries, is logged and not added.
        foreach (Achievement achievement in nextAchievements) {
            bool add = true;

            for (int i = 0; i < achievements.Count; i++) {
                if (achievements[i].GetType() == achievement.GetType()) {
                    add = false;
                }
            }

            if (add) {
                achievements.Add(achievement);
            } else {
                Debug.Log("Duplicate achievement found: " + achievement.GetType());
            }
        }
    }

    /// <summary>
    /// Shows the reward panel and grows the quest pop-up again, after hiding the achievement pop-up
    /// and its glow.
    /// </summary>
    public void ShowQuestReward() {
        uiQuestReward.SetActive(true);
        currentAchievement.SetActive(false);
        uiGameplay?.glowAchievement.SetActive(false);
        StartCoroutine(QuestAppear());
    }

    /// <summary>
    /// Starts QuestDisappear, which turns uiQuestReward and its glow on again when its shrink
    /// finishes.
    /// </summary>
    public void HideQuestReward() {
        uiQuestReward.SetActive(false);
        uiGameplay?.glowQuestReward.SetActive(false);
        StartCoroutine(QuestDisappear());
    }

    //GENERAL METHODS:

    void DisplayQuestStart(Quest quest) {
        float ratio = (float)Screen.width / (float)Screen.height;
        // Cancels any achievement display or earlier quest display. It then hides the reward
        // panel, the achievement pop-up, both glows and the rounds panel, so the quest pop-up has
        // the screen.
        StopAllCoroutines();

        uiQuestReward.SetActive(false);
        currentAchievement.SetActive(false);
        uiGameplay?.glowAchievement.SetActive(false);
        
        uiGameplay?.glowQuestReward.SetActive(false);
        if (uiGameplay && uiGameplay.roundsText && uiGameplay.roundsText.transform.parent.gameObject.activeSelf) {
            uiGameplay.roundsText.transform.parent.gameObject.SetActive(false);
        }

        StartCoroutine(DisplayQuest(quest));
    }

    /// <summary>
    /// With the defaults the pop-up grows over 0.1 s and stays until 1 s. It then shrinks until
    /// about 1.1 s and reveals the reward panel, which this coroutine hides again at about 2 s.
    /// </summary>
    IEnumerator DisplayQuest(Quest quest) {
        StartCoroutine(QuestAppear());
        yield return new WaitForSeconds(displayDuration);

        StartCoroutine(QuestDisappear());
        yield return new WaitForSeconds(displayDuration);

        uiQuestReward.SetActive(false);
        uiGameplay?.glowQuestReward.SetActive(false);
    }

    IEnumerator QuestAppear() {
        // The glow is shown only in portrait (ratio at most 1).
        if ((float)Screen.width / (float)Screen.height <= 1f) {
            uiGameplay?.glowQuest.SetActive(true);
        }

        currentQuestPopup.SetActive(true);
        // Starting from zero restarts the animation even if the pop-up was already visible.
        currentQuestPopup.transform.localScale = Vector3.zero;
        float scale = currentQuestPopup.transform.localScale.x;

        while (scale < 1f) {
            scale += Time.deltaTime / appearDuration;

            if (scale > 1f) {
                scale = 1f;
            }
            currentQuestPopup.transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        }
    }

    IEnumerator QuestDisappear() {
        float ratio = (float)Screen.width / (float)Screen.height;
        // The localized reward text is set before the reward panel is revealed at the end.
        uiRewardNotification.text = LocalizationManager.instance.GetText("UI_CAMPAIGN_REWARD");

        // Starts from full size even if QuestAppear was still growing.
        currentQuestPopup.transform.localScale = Vector3.one;
        float scale = currentQuestPopup.transform.localScale.x;
        while (scale > 0) {
            scale -= Time.deltaTime / disappearDuration;

            if (scale < 0) {
                scale = 0;
            }

            currentQuestPopup.transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        }
        currentQuestPopup.SetActive(false);
        uiGameplay?.glowQuest.SetActive(false);
        uiQuestReward.SetActive(true);

        uiGameplay?.glowQuestReward.SetActive(true);
    }

    void DisplayAchievementStart(Achievement achievement) {
        // Achievements give way to a visible quest pop-up, quest reward or rounds display and are
        // dropped, not queued. This checks the popup object of the layout chosen in Start.
        if (currentQuestPopup.activeSelf || uiQuestReward.activeSelf) {
            return;
        }

        // Also gives way to the rounds panel while it is active.
        if (uiGameplay && uiGameplay.roundsText && uiGameplay.roundsText.transform.parent.gameObject.activeSelf) {
            return;
        }

        // A newer achievement replaces one still on screen; Appear restarts the scale from zero.
        StopAllCoroutines();
        StartCoroutine(DisplayAchievement(achievement));
    }

    IEnumerator DisplayAchievement(Achievement achievement) {
        // The icon is written to the portrait image whichever layout is in use.
        uiAchievementIcon.sprite = achievement.icon;
        currentAchievementText.text = LocalizationManager.instance.GetText(achievement.name);
        currentAchievementTitle.text = LocalizationManager.instance.GetText("ACHIEVEMENT");

        // Hides the quest pop-up and quest glows in case they were left visible.
        currentQuestPopup.SetActive(false);
        uiGameplay?.glowQuestReward.SetActive(false);
        uiGameplay?.glowQuest.SetActive(false);

        // Appear runs on its own, so Disappear starts displayDuration after Appear starts, not
        // after it finishes.
        StartCoroutine(Appear());
        yield return new WaitForSeconds(displayDuration);

        StartCoroutine(Disappear());
    }

    IEnumerator Appear() {
        if ((float)Screen.width / (float)Screen.height <= 1f) {
            uiGameplay?.glowAchievement.SetActive(true);
        }

        currentAchievement.SetActive(true);
        currentAchievement.transform.localScale = Vector3.zero;
        float scale = currentAchievement.transform.localScale.x;

        while (scale < 1f) {
            scale += Time.deltaTime / appearDuration;

            if (scale > 1f) {
                scale = 1f;
            }
            currentAchievement.transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        }
    }

    IEnumerator Disappear() {
        // Jumps to full size first, so a shrink always takes about disappearDuration. Scale is
        // clamped at 0 before the object is deactivated.
        currentAchievement.transform.localScale = Vector3.one;
        float scale = currentAchievement.transform.localScale.x;
        while (scale > 0) {
            scale -= Time.deltaTime / disappearDuration;

            if (scale < 0) {
                scale = 0;
            }

            currentAchievement.transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        }
        currentAchievement.SetActive(false);
        uiGameplay?.glowAchievement.SetActive(false);
    }
}
}
