using System;
using Mibelia;
using UnityEngine;
using Xunit;

public class MinigamesIceTruckToQuizTests : MinigameTest
{
    /// <summary>A user in front of the camera: the pose manager reads the debug decoder in keyboard
    /// mode, so its pose stays the one object the test moves; the UI's overlays are closed.</summary>
    static GenericJointData[] UserInView()
    {
        var pose = UserPose();
        GenericPoseManager.instance.UserCalibrated = false;
        var overlays = SceneBuilder.Build<UIOverlays>(parent: UIController.instance.transform, depth: 0, setup: o =>
        {
            o.enabled = false;
            o.overlayShadow = SceneBuilder.Build<UnityEngine.UI.Image>(parent: o.transform);
        });
        overlays.EnableOverlayShodow(false);
        UIController.instance.uiOverlays = overlays;
        return pose.joints;
    }

    [Fact]
    public void IceTruckAddsStartGemAndTrailerStarsAndTakesThreeForARock()
    {
        var truck = SceneBuilder.Build<IceTruck>();
        truck.trailerRb.gameObject.AddComponent<ConfigurableJoint>();
        Start(SceneBuilder.Build<IceTruckManager>());

        // Raising an arm starts the engine with 15 stars; a second raise gives nothing.
        Gesture(truck, new ArmRaiseLeftGesture());
        Gesture(truck, new ArmRaiseRightGesture());
        truck.SendMessage("OnTriggerEnter", Tagged<SphereCollider>("Gem", new GameObject("Gem").transform));
        var rock = Tagged<BoxCollider>("Rock", new GameObject("RocksLeft").transform);
        truck.SendMessage("OnCollisionEnter", new Collision(rock, new ContactPoint(Vector3.zero, rock)));
        Assert.Equal("17", truck.starsText.text);
        truck.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("Warning"));

        // Reaching the end with the trailer still coupled adds 20.
        Assert.Equal(15 + 5 - 3 + 20, RunUntilPoints());
    }

    [Fact]
    public void LeverGivesTwoPointsARepetitionLessTwoASecondOffThePath()
    {
        var joints = UserInView();
        var game = SceneBuilder.Build<LeverMinigame>(setup: g =>
        {
            g.offtrackParticle = SceneBuilder.Build<Mibelia.ParticleEmitter>(setup: e => e.gameObject.AddComponent<ParticleSystem>());
            g.lineRenderer = g.gameObject.AddComponent<LineRenderer>();
            g.lineRenderer.positionCount = 3;
            g.lineRenderer.SetPositions(new[] { Vector3.zero, Vector3.up, Vector3.up * 2 });
        });
        Start(SceneBuilder.Build<LeverManager>());

        // The right wrist (joint 10) steers the copter along the path, relative to the elbow (joint 8),
        // but for 0.6 s it swings far off.
        float offFrom = 0;
        Assert.True(Engine.RunUntil(() =>
        {
            if (offFrom == 0 && !game.gameStarting) offFrom = Time.time + 5;
            float y = game.lineBase.transform.position.y, off = Time.time > offFrom && Time.time < offFrom + 0.6f ? 1 : 0;
            joints[10].position.x = joints[8].position.x + off + Mathf.Lerp(game.previousAddedPoint2.x, game.previousAddedPoint1.x, (float)Math.Truncate(y) - y);
            return points.HasValue;
        }, 60));
        // The damage bar drains over offtrackFailTime seconds off the path.
        float outside = (1 - game.damageFill.fillAmount) * game.offtrackFailTime;
        Assert.InRange(outside, 0.6f, 1.5f);
        Assert.Equal(game.repetitions * 2 - (int)(outside * 2), points);
    }

    [Fact]
    public void MathRunnerRunsTheEquationOnTheSideLeantToAndScoresTenPerLnOfTheNumber()
    {
        var joints = UserInView();
        var game = SceneBuilder.Build<MathRunnerMinigame>();
        game.gate1.transform.localPosition = new Vector3(0, 0, 12.5f);
        game.gate2.transform.localPosition = new Vector3(0, 0, 25f);
        Start(SceneBuilder.Build<MathRunnerManager>());

        // Leaning right (the spine base left of the shoulders) takes the right equation, leaning left the left one.
        foreach (var (gate, lean) in new[] { (game.gate1, -0.3f), (game.gate2, 0.3f) })
        {
            joints[0].position.x = lean;
            Engine.RunUntil(() => gate.transform.position.z < 1);
            int before = game.playerPoints;
            var equation = lean < 0 ? gate.rightEquation : gate.leftEquation;
            Engine.RunUntil(() => gate.transform.position.z > 20);
            Assert.Equal(Mathf.Max(Mathf.RoundToInt(equation.Run(before)), 1), game.playerPoints);
        }

        int result = RunUntilPoints();
        Assert.Equal(Mathf.Max(Mathf.RoundToInt(Mathf.Log(game.playerPoints)) * 10, 1), result);
        Assert.True(Time.time - game.gameStartTime >= game.gameDuration);
    }

    [Fact]
    public void MathRunnerInHardModeAfterANormalGameHasEveryOperationAndItsTimeStartsWhenTheTutorialCloses()
    {
        UserInView();
        var normal = SceneBuilder.Build<MathRunnerMinigame>();
        Engine.Step();
        Assert.Equal(5, MathRunnerMinigame.maxOperationIndex);
        UnityEngine.Object.Destroy(normal.gameObject);
        MibevikData.Instance.elderHardMode = true;
        var game = SceneBuilder.Build<MathRunnerMinigame>();
        loader.showTutorial = true;
        Start(SceneBuilder.Build<MathRunnerManager>());
        MibevikData.Instance.elderHardMode = false;
        Assert.Equal(0, MathRunnerMinigame.maxOperationIndex);

        // The tutorial stays open longer than the game lasts; the game then runs its full time.
        Engine.RunFor(game.gameDuration + 5);
        canvas.StartGameInTutorial();
        float closed = Time.time;
        RunUntilPoints();
        Assert.True(Time.time - closed >= game.gameDuration);
    }

    [Fact]
    public void RugBeatingEndsAtTenHitsOfFivePoints()
    {
        var game = SceneBuilder.Build<MatonTamppausMinigame>();
        var beater = SceneBuilder.Build<MattoHit>();
        Start(SceneBuilder.Build<MatonTamppausManager>());
        Engine.RunFor(1.5f);

        // Each overhead throw swings the beater; the swing enters the rug's Score trigger.
        for (int i = 0; i < 10; i++)
        {
            Gesture(game, i % 2 == 0 ? (GenericGesture)new HighThrowRightGesture() : new HighThrowLeftGesture());
            Assert.True(game.animator.GetBool("Trigger"));
            game.animator.ResetTrigger("Trigger");
            beater.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("Score"));
        }
        Engine.Step();
        Gesture(game, new HighThrowRightGesture());
        Assert.False(game.animator.GetBool("Trigger"));
        Assert.Equal(50, RunUntilPoints());
    }

    [Fact]
    public void MinigolfGivesThirtyForEachCourseHoledAndEndsAtTheEnd()
    {
        T Ball<T>() where T : Component => SceneBuilder.Build<T>(setup: c => c.gameObject.AddComponent<Rigidbody>());
        SceneBuilder.ArrayLength = 12;
        var game = SceneBuilder.Build<MinigolfMinigame>(setup: g =>
        {
            SceneBuilder.Set(g, "gametime", 90f);
            g.collisioncheck = Ball<MinigolfCollisionCheck>();
            g.collisioncheck2 = Ball<MinigolfCollisionCheck2>();
            (g.ball, g.ball2) = (g.collisioncheck.gameObject, g.collisioncheck2.gameObject);
        });
        SceneBuilder.ArrayLength = 3;
        Start(SceneBuilder.Build<MinigolfManager>());
        Engine.RunFor(1.1f);

        // A low throw shoots the ball; a second one within the 5 s cool-down does not.
        Gesture(game, new LowThrowLeftGesture());
        Gesture(game, new LowThrowRightGesture());
        Assert.Equal(4, game.shotsleft);
        Assert.Equal(game.shotspeed, game.ball.GetComponent<Rigidbody>().velocity.magnitude, 3);
        // The hole pays once however long the ball stays in it.
        var hole = Tagged<BoxCollider>("Hole");
        game.ball.SendMessage("OnTriggerStay", hole);
        game.ball.SendMessage("OnTriggerStay", hole);
        game.ball.SendMessage("OnTriggerStay", Tagged<BoxCollider>("LoadSecondLevel"));
        Assert.True(game.secondcam.enabled);

        // On the second course the space key shoots too.
        Engine.RunFor(5);
        Input.PressKeys(KeyCode.Space);
        Engine.Step();
        Assert.NotEqual(Vector3.zero, game.ball2.GetComponent<Rigidbody>().velocity);
        game.ball2.SendMessage("OnTriggerStay", hole);
        game.ball2.SendMessage("OnTriggerStay", Tagged<BoxCollider>("EndGame"));
        Assert.Equal(60, RunUntilPoints());
    }

    [Fact]
    public void MolkkyScoresThreeForEachPinLyingFlatAfterEachOfThreeThrows()
    {
        UserInView();
        var game = SceneBuilder.Build<MolkkyMinigame>(setup: g =>
        {
            g.logPrefab = SceneBuilder.Build<Rigidbody>("Log").gameObject;
            g.targetsParent = new GameObject("Targets");
            for (int i = 0; i < 4; i++) SceneBuilder.Build<MolkkyTarget>(parent: g.targetsParent.transform, setup: t => t.rigid = t.gameObject.AddComponent<Rigidbody>());
            g.throwIconsLayout = new GameObject("ThrowIcons");
            for (int i = 0; i < 4; i++) SceneBuilder.Build<UnityEngine.UI.Image>(parent: new GameObject("Icon" + i).transform).transform.parent.SetParent(g.throwIconsLayout.transform);
        });
        Start(SceneBuilder.Build<MolkkyManager>());
        Engine.RunFor(1.1f);

        // Each throw flies with the power bar's force; the pins the log knocks flat score, one
        // leaning on another does not. A throw while the last one is resolved is not taken.
        var knocked = new[] { new[] { 90f, 90f, 45f }, new float[0], new[] { 0f, -90f } };
        foreach (var angles in knocked)
        {
            Gesture(game, new LowThrowRightGesture());
            var log = game.latestThrowLog;
            Assert.InRange(log.GetComponent<Rigidbody>().velocity.magnitude, 3.2f, 4.71f);
            Gesture(game, new LowThrowLeftGesture());
            Assert.Same(log, game.latestThrowLog);
            for (int i = 0; i < angles.Length; i++) game.targets[i].transform.rotation = Quaternion.Euler(0, 0, angles[i]);
            Assert.True(Engine.RunUntil(() => !log, 5));
        }
        Assert.Equal((2 + 0 + 1) * 3, RunUntilPoints());
    }

    [Fact]
    public void MushroomsCountTheGoodOnesPickedAndTenForLastingTheTime()
    {
        var joints = UserInView();
        var game = SceneBuilder.Build<MushroomPicker>(parent: new GameObject("MushroomGame").transform);
        Start(game.gameObject.AddComponent<MushroomManager>());

        // A wrist stretched sideways picks the grown mushroom on that side: every good one, and one bad one.
        int picked = 0;
        bool badPicked = false;
        bool Pick(bool grown, GameObject mushroom, bool good)
        {
            if (grown || !mushroom || game.tutorialShowing || !good && badPicked) return false;
            if (good) picked++; else badPicked = true;
            return true;
        }
        Assert.True(Engine.RunUntil(() =>
        {
            joints[9].position.x = Pick(game.leftGrowing, game.currentLeftMushroom, game.leftGood) ? -1 : -0.5f;
            joints[10].position.x = Pick(game.rightGrowing, game.currentRightMushroom, game.rightGood) ? 1 : 0.5f;
            return points.HasValue;
        }, 60));
        Assert.Equal(picked + 10, points);
        Assert.Equal(badPicked ? 2 : 3, game.hearts);
        Assert.True(picked > 0);
    }

    [Fact]
    public void MusicMomentWaitsForAUserPlaysUntilF4AndGivesTwentyFive()
    {
        var game = SceneBuilder.Build<MusicMoment>();
        Start(SceneBuilder.Build<MusicMomentManager>());

        // Nothing plays until a user is seen for 3 s; the music then plays until F4 stops it.
        Engine.RunFor(5);
        Assert.False(game.musicSource.isPlaying);
        UserInView();
        Engine.RunFor(4);
        Assert.True(game.musicSource.isPlaying);
        Input.PressKeys(KeyCode.F4);
        float stopped = Time.time;
        Assert.Equal(25, RunUntilPoints());
        Assert.InRange(Time.time - stopped, 2, 3);
    }

    [Fact]
    public void PongSquatMovesThePaddleAndScoresFifteenAPointLessThreeALossAfterAMinute()
    {
        var joints = UserInView();
        GenericPoseManager.instance.Recalibrate();
        var game = SceneBuilder.Build<PongMinigame>();
        (game.playerPaddle.localPosition, game.enemyPaddle.localPosition) = (Vector3.back * 4, Vector3.forward * 4);
        game.playerPaddle.tag = game.enemyPaddle.tag = "Player";
        Start(SceneBuilder.Build<PongManager>());

        // The engine's part: while in play, the ball bounces off the walls (x = ±4.5) and off a
        // paddle it meets (z = ±4), else it leaves the field (z = ±5). The player squats to put
        // the paddle's edge under the ball, but lets the first ball pass.
        var ball = game.pongBall;
        Collider wall = Tagged<BoxCollider>("Obstacle"), goal = Tagged<BoxCollider>("Rock");
        Collider enemy = game.enemyPaddle.gameObject.AddComponent<BoxCollider>(), player = game.playerPaddle.gameObject.AddComponent<BoxCollider>();
        int mine = 0, theirs = 0;
        Assert.True(Engine.RunUntil(() =>
        {
            var (b, dir) = (ball.transform.localPosition, ball.moveDirerction);
            float aim = theirs == 0 ? -3 : Mathf.Clamp(b.x + 1, -3, 3);
            joints[3].position.y = joints[4].position.y = 0.95f - 0.35f * (aim + 3) / 6;
            Collider hit = !ball.gameObject.activeSelf ? null : Mathf.Abs(b.x) > 4.5f && b.x * dir.x > 0 ? wall
                : b.z > 4 && dir.z > 0 ? (Mathf.Abs(game.enemyPaddle.position.x - b.x) < 1 ? enemy : b.z > 5 ? goal : null)
                : b.z < -4 && dir.z < 0 ? (Mathf.Abs(game.playerPaddle.position.x - b.x) < 1.5f ? player : b.z < -5 ? goal : null)
                : null;
            if (hit == goal) { if (b.z > 0) mine++; else theirs++; }
            if (hit) ball.SendMessage("OnCollisionEnter", new Collision(hit, new ContactPoint(b, hit)));
            return points.HasValue;
        }, 120));
        Assert.True(theirs > 0 && mine > 0);
        Assert.Equal((mine, theirs), (game.points, game.enemyPoints));
        Assert.Equal(Mathf.Max(15 + 15 * mine - 3 * theirs, 0), points);
    }

    [Fact]
    public void QuizGivesFiveForEachAnswerPickedRightByRaisingTheHandOnItsSide()
    {
        var joints = UserInView();
        GenericPoseManager.instance.Recalibrate();
        var game = SceneBuilder.Build<QuizMinigame>();
        var prompt = game.handRaiseQuestion;
        prompt.portraitYes.onClick.AddListener(prompt.AnswerYes);
        prompt.portraitNo.onClick.AddListener(prompt.AnswerNo);
        Start(SceneBuilder.Build<QuizManager>());

        // The right hand held up picks the answer on the right, the left hand the one on the left:
        // the first question is answered right, the second wrong.
        Assert.Equal(2, game.questions.Length);
        for (int i = 0; i < 2; i++)
        {
            var question = game.questions[i];
            Assert.Equal(question.question, game.landscapeQuestion.text);
            bool right = game.landscapeAnswerB.text == question.correctAnswer == (i == 0);
            joints[right ? 10 : 9].position.y = 1.2f;
            Assert.True(Engine.RunUntil(() => game.questionCorrect.enabled, 3));
            Assert.Equal(i == 0 ? "Oikein" : "Väärin", game.questionCorrect.text);
            joints[right ? 10 : 9].position.y = 0;
            Engine.RunUntil(() => game.landscapeQuestion.text != question.question, 6);
        }
        Assert.Equal(5, RunUntilPoints());
    }
}
