using System.Collections.Generic;
using System.Linq;
using Mibelia;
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

    /// <summary>A user comes into view, calibrates and picks the second difficulty by hand.</summary>
    UIQuestionFlexible ComeAndCalibrate()
    {
        // Seen for a few seconds, then calibrated (what CalibrationGesture does on its pose).
        Engine.RunFor(6f);
        GenericPoseManager.instance.UserCalibrated = true;
        Engine.RunFor(10f);
        var question = scene.ui.transform.Find("QuestionFlexible").GetComponent<UIQuestionFlexible>();
        Assert.True(question.gameObject.activeSelf);
        question.landscapeYes.onClick.Invoke();
        return question;
    }

    readonly HashSet<Collider> entered = new HashSet<Collider>();

    /// <summary>Runs frames, raising the player's trigger events where the physics engine would:
    /// on reaching a trigger collider (within a meter of it).</summary>
    void Run(float seconds, System.Action eachHalfSecond = null)
    {
        for (float t = 0; t < seconds; t += 0.5f)
        {
            eachHalfSecond?.Invoke();
            for (int i = 0; i < 25; i++)
            {
                Engine.Step();
                foreach (var trigger in Object.FindObjectsOfType<Collider>().Where(c => c.isTrigger && c.enabled && !entered.Contains(c)))
                    if (Vector3.Distance(trigger.transform.position, scene.player.transform.position) < 1f && entered.Add(trigger))
                        scene.player.SendMessage("OnTriggerEnter", trigger);
            }
        }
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
    public void StepsWalkTheTrackToItsEndWhichSavesTheScoresAndShowsTheScoreScreen()
    {
        ComeAndCalibrate();
        Engine.RunFor(15f);
        bool left = false;
        Run(120f, () => scene.player.OnGestureCompleted((left = !left) ? (GenericGesture)new StepLeftGesture() : new StepRightGesture()));
        Assert.True(scene.score.metersTravelled > 50);
        Assert.True(scene.player.gameFinished);
        Assert.True(scene.ui.uiScoreScreen.activeSelf);
    }
}
