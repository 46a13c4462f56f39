using System.Collections.Generic;
using System.Linq;
using Mibelia;
using UnityEngine.SceneManagement;
using UnityEngine;
using Xunit;

public class MinigamesTableHockeyToDiscGolfTests : MinigameTest
{
    static void Hit(Component target, string tag) => target.SendMessage("OnCollisionEnter", new Collision(Tagged(tag)));

    /// <summary>A minigame run by GenericMinigameManager, which sits on the minigame's own object.</summary>
    static MinigameManager Generic(Component minigame) => minigame.gameObject.AddComponent<GenericMinigameManager>();

    [Fact]
    public void TableHockeyScoresSevenPerDiscInTheOpponentGoalAndEndsAfterItsHundredSeconds()
    {
        var game = SceneBuilder.Build<TableHockeyMiniGame>(setup: g =>
            g.disc = SceneBuilder.Build<BallCollisionCheck>("Disc", setup: d => d.gameObject.AddComponent<Rigidbody>()).gameObject);
        game.moveLimitLeft.position = new Vector3(0, 0, 1);
        game.moveLimitRight.position = new Vector3(0, 0, -1);
        var pose = UserPose();
        Start(SceneBuilder.Build<TableHockeyManager>());

        // The higher wrist drives the stick: far right of the spine moves it to the left limit.
        Move(pose, Joints.RightHand, 0.8f, 0.6f);
        Engine.RunFor(4);
        Assert.True(game.stick.transform.position.z > 0.9f);
        // The disc has been served; one goal for the player, one for the opponent.
        Assert.NotEqual(Vector3.zero, game.disc.GetComponent<Rigidbody>().velocity);
        Hit(game.collisioncheck, "OpponentGoal");
        Assert.Equal(7, game.scoretextint);
        Engine.RunFor(3.5f);
        Hit(game.collisioncheck, "OwnGoal");
        Engine.Step();
        Assert.Equal("Sinä 1-1 Rehabot", game.collisioncheck.notification.text);

        Assert.Equal(7, RunUntilPoints());
        Assert.True(Time.time >= 100);
    }

    [Fact]
    public void WaterPumpFillsTheBucketOneThrowAtATimeAndGivesThirtyWhenItIsFull()
    {
        var game = SceneBuilder.Build<WaterPumpGame>(setup: g =>
        {
            g.gameObject.AddComponent<Animator>();
            SceneBuilder.Set(g, "gametime", 120f);
        });
        game.bucketwater.transform.localPosition = new Vector3(190.3451f, 1.258f, 78.35461f);
        Start(SceneBuilder.Build<WaterPumpManager>());
        Engine.RunFor(1.5f);

        // Arm lifts only move the handle; a throw pumps, and throws within the cool-down don't.
        Gesture(game, new FishingHandLiftRightGesture());
        Assert.Equal(0, game.pumpcounter);
        Gesture(game, new HighThrowRightGesture());
        Engine.RunFor(2);
        Gesture(game, new HighThrowLeftGesture());
        Assert.Equal(1, game.pumpcounter);
        for (int i = 0; i < 20 && !points.HasValue; i++)
        {
            Engine.RunFor(3.5f);
            Gesture(game, new HighThrowLeftGesture());
        }

        Assert.Equal(30, RunUntilPoints());
        Assert.InRange(game.pumpcounter, 13, 15);
        Assert.True(Time.time < 120);
    }

    [Fact]
    public void WoodcuttingGivesTwoPerSplitLogWhenTimeRunsOut()
    {
        Animator axe = null;
        var game = SceneBuilder.Build<WoodcuttingMinigame>(setup: g =>
        {
            SceneBuilder.Set(g, "animator", axe = new GameObject("Axe").AddComponent<Animator>());
            SceneBuilder.Set(g, "gameTime", 30f);
            SceneBuilder.Set(g, "vanishTime", 1f);
            SceneBuilder.Set(g, "logPrefab", Prefab<Transform>("Log", log =>
            {
                new GameObject("HalfA", typeof(Rigidbody)).transform.SetParent(log, false);
                new GameObject("HalfB", typeof(Rigidbody)).transform.SetParent(log, false);
            }).gameObject);
        });
        Start(SceneBuilder.Build<WoodcuttingManager>());

        Engine.RunFor(1);
        for (int i = 0; i < 3; i++)
        {
            Gesture(game, new HighThrowRightGesture());
            Assert.True(axe.GetBool("Chop"));
            axe.ResetTrigger("Chop");
            // A second throw while the axe is still swinging is dropped.
            Gesture(game, new HighThrowLeftGesture());
            Assert.False(axe.GetBool("Chop"));
            // The chop animation's events split the log and finish the chop.
            game.SendMessage("SplitLog");
            game.SendMessage("FinishChop");
        }

        Assert.Equal(6, RunUntilPoints());
        Assert.True(Time.time >= 31);
    }

    [Fact]
    public void AnimalsGivesTwentyFiveForTheRightAnswerAboutTheAnimalsThatWalkedBy()
    {
        var names = new[] { "moose", "fox", "deer" };
        // The game speaks through the UI's own audio source.
        var game = SceneBuilder.Build<AnimalsMinigame>(setup: g =>
        {
            g.animalPrefabs = names.Select(n => Prefab<Animal>(n, a =>
            {
                a.gameObject.AddComponent<Animation>();
                new GameObject("Body", typeof(MeshRenderer)).transform.SetParent(a.transform, false);
            }).gameObject).ToList();
            g.foxMaterials = new[] { "orange", "gray" }.Select(c => new Material(Shader.Find("Standard")) { name = c }).ToList();
            // The question's buttons answer it and tell the game, as the scene wires them.
            var qf = SceneBuilder.Build<UIQuestionFlexible>(parent: g.transform);
            qf.portraitYes.onClick.AddListener(qf.AnswerYes);
            qf.portraitYes.onClick.AddListener(g.OnYes);
            qf.portraitNo.onClick.AddListener(qf.AnswerNo);
            qf.portraitNo.onClick.AddListener(g.OnNo);
            g.question = qf.gameObject;
        });
        game.question.SetActive(false);
        game.gameObject.SetActive(false);
        Start(SceneBuilder.Build<AnimalsManager>(setup: m => m.minigameObjects = new[] { game.gameObject }));
        var pose = UserPose();
        Engine.RunFor(1);
        canvas.StartGameInTutorial();

        // Five animals walk by, one at a time; then a yes/no question about them.
        var seen = new List<(Animal animal, string kind, string color)>();
        Assert.True(Engine.RunUntil(() =>
        {
            foreach (var a in UnityEngine.Object.FindObjectsOfType<Animal>().Where(a => seen.All(s => s.animal != a)))
                seen.Add((a, a.name.Replace("(Clone)", ""), a.GetComponentInChildren<Renderer>().sharedMaterial?.name));
            return game.question.activeSelf;
        }, 120));
        Assert.Equal(5, seen.Count);
        string q = game.question.GetComponent<UIQuestionFlexible>().questionLandscape.text;
        bool yes = q.StartsWith("Was the fox")
            ? q == "Was the fox " + seen.First(s => s.kind == "fox").color + "?"
            : Enumerable.Range(0, 5).Any(i => q == "Was the " + LocalizationManager.instance.GetText("I_ORDINAL" + (i + 1)) + " animal a " + seen[i].kind + "?");

        // The answer is a hand held up: right for yes, left for no.
        Move(pose, yes ? Joints.RightHand : Joints.LeftHand, 0, 1.2f);
        Assert.Equal(25, RunUntilPoints(10));
    }

    [Fact]
    public void RopeClimbCountsArmRaisesOfBothArmsAndEndsOnTheExercisesRepetitions()
    {
        var game = SceneBuilder.Build<RopeClimbMinigame>();
        var pose = UserPose();
        Start(Generic(game), new ExerciseCustom { repetitions = 2 });

        // An upper arm raised above the shoulder and lowered again is one repetition.
        Move(pose, Joints.LeftElbow, -0.6f, 1.3f);
        Engine.RunFor(0.5f);
        Move(pose, Joints.LeftElbow, -0.4f, 0.5f);
        for (int i = 0; i < 2; i++)
        {
            Engine.RunFor(0.5f);
            Move(pose, Joints.RightElbow, 0.6f, 1.3f);
            Engine.RunFor(0.5f);
            Move(pose, Joints.RightElbow, 0.4f, 0.5f);
        }

        // The right arm reaches the target; the points are the repetitions of both arms.
        Assert.Equal(3, RunUntilPoints(10));
    }

    [Fact]
    public void ClimberGivesEightPerRockReachedAndTakesALifeForASwingTheWrongWay()
    {
        var game = SceneBuilder.Build<Climber>("Climber Game", setup: c =>
        {
            c.gameTime = 60;
            c.rock = Prefab<RockScript>("Rock").gameObject;
            c.picks = new[] { "Pick Left", "Pick Right" }.Select(n => SceneBuilder.Build<IcePick>(n, c.transform, p =>
            {
                p.pickPositions = new Vector3[4];
                new GameObject("Model", typeof(Animator)).transform.SetParent(p.transform, false);
            }).gameObject).ToArray();
        });
        new GameObject("MinigameObjects");
        var wrists = GenericPoseManager.instance.Pose;
        Start(Generic(game));
        Engine.RunFor(2.5f);

        // Each rock is to the left (1), above (2) or to the right (3) of the last one: a throw with
        // the wrist out to that side, or straight, swings the pick there.
        void Swing(int dir)
        {
            Move(wrists, Joints.LeftHand, dir == 1 ? -0.8f : -0.5f, 0);
            Move(wrists, Joints.RightHand, dir == 3 ? 0.8f : 0.5f, 0);
            Engine.RunFor(0.1f);
            Gesture(game, dir == 3 ? (GenericGesture)new HighThrowRightGesture() : new HighThrowLeftGesture());
            Engine.RunUntil(() => !game.picks.Any(p => p.GetComponent<IcePick>().swinging), 10);
        }
        Swing(game.rocks[0].GetComponent<RockScript>().direction % 3 + 1);
        Assert.Equal(2, game.lives);
        for (int i = 0; i < game.rockCount; i++) Swing(game.rocks[i].GetComponent<RockScript>().direction);

        Assert.Equal(5 * 8, RunUntilPoints(10));
    }

    /// <summary>A river segment: a spline 20 units long with its "End" and an "AddPoint" trigger at its start.</summary>
    static void River(RowerRiver river, string direction)
    {
        river.direction = direction;
        new GameObject("End").transform.SetParent(river.transform, false);
        river.transform.Find("End").localPosition = new Vector3(0, 0, 20);
        var spline = new GameObject("Spline").AddComponent<Dreamteck.Splines.SplineComputer>();
        spline.transform.SetParent(river.transform, false);
        spline.SetPoints(new[] { new Dreamteck.Splines.SplinePoint(Vector3.zero), new Dreamteck.Splines.SplinePoint(new Vector3(0, 0, 20)) });
        Tagged("AddPoint").transform.SetParent(river.transform, false);
    }

    [Fact]
    public void RowingGivesAPointPerRiverSegmentFollowedWhenTimeRunsOut()
    {
        SceneBuilder.Build<RowerRiver>("River Start", setup: r => River(r, "left"));
        var game = SceneBuilder.Build<RowerScript>("Row Game", setup: r =>
        {
            r.gameObject.AddComponent<Rigidbody>();
            r.gameObject.AddComponent<Dreamteck.Splines.SplineFollower>().autoFollow = false;
            r.gameTime = 30;
            r.segmentCount = 3;
            r.riverSegments = new GameObject[3];
            r.paddles = new[] { SceneBuilder.Build<Animator>("PaddleLeft").gameObject, SceneBuilder.Build<Animator>("PaddleRight").gameObject };
            // The segments after the start alternate between the two prefabs: "right", then "left".
            r.riverPrefabs = new[] { "left", "right" }.Select(d => Prefab<RowerRiver>("River " + d, river => River(river, d)).gameObject).ToArray();
        });
        Start(Generic(game));

        // The boat follows the start segment to its end by itself; touching ground on the way doesn't start another approach.
        Assert.True(Engine.RunUntil(() => game.lerping, 2));
        game.SendMessage("OnCollisionEnter", new Collision(Tagged("Ground")));
        Assert.True(Engine.RunUntil(() => game.points == 1, 10));
        Assert.False(Engine.RunUntil(() => game.points > 1, 2));
        // Drifting into the next segment makes it current; a row to its side follows it, a row to
        // the other side only turns the boat.
        game.SendMessage("OnTriggerStay", game.riverSegments[1].transform.Find("AddPoint").GetComponent<Collider>());
        Gesture(game, new HighThrowLeftGesture());
        Assert.False(Engine.RunUntil(() => game.points > 1, 2));
        Gesture(game, new HighThrowRightGesture());
        Assert.True(Engine.RunUntil(() => game.points == 2, 10));
        // The turn gave way to the segment followed: the boat keeps its heading along the river.
        Engine.RunFor(1);
        Assert.Equal(0, game.transform.rotation.eulerAngles.y, 1);
        // Off to the right of the next segment, the boat turns left toward it as it approaches.
        game.transform.position += new Vector3(30, 0, 0);
        var change = Tagged("SplineChange");
        change.transform.SetParent(game.riverSegments[2].transform, false);
        game.SendMessage("OnTriggerStay", change);
        Engine.RunFor(0.5f);
        Assert.InRange(game.transform.rotation.eulerAngles.y, 300, 355);

        // That segment, followed to its end, is the third point.
        Assert.Equal(3, RunUntilPoints());
        Assert.True(Time.time >= 30);
    }

    [Fact]
    public void TennisGivesThreePerBallReturnedByASwingOrPastTheOtherEndWhenTimeRunsOut()
    {
        var game = SceneBuilder.Build<TennisMinigame>(setup: t =>
            t.tennisBall = SceneBuilder.Build<TennisBall>("Ball", setup: b => b.gameObject.AddComponent<Rigidbody>()).transform);
        Start(Generic(game));
        Engine.RunFor(4);

        // The ball reaches the player while a swing is on: it goes back. Without a swing it doesn't.
        Gesture(game, new RightHookGesture());
        game.tennisBall.SendMessage("OnTriggerEnter", Tagged("Player"));
        Engine.RunFor(1);
        Assert.Equal(1, game.points);
        game.tennisBall.SendMessage("OnTriggerEnter", Tagged("Player"));
        Engine.RunFor(1);
        Assert.Equal(1, game.points);
        // A ball past the other end scores; one that hits a rock is missed.
        game.tennisBall.SendMessage("OnTriggerEnter", Tagged("Gem"));
        game.tennisBall.SendMessage("OnTriggerEnter", Tagged("Rock"));
        Assert.Equal(2, game.points);

        Assert.Equal(2 * 3, RunUntilPoints());
        Assert.True(Time.time >= 46);
    }

    [Fact]
    public void SmashTheBallsCountsTheCubesASwordHitsUntilItsTimeRunsOut()
    {
        var game = SceneBuilder.Build<SmashTheBallsGame>(setup: g =>
        {
            g.spawnpoints = Enumerable.Range(0, 4).Select(i => new GameObject("Spawn" + i)).ToArray();
            g.cube1 = g.cube2 = g.cube3 = g.cube4 = Prefab<CubeMove>("Cube").gameObject;
        });
        Start(Generic(game));

        var cubes = new List<CubeMove>();
        CubeMove NextCube()
        {
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<CubeMove>().Any(c => !cubes.Contains(c)), 10));
            cubes.Add(UnityEngine.Object.FindObjectsOfType<CubeMove>().First(c => !cubes.Contains(c)));
            return cubes.Last();
        }
        // Cubes come one by one: two are hit by a sword, one flies past into the wall.
        NextCube().SendMessage("OnTriggerEnter", Tagged("Sword"));
        NextCube().SendMessage("OnTriggerEnter", Tagged("DestroyWall"));
        NextCube().SendMessage("OnTriggerEnter", Tagged("Sword"));
        Assert.Equal(2, game.scoretextint);

        Assert.Equal(2, RunUntilPoints());
        Assert.True(Time.time >= 158);
    }

    [Fact]
    public void FishingPierGivesTenToFourteenPerFishPulledUpWhileHookedWhenTimeRunsOut()
    {
        var game = SceneBuilder.Build<FishingPier>(setup: f => f.lineTop = new GameObject("LineTop", typeof(LineRenderer)).transform);
        Start(Generic(game));
        Engine.RunFor(1.5f);

        // A lift with nothing on the hook catches nothing; each lift while a fish bites lands it.
        Gesture(game, new FishingHandLiftRightGesture());
        for (int i = 0; i < 2; i++)
        {
            Assert.True(Engine.RunUntil(() => game.fishHooked, 20));
            Gesture(game, i == 0 ? (GenericGesture)new FishingHandLiftLeftGesture() : new FishingHandLiftRightGesture());
            Assert.False(game.fishHooked);
        }

        Assert.InRange(RunUntilPoints(), 2 * 10, 2 * 14);
        Assert.True(Time.time >= 46);
    }

    [Fact]
    public void DiscGolfThrowsOnASwingAndAfterTheHoleHandsOverToTheNextCourseScene()
    {
        SceneManager.AddToBuild("DiscGolfCourse2");
        SceneBuilder.Build<DiscGolfCourseInfo>(setup: c => c.nextCourseScene = "DiscGolfCourse2");
        var game = SceneBuilder.Build<DiscGolfMinigame>(setup: d =>
        {
            var disc = SceneBuilder.Build<DiscGolfDisc>("Disc", setup: x => x.gameObject.AddComponent<Rigidbody>());
            d.disc = disc.gameObject;
            d.discRB = disc.GetComponent<Rigidbody>();
            d.tracks = new[] { SceneBuilder.Build<DiscGolfTrack>("Hole", d.transform) };
        });
        // In a session the standalone setup screen is closed.
        game.standaloneSetup.setupCanvas.enabled = false;
        Start(Generic(game));
        Engine.RunFor(3);

        // A swing throws at least at the minimum strength; a swing in flight does nothing.
        Gesture(game, new RightOutwardSwing());
        Engine.RunFor(0.3f);
        Assert.Equal(3 * 2.5f, game.discRB.velocity.magnitude, 3);
        Gesture(game, new LeftOutwardSwing());
        Engine.RunFor(0.3f);
        Assert.Equal(1, game.throwsDone);
        // The disc lands in the basket: the hole ends with its throws, then the course goes on in
        // the next scene, the points left to the course's own flow.
        game.disc.SendMessage("OnTriggerEnter", Tagged("Goal"));
        Engine.RunFor(1.5f);
        Assert.Equal("1", game.discGolfUI.throwsEnd.text);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "DiscGolfCourse2", 10));
        Assert.Null(points);
    }

    [Fact]
    public void DiscGolfInASessionWithoutCoursesHandsItsPointsBackAfterTheHole()
    {
        var game = SceneBuilder.Build<DiscGolfMinigame>(setup: d =>
        {
            var disc = SceneBuilder.Build<DiscGolfDisc>("Disc", setup: x => x.gameObject.AddComponent<Rigidbody>());
            (d.disc, d.discRB, d.points) = (disc.gameObject, disc.GetComponent<Rigidbody>(), 20);
        });
        // A session's scene holds no courses, and its standalone setup screen is closed.
        (game.tracks, game.standaloneSetup.setupCanvas.enabled) = (new DiscGolfTrack[0], false);
        Start(Generic(game));
        Engine.RunFor(3);

        Gesture(game, new RightOutwardSwing());
        Engine.RunFor(0.3f);
        game.disc.SendMessage("OnTriggerEnter", Tagged("Goal"));
        Assert.Equal(1, game.throwsDone);
        Assert.Equal(20, RunUntilPoints(10));
    }
}
