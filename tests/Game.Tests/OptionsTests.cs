using System;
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
    static UIOptionSelector Selector(params string[] options) => SceneBuilder.Build<UIOptionSelector>(setup: s => s.options = options);

    /// <summary>Starts the game again, as the next launch does (PlayerPrefs and files stay).</summary>
    static void Restart()
    {
        Engine.Reset();
        Boot();
    }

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

        options.language.RightButton();
        options.windowMode.LeftButton();
        options.cameraSelection.RightButton();
        options.trackingType.RightButton();
        options.Apply();
        Assert.Equal("FINNISH", LocalizationManager.instance.CurrentLanguage());
        Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
        Assert.False(JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode);
        Assert.Equal("USB camera", PlayerPrefs.GetString("MibevikSelectedCameraName"));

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
        save.difficultyLevel = 4;
        save.volumeAmount = 0.3f;
        var panel = SceneBuilder.Build<UIOptionsPanel>();
        Engine.Step();
        Assert.True(panel.hard.isOn);
        Assert.Equal(0.3f, panel.audioVolume.value);

        // The toggles are one group: picking easy turns hard off.
        panel.hard.isOn = false;
        panel.easy.isOn = true;
        panel.UpdateDifficultyValue();
        panel.audioVolume.value = 0.8f;
        Engine.Step();
        Assert.Equal((2, 2), (save.difficultyLevel, JSONHandler.instance.currentConfig.GameSettings.difficultyLevel));
        Assert.Equal(0.8f, save.volumeAmount);
        AudioController.masterMixer.GetFloat("masterVolume", out float decibels);
        Assert.Equal(20 * Mathf.Log10(0.8f), decibels, 3);
    }

    [Fact]
    public void OnFirstLaunchTheLanguagePickerShowsAndItsChoiceChangesTheTextsForGood()
    {
        Boot();
        var picker = SceneBuilder.Build<UILanguageSelect>(parent: new GameObject("LanguageSelection").transform);
        picker.selectionCanvas.enabled = picker.mainMenuCanvas.enabled = false;
        picker.canvasGroup.alpha = 0;
        Engine.RunFor(0.5f);
        Assert.True(picker.selectionCanvas.enabled);
        Assert.Equal(1, picker.canvasGroup.alpha);

        picker.SelectLanguage(1);
        Assert.False(picker.transform.parent.gameObject.activeSelf);
        Assert.True(picker.mainMenuCanvas.enabled);
        var options = SceneBuilder.Build<UIOptions>(setup: o => o.windowMode = Selector());
        Assert.Equal("Kyllä", options.windowMode.options[0]);

        // The next launch keeps Finnish and skips the picker.
        Restart();
        picker = SceneBuilder.Build<UILanguageSelect>(parent: new GameObject("LanguageSelection").transform);
        picker.selectionCanvas.enabled = false;
        Engine.RunFor(0.5f);
        Assert.False(picker.selectionCanvas.enabled);
        Assert.False(picker.transform.parent.gameObject.activeSelf);
        Assert.Equal("Ei", LocalizationManager.instance.GetText("UI_NO"));
    }
}
