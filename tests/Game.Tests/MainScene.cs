using System.Collections.Generic;
using System.Linq;
using Dreamteck.Splines;
using Mibelia;
using UnityEngine;

/// <summary>
/// The main (track) scene as it holds its objects: the UI with its screens, the camera, the pose
/// pipeline, the player on a generated track of walk segments, the minigame portal and the
/// scoring objects. Built after the start (Boot), as loading the level scene would.
/// </summary>
public class MainScene
{
    public UIController ui;
    public PlayerController player;
    public IdleScreenController idle;
    public TrackGenerator track;
    public MinigameLoader portal;
    public ScoreController score;

    public static MainScene Build()
    {
        var scene = new MainScene();
        SceneBuilder.Companions[typeof(UIGlowFlash)] = new[] { typeof(UnityEngine.UI.Image), typeof(Animator) };
        SceneBuilder.Companions[typeof(ParticleEmitter)] = new[] { typeof(ParticleSystem) };
        SceneBuilder.Parts[typeof(UIGameplay)] = new[] { typeof(UITimer) };
        SceneBuilder.Singles.UnionWith(new[] { typeof(PlayerController), typeof(UIController), typeof(IdleScreenController), typeof(ScoreController),
            typeof(TrackGenerator), typeof(MinigameLoader), typeof(CameraController), typeof(GenericAvatar) });
        SceneBuilder.Build<GenericPoseManager>(setup: p => p.decoder = SceneBuilder.Build<DebugPoseDecoder>());
        SceneBuilder.Build<GestureManager>(setup: g => g.poseManager = GenericPoseManager.instance);
        SceneBuilder.Build<PoseNetPoseDecoder>().enabled = false;
        SceneBuilder.Build<CameraController>(setup: c => { c.gameObject.AddComponent<Camera>(); c.tag = "MainCamera"; });
        SceneBuilder.Build<RobotController>(parent: new GameObject("Robot").transform, setup: r =>
        {
            r.faceRenderer = r.gameObject.AddComponent<MeshRenderer>();
            r.faceRenderer.materials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
            r.faceTextures = new Texture[5];
        });

        var root = new GameObject("UI");
        SceneBuilder.Build<UIMinigameCanvas>(parent: root.transform, setup: c =>
        {
            c.cornerExerciseInstruction = SceneBuilder.Build<UIExerciseInstruction>("CornerExercise", c.transform).gameObject;
            c.cornerExerciseInstructionPortrait = SceneBuilder.Build<UIExerciseInstruction>("CornerExercisePortrait", c.transform).gameObject;
        });
        ScoreCanvas(root.transform);
        scene.ui = SceneBuilder.Build<UIController>(parent: root.transform, depth: 3, setup: c =>
        {
            c.gameObject.AddComponent<Canvas>();
            c.gameObject.AddComponent<AudioSource>();
            c.uiMinigameCanvas = root.GetComponentInChildren<UIMinigameCanvas>(true).gameObject;
            SceneBuilder.Build<UINotifications>("Notifications", c.transform);
            // The gameplay screen (the other screens' fields refer to it), hidden until the game.
            c.uiGameplay = SceneBuilder.Build<UIGameplay>("Gameplay", c.transform, depth: 3).gameObject;
            c.uiGameplay.SetActive(false);
            SceneBuilder.Wire(c.gameObject.AddComponent<AchievementController>());
            // The countdown text sits two levels under the panel that the idle screen shows.
            var countdown = new GameObject("Countdown");
            countdown.SetActive(false);
            countdown.transform.SetParent(c.transform, false);
            var circle = new GameObject("Circle", typeof(UnityEngine.UI.Image));
            circle.transform.SetParent(new GameObject("Panel").transform, false);
            circle.transform.parent.SetParent(countdown.transform, false);
            SceneBuilder.Build<UICountdown>("Number", circle.transform, n => n.gameObject.AddComponent<TMPro.TextMeshProUGUI>());
            SceneBuilder.Build<UIQuestionFlexible>("QuestionFlexible", c.transform, AnswerButtons);
            SceneBuilder.Build<UITutorialDisplay>("Tutorial", c.transform);
            c.uiPainScale = PainScale(c.transform);
            // The minigame canvas is the one beside the UI, not one of its own.
            c.uiMinigameCanvas = root.GetComponentInChildren<UIMinigameCanvas>(true).gameObject;
            c.uiLogo = new GameObject("Logo", typeof(CanvasGroup));
            c.uiLogo.SetActive(false);
            c.uiInteraction = new GameObject("Interaction");
            c.uiInteraction.transform.SetParent(c.transform, false);
            SceneBuilder.Build<GenericCursor>("CursorLeft", c.uiInteraction.transform, g => g.rightHand = false);
            SceneBuilder.Build<GenericCursor>("CursorRight", c.uiInteraction.transform, g => g.rightHand = true);
        });

        RunFigures(scene.ui);

        var start = SplineOf(new GameObject("Run_Start"), 20);
        var segment = new GameObject("Walk segment");
        segment.SetActive(false);
        segment.AddComponent<TrackSegment>().exercise = Game.Walk;
        segment.GetComponent<TrackSegment>().parTime = 10;
        var spline = SplineOf(new GameObject("Walk"), 30);
        spline.transform.SetParent(segment.transform, false);
        var change = new GameObject("SplineChange") { tag = "SplineChange" };
        change.transform.SetParent(segment.transform, false);
        change.AddComponent<BoxCollider>().isTrigger = true;
        var splineChange = change.AddComponent<SplineChange>();
        splineChange.splineComputer = spline;
        splineChange.gamemode = Game.Walk;
        // On the way: a star to collect and two rocks to walk into.
        var star = new GameObject("Star", typeof(SphereCollider), typeof(Gem));
        star.GetComponent<Gem>().pickup = Gem.Pickup.Star;
        star.GetComponent<Gem>().destroyAfterAWhile = false;
        star.transform.SetParent(spline.transform, false);
        star.transform.localPosition = new Vector3(10, 0, 0);
        foreach (var x in new[] { 18f, 24f })
        {
            var rock = new GameObject("Rock obstacle");
            rock.transform.SetParent(spline.transform, false);
            rock.transform.localPosition = new Vector3(x, 0, 0);
            new GameObject("Rock", typeof(BoxCollider)) { tag = "Rock" }.transform.SetParent(rock.transform, false);
        }
        Resources.Register("Prefabs/Track/Walk segment", segment);

        // The end piece: a spline change with no target spline, which ends the run.
        var end = new GameObject("Track end");
        end.SetActive(false);
        var last = new GameObject("SplineChange", typeof(BoxCollider), typeof(SplineChange)) { tag = "SplineChange" };
        last.transform.SetParent(end.transform, false);
        last.GetComponent<BoxCollider>().isTrigger = true;
        Resources.Register("Prefabs/Track/Track end", end);

        scene.track = SceneBuilder.Build<TrackGenerator>(setup: t =>
        {
            t.startSpline = start;
            t.segmentPrefabs = new[] { segment.GetComponent<TrackSegment>() };
            t.endPrefab = end;
        }, depth: 0);
        SceneBuilder.Build<TrackDifficulty>();
        SceneBuilder.Build<RestNetwork>();
        scene.score = SceneBuilder.Build<ScoreController>();
        SceneBuilder.Build<GemController>();
        scene.player = SceneBuilder.Build<PlayerController>("Player", setup: p =>
        {
            p.tag = "Player";
            p.gameObject.AddComponent<CapsuleCollider>();
            p.GetComponent<SplineFollower>().computer = start;
            p.GetComponent<SplineFollower>().followSpeed = 0;
            p.game = Game.Walk;
            p.trackMeters = true;
            p.avatar = Avatar(p.transform);
            p.animator = p.avatar.GetComponent<Animator>();
            p.stepParticle = new GameObject("Step dust", typeof(ParticleSystem), typeof(ParticleEmitter)).GetComponent<ParticleSystem>();
            p.stepParticle.transform.SetParent(p.transform, false);
        });
        scene.portal = Portal();
        // The hearts animate.
        var cards = Object.FindObjectOfType<UIWarningCards>(true);
        foreach (var heart in cards.landscapeHeartImages.Concat(cards.heartImages)) heart.gameObject.AddComponent<UIAnimatorEffect>();
        Hearts(cards);
        scene.idle = SceneBuilder.Build<IdleScreenController>(setup: i => i.Glow = new GameObject("Glow", typeof(SpriteRenderer)));
        return scene;
    }

    /// <summary>Each set of hearts sits in a row under its container, which the difficulty shows or hides.</summary>
    static void Hearts(UIWarningCards cards)
    {
        foreach (var hearts in new[] { cards.landscapeHeartImages, cards.heartImages })
        {
            var row = new GameObject("Row").transform;
            row.SetParent(new GameObject("Hearts").transform, false);
            row.parent.SetParent(cards.transform, false);
            foreach (var heart in hearts) heart.transform.SetParent(row, false);
        }
    }

    readonly HashSet<Collider> touched = new HashSet<Collider>(), inside = new HashSet<Collider>();

    /// <summary>Runs frames, raising the events the physics engine would when the player reaches a
    /// collider (within a meter of it): OnTriggerEnter on both for a trigger (OnTriggerExit once
    /// the player is a meter past it), else OnCollisionEnter on both.</summary>
    public void Run(float seconds, System.Action eachHalfSecond = null, System.Func<bool> until = null)
    {
        var body = player.GetComponent<Collider>();
        for (float t = 0; t < seconds && until?.Invoke() != true; t += 0.5f)
        {
            eachHalfSecond?.Invoke();
            for (int i = 0; i < 25; i++)
            {
                Engine.Step();
                foreach (var other in Object.FindObjectsOfType<Collider>().Where(c => c != body && c.enabled))
                {
                    bool near = Vector3.Distance(other.transform.position, player.transform.position) < 1f;
                    if (!near && inside.Remove(other))
                    {
                        player.SendMessage("OnTriggerExit", other, SendMessageOptions.DontRequireReceiver);
                        other.SendMessage("OnTriggerExit", body, SendMessageOptions.DontRequireReceiver);
                    }
                    if (!near || !touched.Add(other)) continue;
                    if (other.isTrigger)
                    {
                        inside.Add(other);
                        player.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
                        other.SendMessage("OnTriggerEnter", body, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        player.SendMessage("OnCollisionEnter", new Collision(other), SendMessageOptions.DontRequireReceiver);
                        other.SendMessage("OnCollisionEnter", new Collision(body), SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
    }

    /// <summary>Steps left and right, twice a second, until <paramref name="until"/> holds (by
    /// default: the run is over).</summary>
    public void Walk(float seconds = 120f, System.Func<bool> until = null)
    {
        bool left = false;
        Run(seconds, () => player.OnGestureCompleted((left = !left) ? (GenericGesture)new StepLeftGesture() : new StepRightGesture()), until ?? (() => player.gameFinished));
    }

    public void Walk(System.Func<bool> until) => Walk(120f, until);

    /// <summary>Walks until the run is over, then lets a few seconds pass.</summary>
    public void WalkToTheEnd()
    {
        Walk();
        Engine.RunFor(5f);
    }

    /// <summary>The player's humanoid avatar: an animator over a skeleton with the bones' names.</summary>
    static GameObject Avatar(Transform player)
    {
        var avatar = new GameObject("Avatar", typeof(Animator));
        avatar.SetActive(false);
        avatar.transform.SetParent(player, false);
        foreach (HumanBodyBones bone in System.Enum.GetValues(typeof(HumanBodyBones)))
            if (bone != HumanBodyBones.LastBone) new GameObject(bone.ToString()).transform.SetParent(avatar.transform, false);
        avatar.AddComponent<GenericAvatar>();
        avatar.AddComponent<RunAnimation>();
        avatar.SetActive(true);
        return avatar;
    }

    /// <summary>The pain scale as its layout holds it, hidden until asked: the landscape row (a
    /// slider, then the levels 0 to 10, each a button that picks its level by mouse) and the
    /// portrait columns (even levels left, odd right), each under a heading.</summary>
    static UIPainScale PainScale(Transform ui)
    {
        var scale = SceneBuilder.Build<UIPainScale>("PainScale", ui, s =>
        {
            s.layoutLandscape = Layout("Landscape", s.transform, 12);
            s.layoutPortrait = Layout("Portrait", s.transform, 0);
            s.layoutPortraitLeft = Layout("PortraitLeft", s.layoutPortrait.transform, 7);
            s.layoutPortraitRight = Layout("PortraitRight", s.layoutPortrait.transform, 6);
        });
        for (int level = 0; level <= 10; level++)
        {
            int picked = level;
            scale.layoutLandscape.transform.GetChild(level + 1).gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() => scale.MouseSelectPain(picked));
        }
        scale.gameObject.SetActive(false);
        return scale;
    }

    static GameObject Layout(string name, Transform parent, int images)
    {
        var layout = new GameObject(name);
        layout.transform.SetParent(parent, false);
        for (int i = 0; i < images; i++) new GameObject(name + i, typeof(UnityEngine.UI.Image)).transform.SetParent(layout.transform, false);
        return layout;
    }

    /// <summary>Each yes/no button of a question, under the holder the layout moves, with its
    /// label; a click answers.</summary>
    static void AnswerButtons(UIQuestionFlexible question)
    {
        foreach (var layout in new[] { "landscape", "portrait" })
            foreach (var answer in new[] { "Yes", "No" })
            {
                var holder = new GameObject(layout + answer);
                holder.transform.SetParent(question.transform, false);
                var button = new GameObject(layout + answer + "Button", typeof(UnityEngine.UI.Button));
                button.transform.SetParent(holder.transform, false);
                new GameObject("Label", typeof(TMPro.TextMeshProUGUI)).transform.SetParent(button.transform, false);
                var click = button.GetComponent<UnityEngine.UI.Button>();
                click.onClick.AddListener(answer == "Yes" ? (UnityEngine.Events.UnityAction)question.AnswerYes : question.AnswerNo);
                SceneBuilder.Set(question, layout + answer + "Button", button);
                SceneBuilder.Set(question, layout + answer, click);
            }
    }

    /// <summary>A straight spline along +x (the way the track runs), of the given length in meters.</summary>
    static SplineComputer SplineOf(GameObject go, float length)
    {
        var spline = go.AddComponent<SplineComputer>();
        spline.SetPoints(new[] { new SplinePoint(Vector3.zero), new SplinePoint(new Vector3(length / 2, 0, 0)), new SplinePoint(new Vector3(length, 0, 0)) });
        return spline;
    }

    /// <summary>The minigame portal as the scene holds it: one object, off the track until its
    /// placer's positioner puts it on a walk segment, whose collider the player runs into
    /// (MinigameLoader); the track's main light, which the portal turns off during a minigame, and
    /// the game's event list, which gets the minigame's start, points and end.</summary>
    static MinigameLoader Portal()
    {
        new GameObject("Directional Light", typeof(Light), typeof(MainTrackLight));
        SceneBuilder.Build<GameEventManager>();
        return SceneBuilder.Build<MinigameLoader>("Minigame portal", setup: l =>
        {
            l.transform.position = new Vector3(0, 0, 50);
            l.gameObject.AddComponent<BoxCollider>();
            var placer = l.gameObject.AddComponent<MinigamePortalPlacer>();
            (placer.minigameLoader, placer.positioner) = (l, l.gameObject.AddComponent<SplinePositioner>());
        });
    }

    /// <summary>The score canvas beside the UI's canvas: its top list, ten tabs (rank, name,
    /// score) in a layout, hidden until the score screen shows it.</summary>
    static void ScoreCanvas(Transform root) => SceneBuilder.Build<UIScoreCanvas>("ScoreCanvas", root, c =>
    {
        c.scoreCanvas = c.gameObject.AddComponent<Canvas>();
        c.scoreCanvas.enabled = false;
        c.scoreList = SceneBuilder.Build<UIScoreListGeneric>("ScoreList", c.transform, l =>
        {
            l.listLayout = new GameObject("Layout").transform;
            l.listLayout.SetParent(l.transform, false);
            for (int i = 0; i < 10; i++) SceneBuilder.Build<UIScoreTab>("Tab" + i, l.listLayout);
            (l.listColors, l.currentScoreColor, l.userOtherScoreColor) = (new[] { Color.white, Color.gray }, Color.yellow, Color.cyan);
        });
        c.scoreListTransform = c.scoreList.transform;
    });

    /// <summary>The score screen's panel of the run's figures (score, time, meters).</summary>
    static void RunFigures(UIController ui)
    {
        var screen = ui.uiScoreScreen.GetComponent<UIScoreScreen>();
        screen.otherInformationMeters = SceneBuilder.Build<UIScoreOtherInfo>("OtherInformationMeters", screen.transform).gameObject;
        screen.otherInformationMeters.SetActive(false);
    }

    /// <summary>A user comes into view, calibrates and picks a difficulty by hand (yes: the second).</summary>
    public UIQuestionFlexible ComeAndCalibrate(bool answerYes = true)
    {
        // Seen for a few seconds, then calibrated (what CalibrationGesture does on its pose).
        Engine.RunFor(6f);
        GenericPoseManager.instance.UserCalibrated = true;
        Engine.RunFor(10f);
        var question = ui.transform.Find("QuestionFlexible").GetComponent<UIQuestionFlexible>();
        Xunit.Assert.True(question.gameObject.activeSelf);
        (answerYes ? question.landscapeYes : question.landscapeNo).onClick.Invoke();
        return question;
    }
}
