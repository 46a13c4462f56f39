/*
 * Plays one round of each minigame from Dodgeball to Hole in the Wall in the simulated engine.
 * Each test builds the game and its manager with SceneBuilder, then feeds it gestures, moved
 * joints, key presses or sent trigger and collision messages, checking the game's fields along the
 * way. Every test ends with RunUntilPoints, whose returned total is compared with what the played
 * moves should earn. Track, Lean and Hold set joints on the pose Track returns, and the games read
 * that pose as the tracked user.
 */
using System.Collections.Generic;
using System.Linq;
using Mibelia;
using UnityEngine;
using Xunit;

public class MinigamesDodgeballToHoleTests : MinigameTest
{
    /// <summary>A calibrated user standing at rest, hands down at the sides, whose joints the test moves.</summary>
    static GenericPoseData Track()
    {
        // After UserPose the hands are set 0.3 to either side at height 0, the rest position Hold
        // lowers a hand back to.
        var pose = UserPose();
        Move(pose, Joints.LeftHand, -0.3f, 0f);
        Move(pose, Joints.RightHand, 0.3f, 0f);
        return pose;
    }

    /// <summary>A prefab: out of the scene, copied by Instantiate.</summary>
    static GameObject Prefab(GameObject go)
    {
        // Registering under "Prefabs/" plus the object's name lets a Resources lookup by that path
        // find it.
        Resources.Register("Prefabs/" + go.name, go);
        return go;
    }

    /// <summary>Shoulders <paramref name="x"/> to the side of the hips (0.3: a full lean right).</summary>
    static void Lean(GenericPoseData pose, float x)
    {
        // Both shoulders sit at height 1, half a unit apart and centred on x: with x = 0.3 they
        // are at 0.05 and 0.55, and with x = 0 at -0.25 and 0.25, upright again.
        Move(pose, Joints.LeftShoulder, x - 0.25f, 1f);
        Move(pose, Joints.RightShoulder, x + 0.25f, 1f);
    }

    [Fact]
    public void DodgeballScoresTenPerRehabotHitWhenTimeRunsOut()
    {
        // The ball's DodgeballBallReset and the target's DestroyRehabot both point back at the
        // game, so the messages sent to them below act on this round.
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
        // A left hook sent while the ball is in flight must leave its velocity exactly as thrown:
        // no second throw starts.
        Gesture(game, new LeftHookGesture());
        Assert.Equal(thrown, game.ballRB.velocity);

        // Target hit, then ground touch: 1.1 s later the target is gone and the ball is held
        // kinematic, and one more second brings the target back.
        game.target.SendMessage("OnTriggerEnter", ball);
        ball.SendMessage("OnCollisionEnter", new Collision(Tagged<BoxCollider>("Ground")));
        Engine.RunFor(1.1f);
        Assert.False(game.target.activeSelf);
        Assert.True(game.ballRB.isKinematic);
        Engine.RunFor(1f);
        Assert.True(game.target.activeSelf);

        // One hit is worth 10, and the total arrives with the clock past 31 s.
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
            SceneBuilder.Set(g, "gametime", 60f); // the scene's round length
        });
        Start(SceneBuilder.Build<DrivingMinigameManager>());

        Engine.RunFor(2f);
        // Both hands are still at rest after 2 s, so the wheel is not held.
        Assert.False(game.ishandstrue);
        // Hands spread to x ±0.8 with the left 0.5 higher than the right: held 0.6 s, this grips
        // the wheel, hides the centring image, sets the motor to 170 and tilts the front wheel to
        // a steer angle of 3.5.
        Move(pose, Joints.LeftHand, -0.8f, 0.3f);
        Move(pose, Joints.RightHand, 0.8f, -0.2f);
        Engine.RunFor(0.6f);
        Assert.True(game.ishandstrue);
        Assert.False(game.wheelCenterImage.activeSelf);
        Assert.Equal(170, game.rightBackWheel.motorTorque);
        Assert.Equal(3.5f, game.rightFrontWheel.steerAngle, 3);

        // One checkpoint, then a slow-down zone: 3 s later the back wheel's torque has dropped
        // from 170 to 100.
        game.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("AddPoint"));
        game.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("SlowDown"));
        Engine.RunFor(3f);
        Assert.Equal(100, game.rightBackWheel.motorTorque);
        // The end wall finishes the round with 10 points for the single checkpoint.
        game.SendMessage("OnCollisionEnter", new Collision(Tagged<BoxCollider>("GameEndCollision")));
        Assert.Equal(10, RunUntilPoints(5));
        // The round's time running out later doesn't end the game a second time.
        points = null;
        Engine.RunFor(60);
        Assert.Null(points);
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
        // Counted from the hands spreading again, 0.4 s is not yet enough and 0.6 s is, so the
        // first 0.4 s was discarded rather than added on.
        Assert.False(game.carstarted);
        Engine.RunFor(0.2f);
        Assert.True(game.carstarted);
        // starttime is read once the car starts; the round's length checked below is measured from
        // it, not from the scene's start.
        float started = game.starttime;

        game.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("AddPoint"));
        // After a checkpoint, a speed-up zone raises the back wheel's torque to 240 within 0.1 s.
        game.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("SpeedUp"));
        Engine.RunFor(0.1f);
        Assert.Equal(240, game.leftBackWheel.motorTorque);
        Assert.Equal(10, RunUntilPoints());
        Assert.InRange(Time.time - started, 63, 63.2f);
    }

    [Fact]
    public void FishingScoresACatchPulledWhileAFishIsHookedWhenTimeRunsOut()
    {
        // Track is called only for the resting pose it sets; the returned pose is not needed here.
        Track();
        var bait = SceneBuilder.Build<FishingBait>("Bait", depth: 0, setup: b => new GameObject("BaitModel", typeof(Animator)).transform.SetParent(b.transform));
        var game = SceneBuilder.Build<FishingMinigame>(setup: g =>
        {
            g.lineTop = new GameObject("LineTop", typeof(LineRenderer)).transform;
            g.handSelection = new GameObject("HandSelection");
            g.handRaiseQuestion = SceneBuilder.Build<UIHandRaiseQuestion>(parent: g.handSelection.transform);
            // handSelection starts inactive, so its being active after 1 s shows the game opened
            // the hand question.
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
        // The ripples are a collider tagged "Gem"; after entering them, OnTriggerStay is sent on
        // every step until a fish is hooked, within 3 s.
        var ripples = Tagged<BoxCollider>("Gem");
        bait.SendMessage("OnTriggerEnter", ripples);
        Assert.True(Engine.RunUntil(() => { bait.SendMessage("OnTriggerStay", ripples); return game.fishHooked; }, 3f));
        // With the left hand chosen, this lift lands the hooked fish: fishHooked clears and the
        // text shows a catch of 5 to 9, read back because its exact value is not fixed.
        Gesture(game, new FishingHandLiftRightGesture());
        Assert.False(game.fishHooked);
        int caught = int.Parse(game.pointsText.text);
        Assert.InRange(caught, 5, 9);

        // The final total is that one catch, reported only once 45 + 2 + 3 = 50 s have passed.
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

        // The valve: high throws open it; a raised hand has no wrench to move yet.
        Gesture(game, new RaiseRightHandGesture());
        Stage(new HighThrowRightGesture());
        Assert.Equal(0, game.scoretextint);
        // After the valve stage the right wrench appears and the view moves from the first camera
        // to the second.
        Assert.True(game.rightwrench.activeSelf && !game.cams[0].enabled && game.cams[1].enabled);
        Stage(new RaiseRightHandGesture());
        // Six right-hand raises give 12: each Gesture call counts the swing up and the swing down.
        Assert.Equal(12, game.scoretextint);
        Assert.True(game.leftwrench.activeSelf && !game.rightwrench.activeSelf);
        // Six left-hand raises would add another 12, but with the last lowering not counted the
        // total is 12 + 11 = 23.
        Stage(new RaiseLeftHandGesture());

        // The last lowering comes after the drained stage ended the game and is not counted.
        Assert.Equal(23, RunUntilPoints(5));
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
        // Until the first flap the instruction card is drawn at 1.75 times its size; it returns to
        // 1 once play starts.
        Assert.Equal(1.75f, card.localScale.x);
        // A T-pose then arms down makes the first flap; the clock and the height are read between
        // the two.
        Gesture(game, new TPoseGesture());
        float start = Time.time, y = game.transform.position.y;
        Gesture(game, new ArmsDownGesture());
        Engine.RunFor(1f);
        Assert.True(game.transform.position.y > y);
        Assert.Equal(1f, card.localScale.x);
        var gem = Tagged<BoxCollider>("Gem");
        // Hitting a Gem hides it and adds 1 point.
        game.SendMessage("OnCollisionEnter", new Collision(gem));
        Assert.False(gem.gameObject.activeSelf);
        Assert.Equal("1", game.pointsText.text);

        // 21 = 1 gem + 20 for lasting the round, which ends 30 to 30.2 s after the first flap.
        Assert.Equal(21, RunUntilPoints());
        Assert.InRange(Time.time - start, 30, 30.2f);
    }

    [Fact]
    public void FroggerMovesALaneByLeanAndARowBySquatAndScoresTwentyFivePerFrogHome()
    {
        var pose = Track();
        SceneBuilder.ArrayLength = 5;
        var game = SceneBuilder.Build<FroggerMinigame>(setup: g =>
        {
            g.frogIconsLayout = new GameObject("FrogIcons");
            for (int i = 0; i < 3; i++) new GameObject("Icon" + i).transform.SetParent(g.frogIconsLayout.transform);
            g.frog = SceneBuilder.Build<FroggerFrog>("Frog", setup: f => f.froggerMinigame = g);
            g.frogTransform = g.frog.transform;
        });
        SceneBuilder.ArrayLength = 3;
        Start(SceneBuilder.Build<FroggerManager>());
        // Three icons are made under FrogIcons but the game holds two of them, and it lists 20
        // river objects once started.
        Assert.Equal(2, game.frogIcons.Count);
        Assert.Equal(20, game.riverObjects.Count);

        Engine.RunFor(0.6f);
        // A full right lean for 1.6 s, then upright, and one squat move the frog one lane right
        // and one row forward: 0.25 on x and on z.
        Lean(pose, 0.3f);
        Engine.RunFor(1.6f);
        Lean(pose, 0f);
        Gesture(game, new SquatGesture());
        Engine.RunFor(1f);
        Assert.Equal(new Vector3(0.25f, 0, 0.25f), game.frogTransform.localPosition);

        // A frog home sends the frog back to its start, hides one frog icon and switches which end
        // colliders are enabled.
        game.frog.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("Gem"));
        Assert.True(game.endColliders[4].enabled && !game.endColliders[2].enabled);
        Assert.False(game.frogIcons[1].gameObject.activeSelf);
        Assert.Equal(Vector3.zero, game.frogTransform.localPosition);
        game.frog.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("Rock"));
        // After the Rock hit, the total is 25 for the one frog home.
        Assert.Equal(25, RunUntilPoints(5));
    }

    [Fact]
    public void GroceriesScoreEachItemPutAwayByHoldingTheRightPose()
    {
        var pose = Track();
        var game = SceneBuilder.Build<GroceryUnpackingMinigame>(setup: g =>
        {
            var icons = new GameObject("UIIcons");
            for (int i = 0; i < 4; i++) new GameObject("Icon" + i, typeof(UnityEngine.UI.Image)).transform.SetParent(icons.transform);
            // Private fields are set by name: three milk prefabs, a 1 s hold, a 6 s timeout and 10
            // points per item.
            SceneBuilder.Set(g, "UIIcons", icons);
            SceneBuilder.Set(g, "notification", new GameObject("Notification").AddComponent<TMPro.TextMeshProUGUI>());
            SceneBuilder.Set(g, "groceryItems", Enumerable.Range(0, 3).Select(i => Prefab(new GameObject("Milk" + i, typeof(GroceryItem)))).ToArray());
            SceneBuilder.Set(g, "gestureHoldTime", 1f);
            SceneBuilder.Set(g, "gestureTimeout", 6f);
            SceneBuilder.Set(g, "pointsEarned", 10);
        });
        Start(SceneBuilder.Build<GroceryUnpackingManager>());
        // Each item is milk, for the fridge: left hand up. Held for the hold time it scores, held
        // too short it doesn't count, another pose is wrong, and no pose is wrong when time is up.
        void Hold(Joints hand, float seconds)
        {
            // A hand is raised on its own side to height 1.2, held for the given time, then
            // lowered to 0.
            float x = hand == Joints.LeftHand ? -0.3f : 0.3f;
            Move(pose, hand, x, 1.2f);
            Engine.RunFor(seconds);
            Move(pose, hand, x, 0f);
        }

        Engine.RunFor(2.1f);
        // In order: a 0.5 s hold, too short; a 1.1 s hold, scoring 10; a right-hand hold for the
        // next item, wrong; the third item gets no pose.
        Hold(Joints.LeftHand, 0.5f);
        Engine.RunFor(0.1f);
        Hold(Joints.LeftHand, 1.1f);
        Engine.RunFor(2.1f);
        Hold(Joints.RightHand, 1.1f);
        float answered = Time.time;

        // Only the one right answer scores, and the total arrives 12.8 to 13.1 s after the last
        // hold.
        Assert.Equal(10, RunUntilPoints(20));
        Assert.InRange(Time.time - answered, 12.8f, 13.1f);
    }

    [Fact]
    public void HandballScoresTargetAndGoalHitsUntilTheFiveThrowsAreSpent()
    {
        var ball = Tagged<SphereCollider>("Ball");
        var game = SceneBuilder.Build<HandBallMinigame>(setup: g =>
        {
            g.ball = ball.gameObject;
            g.ballRB = ball.gameObject.AddComponent<Rigidbody>();
            ball.gameObject.AddComponent<BallReset>().HandBallMinigame = g;
            g.target = SceneBuilder.Build<DestroyTarget>("Target", setup: t => t.HandBallMinigame = g).gameObject;
        });
        Start(SceneBuilder.Build<HandBallManager>());
        Engine.RunFor(1.1f);

        // The first throw, a right hook, releases the ball from being kinematic.
        Gesture(game, new RightHookGesture());
        Assert.False(game.ballRB.isKinematic);
        // Through the target into the goal, onto its scoring back.
        game.target.SendMessage("OnTriggerEnter", ball);
        ball.SendMessage("OnCollisionEnter", new Collision(Tagged<BoxCollider>("Goal")));
        ball.SendMessage("OnCollisionEnter", new Collision(Tagged<BoxCollider>("Score")));
        Assert.Equal(15, game.points);
        Assert.Equal(4, game.throws);
        Engine.Step();
        Assert.False(game.icon5.activeSelf || game.target.activeSelf);
        Assert.True(game.icon4.activeSelf);
        // The other four miss and land by the wall; one is thrown with the W key.
        var wall = Tagged<BoxCollider>("Wall");
        // Each miss: wait 2 s, throw, step once so the ball is released, hit the wall twice, and
        // after 1.1 s the count has dropped, from 3 down to 0.
        for (int i = 0; i < 4; i++)
        {
            Engine.RunFor(2f);
            if (i == 0) Input.PressKeys(KeyCode.W);
            else Gesture(game, new LeftHookGesture());
            Engine.Step();
            Assert.False(game.ballRB.isKinematic);
            ball.SendMessage("OnCollisionEnter", new Collision(wall));
            ball.SendMessage("OnCollisionEnter", new Collision(wall));
            Engine.RunFor(1.1f);
            Assert.Equal(3 - i, game.throws);
        }

        // The misses add nothing, so the total stays at 15.
        Assert.Equal(15, RunUntilPoints(5));
    }

    [Fact]
    public void HockeyScoresTwentyFivePerGoalAfterOneShotPerCell()
    {
        var pose = Track();
        // The goal carries its own collider, and the puck stays kinematic until it is shot.
        var goal = SceneBuilder.Build<HockeyGoal>(setup: g => g.gameObject.AddComponent<BoxCollider>());
        var puck = Tagged<SphereCollider>("Puck");
        puck.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        var game = SceneBuilder.Build<HockeyMinigame>(setup: g =>
        {
            g.puck = puck.gameObject;
            g.aimLine = new GameObject("AimLine");
            g.aimLine.SetActive(false);
            // Two score cells, each with a Goal and a Miss mark, give one shot per cell.
            g.scoreCells = Enumerable.Range(0, 2).Select(i => new GameObject("Cell" + i)).ToList();
            foreach (var cell in g.scoreCells)
                foreach (var mark in new[] { "Goal", "Miss" }) new GameObject(mark).transform.SetParent(cell.transform);
        });
        // The minigame hands its points to the manager on its own object.
        Start(game.gameObject.AddComponent<HockeyManager>());

        // The tutorial runs until the player closes it; then a lean sets off the skater.
        Engine.RunFor(1f);
        // Before the tutorial is closed the player has not moved from the origin.
        Assert.Equal(Vector3.zero, game.player.transform.position);
        canvas.StartGameInTutorial();
        Engine.RunFor(1f);
        // Soon after the tutorial closes, time runs at 0.001, and it is still that slow when the
        // aim line appears.
        Assert.Equal(0.001f, Time.timeScale);
        Lean(pose, 0.3f);
        Assert.True(Engine.RunUntil(() => game.aimLine.activeSelf, 30));
        Assert.Equal(0.001f, Time.timeScale);
        // The shot releases the puck; a goal trigger and 2.5 s later mark the first cell as a
        // goal.
        Gesture(game, new HockeyShotGesture());
        Assert.False(puck.GetComponent<Rigidbody>().isKinematic);
        goal.SendMessage("OnTriggerEnter", puck);
        Engine.RunFor(2.5f);
        Assert.True(game.scoreCells[0].transform.Find("Goal").gameObject.activeSelf);

        // The second shot, by the debug key, misses.
        Assert.True(Engine.RunUntil(() => game.aimLine.activeSelf, 30));
        // The up-arrow key shoots without a gesture, and a step later time runs at full speed
        // again.
        Input.PressKeys(KeyCode.UpArrow);
        Engine.Step();
        Assert.Equal(1, Time.timeScale);
        // One goal at 25 and one miss give 25.
        Assert.Equal(25, RunUntilPoints(10));
        Assert.True(game.scoreCells[1].transform.Find("Miss").gameObject.activeSelf);
    }

    [Fact]
    public void HoleInTheWallScoresTimeSurvivedAndHeartsLeft()
    {
        var pose = Track();
        var game = SceneBuilder.Build<HoleInTheWallMinigame>(setup: g =>
        {
            // One wall prefab and a star prefab are registered so that the game can copy them.
            g.movingWallPrefabs = new[] { Prefab(new GameObject("Wall", typeof(HoleMovingWall))) };
            g.starPrefab = Prefab(new GameObject("Star"));
        });
        Start(SceneBuilder.Build<HoleInTheWallManager>());

        // Nothing moves while the tutorial shows; closed, the walls come after three seconds.
        Engine.RunFor(5f);
        // After 5 s with the tutorial open, the notification still reads Get ready.
        Assert.Equal("Get ready", game.notification.text);
        canvas.StartGameInTutorial();
        // Once the tutorial is closed, 4.2 s later the walls are out: 24 copies of the one prefab.
        Engine.RunFor(4.2f);
        Assert.Equal("Don't hit walls", game.notification.text);
        Assert.Equal(24, game.currentMovingWalls.Length);

        // A wall ahead shows the arrows; leaning right turns the tunnel one segment.
        var player = Tagged<CapsuleCollider>("Player");
        var wall = game.currentMovingWalls[0];
        // The player entering a wall's trigger shows the turn arrows; a full right lean held 1.1 s
        // then turns the cylinder to 45 degrees on z.
        wall.SendMessage("OnTriggerEnter", player);
        Engine.RunFor(0.2f);
        Lean(pose, 0.3f);
        Engine.RunFor(1.1f);
        Assert.Equal(45f, game.cylinder.eulerAngles.z, 2);
        // Colliding with the wall hides it and takes the first heart.
        wall.SendMessage("OnCollisionEnter", new Collision(player));
        Assert.False(wall.gameObject.activeSelf);
        Assert.False(game.heartImages[0].enabled);

        // 45 s survived at 1.5 a second, whole points, and 10 for each of the two hearts left.
        Assert.Equal(67 + 2 * 10, RunUntilPoints(50));
    }
}
