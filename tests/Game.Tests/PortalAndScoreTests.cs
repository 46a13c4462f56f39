using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mibelia;
using PriteFen;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The minigame portal on the track, the score screen after a run and the score save,
/// on the main scene as it holds its objects.</summary>
public class PortalAndScoreTests : JobTest
{
    readonly MainScene scene;
    public PortalAndScoreTests() { Boot(); scene = MainScene.Build(); }

    /// <summary>A minigame asset as the portal's list holds it: its scene, a cognitive range of
    /// 0 to 1 and no hand moves unless <paramref name="set"/> says otherwise.</summary>
    static SelectableMinigameScriptableObject Minigame(string scene, System.Action<SelectableMinigameScriptableObject> set = null)
    {
        var minigame = ScriptableObject.CreateInstance<SelectableMinigameScriptableObject>();
        (minigame.minigameName, minigame.sceneName, minigame.cognitiveDifficulty) = (scene, "Assets/Scenes/Minigames/" + scene + ".unity", 0);
        minigame.canRaiseHand = minigame.canExtendHand = false;
        set?.Invoke(minigame);
        return minigame;
    }

    [Fact]
    public void ThePortalPlacedOnTheTrackLoadsTheMinigameSceneOverItAndAddsItsPointsToTheRun()
    {
        // A level with no benches (minigames come through the portal) and a track long enough
        // for the portal's third segment; two music moment scenes in the build.
        var level = MibevikData.Instance.DifficultyLevels[1];
        (level.enableBenches, level.trackLengthMax) = (false, 4);
        foreach (var name in new[] { "MusicMoment", "Sauna" })
        {
            SceneManager.AddToBuild(name, _ => { SceneBuilder.Build<MusicMoment>(); SceneBuilder.Build<MusicMomentManager>(); });
            scene.portal.minigames.Add(Minigame(name));
        }
        scene.ComeAndCalibrate();
        Engine.RunFor(15f);
        // Each load's start event names the scene loaded, also when a new round reorders the list.
        string Loaded() => Object.FindObjectOfType<MusicMomentManager>().gameObject.scene.name;
        string Started() => GameEventManager.instance.mibevikEvents.Last(e => e.type == (int)MibevikEvent.MinigameStart).message;

        // The portal stands at the start of the third segment (80 m); the player runs into it.
        scene.Walk(() => Object.FindObjectOfType<MusicMomentManager>());
        Assert.InRange(scene.portal.transform.position.x, 80, 82);
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.Equal(Loaded(), Started());
        Assert.False(scene.portal.GetComponent<Collider>().enabled);
        Assert.False(Object.FindObjectOfType<MainTrackLight>(true).gameObject.activeSelf);
        var (points, stars) = (scene.score.points, scene.score.starPoints);

        // The music plays its 20 s; the minigame's 25 points join the run and its scene goes.
        scene.Walk(() => !Object.FindObjectOfType<MusicMomentManager>());
        Assert.Equal((points + 25, stars + 25), (scene.score.points, scene.score.starPoints));
        Assert.Equal(1, SceneManager.sceneCount);
        Assert.True(Object.FindObjectOfType<MainTrackLight>().gameObject.activeSelf);
        // The second load ends the round; the list drawn anew swaps its two minigames.
        Random.InitState(0);
        scene.portal.LoadMinigame();
        Engine.RunUntil(() => Object.FindObjectOfType<MusicMomentManager>(), 5);
        Assert.Equal(Loaded(), scene.portal.filteredMinigames[0].minigameName);
        Assert.Equal(Loaded(), Started());
        scene.Walk(() => !Object.FindObjectOfType<MusicMomentManager>());
        // The player walks on to the end of the track (140 m).
        scene.WalkToTheEnd();
        Assert.InRange(scene.score.metersTravelled, 135, 140);
    }

    [Fact]
    public void WithPrescribedExercisesThePortalLoadsTheSceneOfEachThatHasOneAndHandsItTheExercise()
    {
        // The program prescribes a squat (no minigame scene) and a rope climb; the portal's list
        // holds a music moment and the rope climb.
        var ropeClimb = new ExerciseCustom { name = "Rope Climb", repetitions = 4 };
        MibevikData.Instance.exercises = new[] { new ExerciseCustom { name = "Squat" }, ropeClimb };
        var level = MibevikData.Instance.DifficultyLevels[1];
        (level.enableBenches, level.trackLengthMax) = (false, 4);
        SceneManager.AddToBuild("MusicMoment", _ => { SceneBuilder.Build<MusicMoment>(); SceneBuilder.Build<MusicMomentManager>(); });
        SceneManager.AddToBuild("RopeClimb", _ => SceneBuilder.Build<RopeClimbMinigame>().gameObject.AddComponent<GenericMinigameManager>());
        scene.portal.minigames.Add(Minigame("MusicMoment"));
        scene.portal.minigames.Add(Minigame("RopeClimb", m => m.sceneName = "Assets/Scenes/Lanledex/Minigames/RopeClimb.unity"));
        // The level picked doesn't draw the casual list over the prescribed one.
        scene.ComeAndCalibrate();
        Engine.RunFor(15f);
        Assert.Equal(new[] { "RopeClimb" }, scene.portal.filteredMinigames.Select(m => m.minigameName));

        scene.Walk(() => Object.FindObjectOfType<RopeClimbMinigame>());
        var game = Object.FindObjectOfType<RopeClimbMinigame>();
        Assert.NotNull(game);
        Assert.Same(ropeClimb, typeof(RopeClimbMinigame).GetField("exercise", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game));
    }

    [Fact]
    public void TheTopListMarksAPlayersRowsAmongGuestsAndShowsTheTopTenWithTheirRanks()
    {
        Engine.Step();
        var list = scene.ui.GetScoreCanvas().scoreList;
        var tabs = list.scoreTabs;
        // A registered player's latest 50 comes after a guest's 50 (no username); an earlier 30 is theirs too.
        (MibevikData.Instance.latestPlayerName, MibevikData.Instance.latestScore) = ("Anna", 50);
        list.PopulateScoreListWithQuery(new List<ScoreModel> { new ScoreModel { points = 50 }, new ScoreModel { username = "Anna", points = 50 }, new ScoreModel { username = "Anna", points = 30 } });
        Assert.Equal(new[] { "Guest", "Anna", "Anna" }, tabs.Take(3).Select(t => t.timeText.text));
        Assert.Equal(new[] { list.listColors[0], list.currentScoreColor, list.userOtherScoreColor }, tabs.Take(3).Select(t => t.tabImage.color));

        // The latest of 25 local scores ranks 23rd, so its page shows ranks 21 on; the top ten are ranked from 1.
        var kept = new LocalScores();
        kept.scoreArrays[(int)MibevikData.Instance.program] = new ScoreArray { scores = Enumerable.Range(1, 25).Select(s => new LocationScore { user = new User { displayName = "Guest" }, score = s * 10 }).ToList() };
        PlayerPrefs.SetString("localscores", JsonUtility.ToJson(kept));
        MibevikData.Instance.latestScore = 30;
        list.PopulateScoreListWithLocalScores();
        Assert.Equal("21", tabs[0].rankText.text);
        list.ShowTopTenScores();
        Assert.Equal(Enumerable.Range(1, 10).Select(i => i.ToString()), tabs.Select(t => t.rankText.text));
        Assert.Equal("250", tabs[0].gemsText.text);
    }

    [Fact]
    public void AfterARunTheScoreScreenShowsItsFiguresAndTheLocalTopListWithTheRunInItsPlace()
    {
        // Earlier runs of this program and of another, kept as the game keeps them; a level scene
        // started without the REST client shows the local list.
        var kept = new LocalScores();
        var program = MibevikData.Instance.program;
        foreach (var (p, scores) in new[] { (program, new[] { 300, 120, 50 }), (Program.Walk, new[] { 999 }) })
            kept.scoreArrays[(int)p] = new ScoreArray { scores = scores.Select(s => new LocationScore { userName = "Guest", user = new User { displayName = "Guest" }, score = s }).ToList() };
        PlayerPrefs.SetString("localscores", JsonUtility.ToJson(kept));
        Object.DestroyImmediate(RestNetwork.instance.gameObject);
        scene.ComeAndCalibrate();
        Engine.RunFor(15f);
        scene.Walk(() => scene.player.gameFinished);

        var figures = scene.ui.uiScoreScreen.GetComponent<UIScoreScreen>().otherInformationMeters.GetComponent<UIScoreOtherInfo>();
        Assert.True(Engine.RunUntil(() => figures.gameObject.activeInHierarchy, 10));
        Assert.Equal(new[] { scene.score.points + "", (int)scene.score.GetPlayTime() + " s", "78" }, new[] { figures.scoreText.text, figures.timeText.text, figures.metersText.text });

        var canvas = scene.ui.GetScoreCanvas();
        Assert.True(Engine.RunUntil(() => canvas.scoreCanvas.enabled, 10));
        var tabs = canvas.scoreList.scoreTabs;
        Assert.Equal(78 + scene.score.points, MibevikData.Instance.latestScore);
        Assert.Equal(new[] { "1", "2", "3", "4", "" }, tabs.Take(5).Select(t => t.rankText.text));
        Assert.Equal(new[] { "300", "120", MibevikData.Instance.latestScore + "", "50", "" }, tabs.Take(5).Select(t => t.gemsText.text));
        Assert.Equal(new[] { "Guest", "Guest", "Guest", "Guest", "" }, tabs.Take(5).Select(t => t.timeText.text));
        Assert.Equal(new[] { 2 }, Enumerable.Range(0, tabs.Length).Where(i => tabs[i].tabImage.color == canvas.scoreList.currentScoreColor));
    }

    [Fact]
    public void ALevelKeepsTheMinigamesInItsCognitiveRangeWhoseMovesItAllowsAndNeverOpensWithStayStill()
    {
        MibevikData.Instance.DifficultyLevels[MibevikData.Instance.currentDifficultyLevel] = new DifficultyData
        {
            cognitiveDifficulty = 0.4f, canRaiseLeftHand = false, canExtendLeftHand = false, canExtendRightHand = false, canRun = true, squatDifficulty = 0.5f,
        };
        scene.portal.minigames.AddRange(new[]
        {
            Minigame("Edge", m => m.cognitiveDifficulty = m.cognitiveDifficultyMax = 0.4f), Minigame("TooHard", m => m.cognitiveDifficulty = 0.5f),
            Minigame("TooEasy", m => m.cognitiveDifficultyMax = 0.3f), Minigame("RaiseHand", m => m.canRaiseHand = true),
            Minigame("ExtendHand", m => m.canExtendHand = true), Minigame("Run", m => m.canRun = true), Minigame("Jump", m => m.canJump = true),
            Minigame("Squat", m => m.canSquat = true), Minigame("Bend", m => m.canBend = true), Minigame("StayStill"),
        });
        scene.portal.FilterMinigamesByDifficulty();
        var kept = new[] { "Edge", "RaiseHand", "Run", "Squat", "StayStill" };
        Assert.Equal(kept, scene.portal.filteredMinigames.Select(m => m.minigameName));

        var orders = new HashSet<string>();
        for (int seed = 0; seed < 20; seed++)
        {
            Random.InitState(seed);
            scene.portal.RandomizeMinigameOrder();
            var order = scene.portal.filteredMinigames.Select(m => m.minigameName).ToArray();
            Assert.NotEqual("StayStill", order[0]);
            Assert.Equal(kept, order.OrderBy(n => n, System.StringComparer.Ordinal));
            orders.Add(string.Join(",", order));
        }
        Assert.True(orders.Count > 10);
    }

    [Fact]
    public void AFinishedRunIsScoredByMetersAndPointsSavedAndLoggedAnUnfinishedOneOnlyLogged()
    {
        Engine.Step();
        var saves = SaveController.instance;
        void Save(bool finished, float seconds, int meters, int points)
        {
            (scene.score.startTime, scene.score.metersTravelled, scene.score.points, scene.player.gameFinished) = (Time.time, meters, points, finished);
            Engine.RunFor(seconds);
            scene.score.SaveScores();
        }

        Save(true, 20, 120, 30);
        Assert.Equal(150, MibevikData.Instance.latestScore);
        var game = saves.gameSave.playDataGame;
        // A walked run has no squats, and their average quality is 0.
        Assert.Equal((30, 120, 150, "Mibelia.ScoringMeters", 0f), (game.currency, game.meters, game.score, game.scoreType, game.squatsQuality));
        Assert.InRange(game.playtime, 19.9f, 20.1f);
        // Unfinished: scored, but neither the last game nor the local list takes it; logged past 10 s.
        Save(false, 12, 50, 7);
        Assert.Equal(57, MibevikData.Instance.latestScore);
        Save(false, 5, 50, 7);
        Save(false, 0, 50, 7);
        Assert.Equal(0, MibevikData.Instance.latestScore);
        Assert.Same(game, saves.gameSave.playDataGame);
        Save(true, 15, 60, 10);
        var local = JsonUtility.FromJson<LocalScores>(PlayerPrefs.GetString("localscores"));
        Assert.Equal(new[] { 150, 70 }, local.scoreArrays[(int)MibevikData.Instance.program].scores.Select(s => s.score));

        // Program sessions also keep their exercise results, each session's under the time of its
        // save, beside those read back from earlier sessions.
        MibevikData.Instance.exercises = new[] { new ExerciseCustom { name = "Squat", repetitions = 5 } };
        MibevikData.Instance.AddResult("Squat", 1);
        Save(false, 1, 0, 0);
        Save(false, 1, 0, 0);
        var results = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<long, ExerciseResult[]>>(PlayerPrefs.GetString("MibevikExerciseResults"));
        Assert.Equal(2, results.Count);
        Assert.All(results.Values, r => Assert.True(r[0].exercise == "Squat" && r[0].result == 1 && r[0].datetimeTicks > 0));

        // gamesave.xml keeps the overall totals of the finished games; a new start begins a new game and session.
        saves.SaveToDisk();
        saves.LoadFromDisk();
        var overall = saves.gameSave.playDateOverall;
        Assert.Equal((40, 180, 220), (overall.currency, overall.meters, overall.score));
        Assert.InRange(overall.playtime, 34.9f, 35.1f);
        Assert.Equal(0, saves.gameSave.playDataGame.meters + saves.gameSave.playDataSession.meters);

        // The log, written out when the game ends: the two finished games and the one unfinished past 10 s.
        Engine.Reset();
        var log = string.Concat(Directory.GetFiles("Logs", "*_Info.json").Select(File.ReadAllText));
        Assert.Equal(2, Regex.Matches(log, "\"Finished game: ").Count);
        Assert.Single(Regex.Matches(log, "\"Unfinished game: ").Cast<Match>());
        Assert.Contains("Unfinished game: {\\\"currency\\\":7,", log);
    }
}
