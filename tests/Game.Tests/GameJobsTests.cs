/*
 * Tests whole jobs of the game, one class each: answering and clicking by hand pose, music and day
 * and night, avatars, logs and game events, keyboard shortcuts, and the launcher, disc-golf menu
 * and benchmark. Each test builds only the components it needs with SceneBuilder and moves time
 * with Engine.RunFor or RunUntil. The user's pose is set by writing joint positions on
 * GenericPoseManager.instance.Pose. JobTest points the working directory at the test's data folder
 * for the game's relative paths, then restores it and clears MibevikData's static instance by
 * reflection, so a level or flag set in one test can't reach the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mibelia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A test whose game runs in its data folder as working directory (the game reads
/// Competition.json and Difficulty.json and writes Logs/ there) and that drops the game's shared
/// MibevikData afterwards: it outlives scenes (and so tests), and the jobs here change it.
/// </summary>
public abstract class JobTest : GameTest
{
    /// <summary>
    /// Field initializers run before any constructor body, so this holds the directory as it was
    /// before the switch below.
    /// </summary>
    readonly string startDirectory = Environment.CurrentDirectory;

    protected JobTest() => Environment.CurrentDirectory = dataRoot;

    public override void Dispose()
    {
        // GameTest.Dispose resets the engine and deletes the data folder before the directory and
        // shared data are restored.
        base.Dispose();
        Environment.CurrentDirectory = startDirectory;
        ForgetSharedData();
    }

    /// <summary>MibevikData starts afresh, as in a new process.</summary>
    protected static void ForgetSharedData() => typeof(MibevikData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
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
        // Set directly rather than through CalibrationGesture, which GestureTests covers on its
        // own.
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
        // Without these listeners, a hand-triggered click would not set selectionDone or
        // selection.
        question.portraitYes.onClick.AddListener(question.AnswerYes);
        question.portraitNo.onClick.AddListener(question.AnswerNo);
        // One engine step runs the new components' first frame before any question is shown.
        Engine.Step();
        return question;
    }

    [Fact]
    public void ARaisedHandAnswersTheQuestionYesWithTheRightHandAndNoWithTheLeft()
    {
        var question = Question();

        // The same question object is reused: true raises the right hand and expects Yes, false
        // raises the left and expects No.
        foreach (bool right in new[] { true, false })
        {
            question.EnableWithQuestion("Do you sit?", null, false);
            // The hand rises only after the question has shown for 0.5 s, not while it is
            // appearing.
            Engine.RunFor(0.5f);
            Hand(right, 1.1f);
            Assert.True(Engine.RunUntil(() => question.selectionDone, 2));
            Assert.Equal(right, question.selection);
            Assert.False(question.gameObject.activeSelf);
            // The hand is lowered again so that the next round starts with both hands down.
            Hand(right, 0);
        }
    }

    [Fact]
    public void AQuestionLeftUnansweredTurnsToOneHandWhoseHeightPicksTheAnswerAndTimesOut()
    {
        var question = Question();
        question.EnableWithQuestion("Do you sit?", null, false);
        // After 31 s unanswered, the question switches to its vertical, one-hand form and sets
        // verticalSelection in the shared data.
        Engine.RunFor(31f);
        Assert.True(question.IsVertical());
        Assert.True(MibevikData.Instance.verticalSelection);
        // Either hand at chest height picks the lower choice (No), above the shoulder the upper (Yes).
        Hand(false, 0.8f);
        Assert.True(Engine.RunUntil(() => question.selectionDone, 1));
        Assert.False(question.selection);

        Hand(false, 0);
        // Shown again with a fourth argument of true and left unanswered for 121 s, the question
        // has timed out, so a hand raised afterwards selects nothing.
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
        // Both hands are up before either button exists, which is the case that must not click.
        Hand(true, 1.1f);
        Hand(false, 1.1f);
        int raised = 0, tposed = 0;
        var raise = SceneBuilder.Build<UIButtonHandRaise>();
        raise.button.onClick.AddListener(() => raised++);
        var tpose = SceneBuilder.Build<UIButtonTPose>();
        tpose.button.onClick.AddListener(() => tposed++);

        // 1.5 s is longer than either hold time, yet nothing clicks, because the pose was already
        // there when the buttons appeared.
        Engine.RunFor(1.5f);
        Assert.Equal((0, 0), (raised, tposed));
        // Dropping both hands for 0.2 s and raising them again makes a fresh pose that the buttons
        // accept.
        Hand(true, 0);
        Hand(false, 0);
        Engine.RunFor(0.2f);
        Hand(true, 1.1f);
        Hand(false, 1.1f);
        // T-pose holds 0.5 s, a raised hand 0.8 s; each clicks once however long the pose is held.
        Engine.RunFor(0.7f);
        // At 0.7 s only the T-pose, which needs 0.5 s, has clicked; the raised hand needs 0.8 s.
        Assert.Equal((0, 1), (raised, tposed));
        Engine.RunFor(2f);
        // Two more seconds of holding add no further click, and the hand-raise fill is back at 0
        // after its click.
        Assert.Equal((1, 1), (raised, tposed));
        Assert.Equal(0, raise.progressImage.fillAmount);
    }

    [Fact]
    public void TheHandCursorRestingOnAButtonClicksItAndOnlyTheRaisedHandsCursorShows()
    {
        Poses();
        // The Canvas is added in setup, so it exists before UIController first runs.
        var ui = SceneBuilder.Build<UIController>(depth: 0, setup: c => c.gameObject.AddComponent<Canvas>());
        ui.uiInteraction = new GameObject("Interaction");
        // The interaction object stays inactive while both cursors are built and configured under
        // it, and is activated once at the end.
        ui.uiInteraction.SetActive(false);
        ui.uiInteraction.transform.SetParent(ui.transform, false);
        // Each cursor object is the image it moves.
        var right = SceneBuilder.Build<GenericCursor>("GUICursorRight", ui.uiInteraction.transform, c => c.cursor = c.gameObject.AddComponent<Image>());
        var left = SceneBuilder.Build<GenericCursor>("GUICursorLeft", ui.uiInteraction.transform, c =>
        {
            c.cursor = c.gameObject.AddComponent<Image>();
            // Only this cursor has rightHand cleared, which makes it follow the left hand.
            c.rightHand = false;
        });
        ui.uiInteraction.SetActive(true);
        right.bottomLimit = left.bottomLimit = null;
        int clicks = 0;
        var hover = SceneBuilder.Build<UIButtonHover>("Button", ui.transform, b => b.gameObject.AddComponent<Button>().onClick.AddListener(() => clicks++));
        // The right hand at 0.6 (pose units) puts its cursor, locked to x 0.58 of the screen, at y 0.45.
        hover.transform.position = new Vector3(0.58f * Screen.width, 0.45f * Screen.height);

        Hand(true, 0.6f);
        // Nothing clicks in the first 0.5 s, because the cursor has to rest on the button; the
        // click then has to land within the next 1.5 s.
        Engine.RunFor(0.5f);
        Assert.Equal(0, clicks);
        Assert.True(Engine.RunUntil(() => clicks == 1, 1.5f));
        Assert.True(right.IsOnScreen());
        // The cursor of the lowered left hand is parked at (-1000, -1000), off the screen.
        Assert.Equal(new Vector3(-1000, -1000), left.cursor.rectTransform.position);
        // The hand leaves the button: the fill empties and nothing more is clicked.
        Hand(true, 0.1f);
        Engine.RunFor(3f);
        // One click in total and an empty fill show that leaving the button resets the hover.
        Assert.Equal((1, 0f), (clicks, hover.fillImage.fillAmount));
    }

    [Fact]
    public void TheSwipeViewMovesByArrowKeysWrappingWhenLoopedAndByArmGesturesWithoutSwipe()
    {
        Poses();
        var menu = new GameObject("Menu");
        var items = new[] { "A", "B", "C" }.Select(n => new GameObject(n)).ToList();
        var view = SceneBuilder.Build<UISwipeView>(parent: menu.transform, setup: v => { v.items = items; v.loop = true; });
        // Only the first character of the name of the child in the current slot is compared
        // against A, B or C.
        string Current() => view.GetCurrentSlot().transform.GetChild(0).name.Substring(0, 1);
        Engine.RunFor(0.3f);

        var seen = Current();
        foreach (var key in new[] { KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow })
        {
            Input.PressKeys(key);
            Engine.RunFor(0.3f);
            seen += Current();
        }
        // Traced from A: four right presses give B, C, then A and B by wrapping; two left presses
        // give A, then C.
        Assert.Equal("ABCABAC", seen);

        // Without swipe, an arm stretched out to the side moves the view that way.
        view.swipe = false;
        // An x of 1.2 puts the right hand far out to the side; one step right from C wraps round
        // to A.
        GenericPoseManager.instance.Pose.joints[(int)Joints.RightHand].position.x = 1.2f;
        Engine.RunFor(0.3f);
        Assert.Equal("A", Current());
    }
}

/// <summary>Music, the night mute and day and night on the track.</summary>
public class AudioAndDayTests : JobTest
{
    [Fact]
    public void MusicFollowsTheGamesStateAndTheConfigsNightWindowMutesTheGame()
    {
        // A night window from an hour ago to an hour from now.
        var now = DateTime.Now.TimeOfDay;
        string At(int hours)
        {
            // Now plus the offset, wrapped into 0 to 1440 minutes. The second modulo fixes
            // negatives: at 00:30, -1 h gives -30, plus 1440 is 1410, which is 23:30, written as
            // [23, 30, 0].
            var t = TimeSpan.FromMinutes(((now.TotalMinutes + hours * 60) % 1440 + 1440) % 1440);
            return "[" + t.Hours + ", " + t.Minutes + ", " + t.Seconds + "]";
        }
        // Written to the working directory, which JobTest made the data folder, before Boot reads
        // it. Night muting is on and idle muting is off.
        File.WriteAllText("DefaultConfig.json", "{\"AudioSettings\": {\"muteIdle\": false, \"muteForNight\": true, \"blankScreenWhenMuted\": true, "
            + "\"muteStartTime\": " + At(-1) + ", \"muteEndTime\": " + At(1) + "}}");
        Boot();
        var ui = SceneBuilder.Build<UIController>(depth: 0, setup: c => c.gameObject.AddComponent<Canvas>());
        var audio = AudioController.instance;
        string Play(Music music)
        {
            audio.ChangeMusicTo(music);
            // Play returns the playing clip's name, or "-" when nothing plays.
            return audio.musicSource.isPlaying ? audio.musicSource.clip.name : "-";
        }
        // The harder first level gets the game song; the easy one the calm ambient track.
        Assert.Equal("music5 gamesong2 music2 -", string.Join(" ", new[] { Music.Idle, Music.Game, Music.Score, Music.None }.Select(Play)));
        MibevikData.Instance.currentDifficultyLevel = 1;
        Assert.Equal("Forest", Play(Music.Game));

        Engine.RunFor(11f);
        AudioController.masterMixer.GetFloat("masterVolume", out float volume);
        // After 11 s inside the night window the master volume is at -80, the mixer's floor, and
        // the idle screen is blanked as blankScreenWhenMuted asks.
        Assert.Equal(-80, volume);
        Assert.True(ui.blankIdle);
    }

    [Fact]
    public void ADayNightTriggerOnTheTrackTurnsTheSceneToNightGraduallyAndOnce()
    {
        var environment = SceneBuilder.Build<EnvironmentController>();
        var light = SceneBuilder.Build<MainTrackLight>(setup: l => l.gameObject.AddComponent<Light>()).GetComponent<Light>();
        // The player is built disabled; the trigger is reached through a collider on its child
        // Body.
        var player = SceneBuilder.Build<PlayerController>(depth: 0, setup: p => p.enabled = false);
        var body = new GameObject("Body");
        body.transform.SetParent(player.transform);
        var trigger = SceneBuilder.Build<DayNightTrigger>(setup: t =>
        {
            t.duration = 2;
            t.gameObject.AddComponent<BoxCollider>();
        });

        // SendMessage calls OnTriggerEnter directly, in place of a physics contact.
        trigger.SendMessage("OnTriggerEnter", body.AddComponent<CapsuleCollider>());
        Engine.RunFor(1f);
        Assert.False(environment.isDay);
        // Halfway through the 2 s duration, the fog's red channel is the midpoint of the day and
        // night fog, to one decimal place.
        Assert.Equal(Color.Lerp(environment.dayFog, environment.nightFog, 0.5f).r, RenderSettings.fogColor.r, 1);
        Engine.RunFor(1.1f);
        // After 2.1 s the blend is complete; ambient and light colours are compared as strings
        // against the night values.
        Assert.Equal((environment.nightAmbient, environment.nightLight).ToString(), (RenderSettings.ambientLight, light.color).ToString());
        // The collider is switched off, so the scene turns to night only once.
        Assert.False(trigger.GetComponent<Collider>().enabled);
    }
}

/// <summary>The guest's animal and the player's Ready Player Me character.</summary>
public class AvatarAndCharacterTests : JobTest
{
    /// <summary>
    /// These fields are static on MibevikData and survive ForgetSharedData, so they are reset by
    /// hand before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        (MibevikData.anonymousAvatar, MibevikData.readyPlayerMeUrl) = ("", null);
        base.Dispose();
    }

    [Fact]
    public void AnAnimalPickedInTheStartMenuShowsAsThePlayersIconInTheMainMenu()
    {
        Boot();
        SceneBuilder.Build<SpriteCache>();
        // The avatar selection sits right under the start menu, hidden until opened.
        var start = SceneBuilder.Build<UIStartMenu>(setup: m =>
        {
            m.avatarSelection = SceneBuilder.Build<UIAvatarSelection>(parent: m.transform).gameObject;
            m.avatarSelection.SetActive(false);
        });
        var pick = start.avatarSelection.GetComponent<UIAvatarSelection>();
        pick.icons[0].iconName = "Cat";
        // Choosing takes two steps: clicking an icon, then confirming with SelectAvatar.
        pick.icons[0].IconClicked();
        pick.SelectAvatar();
        Engine.Step();
        // The main menu's player image shows a texture named after the chosen icon.
        Assert.Equal("Cat", start.mainMenu.GetComponent<UIMainMenu>().playerImage.texture.name);
    }

    [Fact]
    public void AReadyPlayerMeCharacterIsSpawnedAsThePlayerAndItsAvatarFollowsThePose()
    {
        Boot();
        var scene = MainScene.Build();
        // The level's player is the one the character spawner spawns, here with a Ready Player Me avatar.
        UnityEngine.Object.DestroyImmediate(scene.player.gameObject);
        var prefab = new GameObject("ReadyPlayerMePlayer");
        // Kept inactive so that the template's own PlayerController doesn't run.
        prefab.SetActive(false);
        prefab.AddComponent<PlayerController>();
        Resources.Register("Tests/ReadyPlayerMePlayer", prefab);
        MibevikData.readyPlayerMeUrl = "https://models.readyplayer.me/player.glb";
        SceneBuilder.Build<CharacterSpawner>(setup: s => (s.startSpline, s.readyPlayerMePrefab, s.avatarPrefabs, s.locations) = (scene.track.startSpline, prefab, new List<GameObject> { prefab }, new List<string>()));
        // Any exception but the one SystemSettings.KeepAlive logs under Mono.
        var exceptions = new List<string>();
        Application.LogCallback collect = (message, stack, type) => { if (type == LogType.Exception && !stack.Contains("KeepAlive")) exceptions.Add(message + stack); };
        Application.logMessageReceived += collect;
        // Keyboard mode makes Pose the user whose joints the avatar follows.
        GenericPoseManager.instance.keyboardEnabled = true;
        Engine.RunFor(1f);
        var hips = UnityEngine.Object.FindObjectOfType<PlayerController>().animator.GetBoneTransform(HumanBodyBones.Hips);
        // Quaternion is a struct, so this keeps the rotation as it was before the hip moves.
        var before = hips.rotation;
        // The user's right hip rises: the avatar's hips tilt with it.
        GenericPoseManager.instance.Pose.joints[(int)Joints.RightHip].position.y += 0.2f;
        Engine.RunFor(1f);
        // Unhooked before the asserts, so a failing assert doesn't leave the handler on the static
        // event.
        Application.logMessageReceived -= collect;
        Assert.Empty(exceptions);
        Assert.NotEqual(before, hips.rotation);
    }
}

/// <summary>Logs and game events.</summary>
public class LogAndEventTests : JobTest
{
    [Fact]
    public void LogsGoPerLevelUnderLogsWhenTheGameEndsAndGameEventsComeAsJson()
    {
        Boot();
        var events = SceneBuilder.Build<GameEventManager>();
        // One step runs the event manager's first frame before any logging is done.
        Engine.Step();
        // Unity's warning log ends up in the Warning file, and Logger's Critical entry in the
        // Critical file.
        Debug.LogWarning("Camera lost");
        Logger.instance.Log(LogLevel.Critical, "Disk full");
        // A game start begins the list of a new game.
        events.AddEvent(PriteFen.MibevikEvent.MinigameEnd);
        // Because the list starts over at GameStart, the earlier MinigameEnd is dropped and the
        // JSON holds two events.
        events.AddEvent(PriteFen.MibevikEvent.GameStart);
        events.AddEvent(PriteFen.MibevikEvent.MinigameStart, "Apple");
        var list = JsonConvert.DeserializeObject<List<PriteFen.GameEvent>>(events.GetEventsJSON());
        Assert.Equal(new[] { (int)PriteFen.MibevikEvent.GameStart, (int)PriteFen.MibevikEvent.MinigameStart }, list.Select(e => e.type));
        Assert.Equal("Apple", list[1].message);
        // time is read as DateTime ticks and must fall within the last minute, in UTC.
        Assert.InRange(new DateTime(list[1].time), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);

        Application.Quit();
        // The files are written on quit, and one step lets the quit be handled.
        Engine.Step();
        var files = Directory.GetFiles("Logs").Select(Path.GetFileName).OrderBy(f => f).ToList();
        // There is one file per level, five in all, each named with an eight-digit date, a
        // six-digit time and the level.
        Assert.Equal(5, files.Count);
        Assert.All(files, f => Assert.Matches(@"^\d{8}_\d{6}_(Critical|Error|Warning|Info|Pose)\.json$", f));
        string Messages(string level)
        {
            // A file may hold several JSON documents in a row; SupportMultipleContent reads them
            // all, and every entry's message is joined with "|".
            var reader = new JsonTextReader(new StringReader(File.ReadAllText(Path.Combine("Logs", files.Single(f => f.EndsWith(level + ".json")))))) { SupportMultipleContent = true };
            var messages = new List<string>();
            while (reader.Read()) messages.AddRange(JToken.ReadFrom(reader)["entries"].Select(e => (string)e["message"]));
            return string.Join("|", messages);
        }
        Assert.Contains("Camera lost", Messages("_Warning"));
        // Equal rather than Contains: the Critical file holds only this message.
        Assert.Equal("Disk full", Messages("_Critical"));
    }
}

/// <summary>Keyboard shortcuts, pressed as the start presses the keys typed on its input.</summary>
public class KeyboardTests : MinigameTest
{
    [Fact]
    public void KeysTypedOnTheStartsInputReachTheirShortcuts()
    {
        var setupView = SceneBuilder.Build<UISetupView>(setup: v => v.setupCanvas = v.gameObject.AddComponent<Canvas>());
        // The canvas starts hidden, so Ctrl+Q turning it on can be seen.
        setupView.setupCanvas.enabled = false;
        var fps = new GameObject("FPS").AddComponent<FPSDisplay>();
        var music = SceneBuilder.Build<MusicMoment>();
        // Started by name so that F4 has playing music to stop.
        music.StartCoroutine("StartMusic");
        var events = new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        new GameObject("Navigator").AddComponent<InputNavigator>();
        var name = new GameObject("Name").AddComponent<Button>();
        var email = new GameObject("Email").AddComponent<InputField>();
        name.transform.position = new Vector3(0, 100);
        // Name sits 100 units above Email and starts selected; Tab must move the selection to
        // Email.
        events.SetSelectedGameObject(name.gameObject);
        Engine.Step();

        void Press(params KeyCode[] keys)
        {
            Input.PressKeys(keys);
            Engine.RunFor(0.1f);
        }
        Press(KeyCode.LeftControl, KeyCode.Q);
        Assert.True(setupView.setupCanvas.enabled);
        // Ctrl+Q also turns the position guide half-transparent red.
        Assert.Equal(new Color(1, 0, 0, 0.5f), setupView.positionGuide.color);
        Press(KeyCode.F1);
        // A private field named enabled, read by reflection, shows that F1 turned the display on.
        Assert.True((bool)typeof(FPSDisplay).GetField("enabled", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fps));
        Press(KeyCode.F4);
        Assert.False(music.musicSource.isPlaying);
        Press(KeyCode.Tab);
        Assert.Equal(email.gameObject, events.currentSelectedGameObject);
        Press(KeyCode.Q);
        // Q without Control leaves the canvas as it was.
        Assert.True(setupView.setupCanvas.enabled);
        Press(KeyCode.Escape);
        Assert.True(Engine.QuitRequested);
    }
}

/// <summary>The launcher's update check, the disc-golf menu and the benchmark.</summary>
public class LauncherMenuBenchmarkTests : JobTest
{
    readonly List<string> log = new List<string>();

    /// <summary>
    /// Every log message is collected from construction onwards; Dispose unhooks the handler from
    /// the static event.
    /// </summary>
    public LauncherMenuBenchmarkTests() => Application.logMessageReceived += Collect;
    void Collect(string message, string stack, LogType type) => log.Add(message);

    public override void Dispose()
    {
        Application.logMessageReceived -= Collect;
        base.Dispose();
    }

    [Fact]
    public void TheLauncherPromptsForAnUpdateOnlyWhenTheDownloadHostsVersionDiffersFromTheShippedOne()
    {
        // The download host holds the shipped version, then (from its data folder) a newer one.
        foreach (var newer in new[] { false, true })
        {
            log.Clear();
            // Each pass gets its own root, so the first pass has no backend file.
            string root = Path.Combine(dataRoot, "run" + newer);
            // Only the second pass writes backend/BackendData.json with a version; CreateDirectory
            // returns the folder whose FullName places the file.
            if (newer) File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(root, "backend")).FullName, "BackendData.json"), "{\"version\": \"2020-07-01 CASUAL\"}");
            // using var disposes the services at the end of each pass.
            using var services = new Services(root);
            services.Start();
            var update = SceneBuilder.Build<UILauncherUpdate>(setup: u =>
            {
                var prompt = new GameObject("Prompt");
                prompt.SetActive(false);
                // The prompt is the update view's first child and stays inactive until the check
                // decides.
                prompt.transform.SetParent(u.transform);
            });
            // Waits, with a limit of 20, for a log line starting with Game version, which marks
            // the check as done.
            Services.Await(() => log.Any(l => l.StartsWith("Game version")), 20);
            Assert.Equal(newer, update.transform.GetChild(0).gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheDiscGolfMenuRestoresItsLanguageAndPlayLoadsTheGameSceneBehindAProgressBar()
    {
        Boot();
        SceneBuilder.Build<GenericPoseManager>(depth: 0);
        // A saved language index of 4 must come back as SPANISH when the menu starts.
        PlayerPrefs.SetInt("DiscGolfLanguage", 4);
        var menu = SceneBuilder.Build<DiscGolfMenu>();
        menu.loadingView.SetActive(false);
        Engine.Step();
        Assert.Equal("SPANISH", LocalizationManager.instance.CurrentLanguage());

        menu.OnPlay();
        Engine.RunFor(0.5f);
        Assert.True(menu.loadingView.activeSelf);
        // Half a second into loading, the bar stands between 0.2 and 0.3.
        Assert.InRange(menu.loadingFill.fillAmount, 0.2f, 0.3f);
        Assert.StartsWith("Loading", menu.loadingText.text);
        // Loading has to finish with build index 1 active within 2 s.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 2));
    }

    [Fact]
    public void TheBenchmarkStartsAnAutoWalkingUnhittableRunAndLogsTheFrameRate()
    {
        Boot();
        // Keyboard mode is switched off here, so the benchmark switching it back on can be seen.
        HandUITests.Poses().keyboardEnabled = false;
        var ui = SceneBuilder.Build<UIController>(depth: 0, setup: c =>
        {
            c.gameObject.AddComponent<Canvas>();
            c.uiIdleScreen = SceneBuilder.Build<UIIdleScreen>(parent: c.transform, depth: 0, setup: s => s.enabled = false).gameObject;
        });
        // The idle screen waiting for a user (its own running belongs to the game's flow).
        SceneBuilder.Build<IdleScreenController>(depth: 0, setup: i =>
        {
            i.enabled = false;
            // The idle controller is pointed at the same idle screen the UI holds.
            SceneBuilder.Set(i, "uiIdleScreen", ui.uiIdleScreen.GetComponent<UIIdleScreen>());
        });
        var player = SceneBuilder.Build<PlayerController>(depth: 0, setup: p => p.enabled = false);
        SceneBuilder.Build<Benchmark>();

        // Five seconds in, the benchmark has the player walking by itself, unhittable and in
        // keyboard mode.
        Engine.RunFor(5f);
        Assert.True(player.autoWalk && player.invincible && GenericPoseManager.instance.keyboardEnabled);
        // The run is given 31 s to log its completion. The last Benchmark line's final word is
        // then parsed in the invariant culture, so a decimal point reads the same under any
        // locale.
        Assert.True(Engine.RunUntil(() => log.Any(l => l.StartsWith("Benchmark completed")), 31));
        // The loop here runs 50 frames a second.
        Assert.InRange(float.Parse(log.Last(l => l.StartsWith("Benchmark")).Split(' ').Last(), System.Globalization.CultureInfo.InvariantCulture), 49.9f, 50.1f);
    }
}
