using System;
using Mibelia;
using UnityEngine;

/// <summary>
/// A minigame scene loaded over the main scene: the game is started as the start program does,
/// the main scene holds the pose pipeline, the UI with its minigame canvas and the portal
/// (MinigameLoader, its tutorial flag off unless a test wants it), and the minigame's points reach
/// <see cref="points"/> through the callback that MinigameLoader hands to StartMinigame.
/// </summary>
public abstract class MinigameTest : GameTest
{
    protected int? points;
    protected MinigameLoader loader;
    protected UIMinigameCanvas canvas;

    protected MinigameTest()
    {
        Boot();
        SceneBuilder.Build<GenericPoseManager>();
        SceneBuilder.Build<GestureManager>(setup: g => g.poseManager = GenericPoseManager.instance);
        // The decoder is there for the minigames that look it up; it isn't connected to a pose source.
        SceneBuilder.Build<PoseNetPoseDecoder>().enabled = false;
        var ui = new GameObject("UI");
        canvas = SceneBuilder.Build<UIMinigameCanvas>(parent: ui.transform, setup: c =>
        {
            c.cornerExerciseInstruction = SceneBuilder.Build<UIExerciseInstruction>("CornerExercise", c.transform).gameObject;
            c.cornerExerciseInstructionPortrait = SceneBuilder.Build<UIExerciseInstruction>("CornerExercisePortrait", c.transform).gameObject;
        });
        SceneBuilder.Build<UIController>(parent: ui.transform, depth: 0, setup: c =>
        {
            c.gameObject.AddComponent<Canvas>();
            c.uiMinigameCanvas = canvas.gameObject;
        });
        loader = SceneBuilder.Build<MinigameLoader>(setup: l => l.showTutorial = false);
        Engine.Step();
    }

    /// <summary>Builds the minigame's scene objects, lets their Start run, and starts it as the portal does.</summary>
    protected void Start(MinigameManager manager, ExerciseCustom exercise = null)
    {
        Engine.Step();
        manager.StartMinigame(p => points = p, exercise);
    }

    /// <summary>A gesture as GestureManager reports it: completed, then ended a moment later.</summary>
    protected static void Gesture(GestureListener listener, GenericGesture gesture)
    {
        listener.OnGestureCompleted(gesture);
        Engine.RunFor(0.1f);
        listener.OnGestureEnded(gesture);
    }

    /// <summary>Runs the loop until the minigame reports its points; fails after <paramref name="maxSeconds"/>.</summary>
    protected int RunUntilPoints(float maxSeconds = 300)
    {
        if (!Engine.RunUntil(() => points.HasValue, maxSeconds)) throw new TimeoutException("The minigame reported no points in " + maxSeconds + " s.");
        return points.Value;
    }
}
