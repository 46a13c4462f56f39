using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Mibelia;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The pose pipeline as a scene holds it (Kinect and PoseNet decoders, the selector, the pose
/// manager, the gesture manager), on the started game's config, the decoder connected to the
/// pose-source stand-in (stubs/PoseSource) started as a program; the loop runs in real time, as the
/// pose source sends.
/// </summary>
public class PoseTests : GameTest, GestureListener
{
    static readonly string dir = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string shipped = Path.Combine(dir, "poses.txt");
    readonly List<string> events = new List<string>();
    readonly PoseNetPoseDecoder decoder;
    readonly PoseDecoderSelector selector;
    Process source;

    public PoseTests()
    {
        Boot();
        var kinect = SceneBuilder.Build<KinectPoseDecoder>();
        decoder = SceneBuilder.Build<PoseNetPoseDecoder>();
        selector = SceneBuilder.Build<PoseDecoderSelector>(setup: s => s.decoders = new List<PoseDecoder> { kinect, decoder });
        SceneBuilder.Build<GenericPoseManager>(setup: m => m.decoder = selector);
        SceneBuilder.Build<GestureManager>(setup: g => g.poseManager = GenericPoseManager.instance);
        Engine.Step();
        GestureManager.instance.RegisterListener(this);
    }

    void GestureListener.OnGestureCompleted(GenericGesture gesture) => events.Add(gesture.Name + " completed");
    void GestureListener.OnGestureEnded(GenericGesture gesture) => events.Add(gesture.Name + " ended");

    public override void Dispose()
    {
        if (source != null && !source.HasExited) source.Kill();
        source?.Dispose();
        base.Dispose();
    }

    /// <summary>Starts the pose source on <paramref name="file"/> and runs the game until its first frame arrives.</summary>
    void StartSource(string file, string options = "")
    {
        source = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "PoseSource.exe")}\" \"{file}\" {options}") { UseShellExecute = false, RedirectStandardOutput = true });
        Assert.StartsWith("Serving", source.StandardOutput.ReadLine());
        // The decoder first connects after 5 s.
        Engine.RunFor(5.1f);
        Assert.True(RunUntil(() => decoder.GetUserCount() > 0, 5));
    }

    /// <summary>Runs the loop in real time until the condition holds or <paramref name="seconds"/> pass; tells whether it held.</summary>
    static bool RunUntil(Func<bool> condition, float seconds)
    {
        var clock = Stopwatch.StartNew();
        Engine.Run(() => !condition() && clock.Elapsed.TotalSeconds < seconds);
        return condition();
    }

    /// <summary>The keypoints of a pose of the shipped file.</summary>
    static string[] Pose(string name) => File.ReadLines(shipped).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).First(f => f.Length > 2 && f[1] == name).Skip(2).ToArray();

    static string Line(double seconds, params string[] points) => seconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + " pose " + string.Join(" ", points) + "\n";

    string Write(string text)
    {
        string file = Path.Combine(dataRoot, "poses.txt");
        File.WriteAllText(file, text);
        return file;
    }

    [Fact]
    public void PoseFramesReachThePoseManagerAsTheUserInTheMiddleAfterASecond()
    {
        // A bystander at the left edge comes first in every frame; the player stands in the middle.
        var player = Pose("stand");
        var bystander = player.Select(p => (int.Parse(p.Split(',')[0]) - 100) + "," + p.Split(',')[1]).ToArray();
        StartSource(Write(Line(20, bystander.Concat(player).ToArray())));
        float tracked = Time.unscaledTime;
        Assert.Empty(GenericPoseManager.instance.poses);

        Assert.True(RunUntil(() => GenericPoseManager.instance.UserDetected, 5));
        Assert.True(Time.unscaledTime - tracked >= 0.9f);
        // The scale follows the torso once the floor under the nose has settled (laptop mode).
        RunUntil(() => false, 3);

        var manager = GenericPoseManager.instance;
        Assert.Equal(new[] { 1 }, manager.poses.Keys);
        Assert.Equal(1, manager.primaryUser);
        Assert.Equal(1, selector.selectedDecoderIndex);
        Assert.False(MibevikData.Instance.kinectSensor);
        // The player's joints, in torso lengths from the middle of the picture (y up, laptop mode:
        // the middle is low in the picture): shoulders 56 px over the hips, 132 px over the middle.
        var neck = manager.Pose.joints[(int)Joints.SpineShoulder].position.ToVector();
        Assert.Equal(0, neck.x, 1);
        Assert.Equal(132 / 56f, neck.y, 1);
        Assert.Equal(-28 / 56f, manager.Pose.joints[(int)Joints.LeftHand].position.x, 1);
        Assert.Equal(28 / 56f, manager.Pose.joints[(int)Joints.RightHand].position.x, 1);
    }

    [Fact]
    public void CalibrationCompletesOnTheWaveAndNotBefore()
    {
        // Standing, then the left hand raised a little over the shoulder (short of the wave), then waving.
        var stand = Pose("stand");
        var shoulderHigh = stand.ToArray();
        shoulderHigh[7] = "194,80";
        shoulderHigh[9] = "200,70";
        StartSource(Write(Line(4, stand) + Line(2, shoulderHigh) + Line(5, Pose("wave"))));

        Assert.False(RunUntil(() => GenericPoseManager.instance.UserCalibrated, 5.5f));
        Assert.True(RunUntil(() => GenericPoseManager.instance.UserCalibrated, 3));

        var manager = GenericPoseManager.instance;
        Assert.Equal(new[] { "calibration completed" }, events);
        Assert.Equal(1, manager.primaryUser);
        // The leg lengths are those of the pose held, less a tenth.
        var pose = manager.Pose;
        float knee = Mathf.Min(pose.joints[(int)Joints.LeftKnee].position.y, pose.joints[(int)Joints.RightKnee].position.y);
        float foot = Mathf.Min(pose.joints[(int)Joints.LeftFoot].position.y, pose.joints[(int)Joints.RightFoot].position.y);
        Assert.Equal((pose.GetHipAveragePosition().y - knee) * 0.9f, manager.upperLegLength, 1);
        Assert.Equal((knee - foot) * 0.9f, manager.lowerLegLength, 1);
    }

    [Fact]
    public void TheShippedPlayerIsCalibratedThenSquatsAndRaisesAHand()
    {
        // The gestures a minigame registers (SitMinigame the squat, UIButtonHandRaise the hands).
        foreach (var gesture in new GenericGesture[] { new SquatGesture(), new RaiseLeftHandGesture(), new RaiseRightHandGesture() })
        {
            GestureManager.instance.RegisterGesture(gesture);
        }
        StartSource(shipped);

        // The game names a hand by the side of the picture it is on: the player's right hand is its left.
        Assert.True(RunUntil(() => events.Contains("raiseLeftHand completed"), 20));
        // Nothing completes for the listeners before the calibration; then, in the file's order:
        var after = events.SkipWhile(e => e != "calibration completed").ToList();
        Assert.DoesNotContain(events.Take(events.Count - after.Count), e => e.EndsWith("completed"));
        int squat = after.IndexOf("squat completed");
        Assert.True(squat > 0);
        Assert.True(after.IndexOf("squat ended", squat) > squat);
        Assert.True(after.IndexOf("raiseLeftHand completed") > after.IndexOf("squat ended", squat));
    }

    [Fact]
    public void ConnectionLostShowsAfterFiveSecondsWithoutPosesAndQuitsAfterThirty()
    {
        var popup = new GameObject("ErrorPopup");
        new GameObject("Message").AddComponent<TextMeshProUGUI>().transform.SetParent(popup.transform, false);
        popup.SetActive(false);
        SceneBuilder.Build<UIController>(depth: 0, setup: c =>
        {
            c.gameObject.AddComponent<Canvas>();
            c.uiErrorPopup = popup;
        });
        // One second of poses, then the pose source stays connected and sends nothing.
        StartSource(Write(Line(1, Pose("stand"))), "--once");
        while (!source.StandardOutput.ReadLine().StartsWith("Sent all")) { }
        Engine.Step();

        Engine.RunFor(4.5f);
        Assert.False(popup.activeSelf);
        Engine.RunFor(1);
        Assert.True(popup.activeSelf);
        Assert.Equal("Connection lost! Reconnecting...", popup.transform.Find("Message").GetComponent<TextMeshProUGUI>().text);
        Assert.False(Engine.QuitRequested);
        Engine.RunFor(25);
        Assert.True(Engine.QuitRequested);
    }
}
