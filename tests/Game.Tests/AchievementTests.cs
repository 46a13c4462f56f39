using System;
using System.IO;
using System.Linq;
using Mibelia;
using UnityEngine;
using Xunit;

/// <summary>Achievements and the quest of the day in the game scene: the UI with its pop-ups and
/// quest screen, the player on the track (standing still here), its score.</summary>
public class AchievementTests : JobTest
{
    UIController ui;
    AchievementController achievements;
    ScoreController score;
    PlayerController player;

    /// <summary>Starts the game with a difficulty level that has achievements on and builds the scene.</summary>
    void Scene(Game game = Game.Walk)
    {
        File.WriteAllText("Difficulty.json", "{\"difficultyLevels\": [{\"name\": \"Normal\", \"enableAchievements\": true}]}");
        Boot();
        ui = SceneBuilder.Build<UIController>(depth: 0, setup: c =>
        {
            c.gameObject.AddComponent<Canvas>();
            c.achievementController = c.gameObject.AddComponent<AchievementController>();
            SceneBuilder.Wire(c.achievementController);
            // The pop-ups wait hidden.
            c.achievementController.uiQuestReward.SetActive(false);
            c.achievementController.landscapeAchievement.SetActive(false);
            c.uiCampaign = new GameObject("Campaign");
            c.uiCampaign.SetActive(false);
            c.uiCampaign.transform.SetParent(c.transform, false);
        });
        achievements = ui.achievementController;
        SceneBuilder.Build<UICampaign>(parent: ui.uiCampaign.transform);
        player = SceneBuilder.Build<PlayerController>(depth: 0, setup: p =>
        {
            p.enabled = false;
            p.game = game;
        });
        score = SceneBuilder.Build<ScoreController>(depth: 0);
        Engine.Step();
        // As the player's Start does when the run begins.
        achievements.SetGameRunning(true);
    }

    [Fact]
    public void StarsCollectedInAWalkPopUpTheirAchievementAndTheQuestOfTheDayRewardsItsGoal()
    {
        int day = DateTime.UtcNow.DayOfYear % 3;
        Scene();
        ui.uiCampaign.SetActive(true);
        Engine.RunFor(1.5f);
        var campaign = ui.uiCampaign.GetComponentInChildren<UICampaign>();
        // The quest turns with the day of the year: stars and meters, no hit for 90 s, 30 obstacles.
        Assert.Equal(new[] { "340+", "3", "30+" }[day], campaign.target2Text.text);
        Assert.True(campaign.questPart3.activeSelf);

        for (int i = 0; i < 100; i++) score.GemCollected();
        Engine.RunFor(1.1f);
        Assert.True(achievements.landscapeAchievement.activeSelf);
        Assert.Equal("Collected 100 stars", achievements.landscapeAchievementText.text);
        Assert.Equal("achievement_2", achievements.uiAchievementIcon.sprite.name);
        Engine.RunFor(2f);
        Assert.False(achievements.landscapeAchievement.activeSelf);
        Assert.Equal(new[] { "A_STAR_NOMISS_TEN", "A_STAR_100" }, achievements.GetCompleted(true).Select(a => a.name));

        // Each day's goal at once: 200 stars and 340 m, 90 s from the start without a hit, 30 obstacles.
        score.metersTravelled = 340;
        score.startTime = Time.time;
        for (int i = 0; i < 30; i++) score.ObstaclePassed();
        int points = score.points;
        Assert.True(Engine.RunUntil(() => score.points == points + 100, 95, 0.1f));
        Engine.RunFor(1.5f);
        Assert.True(achievements.uiQuestReward.activeSelf);
        Assert.Equal("Quest complete!", achievements.uiRewardNotification.text);
    }

    string[] Completed() => achievements.GetCompleted(true).Select(a => a.name).ToArray();

    [Fact]
    public void StreakAchievementsNeedAnUnbrokenRunAndCountOnlyInAWalk()
    {
        Scene();
        for (int i = 0; i < 19; i++)
        {
            if (i == 9) score.GemMissed();
            else score.GemCollected();
        }
        for (int i = 0; i < 12; i++)
        {
            if (i == 5) score.ObstacleHitInMode(Game.Squat);
            else score.ObstaclePassedInMode(Game.Squat);
        }
        Engine.RunFor(1.1f);
        Assert.Equal(new[] { "A_SQUAT_DODGE_6" }, Completed());

        player.game = Game.Squat;
        for (int i = 0; i < 100; i++) score.GemCollected();
        Engine.RunFor(1.1f);
        Assert.Equal(new[] { "A_SQUAT_DODGE_6" }, Completed());
    }

    [Fact]
    public void SquatTiersRiseFromTheSquatsReachedAndEachGivesASpeedBoost()
    {
        Scene();
        // The follower the player's Start would keep (its Start isn't run here).
        SceneBuilder.Set(player, "splineFollower", player.GetComponent<Dreamteck.Splines.SplineFollower>());
        void Squats(int count, float apart)
        {
            for (int i = 0; i < count; i++)
            {
                score.OnGestureCompleted(new SquatGesture());
                Engine.RunFor(apart);
            }
        }

        // 6 squats within 30 s, then 8 more beyond those within 20 s, then 8 more within 15 s.
        var beginner = new SquatBeginner();
        Squats(5, 1);
        Assert.False(beginner.Check());
        Squats(1, 1);
        Assert.True(beginner.Check());
        Assert.Equal("UI_icons_01_4", beginner.icon.name);
        Assert.Equal(player.maxSpeed * 1.2f, player.GetComponent<Dreamteck.Splines.SplineFollower>().followSpeed);

        var master = (SquatMaster)beginner.GetNextLevel();
        Assert.True(beginner.IsLowerLevelOf(master));
        Squats(8, 3);
        Assert.False(master.Check());
        Squats(8, 2);
        Assert.True(master.Check());
        var champion = (SquatChampion)master.GetNextLevel();
        Assert.True(master.IsLowerLevelOf(champion));
        Squats(7, 2);
        Assert.False(champion.Check());
        Squats(1, 2);
        Assert.True(champion.Check());
    }

    [Fact]
    public void AHitBeforeNinetySecondsFailsTheSurvivalQuestUntilTheNextRunClearsTheScore()
    {
        Scene();
        var quest = new QuestSurvivalFirstHit { data = new QuestData { timeToFirstHitRequired = 90 } };
        score.startTime = Time.time;
        Engine.RunFor(1);
        score.ObstacleHit();
        Engine.RunFor(91, 0.1f);
        Assert.False(quest.CheckStatus(score));

        score.ClearData();
        score.startTime = Time.time;
        Engine.RunFor(91, 0.1f);
        Assert.True(quest.CheckStatus(score));
        Assert.Equal(100, score.points);
    }
}

/// <summary>Competitions: the Competition.json beside the game, read by the manager the start creates.</summary>
public class CompetitionTests : JobTest
{
    [Fact]
    public void WithACompetitionFileAGoodScoreWinsAPrizeAndALowScoreNever()
    {
        File.WriteAllText("Competition.json", "{\"competitionName\": \"Spring run\", \"competitionType\": \"RandomSimple\"}");
        Boot();
        var competition = CompetitionManager.instance;
        Assert.True(competition.competitionRunning);
        Assert.Equal("Spring run", competition.competitionName);

        UnityEngine.Random.InitState(1);
        // At least 100 stars, 150 m and 30 s; the chance grows with each loss, sure by the 16th.
        Assert.DoesNotContain(true, Enumerable.Range(0, 20).Select(_ => competition.DidScoreWin(99, 500, 60)).ToList());
        Assert.Contains(true, Enumerable.Range(0, 16).Select(_ => competition.DidScoreWin(100, 150, 30)));
        Assert.Equal("Random#0", competition.GetPrize());
    }

    [Fact]
    public void ALimitedCompetitionGivesItsOwnPrizesOnceAndNoWinOutsideItsDates()
    {
        File.WriteAllText("Competition.json", "{\"competitionType\": \"RandomLimit\", \"startDate\": \"2000-01-01\", \"endDate\": \"2001-01-01\", "
            + "\"prizeListStrings\": [\"Cap#1\", \"Mug#2\", \"Pen#3\"]}");
        using var services = new Services(dataRoot);
        services.Start();
        Boot();
        Services.LoadMainMenu();
        var competition = CompetitionManager.instance;
        Assert.Equal("Competition", competition.competitionName);
        Assert.False(competition.GenericPrizes());
        Assert.False(competition.DidScoreWin(1000, 1000, 100));

        // A prize won once is sent to the service; the wins it answers for the location leave
        // the pool, the rest come out shuffled, once each.
        bool answered = false;
        var win = new PrizeData { competitionName = competition.competitionName, location = MibevikData.locationId, prize = "Mug#2" };
        Network.instance.SendNewPrizeWin(win, _ => answered = true);
        Services.Await(() => answered);
        answered = false;
        Network.instance.GetWinsForLocation(MibevikData.locationId, r => { competition.UpdatePrizePoolWithQuery(r); answered = true; });
        Services.Await(() => answered);
        Assert.Equal(new[] { "Cap#1", "Pen#3" }, new[] { competition.GetPrize(), competition.GetPrize() }.OrderBy(p => p));
        Assert.Equal("", competition.GetPrize());
    }
}
