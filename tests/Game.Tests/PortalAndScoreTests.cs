using System.Collections.Generic;
using System.IO;
using System.Linq;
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

    static SelectableMinigameScriptableObject Minigame(string scene, float cognitiveMin = 0, float cognitiveMax = 1)
    {
        var minigame = ScriptableObject.CreateInstance<SelectableMinigameScriptableObject>();
        (minigame.minigameName, minigame.sceneName, minigame.cognitiveDifficulty, minigame.cognitiveDifficultyMax) = (scene, "Assets/Scenes/Minigames/" + scene + ".unity", cognitiveMin, cognitiveMax);
        return minigame;
    }

    [Fact]
    public void ThePortalPlacedOnTheTrackLoadsTheMinigameSceneOverItAndAddsItsPointsToTheRun()
    {
        // A level with no benches (minigames come through the portal) and a track long enough
        // for the portal's third segment; the music moment's scene in the build.
        var level = MibevikData.Instance.DifficultyLevels[1];
        (level.enableBenches, level.trackLengthMax) = (false, 4);
        Resources.Register("Audio/Music/Muistoja_Karpaateilta", new AudioClip());
        SceneManager.AddToBuild("MusicMoment", _ => { SceneBuilder.Build<MusicMoment>(); SceneBuilder.Build<MusicMomentManager>(); });
        scene.portal.minigames.Add(Minigame("MusicMoment"));
        scene.ComeAndCalibrate();
        Engine.RunFor(15f);

        // The portal stands at the start of the third segment (80 m); the player runs into it.
        scene.Walk(() => Object.FindObjectOfType<MusicMomentManager>());
        Assert.InRange(scene.portal.transform.position.x, 80, 82);
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.Equal("MusicMoment", Object.FindObjectOfType<MusicMomentManager>().gameObject.scene.name);
        Assert.False(scene.portal.GetComponent<Collider>().enabled);
        Assert.False(Object.FindObjectOfType<MainTrackLight>(true).gameObject.activeSelf);
        var (points, stars) = (scene.score.points, scene.score.starPoints);

        // The music plays its 20 s; the minigame's 25 points join the run and its scene goes.
        scene.Walk(() => !Object.FindObjectOfType<MusicMomentManager>());
        Assert.Equal((points + 25, stars + 25), (scene.score.points, scene.score.starPoints));
        Assert.Equal(1, SceneManager.sceneCount);
        Assert.True(Object.FindObjectOfType<MainTrackLight>().gameObject.activeSelf);
        // The player walks on to the end of the track (140 m).
        scene.WalkToTheEnd();
        Assert.InRange(scene.score.metersTravelled, 135, 140);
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
}
