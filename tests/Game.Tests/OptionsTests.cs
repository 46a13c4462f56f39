/*
 * Tests the options menu, the options panel, the first-launch language picker and the two
 * exercise-program menus, each on a booted game. Each test builds its scene objects with
 * SceneBuilder, drives them through the components' own button, input and save methods, then calls
 * Restart and checks what a second launch shows. ProgramMenu builds the layout both program menus
 * read: an ExerciseList of rows and two side buttons. CustomMenu adds a target scene and a hidden
 * pain scale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mibelia;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Options, language choice and the exercise-program builder, on the started game.</summary>
public class OptionsTests : JobTest
{
    /// <summary>
    /// With no strings the selector's list starts empty; UIOptions fills the window-mode one
    /// itself, which is why a later test can read "Kyllä" from it.
    /// </summary>
    static UIOptionSelector Selector(params string[] options) => SceneBuilder.Build<UIOptionSelector>(setup: s => s.options = options);

    /// <summary>Starts the game again, as the next launch does (PlayerPrefs and files stay).</summary>
    static void Restart()
    {
        // Reset runs before ForgetSharedData and Boot, so the second launch sees only what
        // PlayerPrefs and files on disk kept from the first.
        Engine.Reset();
        ForgetSharedData();
        Boot();
    }

    /// <summary>An exercise-program menu as its scene holds it: the rows in their list under it,
    /// side buttons with their images.</summary>
    static T ProgramMenu<T>(Action<T> setup) where T : Component => SceneBuilder.Build<T>(setup: menu =>
    {
        var list = new GameObject("ExerciseList");
        list.transform.SetParent(menu.transform, false);
        // Eight rows are needed because Level 3 in the level-menu test shows eight active rows at
        // once.
        for (int i = 0; i < 8; i++) SceneBuilder.Build<UIExerciseElement>(parent: list.transform);
        // Set fills the menu's field by its name, "exerciseList", with the row list.
        SceneBuilder.Set(menu, "exerciseList", list);
        foreach (var side in new[] { "sideLeft", "sideRight" })
        {
            var button = new GameObject(side);
            // Each side button gets an Image as well as its Button.
            button.AddComponent<UnityEngine.UI.Image>();
            SceneBuilder.Set(menu, side, button.AddComponent<UnityEngine.UI.Button>());
        }
        // The caller's setup runs last, after the list and side buttons exist.
        setup(menu);
    });

    static UICustomOptions CustomMenu() => ProgramMenu<UICustomOptions>(menu =>
    {
        menu.sceneToLoad = "Level1";
        menu.painScale = SceneBuilder.Build<UIMousePainScale>(parent: menu.transform).gameObject;
        // The pain scale starts hidden; a startup program must switch it on before play can go on.
        menu.painScale.SetActive(false);
    });

    [Fact]
    public void AppliedOptionsSetLanguageWindowModeCameraAndTrackingAndTheNextStartKeepsThem()
    {
        Boot();
        SceneBuilder.Build<PoseNetPoseDecoder>().enabled = false;
        var options = SceneBuilder.Build<UIOptions>(setup: o =>
        {
            o.language = Selector("English", "Suomi", "", "Hebrew", "Español", "Русский");
            o.windowMode = Selector();
            o.cloud = Selector("On", "Off");
            o.trackingType = Selector("Full body", "Upper body");
            o.cameraSelection = Selector("Front camera", "USB camera");
        });
        // The config's window mode (3, windowed) shows as full screen "No", its tracking as upper body.
        Assert.Equal(("No", "Upper body"), (options.windowMode.optionText.text, options.trackingType.optionText.text));

        // Each selector is moved one step from its shown value; none of this takes effect until
        // Apply.
        options.language.RightButton();
        options.windowMode.LeftButton();
        options.cameraSelection.RightButton();
        options.trackingType.RightButton();
        options.Apply();
        // Stepping right from "English" reaches "Suomi", which Apply sets as FINNISH.
        Assert.Equal("FINNISH", LocalizationManager.instance.CurrentLanguage());
        Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
        Assert.False(JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode);
        Assert.Equal("USB camera", PlayerPrefs.GetString("MibevikSelectedCameraName"));

        // Language and window mode must come back from what Apply kept, not from the selectors.
        Restart();
        Engine.RunFor(0.5f);
        Assert.Equal("FINNISH", LocalizationManager.instance.CurrentLanguage());
        Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
    }

    [Fact]
    public void TheOptionsPanelShowsTheSavedDifficultyAndVolumeAndKeepsNewOnesInTheSaveAndConfig()
    {
        Boot();
        var save = SaveController.instance.gameSave;
        // Level 4 shows as the hard toggle; the easy toggle later writes level 2.
        save.difficultyLevel = 4;
        save.volumeAmount = 0.3f;
        var panel = SceneBuilder.Build<UIOptionsPanel>();
        Engine.Step();
        Assert.True(panel.hard.isOn);
        Assert.Equal(0.3f, panel.audioVolume.value);

        // The toggles are one group: picking easy turns hard off.
        panel.hard.isOn = false;
        panel.easy.isOn = true;
        // UpdateDifficultyValue is called by hand after the toggles change; it writes level 2 to
        // both the save and the config.
        panel.UpdateDifficultyValue();
        panel.audioVolume.value = 0.8f;
        Engine.Step();
        Assert.Equal((2, 2), (save.difficultyLevel, JSONHandler.instance.currentConfig.GameSettings.difficultyLevel));
        Assert.Equal(0.8f, save.volumeAmount);
        AudioController.masterMixer.GetFloat("masterVolume", out float decibels);
        // The save keeps the slider's linear 0.8, while the mixer gets decibels: 20·log10(0.8) ≈
        // -1.938, compared to three decimals.
        Assert.Equal(20 * Mathf.Log10(0.8f), decibels, 3);
    }

    [Fact]
    public void OnFirstLaunchTheLanguagePickerShowsAndItsChoiceChangesTheTextsForGood()
    {
        Boot();
        // The picker sits under a LanguageSelection parent because choosing a language deactivates
        // that parent.
        var picker = SceneBuilder.Build<UILanguageSelect>(parent: new GameObject("LanguageSelection").transform);
        // Canvases off and alpha 0 let the test see the first launch turn the selection canvas on
        // and raise the alpha to 1 within 0.5 s.
        picker.selectionCanvas.enabled = picker.mainMenuCanvas.enabled = false;
        picker.canvasGroup.alpha = 0;
        Engine.RunFor(0.5f);
        Assert.True(picker.selectionCanvas.enabled);
        Assert.Equal(1, picker.canvasGroup.alpha);

        // Index 1 is Finnish, as the "Kyllä" read back shows.
        picker.SelectLanguage(1);
        Assert.False(picker.transform.parent.gameObject.activeSelf);
        Assert.True(picker.mainMenuCanvas.enabled);
        var options = SceneBuilder.Build<UIOptions>(setup: o => o.windowMode = Selector());
        Assert.Equal("Kyllä", options.windowMode.options[0]);

        // The next launch keeps Finnish and skips the picker.
        Restart();
        picker = SceneBuilder.Build<UILanguageSelect>(parent: new GameObject("LanguageSelection").transform);
        // On the second launch the canvas stays off, because the language is already kept.
        picker.selectionCanvas.enabled = false;
        Engine.RunFor(0.5f);
        Assert.False(picker.selectionCanvas.enabled);
        Assert.False(picker.transform.parent.gameObject.activeSelf);
        Assert.Equal("Ei", LocalizationManager.instance.GetText("UI_NO"));
    }

    [Fact]
    public void AProgramBuiltInTheMenuIsSavedReadBackAndRunAtTheNextStart()
    {
        Boot();
        var menu = CustomMenu();
        // The dropdown's listener is wired by hand so that setting its value below runs
        // OnAddableExerciseChange.
        menu.addExerDropdown.onValueChanged.AddListener(menu.OnAddableExerciseChange);
        Engine.Step();
        // First launch: the default program.
        Assert.Equal("Run and Walk", menu.exerciseElements[0].exerciseName.text);

        menu.AddExercisePopup();
        // The value is Squat's index in currentUnselected, the list the dropdown offers.
        menu.addExerDropdown.value = menu.currentUnselected.FindIndex(e => e.name == "Squat");
        menu.repsAdd.text = "12";
        menu.AddExercise();
        // The side choice is saved as a SelectedSide row with -1 repetitions.
        menu.SelectSide(true);
        menu.programNameInput.text = "Knees";
        menu.SaveExercises();
        menu.AutorunProgram();
        Assert.Equal("Squat", menu.exerciseElements[1].exerciseName.text);

        // Kept as Base64 of the programs' JSON by name (the two examples too).
        var saved = JsonConvert.DeserializeObject<Dictionary<string, ExerciseCustom[]>>(
            Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("RehabooSavedExercises"))));
        // The saved dictionary also holds the two example programs beside Knees.
        Assert.Equal(new[] { "Example1", "Example2", "Knees" }, saved.Keys.OrderBy(k => k));
        Assert.Equal(new[] { "Run and Walk:0", "Squat:12", "SelectedSide:-1" }, saved["Knees"].Select(e => e.name + ":" + e.repetitions));

        // A config that runs the program at start: straight to the game once the pain is given.
        File.WriteAllText("DefaultConfig.json", "{\"ProSettings\": {\"loadProgramAtStartup\": true}}");
        Restart();
        SceneBuilder.Build<GenericPoseManager>(depth: 0);
        menu = CustomMenu();
        Engine.Step();
        Assert.Equal(saved["Knees"], MibevikData.Instance.exercises);
        // The side line is stripped before comparing; the default row shows "Run and Walk" but is
        // written here as "Walk and run".
        Assert.Equal("<b>Knees</b>\nWalk and run\nSquat: 12\n", MibevikData.Instance.programString.Replace("<b>Side: Left</b>\n", ""));
        Assert.True(menu.painScale.activeSelf);
        // Pain level 3 is stored as painBefore, and Level1 loads within 0.5 s.
        menu.painScale.GetComponent<UIMousePainScale>().SelectPainLevel(3);
        Engine.RunFor(0.5f);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        Assert.Equal(3, MibevikData.Instance.painBefore);
    }

    [Fact]
    public void TheLevelMenuShowsEachLevelsExercisesAndKeepsAnEditedLevelForTheNextVisit()
    {
        // Builds the level menu, gives the dropdown six entries and wires OnExerciseChange;
        // setting value 3 then picks "Level 3".
        UIOptionsSingapore Menu()
        {
            var menu = ProgramMenu<UIOptionsSingapore>(m => { });
            Engine.Step();
            menu.dropdown.AddOptions(new List<string> { "Warm up", "Level 1", "Level 2", "Level 3", "Level 4", "Level 5" });
            menu.dropdown.onValueChanged.AddListener(menu.OnExerciseChange);
            menu.dropdown.value = 3;
            return menu;
        }
        // Lists only active rows as name:minimum:repetitions, so a removed row drops out.
        string Rows(UIOptionsSingapore m) => string.Join(",", m.exerciseElements.Where(e => e.gameObject.activeSelf).Select(e => e.exerciseName.text + ":" + e.rangeMinInput.text + ":" + e.repsInput.text));
        Boot();
        var menu = Menu();
        Assert.Equal("Level 3", menu.levelName.text);
        Assert.Equal("Abduction:80:10,Flexion:80:10,Internal rotation:20:10,External rotation:20:10,Walking:0:0,Squatting:0:0,Climbing:0:0,Bend:0:0", Rows(menu));

        // A row keeps its minimum between the exercise's range start and the chosen maximum.
        var abduction = menu.exerciseElements[0];
        // 10 lies below Abduction's range start, so the row raises it to 45 when the input-changed
        // handler runs.
        abduction.rangeMinInput.text = "10";
        abduction.OnInputChanged("1");
        abduction.repsInput.text = "15";
        abduction.OnInputChanged("3");
        // Removes the eighth row, Bend.
        menu.exerciseElements[7].RemoveExercise();
        menu.SaveExercises();
        Assert.Equal("Abduction:45:15,Flexion:80:10,Internal rotation:20:10,External rotation:20:10,Walking:0:0,Squatting:0:0,Climbing:0:0", Rows(menu));

        Restart();
        menu = Menu();
        Assert.Equal("Abduction:45:15,Flexion:80:10,Internal rotation:20:10,External rotation:20:10,Walking:0:0,Squatting:0:0,Climbing:0:0", Rows(menu));
        // Level 2 holds six exercises.
        menu.dropdown.value = 2;
        Assert.Equal(6, menu.currentExercises.Count);
    }
}
