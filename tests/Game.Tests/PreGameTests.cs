using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dreamteck.Splines;
using Mibelia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Before and around the run, on the main scene as FlowTests builds it: the idle screen, the
/// pre-game steps, the program pick, Escape on the track and the track's generator. The camera
/// sees a user come and go as each test says.
/// </summary>
public class PreGameTests : GameTest
{
    readonly MainScene scene;
    readonly User user;
    HttpListener backend;

    /// <summary>The camera's part: one user in view or none, standing at rest, whose joints a test moves.</summary>
    class User : PoseDecoder
    {
        public bool present;
        public readonly GenericPoseData pose = new GenericPoseData();
        public override int GetUserCount() => present ? 1 : 0;
        public override Dictionary<int, GenericPoseData> GetAllGenericPoses() => present ? new Dictionary<int, GenericPoseData> { { 1, pose } } : new Dictionary<int, GenericPoseData>();
        public override GenericPoseData GetGenericPoseData(int userIndex) => pose;
    }

    public PreGameTests()
    {
        Boot();
        scene = MainScene.Build();
        user = new GameObject("PoseSource").AddComponent<User>();
        user.pose.Finish();
        GenericPoseManager.instance.decoder = user;
        // The question pops up when asked.
        Question.gameObject.SetActive(false);
    }

    public override void Dispose()
    {
        // The game's shared data goes back to how the start leaves it.
        MibevikData.Instance.askPainBefore = false;
        MibevikData.Instance.painBefore = -1;
        MibevikData.Instance.exerciseResults = null;
        MibevikData.Instance.program = Program.Casual;
        MibevikData.Instance.currentDifficultyLevel = 0;
        MibevikData.Instance.latestUITutorialTime = 0;
        Screen.SetResolution(1920, 1080, true);
        Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        backend?.Close();
        base.Dispose();
    }

    UIQuestionFlexible Question => scene.ui.transform.Find("QuestionFlexible").GetComponent<UIQuestionFlexible>();
    GameObject PainScale => scene.ui.uiPainScale.gameObject;
    GameObject Hearts => scene.ui.uiGameplay.GetComponent<UIGameplay>().warningCards.landscapeHeartImages[0].transform.parent.parent.gameObject;
    TrackSegment[] Segments => scene.track.GetComponentsInChildren<TrackSegment>();

    static void Until(Func<bool> condition) => Assert.True(Engine.RunUntil(condition, 60));

    /// <summary>The user comes into view and calibrates (what CalibrationGesture does on a wave).</summary>
    void Come()
    {
        user.present = true;
        Engine.RunFor(4f);
        GenericPoseManager.instance.UserCalibrated = true;
    }

    /// <summary>Once the question is asked, answers it by the button a raised hand clicks.</summary>
    void Answer(bool yes)
    {
        Until(() => Question.gameObject.activeSelf);
        (yes ? Question.landscapeYes : Question.landscapeNo).onClick.Invoke();
    }

    /// <summary>The user comes, picks a level (yes: the second) and is on the track once the countdown is over.</summary>
    void StartRun(bool yes = true)
    {
        Come();
        Answer(yes);
        Until(() => scene.idle.allowOverlays);
        Engine.RunFor(10f);
    }

    /// <summary>The portal's minigames, for the harder level's thinking (Quiz), the easier's
    /// (Memory), both (Walk), and one that needs squats, which neither level allows.</summary>
    void Minigames()
    {
        scene.portal.minigames = new[] { ("Quiz", 0.5f, 1f, false), ("Memory", 0.1f, 0.4f, false), ("Walk", 0f, 1f, false), ("Squats", 0f, 1f, true) }.Select(m =>
        {
            var minigame = ScriptableObject.CreateInstance<SelectableMinigameScriptableObject>();
            (minigame.minigameName, minigame.sceneName, minigame.cognitiveDifficulty, minigame.cognitiveDifficultyMax, minigame.canSquat) = (m.Item1, m.Item1, m.Item2, m.Item3, m.Item4);
            return minigame;
        }).ToList();
    }

    string[] Filtered => scene.portal.filteredMinigames.Select(m => m.minigameName).OrderBy(n => n).ToArray();

    /// <summary>The first visit: pain 3 by mouse, the first level (with hearts, which asks sitting or standing), sitting.</summary>
    void FirstVisit()
    {
        MibevikData.Instance.askPainBefore = true;
        MibevikData.Instance.DifficultyLevels[0].askSittingOrStanding = true;
        Minigames();
        Come();
        Until(() => PainScale.activeSelf);
        scene.ui.uiPainScale.layoutLandscape.transform.GetChild(1 + 3).GetComponent<Button>().onClick.Invoke();
        Answer(yes: false); // the first level
        Answer(yes: true); // sitting
        Until(() => scene.idle.allowOverlays);
    }

    [Fact]
    public void OnAPortraitScreenTheLeftHandHeldAtALevelForTwoSecondsRatesThePain()
    {
        Screen.SetResolution(1080, 1920, true);
        MibevikData.Instance.askPainBefore = true;
        Come();
        Until(() => PainScale.activeSelf);
        void Hand(float x, float y) => user.pose.joints[(int)Joints.LeftHand].position = new GenericPoseDataPosition(x, y);
        // Halfway up near the middle points at the odd column's 5; the hand moves on before two
        // seconds to the top of the even column on the left, the scale's 10, and stays.
        Hand(0, 1.5f);
        Engine.RunFor(1.5f);
        Hand(-0.5f, 1.9f);
        Engine.RunFor(1.9f);
        Assert.Equal(-1, scene.ui.uiPainScale.selectedPainLevel);
        Engine.RunFor(0.5f);
        Assert.Equal(10, MibevikData.Instance.painBefore);
    }

    [Fact]
    public void TheIdleScreenQuitsTheGameOnceNobodyHasBeenInViewForTheConfiguredMinutes()
    {
        var settings = JSONHandler.instance.currentConfig.AdditionalSettings;
        (settings.closeGameWhenIdle, settings.closeGameWhenIdleAfter) = (true, 0.1f);
        // A user in view holds the idle cycle and its clock (else it would quit at about 8 s);
        // leaving starts them again.
        Engine.RunFor(1f);
        user.present = true;
        Engine.RunFor(11f);
        Assert.False(Engine.QuitRequested);
        user.present = false;
        Engine.RunFor(5f);
        Assert.False(Engine.QuitRequested);
        Until(() => Engine.QuitRequested);
        Assert.InRange(Time.time, 18.5f, 22f);
    }

    [Fact]
    public void TheUserLeavingDuringThePreGameStepsBringsBackTheIdleScreen()
    {
        MibevikData.Instance.DifficultyLevels[0].askSittingOrStanding = true;
        Come();
        Answer(yes: false);
        Until(() => Question.gameObject.activeSelf);
        // Sitting or standing? The user goes; the question waits five seconds for them.
        user.present = false;
        Engine.RunFor(4f);
        Assert.True(Question.gameObject.activeSelf);
        Engine.RunFor(2f);
        Assert.False(Question.gameObject.activeSelf);
        Assert.True(scene.ui.uiIdleScreen.activeSelf);
        Assert.False(scene.ui.uiGameplay.activeSelf);
        Assert.False(GenericPoseManager.instance.UserCalibrated);
        Assert.False(scene.idle.disableUpdate);
        Assert.False(scene.idle.allowOverlays);
    }

    [Fact]
    public void BeforeTheGameTheUserRatesThePainPicksTheLevelAndSitsThenTheTrackIsBuiltAndTheSessionStarts()
    {
        StartBackend();
        Engine.Step();
        var firstSegment = Segments[0];
        FirstVisit();
        Assert.Equal(3, MibevikData.Instance.painBefore);
        Assert.Contains(MibevikData.Instance.exerciseResults, r => r.exercise == "PainBefore" && r.result == 3);
        Assert.Equal(0, MibevikData.Instance.currentDifficultyLevel);
        Assert.True(scene.player.failsEndGame);
        Assert.True(Hearts.activeSelf);
        Assert.False(scene.player.canStand);
        Assert.Equal(new[] { "Quiz", "Walk" }, Filtered);
        // The track is built anew from the start spline.
        Assert.False(firstSegment);
        Assert.Equal(2, Segments.Length);
        Assert.Equal(scene.track.startSpline.EvaluatePosition(1), Segments[0].GetComponentInChildren<SplineComputer>().EvaluatePosition(0));
        Assert.True(scene.ui.transform.Find("Countdown").gameObject.activeSelf);
        Services.Await(() => RestNetwork.instance.sessionId == "session-1");
    }

    [Fact]
    public void ComingBackAfterAGameAsksNoPainAgainAndTheOtherLevelHidesTheHeartsAndLetsTheUserStand()
    {
        FirstVisit();
        // The user leaves during the game; after a while the run is given up.
        user.present = false;
        Until(() => scene.ui.uiIdleScreen.activeSelf && !scene.idle.allowOverlays);
        Come();
        Until(() => Question.gameObject.activeSelf);
        Assert.False(PainScale.activeSelf);
        // The second level asks nothing more.
        Question.landscapeYes.onClick.Invoke();
        Until(() => scene.idle.allowOverlays);
        Assert.Equal(1, MibevikData.Instance.currentDifficultyLevel);
        Assert.False(scene.player.failsEndGame);
        Assert.False(Hearts.activeSelf);
        Assert.True(scene.player.canStand);
        Assert.Equal(new[] { "Memory", "Walk" }, Filtered);
    }

    /// <summary>The REST backend's part on this machine (GAME_HOSTS sends the game's requests for
    /// its host here): a session start is answered with the new session; the rest is not found.</summary>
    void StartBackend()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        backend = new HttpListener();
        backend.Prefixes.Add(address);
        backend.Start();
        Environment.SetEnvironmentVariable("GAME_HOSTS", "api.backend.example=" + address);
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var call = backend.GetContext();
                    bool start = call.Request.HttpMethod == "POST" && call.Request.Url.AbsolutePath == "/sessions";
                    call.Response.StatusCode = start ? 200 : 404;
                    var body = System.Text.Encoding.UTF8.GetBytes(start ? "{\"id\": \"session-1\"}" : "");
                    call.Response.OutputStream.Write(body, 0, body.Length);
                    call.Response.Close();
                }
            }
            catch (Exception) { /* closed */ }
        }) { IsBackground = true }.Start();
    }

    [Fact]
    public void AProgramPickedOnTheSelectionScreenOrTheSwipeMenuGoesToTheGameDataAndThePlayer()
    {
        // The screen's pages: floor squats, chair squats, casual; each holds its programs' buttons.
        var selection = scene.ui.uiProgramSelection.GetComponent<UIProgramSelection>();
        var pages = new[] { new[] { Program.Sit, Program.Stand, Program.Walk }, new[] { Program.Easy, Program.Normal, Program.Advanced }, new[] { Program.Casual } };
        for (int page = 0; page < pages.Length; page++)
            foreach (var program in pages[page])
            {
                var button = new GameObject(program.ToString(), typeof(Button));
                button.transform.SetParent(selection.categories[page].transform, false);
                button.GetComponent<Button>().onClick.AddListener(() => selection.SelectProgram((int)program));
            }
        Engine.Step();
        scene.ui.uiProgramSelection.SetActive(true);
        selection.ScrollIndex(1);
        Assert.True(selection.categories[1].activeSelf);
        selection.categories[1].transform.Find("Normal").GetComponent<Button>().onClick.Invoke();
        Assert.True(UIProgramSelection.selected);
        Assert.Equal(Program.Normal, MibevikData.Instance.program);
        Assert.Equal(Program.Normal, scene.player.program);

        // The swipe menu: the right arrow brings the next card to the middle, the up arrow picks it.
        SceneBuilder.Build<UIMenuConceptTorvivel>(setup: m => m.swipeView = SceneBuilder.Build<UISwipeView>(parent: m.transform, setup: v =>
            v.items = new[] { Program.Sit, Program.Stand }.Select(p => SceneBuilder.Build<UIProgramInfo>(p.ToString(), setup: i => i.number = (int)p).gameObject).ToList()));
        Engine.RunFor(0.5f);
        Input.PressKeys(KeyCode.RightArrow);
        Engine.RunFor(0.5f);
        Assert.False(UIProgramSelection.selected);
        Input.PressKeys(KeyCode.UpArrow);
        Engine.Step();
        Assert.True(UIProgramSelection.selected);
        Assert.Equal(Program.Stand, MibevikData.Instance.program);
        Assert.Equal(Program.Stand, scene.player.program);
    }

    [Fact]
    public void EachProgramSetsTheObstaclesHeightAndEndsTheRunOnFailsAndOnlyCasualAdjustsTheDifficulty()
    {
        // A road block on the track: its height follows the program's difficulty (1, 3 or 5); the
        // floor-squat programs lift it out of reach at once.
        var block = SceneBuilder.Build<RoadBlockDifficulty>();
        var selection = scene.ui.uiProgramSelection.GetComponent<UIProgramSelection>();
        var difficulty = UnityEngine.Object.FindObjectOfType<TrackDifficulty>();
        Engine.RunFor(3f);
        foreach (var (program, height, adjusts) in new[] { (Program.Sit, 0.06f, false), (Program.Stand, 0.06f, false), (Program.Walk, 0.06f, false),
            (Program.Easy, -0.09f, false), (Program.Normal, -0.19f, false), (Program.Advanced, -0.29f, false), (Program.Casual, -0.09f, true) })
        {
            scene.player.failsEndGame = false;
            selection.SelectProgram((int)program);
            Engine.RunFor(3f);
            Assert.Equal(height, block.transform.localPosition.y, 3);
            Assert.True(scene.player.failsEndGame);
            Assert.Equal(adjusts, difficulty.adjustDifficulty);
        }
        // The same program again changes nothing, nor does None; a number no program has is Casual.
        scene.player.failsEndGame = false;
        selection.SelectProgram((int)Program.Casual);
        Assert.False(scene.player.failsEndGame);
        selection.SelectProgram((int)Program.None);
        Engine.RunFor(3f);
        Assert.False(scene.player.failsEndGame);
        Assert.True(difficulty.adjustDifficulty);
        Assert.Equal(-0.09f, block.transform.localPosition.y, 3);
        selection.SelectProgram(42);
        Assert.Equal(Program.Casual, MibevikData.Instance.program);
        Assert.True(scene.player.failsEndGame);
    }

    [Fact]
    public void EscapeOnTheTrackGivesUpTheRunAndBringsBackTheIdleScreen()
    {
        StartRun();
        scene.Walk(10f, () => false);
        Assert.True(scene.score.metersTravelled > 5);
        var follower = scene.player.GetComponent<SplineFollower>();
        Input.PressKeys(KeyCode.Escape);
        Engine.Step();
        Assert.Equal(0, scene.score.metersTravelled);
        Assert.Equal(scene.track.startSpline, scene.player.GetSplineComputer());
        Assert.Equal(0, follower.clampedPercent);
        Assert.True(scene.ui.uiIdleScreen.activeSelf);
        Assert.False(GenericPoseManager.instance.UserCalibrated);
        // The same key quits the game (SceneController), as the start shows.
        Assert.True(Engine.QuitRequested);
    }

    /// <summary>A spline through the points, under the parent.</summary>
    static SplineComputer Spline(string name, Transform parent, params Vector3[] points)
    {
        var spline = new GameObject(name).AddComponent<SplineComputer>();
        spline.transform.SetParent(parent, false);
        spline.SetPoints(points.Select(p => new SplinePoint(p)).ToArray());
        return spline;
    }

    /// <summary>A segment whose way splits in three: its own (middle) path goes straight on, the
    /// others bend off to the sides; the split area, 10 m along, offers them from left to right.</summary>
    static TrackSegment SplitSegment()
    {
        var segment = new GameObject("Split segment");
        segment.SetActive(false);
        var middle = Spline("Middle", segment.transform, Vector3.zero, new Vector3(15, 0, 0), new Vector3(30, 0, 0));
        var left = Spline("Left", segment.transform, new Vector3(10, 0, 0), new Vector3(20, 0, 3), new Vector3(30, 0, 8));
        var right = Spline("Right", segment.transform, new Vector3(10, 0, 0), new Vector3(20, 0, -3), new Vector3(30, 0, -8));
        var area = new GameObject("PathSplitArea", typeof(BoxCollider)) { tag = "PathSplitArea" };
        area.transform.SetParent(middle.transform, false);
        area.transform.localPosition = new Vector3(10, 0, 0);
        area.GetComponent<BoxCollider>().isTrigger = true;
        area.AddComponent<PathSplitArea>().paths = new[] { left, middle, right };
        var change = new GameObject("SplineChange", typeof(BoxCollider), typeof(SplineChange)) { tag = "SplineChange" };
        change.transform.SetParent(segment.transform, false);
        change.GetComponent<BoxCollider>().isTrigger = true;
        (change.GetComponent<SplineChange>().splineComputer, change.GetComponent<SplineChange>().gamemode) = (middle, Game.Walk);
        var track = segment.AddComponent<TrackSegment>();
        (track.exercise, track.parTime) = (Game.Walk, 10);
        Resources.Register("Prefabs/Track/Split segment", segment);
        return track;
    }

    [Fact]
    public void AfterASplitTheTrackGoesOnFromThePathTheLeanPicksAndEndsAfterTheLevelsSegments()
    {
        scene.track.segmentPrefabs = new[] { scene.track.segmentPrefabs[0], SplitSegment() };
        MibevikData.Instance.DifficultyLevels[1].trackLengthMax = 3;
        new GameObject("CameraAnchorNew").transform.SetParent(scene.player.transform, false);
        StartRun();
        // On the split: nothing is added after it until the user picks a way.
        scene.Walk(60f, () => scene.track.waitingForSplit);
        Engine.RunFor(1f);
        Assert.Equal(2, Segments.Length);
        // Leaning right as the split area is left picks the right-hand path.
        user.pose.joints[(int)Joints.LeftShoulder].position = new GenericPoseDataPosition(0.1f, 1);
        user.pose.joints[(int)Joints.RightShoulder].position = new GenericPoseDataPosition(0.6f, 1);
        scene.Walk(30f, () => !scene.track.waitingForSplit);
        Engine.Step();
        Assert.Equal("Right", scene.player.GetSplineComputer().name);
        Assert.Equal(3, Segments.Length);
        Assert.Equal(scene.player.GetSplineComputer().EvaluatePosition(1), Segments[2].GetComponentInChildren<SplineComputer>().EvaluatePosition(0));
        // After the level's three segments, the end piece; reaching it ends the run.
        Assert.NotNull(scene.track.transform.Find("Track end"));
        scene.Walk();
        Assert.True(scene.player.gameFinished);
        Assert.Equal(3, Segments.Length);
    }

    [Fact]
    public void OnAnInfiniteLevelTheTrackKeepsGrowingAheadOfThePlayer()
    {
        MibevikData.Instance.DifficultyLevels[1].infiniteTrack = true;
        StartRun();
        scene.Walk(200f, () => scene.score.metersTravelled > 200);
        Assert.False(scene.player.gameFinished);
        Assert.True(Segments.Length >= 8);
        Assert.Null(scene.track.transform.Find("Track end"));
    }
}
