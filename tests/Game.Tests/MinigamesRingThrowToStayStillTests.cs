using Mibelia;
using UnityEngine;
using Xunit;

public class MinigamesRingThrowToStayStillTests : MinigameTest
{
    // The scene's UI object holds the AudioSource that AudioController.PlayClip2d plays on.
    public MinigamesRingThrowToStayStillTests() => UIController.instance.gameObject.AddComponent<AudioSource>();

    static Collider Tagged(string tag) => new GameObject(tag) { tag = tag }.AddComponent<BoxCollider>();

    /// <summary>A calibrated user in front of the camera: the pose manager in its keyboard mode
    /// (a debug decoder feeds it), whose pose the test moves.</summary>
    static GenericPoseData UserPose()
    {
        var poses = GenericPoseManager.instance;
        poses.decoder = new GameObject("Decoder").AddComponent<DebugPoseDecoder>();
        poses.keyboardEnabled = true;
        poses.Recalibrate();
        return poses.Pose;
    }

    static void Move(GenericPoseData pose, Joints joint, float x, float y) => pose.joints[(int)joint].position = new GenericPoseDataPosition(x, y);

    [Fact]
    public void RingThrowScoresTenPerRingOnThePegAfterFiveThrows()
    {
        var ring = new GameObject("Ring");
        var game = SceneBuilder.Build<RingThrowMinigame>(setup: g => { g.ring = ring; g.ringRB = ring.AddComponent<Rigidbody>(); });
        ring.AddComponent<RingthrowRing>().RingThrowMinigame = game;
        var peg = Tagged("Score");
        Start(SceneBuilder.Build<RingthrowManager>());

        Engine.RunFor(3);
        for (int i = 0; i < 5; i++)
        {
            Gesture(game, new LowThrowRightGesture());
            Assert.False(game.ringRB.isKinematic);
            if (i % 2 == 0) ring.SendMessage("OnTriggerEnter", peg);
            // A second throw while the ring flies is ignored.
            Gesture(game, new LowThrowLeftGesture());
            Engine.RunFor(3);
            Assert.True(game.ringRB.isKinematic);
        }
        Assert.Equal(30, RunUntilPoints());
    }

    [Fact]
    public void SaunaGivesThreePointsPerThrowOutsideTheCooldownWhenTimeRunsOut()
    {
        UserPose();
        var game = SceneBuilder.Build<SaunaMinigame>(setup: g => g.standalone = false);
        Start(SceneBuilder.Build<SaunaManager>());

        Gesture(game, new LowThrowRightGesture());
        Gesture(game, new LowThrowLeftGesture());
        Assert.Equal(3, game.points);
        Engine.RunFor(2);
        Gesture(game, new LowThrowLeftGesture());
        Assert.Equal(6, game.points);

        Assert.Equal(6, RunUntilPoints());
        Assert.True(Time.time >= 45 + 4);
    }

    [Fact]
    public void SimonCountsTheSequencesRepeatedUntilAWrongPress()
    {
        Color[] lit = { Color.red, Color.yellow, Color.green };
        var game = SceneBuilder.Build<SimonMinigame>(setup: g =>
        {
            g.gameObject.AddComponent<AudioSource>();
            g.buttons = new System.Collections.Generic.List<UnityEngine.UI.Image>();
            for (int i = 0; i < 3; i++) g.buttons.Add(new GameObject("Button" + i).AddComponent<UnityEngine.UI.Image>());
        });
        game.gameObject.SetActive(false);
        Start(SceneBuilder.Build<SimonManager>(setup: m => m.minigameObjects = new[] { game.gameObject }));

        GenericGesture[] press = { new RaiseLeftHandGesture(), new ExtendRightArmGesture(), new ExtendLeftArmGesture() };
        var sequence = new System.Collections.Generic.List<int>();
        for (int round = 1; round <= 3; round++)
        {
            // The player watches the whole sequence light up, then repeats it.
            sequence.Clear();
            while (sequence.Count < round)
            {
                int b = -1;
                Assert.True(Engine.RunUntil(() => (b = game.buttons.FindIndex(i => i.color == lit[game.buttons.IndexOf(i)])) >= 0, 5));
                Engine.RunUntil(() => game.buttons[b].color != lit[b]);
                sequence.Add(b);
            }
            foreach (var b in sequence) Gesture(game, press[b]);
            Engine.RunFor(0.6f);
        }
        KeyCode[] keys = { KeyCode.Keypad8, KeyCode.Keypad6, KeyCode.Keypad4 };
        Input.PressKeys(keys[(sequence[0] + 1) % 3]);
        Assert.Equal(3, RunUntilPoints(5));
    }

    [Fact]
    public void SitReportsTenPointsOnceThePlayerHasSquattedAndStoodBackUp()
    {
        var pose = UserPose();
        var game = SceneBuilder.Build<SitMinigame>();
        Start(SceneBuilder.Build<SitManager>());

        Move(pose, Joints.LeftHip, -0.25f, -0.45f);
        Move(pose, Joints.RightHip, 0.25f, -0.45f);
        Engine.RunFor(6);
        Assert.True(game.sitting);
        Assert.Null(points);

        Move(pose, Joints.LeftHip, -0.25f, 0);
        Move(pose, Joints.RightHip, 0.25f, 0);
        Assert.Equal(10, RunUntilPoints(5));
        Assert.False(game.sitting);
    }

    [Fact]
    public void ShapeMemoryGivesFifteenPointsForTheRightAnswerToItsQuestionAboutTheSeries()
    {
        var pose = UserPose();
        var game = SceneBuilder.Build<ShapeMemoryMinigame>(setup: g => g.colors = new[] { Color.red, Color.blue, Color.green, Color.yellow });
        var question = game.handRaiseQuestion;
        question.portraitYes.onClick.AddListener(question.AnswerYes);
        question.portraitNo.onClick.AddListener(question.AnswerNo);
        question.gameObject.SetActive(false);
        Random.InitState(1);
        Start(SceneBuilder.Build<ShapeMemoryManager>());

        // The player watches the series until the yes/no question comes up.
        var seen = new System.Collections.Generic.List<string>();
        Assert.True(Engine.RunUntil(() =>
        {
            if (game.landscapeQuestion.text.Contains(":") && !seen.Contains(game.landscapeQuestion.text)) seen.Add(game.landscapeQuestion.text);
            return question.gameObject.activeSelf;
        }, 30));
        Assert.Equal(new[] { "1: green square", "2: red circle", "3: green triangle", "4: red circle" }, seen);
        Assert.Equal("Did the series have 2 squares?", game.landscapeQuestion.text);

        // One square was shown: the left hand answers no.
        Engine.RunFor(0.5f);
        Move(pose, Joints.LeftHand, -0.5f, 2);
        Engine.RunFor(1);
        Move(pose, Joints.LeftHand, -0.5f, 0);
        Assert.False(question.selection);
        Assert.Equal(15, RunUntilPoints(30));
    }
}
