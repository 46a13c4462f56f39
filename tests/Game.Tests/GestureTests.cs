using System;
using System.Linq;
using UnityEngine;
using Xunit;
using J = Joints;

/// <summary>
/// The rules the gestures rest on, by family: each gesture gets the poses GestureManager would hand
/// it, one a frame, and passes (progress 1, what GestureManager counts as completed) on one
/// movement and fails on another. Poses are the standing layout GenericPoseData starts with
/// (hips at 0, shoulders at 1, in torso lengths, y up) with some joints moved; no config is loaded,
/// so the gestures use their own settings.
/// </summary>
public class GestureTests : GameTest
{
    static GenericPoseData Pose(params (J joint, float x, float y)[] moved)
    {
        var pose = new GenericPoseData();
        foreach (var (joint, x, y) in moved) pose.joints[(int)joint].position = new GenericPoseDataPosition(x, y);
        pose.Finish();
        return pose;
    }

    /// <summary>The gesture's progress after the poses, one a frame.</summary>
    static float Progress(GenericGesture gesture, params GenericPoseData[] poses)
    {
        float progress = 0;
        foreach (var pose in poses)
        {
            Engine.Step();
            progress = gesture.GetProgress(pose);
        }
        return progress;
    }

    static GenericPoseData[] Held(GenericPoseData pose, float seconds) => Enumerable.Repeat(pose, (int)(seconds / 0.02f)).ToArray();

    /// <summary>The hand held still for a second (what came before has died down), then moved in one frame.</summary>
    static float Swing(GenericGesture gesture, float x0, float y0, float x1, float y1, J hand = J.LeftHand)
        => Progress(gesture, Held(Pose((hand, x0, y0)), 1).Append(Pose((hand, x1, y1))).ToArray());

    static bool Passes(float progress) => progress >= 1;

    [Fact]
    public void SquatCountsHipsSunkNearlyToTheKneesNotAHalfSquat()
    {
        var deep = Pose((J.LeftHip, -0.25f, -0.4f), (J.RightHip, 0.25f, -0.4f));
        var half = Pose((J.LeftHip, -0.25f, -0.2f), (J.RightHip, 0.25f, -0.2f));
        Assert.True(Passes(Progress(new SquatGesture(), Held(deep, 0.5f))));
        Assert.False(Passes(Progress(new SquatGesture(), Held(half, 2))));
        Assert.Equal(0f, Progress(new SquatGesture(), Pose()));
    }

    [Fact]
    public void StepsCountTheFootLiftedOnItsSideAndHandWalkAQuickDrop()
    {
        var leftUp = Pose((J.LeftFoot, -0.2f, -0.95f));
        Assert.True(Passes(new StepLeftGesture().GetProgress(leftUp)));
        Assert.False(Passes(new StepRightGesture().GetProgress(leftUp)));
        Assert.False(Passes(new StepLeftGesture().GetProgress(Pose((J.LeftFoot, -0.2f, -0.98f)))));
        Assert.True(Passes(Swing(new HandWalkGesture(), -0.5f, 0.5f, -0.5f, 0.4f)));
        Assert.False(Passes(Swing(new HandWalkGesture(), -0.5f, 0.5f, -0.5f, 0.45f)));
    }

    [Fact]
    public void LeanRightCountsShouldersOverToTheRightPastTheDeadZone()
    {
        Assert.True(Passes(new LeanRightGesture().GetProgress(Pose((J.LeftShoulder, 0.1f, 1), (J.RightShoulder, 0.6f, 1)))));
        Assert.Equal(0f, new LeanRightGesture().GetProgress(Pose((J.LeftShoulder, -0.23f, 1), (J.RightShoulder, 0.27f, 1))));
        Assert.True(new LeanRightGesture().GetProgress(Pose((J.LeftShoulder, -0.55f, 1), (J.RightShoulder, -0.05f, 1))) < 0);
    }

    [Fact]
    public void ArmsCountRaisedOverTheShoulderOnTheirSideLoweredOutAndDown()
    {
        var leftRaised = Pose((J.LeftElbow, -0.3f, 1.4f), (J.LeftHand, -0.3f, 1.8f));
        Assert.True(Passes(new ArmRaiseLeftGesture().GetProgress(leftRaised)));
        Assert.True(Passes(new RaiseLeftHandGesture().GetProgress(leftRaised)));
        Assert.False(Passes(new ArmRaiseRightGesture().GetProgress(leftRaised)));
        Assert.False(Passes(new RaiseRightHandGesture().GetProgress(leftRaised)));
        Assert.False(Passes(new ArmsDownGesture().GetProgress(leftRaised)));

        var down = Pose();
        Assert.True(Passes(new ArmsDownGesture().GetProgress(down)));
        Assert.False(Passes(new ArmRaiseLeftGesture().GetProgress(down)));
        Assert.False(Passes(new RaiseLeftHandGesture().GetProgress(down)));

        // Lowered: the hand out to the side, below the shoulder; not beside the body.
        Assert.True(Passes(new ArmLowerLeftGesture().GetProgress(Pose((J.LeftHand, -0.8f, 0.5f)))));
        Assert.False(Passes(new ArmLowerLeftGesture().GetProgress(Pose((J.LeftHand, -0.3f, 0)))));
    }

    [Fact]
    public void ThrowsHooksAndJabsCountAQuickSwingTheirWay()
    {
        // Overhead throw: down from over the head; not low down.
        Assert.True(Passes(Swing(new HighThrowLeftGesture(), -0.3f, 1.6f, -0.3f, 1.45f)));
        Assert.False(Passes(Swing(new HighThrowLeftGesture(), -0.3f, 0.45f, -0.3f, 0.3f)));
        // Underarm throw: up from below the shoulder; not over it.
        Assert.True(Passes(Swing(new LowThrowLeftGesture(), -0.5f, -0.2f, -0.5f, 0)));
        Assert.False(Passes(Swing(new LowThrowLeftGesture(), -0.5f, 1.2f, -0.5f, 1.4f)));
        // Hook: across the body, not away from it.
        Assert.True(Passes(Swing(new LeftHookGesture(), -0.5f, 1, -0.3f, 1)));
        Assert.False(Passes(Swing(new LeftHookGesture(), -0.3f, 1, -0.5f, 1)));
        // Jab: straight up at the neck; a swing that also goes across is a hook, not a jab.
        Assert.True(Passes(Swing(new LeftJabGesture(), -0.3f, 1, -0.3f, 1.2f)));
        Assert.False(Passes(Swing(new LeftJabGesture(), -0.3f, 1, -0.1f, 1.2f)));
        // Both hands over the shoulders, going up.
        var up = Pose((J.LeftHand, -0.3f, 1.2f), (J.RightHand, 0.3f, 1.2f));
        Assert.True(Passes(Progress(new BasketballThrowGesture(), Held(up, 1).Append(Pose((J.LeftHand, -0.3f, 1.4f), (J.RightHand, 0.3f, 1.4f))).ToArray())));
        Assert.False(Passes(Progress(new BasketballThrowGesture(), Held(up, 1).Append(Pose((J.LeftHand, -0.3f, 1.4f), (J.RightHand, 0.3f, 0.8f))).ToArray())));
    }

    [Fact]
    public void SwimCountsHandsFarApartInHeightAndFlapArmsBeatingDown()
    {
        Assert.True(Passes(new SwimGesture().GetProgress(Pose((J.LeftHand, -0.5f, 1.5f), (J.RightHand, 0.5f, -0.5f)))));
        Assert.False(Passes(new SwimGesture().GetProgress(Pose((J.LeftHand, -0.5f, 0.8f), (J.RightHand, 0.5f, 0)))));
        Assert.True(Passes(new SwimBothArmsGesture().GetProgress(Pose((J.LeftHand, -0.5f, 1.5f), (J.RightHand, 0.5f, -1.5f)))));
        Assert.False(Passes(new SwimBothArmsGesture().GetProgress(Pose((J.LeftHand, -0.5f, 1.5f), (J.RightHand, 0.5f, 0)))));

        // Both arms swung from over the head down to the sides in a second; the same swing up doesn't count.
        Func<float, GenericPoseData> arms = degrees =>
        {
            float a = degrees * Mathf.Deg2Rad, x = 0.7f * Mathf.Sin(a), y = 1 - 0.7f * Mathf.Cos(a);
            return Pose((J.LeftHand, -0.25f - x, y), (J.RightHand, 0.25f + x, y));
        };
        var down = Enumerable.Range(0, 50).Select(i => arms(150 - 2.2f * i)).ToArray();
        Assert.True(Passes(Progress(new FlapGesture(), down)));
        Assert.False(Passes(Progress(new FlapGesture(), down.Reverse().ToArray())));
    }

    [Fact]
    public void TPoseCountsBothArmsOutAtShoulderHeight()
    {
        Assert.True(Passes(new TPoseGesture().GetProgress(Pose((J.LeftElbow, -0.6f, 1), (J.LeftHand, -1, 1), (J.RightElbow, 0.6f, 1), (J.RightHand, 1, 1)))));
        Assert.False(Passes(new TPoseGesture().GetProgress(Pose((J.LeftElbow, -0.6f, 1), (J.LeftHand, -1, 1)))));
    }

    [Fact]
    public void CalibrationByHoldingTheArmsOutLowTakesTheConfiguredTime()
    {
        Boot();
        var settings = Mibelia.JSONHandler.instance.currentConfig.AdditionalSettings;
        (settings.waveToCalibrate, settings.calibrationDuration) = (false, 2);
        SceneBuilder.Build<GenericPoseManager>(depth: 0);
        var held = Pose((J.LeftElbow, -0.5f, 0.5f), (J.LeftHand, -0.9f, 0.4f), (J.RightElbow, 0.5f, 0.5f), (J.RightHand, 0.9f, 0.4f));
        var calibration = new CalibrationGesture();
        Progress(calibration, Held(held, 1.5f));
        Assert.False(GenericPoseManager.instance.UserCalibrated);
        Progress(calibration, Held(held, 0.6f));
        Assert.True(GenericPoseManager.instance.UserCalibrated);
    }
}
