using System.Collections.Generic;
using System.Linq;
using Mibelia;
using UnityEngine;
using Xunit;

public class MinigamesDodgeballToHoleTests : MinigameTest
{
    /// <summary>A collider on its own object with <paramref name="tag"/>, as the scene's balls, walls and zones are.</summary>
    static T Tagged<T>(string tag) where T : Collider
    {
        var go = new GameObject(tag) { tag = tag };
        return go.AddComponent<T>();
    }

    /// <summary>The camera's part: one tracked, calibrated user standing at rest, whose joints the test moves.</summary>
    class TrackedUser : PoseDecoder
    {
        public readonly GenericPoseData pose = new GenericPoseData();
        public override int GetUserCount() => 1;
        public override Dictionary<int, GenericPoseData> GetAllGenericPoses() => new Dictionary<int, GenericPoseData> { { 1, pose } };
        public override GenericPoseData GetGenericPoseData(int userIndex) => pose;
    }

    static GenericPoseData Track()
    {
        var user = new GameObject("PoseSource").AddComponent<TrackedUser>();
        user.pose.Finish();
        Move(user.pose, Joints.LeftHand, -0.3f, 0.2f);
        Move(user.pose, Joints.RightHand, 0.3f, 0.2f);
        GenericPoseManager.instance.decoder = user;
        GenericPoseManager.instance.UserCalibrated = true;
        return user.pose;
    }

    static void Move(GenericPoseData pose, Joints joint, float x, float y) => pose.joints[(int)joint].position = new GenericPoseDataPosition(x, y);

    [Fact]
    public void DodgeballScoresTenPerRehabotHitWhenTimeRunsOut()
    {
        var ball = Tagged<SphereCollider>("Ball");
        var game = SceneBuilder.Build<DodgeBallMinigame>(setup: g =>
        {
            g.ball = ball.gameObject;
            g.ballRB = ball.gameObject.AddComponent<Rigidbody>();
            ball.gameObject.AddComponent<DodgeballBallReset>().DodgeBallMinigame = g;
            g.target = SceneBuilder.Build<DestroyRehabot>("Rehabot", setup: r => r.DodgeBallMinigame = g).gameObject;
        });
        Start(SceneBuilder.Build<DodgeballManager>());

        Engine.RunFor(1.5f);
        Gesture(game, new RightHookGesture());
        var thrown = game.ballRB.velocity;
        Assert.InRange(thrown.magnitude, 10.99f, 11.26f);
        Gesture(game, new LeftHookGesture());
        Assert.Equal(thrown, game.ballRB.velocity);

        game.target.SendMessage("OnTriggerEnter", ball);
        ball.SendMessage("OnCollisionEnter", new Collision(Tagged<BoxCollider>("Ground")));
        Engine.RunFor(1.1f);
        Assert.False(game.target.activeSelf);
        Assert.True(game.ballRB.isKinematic);
        Engine.RunFor(1f);
        Assert.True(game.target.activeSelf);

        Assert.Equal(10, RunUntilPoints());
        Assert.True(Time.time >= 31);
    }

    [Fact]
    public void DrivingStartsWhenTheHandsHoldTheWheelAndCountsCheckpointsUntilTheEndWall()
    {
        var pose = Track();
        var game = SceneBuilder.Build<DrivingMinigame>(setup: g =>
        {
            g.gameObject.AddComponent<AudioSource>();
            SceneBuilder.Set(g, "gametime", 60f);
        });
        Start(SceneBuilder.Build<DrivingMinigameManager>());

        Engine.RunFor(2f);
        Assert.False(game.ishandstrue);
        Move(pose, Joints.LeftHand, -0.8f, 0.3f);
        Move(pose, Joints.RightHand, 0.8f, -0.2f);
        Engine.RunFor(0.6f);
        Assert.True(game.ishandstrue);
        Assert.False(game.wheelCenterImage.activeSelf);
        Assert.Equal(170, game.rightBackWheel.motorTorque);
        Assert.Equal(3.5f, game.rightFrontWheel.steerAngle, 3);

        game.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("AddPoint"));
        game.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("SlowDown"));
        Engine.RunFor(3f);
        Assert.Equal(100, game.rightBackWheel.motorTorque);
        game.SendMessage("OnCollisionEnter", new Collision(Tagged<BoxCollider>("GameEndCollision")));
        Assert.Equal(10, RunUntilPoints(5));
    }

    [Fact]
    public void FasterDrivingClockStartsWithTheCarAndEndsAfterSixtySeconds()
    {
        var pose = Track();
        var game = SceneBuilder.Build<FasterDrivingMinigame>(setup: g => g.gameObject.AddComponent<AudioSource>());
        Start(SceneBuilder.Build<FasterDrivingMinigameManager>());

        // Hands apart for less than half a second, let go: the hold starts over.
        Move(pose, Joints.LeftHand, -0.8f, 0.2f);
        Move(pose, Joints.RightHand, 0.8f, 0.2f);
        Engine.RunFor(0.4f);
        Move(pose, Joints.RightHand, 0.3f, 0.2f);
        Engine.RunFor(1f);
        Move(pose, Joints.RightHand, 0.8f, 0.2f);
        Engine.RunFor(0.4f);
        Assert.False(game.carstarted);
        Engine.RunFor(0.2f);
        Assert.True(game.carstarted);
        float started = game.starttime;

        game.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("AddPoint"));
        game.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("SpeedUp"));
        Engine.RunFor(0.1f);
        Assert.Equal(240, game.leftBackWheel.motorTorque);
        Assert.Equal(10, RunUntilPoints());
        Assert.InRange(Time.time - started, 63, 63.2f);
    }

    [Fact]
    public void FishingScoresACatchPulledWhileAFishIsHookedWhenTimeRunsOut()
    {
        Track();
        var bait = SceneBuilder.Build<FishingBait>("Bait", depth: 0, setup: b => new GameObject("BaitModel", typeof(Animator)).transform.SetParent(b.transform));
        var game = SceneBuilder.Build<FishingMinigame>(setup: g =>
        {
            g.lineTop = new GameObject("LineTop", typeof(LineRenderer)).transform;
            g.handSelection = new GameObject("HandSelection");
            g.handRaiseQuestion = SceneBuilder.Build<UIHandRaiseQuestion>(parent: g.handSelection.transform);
            g.handSelection.SetActive(false);
        });
        Start(SceneBuilder.Build<FishingManager>());

        // The hand question (its buttons answer it): the left hand.
        Engine.RunFor(1f);
        Assert.True(game.handSelection.activeSelf);
        game.handRaiseQuestion.AnswerNo();
        Engine.RunFor(1.1f);
        Assert.True(game.mainHandLocked && !game.mainHandRight);

        // A lift with the bait off the ripples pulls nothing.
        Gesture(game, new FishingHandLiftLeftGesture());
        Assert.Equal("0", game.pointsText.text);
        var ripples = Tagged<BoxCollider>("Gem");
        bait.SendMessage("OnTriggerEnter", ripples);
        Assert.True(Engine.RunUntil(() => { bait.SendMessage("OnTriggerStay", ripples); return game.fishHooked; }, 3f));
        Gesture(game, new FishingHandLiftRightGesture());
        Assert.False(game.fishHooked);
        int caught = int.Parse(game.pointsText.text);
        Assert.InRange(caught, 5, 9);

        Assert.Equal(caught, RunUntilPoints());
        Assert.True(Time.time >= 45 + 2 + 3);
    }

    [Fact]
    public void FixingDrainsThreeStagesAndCountsEachWrenchSwingUpAndDown()
    {
        var game = SceneBuilder.Build<FixingMinigame>();
        Start(SceneBuilder.Build<FixingMinigameManager>());
        Engine.RunFor(1.1f);
        // Each stage takes six moves, one per 1.5 s of draining, then two seconds to switch.
        void Stage(GenericGesture move)
        {
            for (int i = 0; i < 6; i++) { Gesture(game, move); Engine.RunFor(1.5f); }
            Engine.RunFor(2.1f);
        }

        Gesture(game, new RaiseRightHandGesture());
        Stage(new HighThrowRightGesture());
        Assert.Equal(0, game.scoretextint);
        Assert.True(game.rightwrench.activeSelf && !game.cams[0].enabled && game.cams[1].enabled);
        Stage(new RaiseRightHandGesture());
        Assert.Equal(12, game.scoretextint);
        Assert.True(game.leftwrench.activeSelf && !game.rightwrench.activeSelf);
        Stage(new RaiseLeftHandGesture());

        Assert.Equal(24, RunUntilPoints(5));
    }

    [Fact]
    public void FlySwimStartsAtTheFirstFlapAndAddsTwentyForLastingTheTime()
    {
        var game = SceneBuilder.Build<FlySwimMinigame>(setup: g =>
        {
            new GameObject("drone").transform.SetParent(g.transform);
            new GameObject("Camera", typeof(Camera)).transform.SetParent(g.transform);
        });
        Start(SceneBuilder.Build<FlyWindmillManager>());

        // Arms down without raising them first is no flap; the flap card stays up until the first one.
        Gesture(game, new ArmsDownGesture());
        Assert.True(game.IsWaitingForStart());
        var card = canvas.GetCurrentExerciseInstruction().transform;
        Assert.Equal(1.75f, card.localScale.x);
        Gesture(game, new TPoseGesture());
        float start = Time.time, y = game.transform.position.y;
        Gesture(game, new ArmsDownGesture());
        Engine.RunFor(1f);
        Assert.True(game.transform.position.y > y);
        Assert.Equal(1f, card.localScale.x);
        var gem = Tagged<BoxCollider>("Gem");
        game.SendMessage("OnCollisionEnter", new Collision(gem));
        Assert.False(gem.gameObject.activeSelf);
        Assert.Equal("1", game.pointsText.text);

        Assert.Equal(21, RunUntilPoints());
        Assert.InRange(Time.time - start, 30, 30.2f);
    }
}
