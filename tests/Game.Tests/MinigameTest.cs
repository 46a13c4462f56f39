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
            // The UI object holds the AudioSource that AudioController.PlayClip2d plays on.
            c.gameObject.AddComponent<AudioSource>();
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

    /// <summary>A collider (or other component) on its own object with the tag the scene gives
    /// the thing, under <paramref name="parent"/> if given.</summary>
    protected static T Tagged<T>(string tag, Transform parent = null) where T : Component
    {
        var go = new GameObject(tag) { tag = tag };
        if (parent) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
    protected static Collider Tagged(string tag) => Tagged<BoxCollider>(tag);

    /// <summary>A prefab as a scene field holds it: an asset, copied live by Instantiate.</summary>
    protected static T Prefab<T>(string name, Action<T> setup = null) where T : Component
    {
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var prefab = SceneBuilder.Build(name, holder.transform, setup);
        Resources.Register("Tests/" + name, prefab.gameObject);
        return prefab;
    }

    /// <summary>A calibrated user in view whose pose the test moves: the pose manager in its
    /// keyboard mode, fed by the debug decoder, keeps its pose the one object the test changes.</summary>
    protected static GenericPoseData UserPose()
    {
        var poses = GenericPoseManager.instance;
        poses.decoder = SceneBuilder.Build<DebugPoseDecoder>();
        poses.keyboardEnabled = true;
        poses.UserCalibrated = true;
        return poses.Pose;
    }

    protected static void Move(GenericPoseData pose, Joints joint, float x, float y) => pose.joints[(int)joint].position = new GenericPoseDataPosition(x, y);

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
