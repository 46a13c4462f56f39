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

    readonly HashSet<Collider> touched = new HashSet<Collider>();

    /// <summary>Runs frames, raising the events the physics engine would when the player reaches a
    /// collider (within a meter of it): OnTriggerEnter on both for a trigger, else
    /// OnCollisionEnter on both.</summary>
    void Run(float seconds, System.Action eachHalfSecond = null, System.Func<bool> until = null)
    {
        var body = scene.player.GetComponent<Collider>();
        for (float t = 0; t < seconds && until?.Invoke() != true; t += 0.5f)
        {
            eachHalfSecond?.Invoke();
            for (int i = 0; i < 25; i++)
            {
                Engine.Step();
                foreach (var other in Object.FindObjectsOfType<Collider>().Where(c => c != body && c.enabled && !touched.Contains(c)))
                {
                    if (Vector3.Distance(other.transform.position, scene.player.transform.position) >= 1f || !touched.Add(other)) continue;
                    if (other.isTrigger)
                    {
                        scene.player.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
                        other.SendMessage("OnTriggerEnter", body, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        scene.player.SendMessage("OnCollisionEnter", new Collision(other), SendMessageOptions.DontRequireReceiver);
                        other.SendMessage("OnCollisionEnter", new Collision(body), SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
    }

    /// <summary>Steps left and right, twice a second, until the run is over, then lets a
    /// second pass.</summary>
    void WalkToTheEnd()
    {
        bool left = false;
        Run(120f, () => scene.player.OnGestureCompleted((left = !left) ? (GenericGesture)new StepLeftGesture() : new StepRightGesture()), () => scene.player.gameFinished);
        Engine.RunFor(5f);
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
        WalkToTheEnd();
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
        WalkToTheEnd();
        Assert.Equal(3, scene.player.fails);
        Assert.Equal(0, scene.score.points);
        Assert.True(scene.player.gameOver);
        Assert.True(scene.score.metersTravelled < 80);
        Assert.True(scene.ui.uiScoreScreen.activeSelf);
    }
}
