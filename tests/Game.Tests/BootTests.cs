/*
 * Checks start-up in two ways: in process through GameTest's Boot, and as a separate host run
 * under mono with a config path, judged by what it prints. The in-process test refreshes the
 * controllers once more after boot and runs frames, so a refresh that made copies would fail the
 * one-of-each check. The host test uses the test's data folder as its working directory and
 * GAME_DATA_ROOT, and ends the run through its standard input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Mibelia;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootAddsEachControllerOnceAndLoadsTheFallbackConfig()
    {
        Boot();
        GameController.instance.RefreshControllers();
        Engine.RunFor(0.1f);

        foreach (var type in new[] { typeof(Logger), typeof(SceneController), typeof(SaveController), typeof(DayTimeController), typeof(AudioController),
            typeof(LocalizationManager), typeof(JSONHandler), typeof(CMDScript), typeof(ScoreEngine), typeof(CompetitionManager), typeof(WeatherReader) })
        {
            // FindObjectsOfType counts every live object of the type, so exactly one means neither
            // boot nor the extra refresh made a second copy.
            Assert.Single(UnityEngine.Object.FindObjectsOfType(type));
        }
        // No config on the command line and no DefaultConfig.json: the one in Resources.
        Assert.Equal("default", JSONHandler.instance.currentConfig.GameSettings.name);
        Assert.Equal("ENGLISH", LocalizationManager.instance.CurrentLanguage());
        Assert.Equal(new[] { "Vaikea", "Helppo" }, MibevikData.Instance.DifficultyLevels.Select(d => d.name));
        Assert.NotNull(NameDays.GetNameDay(24, 12));
    }

    [Fact]
    public void StartLoadsTheConfigNamedOnTheCommandLineAndQuitsOnEscape()
    {
        string config = Path.Combine(dataRoot, "config.json");
        File.WriteAllText(config, "{\"GameSettings\": {\"name\": \"clinic\", \"language\": \"Finnish\"}}");
        // Both paths are quoted so that spaces in them survive; the host is looked for beside the
        // test assembly.
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe") + "\" \"" + config + "\"")
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dataRoot,
        };
        start.EnvironmentVariables["GAME_DATA_ROOT"] = dataRoot;
        using (var host = Process.Start(start))
        {
            // Standard error is drained asynchronously while standard output is read to its end,
            // so neither pipe can fill up and block the host.
            var errors = host.StandardError.ReadToEndAsync();
            // Three seconds give the host time to boot before the key line arrives.
            System.Threading.Thread.Sleep(3000);
            host.StandardInput.WriteLine("Escape");
            string output = host.StandardOutput.ReadToEnd();
            // Fails if the host hasn't exited within 30 s of being sent Escape.
            Assert.True(host.WaitForExit(30000));
            Assert.Contains("Loaded config", output);
            Assert.Contains("Set language from config: Finnish", output);
            Assert.Contains("Application.Quit", output);
        }
    }
}
