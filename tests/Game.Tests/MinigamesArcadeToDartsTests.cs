using Mibelia;
using UnityEngine;
using Xunit;

public class MinigamesArcadeToDartsTests : MinigameTest
{
    /// <summary>A new object with <typeparamref name="T"/>, under <paramref name="parent"/> when one is given.</summary>
    static T Child<T>(Component parent, string name = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        if (parent) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void ArcadeScoresSevenPerObstacleClearedAndEndsOnTheThirdHit()
    {
        var game = SceneBuilder.Build<ArcadeMinigame>(setup: g => { g.obstacle = Prefab<MoveLeft>("Obstacle").gameObject; g.gameTime = 60; });
        Start(SceneBuilder.Build<ArcadeManager>());

        // The first obstacle comes after the 1 s lead-in and passes the line 3 s later.
        Engine.RunFor(4.5f);
        Assert.Equal(7, game.points);
        Gesture(game, new JumpGesture());
        Gesture(game, new JumpGesture());
        Assert.Equal(5f, game.playerRB.velocity.y);

        var player = Tagged<Collider2D>("Player");
        for (int i = 0; i < 3; i++)
        {
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<MoveLeft>()));
            UnityEngine.Object.FindObjectOfType<MoveLeft>().SendMessage("OnTriggerEnter2D", player);
            Engine.Step();
        }
        Assert.Equal(7, RunUntilPoints());
        Assert.True(Time.time < 30);
    }

    [Fact]
    public void BaseballSwingsOnAThrowDrivesTheBallByTheBarAndReportsItsStarsWhenTimeRunsOut()
    {
        var game = SceneBuilder.Build<BaseballMinigame>(setup: g => SceneBuilder.Set(g, "gametime", 20));
        game.minigamecanvas = null; // The canvas is in the main scene, out of the minigame scene's reach.
        // The game has been running for a while before this round.
        Engine.RunFor(30);
        Start(SceneBuilder.Build<BaseballManager>());

        Engine.RunFor(1.5f);
        Gesture(game, new LowThrowRightGesture());
        Assert.True(game.animator.GetBool("Trigger"));
        // The swung bat meets the ball: its impulse is 20 times the bar's fill; on the ground it is put back.
        var check = game.collisioncheck;
        float fill = check.fillBar.fillAmount;
        check.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("Bat"));
        Assert.Equal(game.ball.transform.forward * 20 * fill, game.rb.velocity);
        // The bat still overlapping the ball is one hit: ten points, once.
        check.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("Bat"));
        check.SendMessage("OnCollisionEnter", new Collision(Tagged<BoxCollider>("Ground")));
        Engine.RunFor(2.1f);
        Assert.Equal(Vector3.zero, game.rb.velocity);
        Assert.True(game.cooldown);
        // A ball landing in the pool early in the round is put back too.
        var atStart = game.ball.transform.position;
        game.ball.transform.position = Vector3.zero;
        check.SendMessage("OnCollisionEnter", new Collision(Tagged<BoxCollider>("Pool")));
        Engine.RunFor(2.1f);
        Assert.Equal(atStart, game.ball.transform.position);

        Assert.Equal(10, RunUntilPoints());
        Assert.True(Time.time >= 30 + 21);
    }

    [Fact]
    public void BasketballScoresTenPerBallThroughTheHoopFromAboveAcrossItsThrowPoints()
    {
        BasketballBall ball = null;
        var game = SceneBuilder.Build<BasketballMinigame>(setup: g =>
        {
            g.ballsForEachThrowPoint = 1;
            ball = SceneBuilder.Build<BasketballBall>("Basketball", g.transform, b => { b.floor = 1 << 8; b.gameObject.AddComponent<Rigidbody>(); });
            g.basketball = ball.gameObject;
            // One icon per throw, its image on its first child.
            g.basketballIcons = SceneBuilder.Build<BasketballIcons>(parent: g.transform, setup: icons =>
            {
                for (int i = 0; i < 3; i++) Child<UnityEngine.UI.Image>(Child<Transform>(icons));
            });
        });
        var floor = Child<BoxCollider>(null, "Floor");
        floor.gameObject.layer = 8;
        Start(SceneBuilder.Build<BasketballManager>());

        void Throw(GenericGesture gesture, params Collider[] exits)
        {
            Gesture(game, gesture);
            Engine.RunFor(0.6f);
            foreach (var trigger in exits) ball.SendMessage("OnTriggerExit", trigger);
            ball.SendMessage("OnCollisionEnter", new Collision(floor));
            Engine.RunFor(3f);
        }
        Throw(new BasketballThrowGesture(), ball.topTrigger, ball.bottomTrigger);
        // At the hook point the two-hand throw is ignored; a hook that goes up through the hoop scores nothing.
        Gesture(game, new BasketballThrowGesture());
        Assert.True(ball.GetComponent<Rigidbody>().isKinematic);
        Throw(new BasketballRightHookGesture(), ball.bottomTrigger, ball.topTrigger);
        Throw(new BasketballThrowGesture(), ball.topTrigger, ball.bottomTrigger);
        Assert.Equal(20, RunUntilPoints());
    }

    [Fact]
    public void BeerPongEndsWhenEveryCupIsHitAndScoresByTheTimeItTook()
    {
        var game = SceneBuilder.Build<BeerPongMinigame>(setup: g =>
        {
            g.ballPrefab = Prefab<BeerPongThrowObject>("Ball", b => b.gameObject.AddComponent<Rigidbody>()).gameObject;
            // The robot's face is its renderer's second material.
            g.robot = SceneBuilder.Build<RobotController>("Robot", g.transform, r =>
                (r.faceRenderer = Child<MeshRenderer>(r)).materials = new[] { new Material((Shader)null), new Material((Shader)null) });
            g.targetParent = new GameObject("Cups");
            for (int i = 0; i < 2; i++)
                SceneBuilder.Build<BeerPongTarget>("Cup" + i, g.targetParent.transform, t =>
                {
                    t.tag = "Obstacle";
                    t.gameObject.AddComponent<Rigidbody>();
                    t.gameObject.AddComponent<MeshRenderer>();
                    t.gameObject.AddComponent<BoxCollider>();
                });
        });
        Start(SceneBuilder.Build<BeerPongManager>());

        // H switches aiming from the hands to a random direction at the cups.
        Input.PressKeys(KeyCode.H);
        Engine.RunFor(2f);
        float start = Time.time, end = 0;
        // A ball lands in a cup (its collider tagged Obstacle) or on the floor that counts misses (Gem).
        void Throw(Collider landing)
        {
            Gesture(game, new HighThrowRightGesture());
            game.thrownBalls[game.thrownBalls.Count - 1].SendMessage("OnTriggerEnter", landing);
            Engine.Step();
            end = Time.time;
            Engine.RunFor(4.5f);
        }
        Throw(game.targets[0].GetComponent<Collider>());
        Throw(Tagged<BoxCollider>("Gem"));
        Assert.Equal(1, game.RemainingTargets());
        Throw(game.targets[1].GetComponent<Collider>());
        Assert.Equal(3, game.thrownBalls.Count);
        Assert.Equal((int)(150 - (end - start) * 0.5f), RunUntilPoints());
    }

    [Fact]
    public void BoardGameMovesBySettledDiceAndScoresSeventyWhenThePlayerReachesTheLastSquareFirst()
    {
        var game = SceneBuilder.Build<BoardGame>(setup: g =>
        {
            g.squares = new Transform[14];
            for (int i = 0; i < 14; i++) (g.squares[i] = new GameObject("Square" + i).transform).position = new Vector3(i, 0, 0);
            g.text = Child<TMPro.TextMeshProUGUI>(g);
        });
        var zone = SceneBuilder.Build<DiceCheckZone>();
        Start(SceneBuilder.Build<BoardGameManager>());
        Engine.RunFor(2.5f);

        // The face of a die in the zone counts once the die is still: Side1 is 6, Side3 is 4, Side6 is 1.
        void Roll(int die, string face)
        {
            var side = new GameObject(face).AddComponent<BoxCollider>();
            zone.SendMessage("OnTriggerStay", side);
            game.Dice.rb[die].velocity = Vector3.zero;
            Engine.RunFor(0.1f);
            zone.SendMessage("OnTriggerStay", side);
        }
        void Turn(string face, string robotFace)
        {
            Gesture(game, new LowThrowRightGesture());
            Roll(0, face);
            Engine.RunFor(11.5f);
            Roll(1, robotFace);
            Engine.RunFor(3f);
        }
        Turn("Side1", "Side6");
        Assert.Equal(new Vector3(6, 0.7f, -1), game.player.transform.position);
        Assert.Equal(new Vector3(1, 0.7f, 1), game.rehabot.transform.position);
        Turn("Side1", "Side6");
        Gesture(game, new LowThrowLeftGesture());
        Roll(0, "Side3");
        Assert.Equal(70, RunUntilPoints());
        Assert.Equal(new Vector3(13, 0.7f, -1), game.player.transform.position);
    }

    [Fact]
    public void BootThrowScoresHalfTheDoubledDistanceOfEachOfItsThreeThrows()
    {
        var game = SceneBuilder.Build<BootThrowMinigame>(setup: g =>
        {
            g.zeroText = Child<TMPro.TextMeshProUGUI>(g);
            g.hundredText = Child<TMPro.TextMeshProUGUI>(g);
        });
        SceneBuilder.Set(game, "minigameCanvas", null); // In the main scene, out of the minigame scene's reach.
        Start(SceneBuilder.Build<BootThrowManager>());
        Engine.RunFor(2f);

        // The boot lands (as physics would take it) the given distance from the start and is measured 8 s after the throw.
        void Throw(float distance)
        {
            float fill = game.fillBar.fillAmount;
            Gesture(game, new LowThrowRightGesture());
            Assert.Equal(4.75f + 4.75f * fill, game.bootRB.velocity.z, 4);
            game.boot.transform.position = game.BootStartPosition.transform.position + new Vector3(0, 0, distance);
            // A throw while the boot is out is ignored.
            Gesture(game, new LowThrowLeftGesture());
            Engine.RunFor(9.5f);
        }
        Throw(7.3f);
        Assert.Equal(7, game.points);
        Throw(10.2f);
        Throw(0.4f);
        Assert.Equal(17, RunUntilPoints());
    }

    [Fact]
    public void BowlingScoresThreeFramesWithStrikeBonusesOfTheNextTwoThrows()
    {
        TMPro.TMP_Text[] Texts(Component under) => new TMPro.TMP_Text[] { Child<TMPro.TextMeshProUGUI>(under), Child<TMPro.TextMeshProUGUI>(under), Child<TMPro.TextMeshProUGUI>(under) };
        var board = SceneBuilder.Build<BowlingScoreboard>(setup: b =>
        {
            b.frames = new BowlingScoreboard.Frame[3];
            for (int i = 0; i < 3; i++) b.frames[i].scores = Texts(b);
            b.totalScores = Texts(b);
        });
        var pins = SceneBuilder.Build<BowlingPinManager>(setup: m => m.pinPrefab = Prefab<BowlingPin>("Pin", p => SceneBuilder.Set(p, "rb", p.gameObject.AddComponent<Rigidbody>())).gameObject);
        SceneBuilder.Build<BowlingHit>();
        SceneBuilder.Build<PointManager>(setup: m => m.pointNotificationPrefab = Prefab<PointNotification>("Points", n =>
        {
            SceneBuilder.Set(n, "notification", Child<TMPro.TextMeshProUGUI>(n));
            SceneBuilder.Set(n, "star", Child<UnityEngine.UI.Image>(n));
        }).gameObject);
        var game = SceneBuilder.Build<BowlingGame>(setup: g => g.throwForce = 10);
        game.minigameCanvas = null; // In the main scene, out of the minigame scene's reach.
        Start(SceneBuilder.Build<BowlingManager>());
        Engine.RunFor(1.5f);

        // The ball knocks over the given number of standing pins; they are counted once none is falling.
        void Bowl(int down)
        {
            Gesture(game, new LowThrowRightGesture());
            int i = 0;
            foreach (var pin in pins.GetComponentsInChildren<BowlingPin>())
                if (pin.IsUpright() && i++ < down) pin.transform.rotation = Quaternion.Euler(90, 0, 0);
            Engine.RunFor(6f);
        }
        // A strike's bonus is the next two throws: two strikes, then 3 and 4 in the last frame.
        Bowl(10);
        Assert.Equal("X", board.frames[0].scores[0].text);
        Bowl(10);
        Bowl(3);
        Assert.Equal("23", board.totalScores[0].text);
        Bowl(4);
        Assert.Equal(23 + 17 + 7, RunUntilPoints());
    }

    [Fact]
    public void BoxingScoresTwoPerPromptedPunchOrDodgeAndEndsWhenThreePromptsTimeOut()
    {
        // The track's player, paused while the minigame runs, and the UI's voice source.
        SceneBuilder.Build<PlayerController>(depth: 0, setup: p => p.enabled = false);
        var game = SceneBuilder.Build<BoxingMinigame>(setup: g =>
        {
            for (int i = 0; i < 3; i++) g.hearts.Add(Child<UnityEngine.UI.Image>(g));
        });
        Start(SceneBuilder.Build<BoxingManager>());

        // The first prompt is a right hook and waits; a left hook doesn't answer it.
        Gesture(game, new LeftHookGesture());
        Gesture(game, new RightHookGesture());
        // Each later prompt shows on the boxer: 0 right hook, 1 left hook, 2 dodge.
        for (int i = 0; i < 3; i++)
        {
            Assert.True(Engine.RunUntil(() => game.boxerAnimator.GetInteger("Index") >= 0));
            int prompt = game.boxerAnimator.GetInteger("Index");
            Gesture(game, prompt == 0 ? new RightHookGesture() : prompt == 1 ? new LeftHookGesture() : (GenericGesture)new SquatGesture());
        }
        // A punch after the last heart is lost, while the end screen shows, scores nothing.
        Assert.True(Engine.RunUntil(() => game.hearts.TrueForAll(h => !h.enabled)));
        Gesture(game, new RightHookGesture());
        Assert.Equal(8, RunUntilPoints());
        Assert.All(game.hearts, h => Assert.False(h.enabled));
    }

    [Fact]
    public void BoxingAfterItsRoundTimeWaitsForAKnockoutHook()
    {
        SceneBuilder.Build<PlayerController>(depth: 0, setup: p => p.enabled = false);
        var game = SceneBuilder.Build<BoxingMinigame>();
        game.knockoutInstructions.gameObject.SetActive(false);
        Start(SceneBuilder.Build<BoxingManager>());

        // Every prompt is answered until the 30 s round is over and the knockout is asked for.
        Gesture(game, new RightHookGesture());
        int answered = 1;
        while (!game.knockoutInstructions.gameObject.activeSelf)
        {
            Assert.True(Engine.RunUntil(() => game.boxerAnimator.GetInteger("Index") >= 0 || game.knockoutInstructions.gameObject.activeSelf));
            int prompt = game.boxerAnimator.GetInteger("Index");
            if (prompt < 0) break;
            Gesture(game, prompt == 0 ? new RightHookGesture() : prompt == 1 ? new LeftHookGesture() : (GenericGesture)new SquatGesture());
            answered++;
        }
        Assert.True(Time.time >= 30);
        // A dodge doesn't knock out; the boxer waits for a hook.
        Gesture(game, new SquatGesture());
        Assert.False(Engine.RunUntil(() => points.HasValue, 10));
        Gesture(game, new LeftHookGesture());
        Assert.Equal(2 * answered, RunUntilPoints());
    }

    [Fact]
    public void CatchingScoresTenPerFruitThePlayerCatchesUntilTimeRunsOut()
    {
        var fruit = Prefab<MoveFruit>("Fruit", f => { f.RB = f.gameObject.AddComponent<Rigidbody>(); f.AudioSource = f.gameObject.AddComponent<AudioSource>(); }).gameObject;
        var game = SceneBuilder.Build<CatchingGame>(setup: g => g.fruits = new[] { fruit, fruit, fruit });
        var player = game.player.gameObject.AddComponent<BoxCollider>();
        player.tag = "Player";
        Start(SceneBuilder.Build<CatchingGameManager>());

        // Fruit falls every 3 s after the 2 s lead-in; the player catches the first two.
        for (int i = 0; i < 2; i++)
        {
            Engine.RunFor(3f);
            UnityEngine.Object.FindObjectOfType<MoveFruit>().SendMessage("OnTriggerEnter", player);
        }
        Assert.Equal(20, RunUntilPoints());
        Assert.True(Time.time >= 32);
    }

    [Fact]
    public void DartsScoreByDistanceFromTheCentreForEachDartStuckByItsTipOverFiveDarts()
    {
        var game = SceneBuilder.Build<DartThrowMinigame>(setup: g =>
        {
            g.gameObject.AddComponent<DartThrowManager>();
            g.dartPrefab = Prefab<DartThrowDart>("Dart", d =>
            {
                d.gameObject.AddComponent<Rigidbody>();
                d.tipCollider = Child<CapsuleCollider>(d, "Tip");
                d.bounceCollider = Child<CapsuleCollider>(d, "Body");
            }).gameObject;
            g.dartIconsLayout = new GameObject("DartIcons");
            for (int i = 0; i < 5; i++) Child<UnityEngine.UI.Image>(Child<Transform>(g.dartIconsLayout.transform));
        });
        var board = Tagged<BoxCollider>("Obstacle");
        board.transform.position = new Vector3(0, 1, 5);
        Start(game.GetComponent<DartThrowManager>());
        Engine.RunFor(1f);

        // The dart flies (as physics would take it) to the board; only a contact of its tip sticks it and scores.
        void Throw(Collider wall, float offset)
        {
            Gesture(game, new HighThrowRightGesture());
            var dart = game.dartsParent.GetChild(game.dartsParent.childCount - 1).GetComponent<DartThrowDart>();
            dart.transform.position = board.transform.position + new Vector3(offset, 0, -0.1f);
            int before = game.points;
            dart.SendMessage("OnCollisionEnter", new Collision(wall, new ContactPoint(dart.transform.position, dart.bounceCollider)));
            Assert.Equal(before, game.points);
            dart.SendMessage("OnCollisionEnter", new Collision(wall, new ContactPoint(dart.transform.position, dart.tipCollider)));
            Engine.RunFor(1.5f);
        }
        Throw(board, 0.25f);
        Assert.Equal(8, game.points);
        Throw(board, 0.05f);
        Throw(Tagged<BoxCollider>("Warning"), 3f);
        Throw(board, 1.5f);
        Throw(board, 0.55f);
        Assert.Equal(8 + 10 + 0 + 1 + 5, RunUntilPoints());
    }
}
