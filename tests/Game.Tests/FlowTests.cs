using System.Collections.Generic;
using System.Linq;
using Mibelia;
using PriteFen;
using UnityEngine;
using Xunit;

public class FlowTests : GameTest
{
    readonly MainScene scene;

    public FlowTests()
    {
        Boot();
        scene = MainScene.Build();
    }

    /// <summary>A user comes into view, calibrates and picks a difficulty by hand (yes: the second).</summary>
    UIQuestionFlexible ComeAndCalibrate(bool answerYes = true)
    {
        // Seen for a few seconds, then calibrated (what CalibrationGesture does on its pose).
        Engine.RunFor(6f);
        GenericPoseManager.instance.UserCalibrated = true;
        Engine.RunFor(10f);
        var question = scene.ui.transform.Find("QuestionFlexible").GetComponent<UIQuestionFlexible>();
        Assert.True(question.gameObject.activeSelf);
        (answerYes ? question.landscapeYes : question.landscapeNo).onClick.Invoke();
        return question;
    }

    [Fact]
    public void ADetectedCalibratedUserStartsTheGameFromTheIdleScreen()
    {
        ComeAndCalibrate();
        Engine.RunFor(10f);
        Assert.Equal(1, MibevikData.Instance.currentDifficultyLevel);
        Assert.True(scene.ui.transform.Find("Countdown").gameObject.activeSelf);
    }

    [Fact]
    public void StepsWalkTheTrackCountingStarsAndMetersToItsEndWhichSavesTheScoresAndShowsTheScoreScreen()
    {
        ComeAndCalibrate();
        Engine.RunFor(15f);
        scene.WalkToTheEnd();
        // The end is 80 m along; the run ends on reaching its trigger.
        Assert.InRange(scene.score.metersTravelled, 78, 80);
        Assert.Equal(2, scene.score.starPoints);
        Assert.Equal(4, scene.score.obstaclesHit);
        Assert.Equal(0, scene.player.fails);
        Assert.True(scene.player.gameFinished);
        Assert.True(scene.ui.uiScoreScreen.activeSelf);
        Assert.Equal(scene.score.metersTravelled, MibevikData.Instance.latestMeters);
        // The score is kept as the latest and in the program's local top list.
        var local = JsonUtility.FromJson<LocalScores>(PlayerPrefs.GetString("localscores"));
        Assert.Equal(MibevikData.Instance.latestScore, Assert.Single(local.scoreArrays[(int)scene.player.program].scores).score);
    }

    [Fact]
    public void OnTheLevelWithHeartsEachHitCostsAHeartAndPointsAndTheThirdEndsTheRun()
    {
        var question = ComeAndCalibrate(answerYes: false);
        Engine.RunFor(15f);
        Assert.True(scene.player.failsEndGame);
        scene.WalkToTheEnd();
        Assert.Equal(3, scene.player.fails);
        Assert.Equal(0, scene.score.points);
        Assert.True(scene.player.gameOver);
        Assert.True(scene.score.metersTravelled < 80);
        Assert.True(scene.ui.uiScoreScreen.activeSelf);
    }
}
