/*
 * Runs ten minigames through the MinigameTest harness, one per test. Each test builds a game and
 * its manager with SceneBuilder, wires whatever the game needs before Start, then plays it by
 * sending gestures, key presses, joint moves or SendMessage'd trigger and collision events while
 * stepping the engine. Expected points are derived from those inputs and checked against what
 * RunUntilPoints reports. Fields the test reads, such as cooldown and kinematic flags, confirm
 * that each input was taken or dropped.
 */
using System.Collections.Generic;
using System.Linq;
using Dreamteck.Splines;
using Mibelia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MinigamesRingThrowToStayStillTests : MinigameTest
{
    [Fact]
    public void RingThrowScoresTenPerRingOnThePegAfterFiveThrows()
    {
        var ring = new GameObject("Ring");
        // The ring starts kinematic because the test later checks that a throw makes it dynamic
        // and that it is kinematic again 3 s later.
        var game = SceneBuilder.Build<RingThrowMinigame>(setup: g => { g.ring = ring; g.ringRB = ring.AddComponent<Rigidbody>(); g.ringRB.isKinematic = true; });
        // Linking the ring back to the game lets the ring's peg trigger reach the game that counts
        // it.
        ring.AddComponent<RingthrowRing>().RingThrowMinigame = game;
        var peg = Tagged("Score");
        Start(SceneBuilder.Build<RingthrowManager>());

        // The first throw comes only after 3.1 s of engine time, when the game is expected to
        // accept gestures.
        Engine.RunFor(3.1f);
        for (int i = 0; i < 5; i++)
        {
            Gesture(game, new LowThrowRightGesture());
            Assert.False(game.ringRB.isKinematic);
            // A ring that bounces on the peg enters it twice and counts once.
            if (i % 2 == 0) { ring.SendMessage("OnTriggerEnter", peg); ring.SendMessage("OnTriggerEnter", peg); }
            // A second throw while the ring flies is ignored.
            Gesture(game, new LowThrowLeftGesture());
            Engine.RunFor(3);
            Assert.True(game.ringRB.isKinematic);
        }
        // Rings enter the peg only on throws 0, 2 and 4, so 3 rings × 10 = 30.
        Assert.Equal(30, RunUntilPoints());
    }

    [Fact]
    public void SaunaGivesThreePointsPerThrowOutsideTheCooldownWhenTimeRunsOut()
    {
        UserPose();
        var game = SceneBuilder.Build<SaunaMinigame>(setup: g => g.standalone = false);
        Start(SceneBuilder.Build<SaunaManager>());

        // The second throw comes with no time between, so it falls in the cooldown and points stay
        // at 3. After 2 s the next throw scores, giving 6.
        Gesture(game, new LowThrowRightGesture());
        Gesture(game, new LowThrowLeftGesture());
        Assert.Equal(3, game.points);
        Engine.RunFor(2);
        Gesture(game, new LowThrowLeftGesture());
        Assert.Equal(6, game.points);

        Assert.Equal(6, RunUntilPoints());
        // Points arrive only when time runs out, so the run must last at least 45 + 4 s of engine
        // time.
        Assert.True(Time.time >= 45 + 4);
    }

    [Fact]
    public void SimonCountsTheSequencesRepeatedUntilAWrongPress()
    {
        // A button counts as lit when its color equals the entry for its own index: 0 red, 1
        // yellow, 2 green.
        Color[] lit = { Color.red, Color.yellow, Color.green };
        var game = SceneBuilder.Build<SimonMinigame>(setup: g =>
        {
            g.gameObject.AddComponent<AudioSource>();
            g.buttons = new List<Image>();
            for (int i = 0; i < 3; i++) g.buttons.Add(new GameObject("Button" + i).AddComponent<Image>());
        });
        // The game starts inactive and is handed to the manager in minigameObjects, so the manager
        // decides when it appears.
        game.gameObject.SetActive(false);
        Start(SceneBuilder.Build<SimonManager>(setup: m => m.minigameObjects = new[] { game.gameObject }));

        GenericGesture[] press = { new RaiseLeftHandGesture(), new ExtendRightArmGesture(), new ExtendLeftArmGesture() };
        var sequence = new List<int>();
        for (int round = 1; round <= 3; round++)
        {
            // The player watches the whole sequence light up, then repeats it.
            sequence.Clear();
            while (sequence.Count < round)
            {
                int b = -1;
                // This finds the first lit button, waiting up to 5 s. The index is written to b
                // from inside the lambda.
                Assert.True(Engine.RunUntil(() => (b = game.buttons.FindIndex(i => i.color == lit[game.buttons.IndexOf(i)])) >= 0, 5));
                // Waiting for the button to go dark keeps one lighting from being recorded twice,
                // and lets a button lit twice in a row count as two entries.
                Engine.RunUntil(() => game.buttons[b].color != lit[b]);
                sequence.Add(b);
            }
            // Gesture order matches button index: raised left hand for 0, extended right arm for
            // 1, extended left arm for 2.
            foreach (var b in sequence) Gesture(game, press[b]);
            Engine.RunFor(0.6f);
        }
        KeyCode[] keys = { KeyCode.Keypad8, KeyCode.Keypad6, KeyCode.Keypad4 };
        // (sequence[0] + 1) % 3 picks a key for a button other than the one that starts the
        // sequence. For example, sequence[0] = 2 gives keys[0]. That press is wrong and ends the
        // game after three completed rounds, so the result is 3.
        Input.PressKeys(keys[(sequence[0] + 1) % 3]);
        Assert.Equal(3, RunUntilPoints(5));
    }

    [Fact]
    public void SitReportsTenPointsOnceThePlayerHasSquattedAndStoodBackUp()
    {
        var pose = UserPose();
        // Calibrated on the pose the user stands in: the leg lengths the squat is measured by.
        GenericPoseManager.instance.Recalibrate();
        var game = SceneBuilder.Build<SitMinigame>();
        Start(SceneBuilder.Build<SitManager>());

        // Both hips drop by 0.45 and are held for 6 s. The game marks the player as sitting but
        // gives no points until they stand again.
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
        // A fixed seed makes the shape series repeatable, so the exact list of shown items can be
        // asserted.
        Random.InitState(1);
        Start(SceneBuilder.Build<ShapeMemoryManager>());

        // The player watches the series until the yes/no question comes up.
        var seen = new List<string>();
        Assert.True(Engine.RunUntil(() =>
        {
            // Only texts containing ":" are series items. Each one is recorded once, however many
            // frames it stays on screen.
            if (game.landscapeQuestion.text.Contains(":") && !seen.Contains(game.landscapeQuestion.text)) seen.Add(game.landscapeQuestion.text);
            return question.gameObject.activeSelf;
        }, 30));
        Assert.Equal(new[] { "1: green square", "2: red circle", "3: green triangle", "4: red circle" }, seen);
        Assert.Equal("Did the series have 2 squares?", game.landscapeQuestion.text);

        // One square was shown: the left hand answers no.
        Engine.RunFor(0.5f);
        // The left hand is raised to y = 2 for a second and then lowered. The selection reads
        // false, meaning no.
        Move(pose, Joints.LeftHand, -0.5f, 2);
        Engine.RunFor(1);
        Move(pose, Joints.LeftHand, -0.5f, 0);
        Assert.False(question.selection);
        Assert.Equal(15, RunUntilPoints(30));
    }

    [Fact]
    public void SkiCountsTheStarsPickedUpByTheLeaningSkierUntilTheEnd()
    {
        var pose = UserPose();
        var star = new GameObject("Star");
        star.AddComponent<PickupStar>();
        // With moveSpeed 10, two seconds move the skier well past z = 5.
        var game = SceneBuilder.Build<SkiMiniGame>(setup: g => { g.star = star; g.moveSpeed = 10; });
        var skier = game.player.gameObject;
        skier.tag = "Player";
        var body = skier.AddComponent<BoxCollider>();
        skier.AddComponent<GameEnd>();
        SceneBuilder.Wire(skier.AddComponent<RockHit>());
        Start(SceneBuilder.Build<SkiMiniGameManager>());

        Engine.RunFor(2);
        Assert.True(game.player.localPosition.z > 5);
        Assert.Equal(0, game.player.localPosition.x, 3);
        // Leaning right (shoulders right of the hips) moves the skier right.
        Move(pose, Joints.LeftShoulder, 0.05f, 1);
        Move(pose, Joints.RightShoulder, 0.55f, 1);
        Engine.RunFor(1);
        Assert.True(game.player.localPosition.x > 1);

        // The template star is excluded, leaving only the spawned ones: 7 × 3 = 21.
        var stars = Object.FindObjectsOfType<PickupStar>().Where(s => s.gameObject != star).ToArray();
        Assert.Equal(7 * 3, stars.Length);
        stars[0].SendMessage("OnTriggerEnter", body);
        stars[1].SendMessage("OnTriggerEnter", body);
        // One rock costs a heart, leaving 2. The End trigger then finishes the run, and the two
        // stars picked up give 2 points.
        skier.SendMessage("OnTriggerEnter", Tagged("Rock"));
        Assert.Equal(2, game.hearts);
        skier.SendMessage("OnTriggerEnter", Tagged("End"));
        Assert.Equal(2, RunUntilPoints(5));
    }

    [Fact]
    public void SkiingScoresCheckpointsAndTheFinishOfASkierPushedByBothArms()
    {
        var track = new GameObject("Track").AddComponent<SplineComputer>();
        track.SetPoints(new[] { new SplinePoint(Vector3.zero), new SplinePoint(new Vector3(0, 0, 100)) });
        var skier = new GameObject("Skier");
        var game = SceneBuilder.Build<SkiingMiniGame>(setup: g => { g.spline = skier.AddComponent<SplineFollower>(); g.spline.computer = track; });
        SceneBuilder.Wire(skier.AddComponent<collisionCheck>());
        Start(SceneBuilder.Build<SkiingMinigameManager>());
        Assert.Equal(4, game.obstacles.transform.childCount);

        Engine.RunFor(1);
        // Normal difficulty: one arm alone gives no speed, the second one does.
        Gesture(game, new HighThrowLeftGesture());
        // One arm alone leaves skispeed at 0. Speed appears only once both arms have thrown.
        Assert.Equal(0, game.skispeed);
        Gesture(game, new HighThrowRightGesture());
        Engine.RunFor(1);
        Assert.True(skier.transform.position.z > 3);

        var pass = Tagged("ObstaclePass");
        skier.SendMessage("OnTriggerEnter", pass);
        // The pass trigger is disabled once scored, so touching it again cannot count twice.
        Assert.False(pass.enabled);
        Engine.RunFor(3);
        skier.SendMessage("OnCollisionEnter", new Collision(Tagged("Finish")));
        Assert.Equal(40, RunUntilPoints(5));
        // The finish ends the game before 38 s, without waiting for a timer.
        Assert.True(Time.time < 38);
    }

    [Fact]
    public void SnowballFightScoresTenPerSnowmanHitWhenTimeRunsOut()
    {
        var ball = new GameObject("Ball") { tag = "Ball" };
        var game = SceneBuilder.Build<SnowBallFight>(setup: g => { g.ball = ball; g.ballRB = ball.AddComponent<Rigidbody>(); });
        SceneBuilder.Wire(ball.AddComponent<SnowBallReset>());
        SceneBuilder.Wire(game.target.AddComponent<DestroySnowMan>());
        var ballBody = ball.AddComponent<SphereCollider>();
        Start(SceneBuilder.Build<SnowBallFightManager>());

        Engine.RunFor(1);
        Gesture(game, new RightHookGesture());
        // A hook throws the ball faster than 10. The snowman it hits is deactivated, and the Score
        // trigger makes the ball kinematic again.
        Assert.True(game.ballRB.velocity.magnitude > 10);
        game.target.SendMessage("OnTriggerEnter", ballBody);
        Assert.False(game.target.activeSelf);
        ball.SendMessage("OnTriggerEnter", Tagged("Score"));
        Assert.True(game.ballRB.isKinematic);
        // A hook within the 1.5 s cooldown throws nothing.
        Gesture(game, new LeftHookGesture());
        Assert.True(game.ballRB.isKinematic);

        // After the 1.5 s cooldown the snowman is back and a hook throws once more. Two hits × 10
        // = 20, paid only when the timer ends at 31 s or later.
        Engine.RunFor(1.5f);
        Assert.True(game.target.activeSelf);
        Gesture(game, new LeftHookGesture());
        Assert.False(game.ballRB.isKinematic);
        game.target.SendMessage("OnTriggerEnter", ballBody);

        Assert.Equal(20, RunUntilPoints());
        Assert.True(Time.time >= 31);
    }

    [Fact]
    public void GoalkeeperScoresSevenPerSaveAndEndsAfterThreeGoals()
    {
        var ball = new GameObject("Ball");
        ball.AddComponent<Rigidbody>();
        var game = SceneBuilder.Build<SoccerBallMinigame>(setup: g =>
        {
            g.ball = ball;
            SceneBuilder.Set(g, "gametime", 60f);
            g.collisioncheck = ball.AddComponent<SoccerBallCollisionCheck>();
        });
        SceneBuilder.Wire(game.collisioncheck);
        game.collisioncheck.ball = ball;
        // The three rotation points sit at x = -1, 0 and 1, 10 units behind the ball.
        for (int i = 0; i < 3; i++) game.rotationpoints[i].position = new Vector3(i - 1, 1, -10);
        Start(SceneBuilder.Build<SoccerBallMinigameManager>());

        Collider keeper = Tagged("GoalKeeper"), goal = Tagged("Goal");
        for (int shot = 1; shot <= 5; shot++)
        {
            Assert.True(Engine.RunUntil(() => game.shootcounter == shot, 10));
            Assert.NotEqual(Vector3.zero, ball.GetComponent<Rigidbody>().velocity);
            // Even shots (2 and 4) hit the keeper for 2 × 7 = 14. Odd shots (1, 3 and 5) are
            // goals, and the third goal ends the game before its 60 s.
            ball.SendMessage("OnCollisionEnter", new Collision(shot % 2 == 0 ? keeper : goal));
        }
        Assert.Equal(14, RunUntilPoints(10));
        Assert.True(Time.time < 60);
    }

    [Fact]
    public void StayStillScoresTheShareOfTheScanSpentStill()
    {
        var pose = UserPose();
        var game = SceneBuilder.Build<StayStill>();
        // The scanner gets four corner children to match the line's four positions.
        for (int i = 0; i < 4; i++) new GameObject("Corner" + i).transform.SetParent(game.scannerObject.transform);
        game.scannerLine.positionCount = 4;
        // Each joint marker holds the arrow it slides.
        foreach (var marker in game.GetComponentsInChildren<Renderer>()) new GameObject("Arrow").transform.SetParent(marker.transform);
        Start(SceneBuilder.Build<StayStillManager>());

        // The rest pose is taken over 5 s, then the 20 s scan starts.
        Assert.True(Engine.RunUntil(() => game.scannerObject.activeSelf, 6));
        // The scan has run 10.6 s of its 20 s when the elbow moves. The marker turns red from that
        // frame on.
        Engine.RunFor(10.6f);
        Move(pose, Joints.LeftElbow, -0.6f, 0.5f);
        Engine.Step();
        Assert.Equal(Color.red, game.leftElbowMarker.material.color);

        // The elbow stays moved for the rest of the scan, so the still share is 10.6 / 20. 80 ×
        // 0.53 = 42.4, truncated to 42.
        Assert.Equal((int)(80 * 10.6f / 20), RunUntilPoints(20));
    }
}
