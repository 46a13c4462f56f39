using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Mibelia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZXing;

/// <summary>
/// The jobs that talk to the outside services, against their stand-in (stubs/Backend) started as a
/// program on this machine: GAME_HOSTS points every host the game names for them at it. The game
/// starts as the start program does, its first scene holding the service clients and the start menu
/// at its licence login; the tests begin behind the licence gate, which always refuses.
/// </summary>
public class ServiceTests : GameTest
{
    const string PlayerId = "a1b2c3d4e5f6";
    Process backend;
    readonly int port;

    public ServiceTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string address = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("GAME_HOSTS", string.Join(";",
            new[] { "api.backend.example", "app.game-service.example", "game-service.example", "api.openweathermap.org" }.Select(h => h + "=" + address)));
    }

    public override void Dispose()
    {
        if (backend != null && !backend.HasExited) backend.Kill();
        Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        SceneManager.AddToBuild("MainMenu", _ => { });
        MibevikData.playerId = MibevikData.playerName = MibevikData.authToken = "";
        MibevikData.Instance.latestPlayerName = "";
        Network.currentGameSessionId = null;
        base.Dispose();
    }

    /// <summary>Starts the services' stand-in on the port GAME_HOSTS names.</summary>
    void StartBackend()
    {
        var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backend.exe")}\" --port {port} --data \"{Path.Combine(dataRoot, "backend")}\"")
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        backend = Process.Start(start);
        backend.ErrorDataReceived += (_, e) => { };
        backend.BeginErrorReadLine();
        Assert.StartsWith("Backend stand-in listening", backend.StandardOutput.ReadLine());
    }

    /// <summary>The game as the start program starts it, the first scene (MainMenu) loaded with its objects.</summary>
    void StartGame(bool withBackend = true)
    {
        if (withBackend) StartBackend();
        Boot();
        SceneManager.AddToBuild("MainMenu", Host.MainMenu);
        SceneManager.LoadScene(0);
        Engine.Step();
    }

    /// <summary>Runs the loop, in real time for the answers to come, until the condition holds.</summary>
    static void Await(Func<bool> condition, float seconds = 15)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("No answer in " + seconds + " s.");
            Engine.Step();
            System.Threading.Thread.Sleep(2);
        }
    }

    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    [Fact]
    public void TheLicenceIsRefusedAndTheStartMenuStaysBehindTheGate()
    {
        PlayerPrefs.SetString("MibevikOnlineLicense", "any key at all");
        StartGame();
        var login = Find<OnlineLogin>();
        Await(() => login.statusText.text != "");
        Assert.Equal("License is invalid. Please try again.", login.statusText.text);
        var menu = Find<UIStartMenu>();
        Assert.True(menu.licenseLogin.activeSelf);
        Assert.False(menu.mainMenu.activeSelf);
        Assert.False(UIStartMenu.licenseChecked || UIStartMenu.canLoadGame);

        // A new licence typed in the licence settings is checked over GraphQL: refused, nothing kept.
        var manage = SceneBuilder.Build<UILicenseManagement>(parent: menu.transform);
        manage.inputField.text = new string('x', 19);
        manage.ApplyLicense();
        Await(() => manage.statusText.text != "");
        Assert.Equal("Error: License is invalid", manage.statusText.text);
        Assert.True(manage.inputField.interactable);
        Assert.Equal("any key at all", PlayerPrefs.GetString("MibevikOnlineLicense"));
        Assert.False(MibevikData.Instance.onlineLocationSet);
    }

    [Fact]
    public void PlayerLoginKeepsTheEmailAndThePasswordEncrypted()
    {
        StartGame();
        // A login panel of its own (not the start menu's), which hides itself when done.
        var login = SceneBuilder.Build<UIPlayerLogin>(setup: l => l.gameObject.AddComponent<Crypto>());
        login.startMenu = null;
        login.rememberMe.isOn = true;
        login.emailInput.text = "player@example.com";
        login.passwordInput.text = "wrong password";
        login.PlayerLogin();
        Await(() => login.statusText.text != "");
        Assert.Equal("Error: Please enter valid credentials", login.statusText.text);
        Assert.Equal("", PlayerPrefs.GetString("MibevikOnlinePlayerEmail"));

        login.passwordInput.text = "stand-in password";
        login.PlayerLogin();
        Await(() => !login.gameObject.activeSelf);
        Assert.Equal(("Demo Player", PlayerId), (MibevikData.playerName, MibevikData.playerId));
        Assert.Equal("player@example.com", PlayerPrefs.GetString("MibevikOnlinePlayerEmail"));
        Assert.DoesNotContain("stand-in", PlayerPrefs.GetString("MibevikOnlinePlayerPassword"));

        // Opened again, the panel reads back what was kept.
        login.emailInput.text = login.passwordInput.text = "";
        login.gameObject.SetActive(true);
        Assert.Equal(("player@example.com", "stand-in password"), (login.emailInput.text, login.passwordInput.text));
    }
}
