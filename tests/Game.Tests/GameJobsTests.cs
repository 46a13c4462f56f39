using System;
using System.Linq;
using System.Reflection;
using Mibelia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A test whose game runs in its data folder as working directory (the game reads
/// Competition.json and Difficulty.json and writes Logs/ there) and that drops the game's shared
/// MibevikData afterwards: it outlives scenes (and so tests), and the jobs here change it.
/// </summary>
public abstract class JobTest : GameTest
{
    readonly string startDirectory = Environment.CurrentDirectory;

    protected JobTest() => Environment.CurrentDirectory = dataRoot;

    public override void Dispose()
    {
        base.Dispose();
        Environment.CurrentDirectory = startDirectory;
        typeof(MibevikData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }
}

/// <summary>Hand-driven UI: the pose pipeline as the scene holds it, the user's hands set on its pose.</summary>
public class HandUITests : JobTest
{
    /// <summary>The pose manager on a pose source whose one user stands in GenericPoseManager.Pose
    /// (its keyboard mode), the gesture manager on it; the user is calibrated.</summary>
    internal static GenericPoseManager Poses()
    {
        var poses = SceneBuilder.Build<GenericPoseManager>(depth: 0, setup: p =>
        {
            p.decoder = p.gameObject.AddComponent<DebugPoseDecoder>();
            p.keyboardEnabled = true;
        });
        SceneBuilder.Build<GestureManager>(depth: 0, setup: g => g.poseManager = poses);
        poses.UserCalibrated = true;
        return poses;
    }

    /// <summary>Raises (1.1, above the shoulder) or lowers (0) a hand of the user.</summary>
    internal static void Hand(bool right, float y) => GenericPoseManager.instance.Pose.joints[(int)(right ? Joints.RightHand : Joints.LeftHand)].position.y = y;

    /// <summary>The yes/no question, its buttons answering it as the scene wires them.</summary>
    static UIQuestionFlexible Question()
    {
        Poses();
        var question = SceneBuilder.Build<UIQuestionFlexible>();
        question.portraitYes.onClick.AddListener(question.AnswerYes);
        question.portraitNo.onClick.AddListener(question.AnswerNo);
        Engine.Step();
        return question;
    }

    [Fact]
    public void ARaisedHandAnswersTheQuestionYesWithTheRightHandAndNoWithTheLeft()
    {
        var question = Question();

        foreach (bool right in new[] { true, false })
        {
            question.EnableWithQuestion("Do you sit?", null, false);
            Engine.RunFor(0.5f);
            Hand(right, 1.1f);
            Assert.True(Engine.RunUntil(() => question.selectionDone, 2));
            Assert.Equal(right, question.selection);
            Assert.False(question.gameObject.activeSelf);
            Hand(right, 0);
        }
    }

    [Fact]
    public void AQuestionLeftUnansweredTurnsToOneHandWhoseHeightPicksTheAnswerAndTimesOut()
    {
        var question = Question();
        question.EnableWithQuestion("Do you sit?", null, false);
        Engine.RunFor(31f);
        Assert.True(question.IsVertical());
        Assert.True(MibevikData.Instance.verticalSelection);
        // Either hand at chest height picks the lower choice (No), above the shoulder the upper (Yes).
        Hand(false, 0.8f);
        Assert.True(Engine.RunUntil(() => question.selectionDone, 1));
        Assert.False(question.selection);

        Hand(false, 0);
        question.EnableWithQuestion("Do you sit?", null, false, true);
        Engine.RunFor(121f);
        Hand(false, 1.1f);
        Engine.RunFor(1f);
        Assert.True(question.timedOut);
        Assert.False(question.selectionDone);
    }

    [Fact]
    public void HandRaiseAndTPoseButtonsClickOnceForAHoldButNotForHandsAlreadyUpWhenShown()
    {
        Poses();
        Hand(true, 1.1f);
        Hand(false, 1.1f);
        int raised = 0, tposed = 0;
        var raise = SceneBuilder.Build<UIButtonHandRaise>();
        raise.button.onClick.AddListener(() => raised++);
        var tpose = SceneBuilder.Build<UIButtonTPose>();
        tpose.button.onClick.AddListener(() => tposed++);

        Engine.RunFor(1.5f);
        Assert.Equal((0, 0), (raised, tposed));
        Hand(true, 0);
        Hand(false, 0);
        Engine.RunFor(0.2f);
        Hand(true, 1.1f);
        Hand(false, 1.1f);
        // T-pose holds 0.5 s, a raised hand 0.8 s; each clicks once however long the pose is held.
        Engine.RunFor(0.7f);
        Assert.Equal((0, 1), (raised, tposed));
        Engine.RunFor(2f);
        Assert.Equal((1, 1), (raised, tposed));
        Assert.Equal(0, raise.progressImage.fillAmount);
    }

    [Fact]
    public void TheHandCursorRestingOnAButtonClicksItAndOnlyTheRaisedHandsCursorShows()
    {
        Poses();
        var ui = SceneBuilder.Build<UIController>(depth: 0, setup: c => c.gameObject.AddComponent<Canvas>());
        ui.uiInteraction = new GameObject("Interaction");
        ui.uiInteraction.SetActive(false);
        ui.uiInteraction.transform.SetParent(ui.transform, false);
        // Each cursor object is the image it moves.
        var right = SceneBuilder.Build<GenericCursor>("GUICursorRight", ui.uiInteraction.transform, c => c.cursor = c.gameObject.AddComponent<Image>());
        var left = SceneBuilder.Build<GenericCursor>("GUICursorLeft", ui.uiInteraction.transform, c =>
        {
            c.cursor = c.gameObject.AddComponent<Image>();
            c.rightHand = false;
        });
        ui.uiInteraction.SetActive(true);
        right.bottomLimit = left.bottomLimit = null;
        int clicks = 0;
        var hover = SceneBuilder.Build<UIButtonHover>("Button", ui.transform, b => b.gameObject.AddComponent<Button>().onClick.AddListener(() => clicks++));
        // The right hand at 0.6 (pose units) puts its cursor, locked to x 0.58 of the screen, at y 0.45.
        hover.transform.position = new Vector3(0.58f * Screen.width, 0.45f * Screen.height);

        Hand(true, 0.6f);
        Engine.RunFor(0.5f);
        Assert.Equal(0, clicks);
        Assert.True(Engine.RunUntil(() => clicks == 1, 1.5f));
        Assert.True(right.IsOnScreen());
        Assert.Equal(new Vector3(-1000, -1000), left.cursor.rectTransform.position);
        // The hand leaves the button: the fill empties and nothing more is clicked.
        Hand(true, 0.1f);
        Engine.RunFor(3f);
        Assert.Equal((1, 0f), (clicks, hover.fillImage.fillAmount));
    }

    [Fact]
    public void TheSwipeViewMovesByArrowKeysWrappingWhenLoopedAndByArmGesturesWithoutSwipe()
    {
        Poses();
        var menu = new GameObject("Menu");
        var items = new[] { "A", "B", "C" }.Select(n => new GameObject(n)).ToList();
        var view = SceneBuilder.Build<UISwipeView>(parent: menu.transform, setup: v => { v.items = items; v.loop = true; });
        string Current() => view.GetCurrentSlot().transform.GetChild(0).name.Substring(0, 1);
        Engine.RunFor(0.3f);

        var seen = Current();
        foreach (var key in new[] { KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow })
        {
            Input.PressKeys(key);
            Engine.RunFor(0.3f);
            seen += Current();
        }
        Assert.Equal("ABCABAC", seen);

        // Without swipe, an arm stretched out to the side moves the view that way.
        view.swipe = false;
        GenericPoseManager.instance.Pose.joints[(int)Joints.RightHand].position.x = 1.2f;
        Engine.RunFor(0.3f);
        Assert.Equal("A", Current());
    }
}
