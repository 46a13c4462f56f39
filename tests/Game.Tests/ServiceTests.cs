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

/// <summary>
/// The jobs that talk to the outside services, against their stand-in (stubs/Backend) started as a
/// program on this machine: GAME_HOSTS points every host the game names for them at it. The game
/// starts as the start program does, its first scene holding the service clients and the start menu
/// at its licence login; the tests begin behind the licence gate, which always refuses.
/// </summary>
public class ServiceTests : GameTest
{
    const string PlayerId = "a1b2c3d4e5f6";
    readonly Services services;

    public ServiceTests() => services = new Services(dataRoot);

    public override void Dispose()
    {
        // The player and session statics start blank, and the level picked before a run is the first.
        MibevikData.playerId = MibevikData.playerName = MibevikData.authToken = "";
        MibevikData.Instance.latestPlayerName = "";
        (MibevikData.Instance.currentDifficultyLevel, MibevikData.Instance.latestUITutorialTime) = (0, 0);
        Network.currentGameSessionId = null;
        base.Dispose();
        services.Dispose();
    }

    void StartBackend() => services.Start();

    /// <summary>The game as the start program starts it, the first scene (MainMenu) loaded with its objects.</summary>
    void StartGame(bool withBackend = true)
    {
        if (withBackend) StartBackend();
        Boot();
        Services.LoadMainMenu();
    }

    static void Await(Func<bool> condition, float seconds = 15) => Services.Await(condition, seconds);

    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>The level scene beside the start's objects, its pose manager the start's own: once
    /// the service is reached, a guest comes, calibrates and picks a level, and the pre-game steps
    /// start a game at the service.</summary>
    static void StartRun()
    {
        var scene = MainScene.Build();
        GenericPoseManager.instance.decoder = Find<DebugPoseDecoder>();
        Await(() => Network.IsConnected);
        scene.ComeAndCalibrate();
        Await(() => !string.IsNullOrEmpty(Network.currentGameSessionId));
    }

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

    /// <summary>A leaderboard as a scene holds it: its tabs under the list layout.</summary>
    static UIScoreListGeneric ScoreList() => SceneBuilder.Build<UIScoreListGeneric>(setup: l =>
    {
        l.listLayout = new GameObject("Layout").transform;
        l.listLayout.SetParent(l.transform, false);
        for (int i = 0; i < 3; i++) SceneBuilder.Build<UIScoreTab>(parent: l.listLayout);
        (l.listColors, l.currentScoreColor) = (new[] { Color.white, Color.gray }, Color.yellow);
    });

    [Fact]
    public void SessionsStartAndEndOverRestAndTheTopListShowsThem()
    {
        StartGame();
        var rest = RestNetwork.instance;
        // The track's player; its run is over.
        var player = new GameObject("Player");
        player.SetActive(false);
        var run = player.AddComponent<PlayerController>();
        run.gameFinished = true;
        var score = SceneBuilder.Build<ScoreController>(depth: 0);
        Engine.Step();
        score.playerController = run;
        foreach (var (meters, stars) in new[] { (250, 50), (100, 20) })
        {
            // The idle screen starts the session once the pre-game steps are done.
            string previous = rest.sessionId;
            rest.StartCoroutine(rest.StartSession());
            Await(() => rest.sessionId != previous);
            (score.startTime, score.metersTravelled, score.points) = (Time.time, meters, stars);
            Engine.RunFor(30);
            score.SaveScores();
            Assert.Equal(meters + stars, MibevikData.Instance.latestScore);
        }
        Assert.Equal(rest.sessionId, rest.latestGuestSessionId);

        // The idle screen's top list: best first, the latest game highlighted.
        var list = ScoreList();
        bool asking = false;
        Await(() =>
        {
            // Asked again until the last game's end has reached the service.
            if (!asking) { asking = true; rest.StartCoroutine(rest.GetScores(MibevikData.leaderboardId, s => { list.PopulateScoreListWithQuery(s); asking = false; })); }
            return list.scoreTabs[1].gemsText.text == "120";
        });
        Assert.Equal(new[] { "300", "120", "" }, list.scoreTabs.Select(t => t.gemsText.text));
        Assert.Equal(new[] { "Guest", "Guest", "" }, list.scoreTabs.Select(t => t.timeText.text));
        Assert.Equal(Color.yellow, list.scoreTabs[1].tabImage.color);
    }

    [Fact]
    public void AGuestScoreIsShownAsAQrCodeAndFoundClaimedOnceThePlayerClaimsIt()
    {
        StartGame();
        var network = Network.instance;
        StartRun();
        network.FinishSession(250, 40, 12, 1.5f, "", "events", "meta");
        Await(() => network.latestCallbackUrl != "");

        var identification = SceneBuilder.Build<UIUserIdentification>();
        Assert.True(identification.qrDisplay.activeSelf);
        // The code shown is the score's callback URL, which the player opens on a phone.
        string code = network.latestCallbackUrl;
        Assert.Equal(network.GetComponent<QRFunctions>().generateQR(code).GetPixels32(), ((Texture2D)identification.qrCodeImage.texture).GetPixels32());

        // The score screen asks whether the score is claimed, before and after the player's phone opens the code.
        var scoreScreenObject = new GameObject("ScoreScreen");
        scoreScreenObject.SetActive(false);
        var scoreScreen = scoreScreenObject.AddComponent<UIScoreScreen>();
        string scoreId = network.GetLatestGuestScoreId();
        foreach (bool claimed in new[] { false, true })
        {
            if (claimed) new WebClient().DownloadString(code + "?player=" + PlayerId);
            bool answered = false;
            network.CheckIfScoreClaimedByUser(scoreId, r => { scoreScreen.SaveScoreLink(r); answered = true; });
            Await(() => answered);
            Assert.Equal(claimed ? "Demo Player" : "", MibevikData.Instance.latestPlayerName);
            Assert.Equal(claimed ? "" : scoreId, network.GetLatestGuestScoreId());
        }
    }

    [Fact]
    public void TheIdleScreenShowsTheWeatherReadAtTheStart()
    {
        StartGame();
        Await(() => WeatherReader.instance.latestOwsResponse != null);
        var weather = SceneBuilder.Build<UIWeather>();
        weather.SetWeatherOws(WeatherReader.instance.GetCurrentWeatherOws());
        Assert.Equal(new[] { "Helsinki", "4", "4.6", "broken clouds" },
            new[] { weather.placeText, weather.temperatureText, weather.windText, weather.descriptionText }.Select(t => t.text));
    }

    [Fact]
    public void NameDaysAndNotableDaysComeFromTheirDataFiles()
    {
        Boot();
        LocalizationManager.instance.ChangeLang("FINNISH");
        var notable = SceneBuilder.Build<NotableDays>();
        Engine.Step();
        // Feed dates are Finnish midnights, kept under the day they name in any time zone; both feeds fill one table.
        DateTime Day(int month, int day) => new DateTime(2026, month, day);
        Assert.Equal(("Lucia Day", "Christmas Eve", ""), (notable.GetNotableForDay(Day(12, 13)), notable.GetNotableForDay(Day(12, 24)), notable.GetNotableForDay(Day(12, 1))));

        var ticker = SceneBuilder.Build<UINameDays>();
        var today = NameDays.GetNameDay(DateTime.Now.Day, DateTime.Now.Month);
        Assert.Equal(today == null ? "" : string.Join(", ", today.official_names), ticker.namesText.text);
        Assert.Equal(today == null ? "" : notable.GetNotableDay(), ticker.notableDayText.text);
    }

    /// <summary>The QR reader opened while the camera shows a code: no camera here, so the frame comes from the camera helper.</summary>
    static UIWebcamQrReader ShowCode(string text)
    {
        var decoder = Find<PoseNetPoseDecoder>() ?? SceneBuilder.Build<PoseNetPoseDecoder>();
        (decoder.enabled, decoder.cam) = (false, null);
        decoder.remoteCam = Network.instance.GetComponent<QRFunctions>().generateQR(text);
        var reader = SceneBuilder.Build<UIWebcamQrReader>();
        Await(() => !reader.gameObject.activeSelf);
        return reader;
    }

    [Fact]
    public void AQrCodeShownToTheCameraLogsThePlayerIn()
    {
        StartGame();
        var reader = ShowCode("https://app.playerportal.example/p/" + PlayerId);
        Assert.Equal((PlayerId, "Demo Player"), (MibevikData.playerId, MibevikData.playerName));
        Assert.Equal("Hello Demo Player!", reader.nameText.text);
    }

    [Fact]
    public void WhenNothingAnswersTheClientsSaySoAndTheLicenceCheckRetries()
    {
        PlayerPrefs.SetString("MibevikOnlineLicense", "any key at all");
        StartGame(withBackend: false);
        var login = Find<OnlineLogin>();
        Await(() => login.statusText.text != "");
        Assert.Equal("Something went wrong. Please try again.\n\nRetrying...", login.statusText.text);
        Assert.False(Network.IsConnected);
        Assert.Null(WeatherReader.instance.GetCurrentWeatherOws());

        var playerLogin = SceneBuilder.Build<UIPlayerLogin>();
        (playerLogin.emailInput.text, playerLogin.passwordInput.text) = ("player@example.com", "stand-in password");
        playerLogin.PlayerLogin();
        Await(() => playerLogin.statusText.text != "");
        Assert.StartsWith("Error: ", playerLogin.statusText.text);
        Assert.Equal("", MibevikData.playerId);

        var list = ScoreList();
        bool answered = false;
        RestNetwork.instance.StartCoroutine(RestNetwork.instance.GetScores("", s => { list.PopulateScoreListWithQuery(s); answered = true; }));
        Await(() => answered);
        Assert.Equal("999", list.scoreTabs[0].gemsText.text);

        // The service comes up: the licence check, tried again 30 s later, is answered and refused.
        StartBackend();
        Engine.RunFor(30);
        Await(() => login.statusText.text.StartsWith("License is invalid"));
    }

    [Fact]
    public void ARunGivenUpOnTheTrackIsSentAsLeftEarly()
    {
        StartGame();
        StartRun();
        // On the track for a while, then given up.
        Engine.RunFor(20f);
        Input.PressKeys(KeyCode.Escape);
        Await(() => services.Answered("leaveGameEarly"));
    }

    [Fact]
    public void ErrorAnswersLeaveNothingStaleOnScreen()
    {
        StartGame();
        // A finish the service refuses (this game is already finished) clears the last guest
        // score, so the sign-in panel shows no earlier QR code and closes.
        var network = Network.instance;
        StartRun();
        network.FinishSession(250, 40, 12, 1.5f, "", "events", "meta");
        Await(() => network.latestCallbackUrl != "");
        network.FinishSession(250, 40, 12, 1.5f, "", "events", "meta");
        Await(() => network.latestCallbackUrl == "");
        Assert.False(SceneBuilder.Build<UIUserIdentification>().gameObject.activeSelf);

        // A player code the service doesn't know: greeted without a name.
        var reader = ShowCode("https://app.playerportal.example/p/000000000000");
        Assert.Equal(("", "Hello!"), (MibevikData.playerName, reader.nameText.text));

        // Weather for a town the service doesn't know: nothing to show.
        JSONHandler.instance.currentConfig.AdditionalSettings.weatherTown = "Atlantis";
        WeatherReader.instance.latestOwsResponse = null;
        string error = null;
        Application.LogCallback onLog = (message, _, type) => { if (message.Contains("Atlantis")) error = message; };
        Application.logMessageReceived += onLog;
        Assert.Null(WeatherReader.instance.GetCurrentWeatherOws());
        Await(() => error != null);
        Application.logMessageReceived -= onLog;
        Assert.Contains("HTTP Error", error);
        Assert.Null(WeatherReader.instance.GetCurrentWeatherOws());
    }
}

/// <summary>The outside services' stand-in (stubs/Backend) as a program on this machine: GAME_HOSTS
/// points every host the game names for them at its port.</summary>
public sealed class Services : IDisposable
{
    readonly int port;
    readonly string data;
    readonly System.Collections.Generic.List<string> answers = new System.Collections.Generic.List<string>();
    Process backend;

    public Services(string dataRoot)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        data = Path.Combine(dataRoot, "backend");
        string address = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("GAME_HOSTS", string.Join(";",
            new[] { "api.backend.example", "app.game-service.example", "game-service.example", "api.openweathermap.org", "downloads.example" }.Select(h => h + "=" + address)));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        // Other tests load the first scene empty.
        SceneManager.AddToBuild("MainMenu", _ => { });
        if (backend != null && !backend.HasExited) { backend.Kill(); backend.WaitForExit(); }
    }

    /// <summary>Starts the stand-in on the port GAME_HOSTS names.</summary>
    public void Start()
    {
        var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backend.exe")}\" --port {port} --data \"{data}\"")
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        backend = Process.Start(start);
        backend.ErrorDataReceived += (_, e) => { Console.WriteLine(e.Data); lock (answers) answers.Add(e.Data); };
        backend.BeginErrorReadLine();
        Assert.StartsWith("Backend stand-in listening", backend.StandardOutput.ReadLine());
    }

    /// <summary>Whether the stand-in has answered a GraphQL request for the field.</summary>
    public bool Answered(string field)
    {
        lock (answers) return answers.Any(a => a != null && a.EndsWith(" " + field + " answered"));
    }

    /// <summary>Loads the first scene (MainMenu) with its objects, the service clients among them, after the start.</summary>
    public static void LoadMainMenu()
    {
        SceneManager.AddToBuild("MainMenu", Host.MainMenu);
        SceneManager.LoadScene(0);
        Engine.Step();
    }

    /// <summary>Runs the loop in real time, as the answers come in real time, until the condition holds.</summary>
    public static void Await(Func<bool> condition, float seconds = 15)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("No answer in " + seconds + " s.");
            Engine.Step();
            System.Threading.Thread.Sleep(20);
        }
    }
}
