// The start: does what the Unity player does before the game's own code runs. It names the
// build's scenes, registers the prefabs that code loads by name, creates the persistent root
// object with GameController (whose Awake adds the other controllers), loads the first scene with
// those of its objects that the start reaches (the service clients, the start menu at its licence
// login) and runs the player loop in real time until Application.Quit() or the end of standard
// input. Each line typed on standard input is a key press: a KeyCode name such as "Escape", "F1"
// or "Tab", or keys held together such as "LeftControl+Q".
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using GraphQlClient.Core;
using Mibelia;
using ReadyPlayerMe;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    static int Main(string[] args)
    {
        Boot();
        SceneManager.AddToBuild("MainMenu", MainMenu);
        SceneManager.LoadScene(0);

        var keys = new ConcurrentQueue<KeyCode[]>();
        bool inputEnded = false;
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var parsed = line.Split('+').Select(k => Enum.TryParse(k.Trim(), true, out KeyCode key) ? key : KeyCode.None).Where(k => k != KeyCode.None).ToArray();
                if (parsed.Length > 0) keys.Enqueue(parsed);
                else if (line.Trim() != "") Console.Error.WriteLine("Unknown key: " + line);
            }
            inputEnded = true;
        }) { IsBackground = true }.Start();

        Engine.Run(() =>
        {
            if (keys.TryDequeue(out var pressed))
            {
                Input.PressKeys(pressed);
                return true;
            }
            return !inputEnded;
        });
        return 0;
    }

    /// <summary>
    /// The engine's part of the start: the build's scenes, the prefabs loaded by name and the
    /// persistent root object with GameController. The tests start the game through it too.
    /// </summary>
    public static GameObject Boot()
    {
        // Build order, as SceneController.Scenes gives it.
        foreach (var scene in new[] { "MainMenu", "Map", "Score", "Level1" })
        {
            SceneManager.AddToBuild(scene);
        }
        Engine.Initialize();

        var competitionManager = new GameObject("CompetitionManager");
        competitionManager.SetActive(false);
        competitionManager.AddComponent<CompetitionManager>();
        Resources.Register("Prefabs/CompetitionManager", competitionManager);

        // The root object carries the music source, routed through the master mixer, which
        // AudioController takes from it.
        var root = new GameObject("GameController");
        root.AddComponent<AudioSource>().outputAudioMixerGroup = new UnityEngine.Audio.AudioMixer("MasterMixer", "Music", "Sound").FindMatchingGroups("Music")[0];
        root.AddComponent<GameController>();
        return root;
    }

    /// <summary>
    /// The first scene's objects that the start reaches (engine scenes are not written): the pose
    /// manager, the GraphQL client (Network, its query asset from Resources/GraphQL/Rehaboo) and
    /// the REST client, and the start menu, which shows its licence login until a licence passes.
    /// </summary>
    public static void MainMenu(Scene scene)
    {
        new GameObject("GenericPoseManager").AddComponent<GenericPoseManager>();
        var network = new GameObject("Network");
        network.AddComponent<QRFunctions>();
        var api = ScriptableObject.CreateInstance<GraphApi>();
        JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("GraphQL/Rehaboo").text, api);
        network.AddComponent<Network>().rehabooReference = api;
        new GameObject("RestNetwork").AddComponent<RestNetwork>();

        var menu = new GameObject("StartMenu");
        menu.SetActive(false);
        GameObject Panel(string name, GameObject parent, bool active = false) { var go = new GameObject(name); go.SetActive(active); go.transform.SetParent(parent.transform, false); return go; }
        var start = menu.AddComponent<UIStartMenu>();
        (start.eula, start.licenseLoginPortrait, start.mainMenu, start.options, start.optionsButton) = (Panel("Eula", menu), Panel("LicenseLoginPortrait", menu), Panel("MainMenu", menu), Panel("Options", menu), Panel("OptionsButton", menu));
        start.characterSelection = Panel("CharacterSelection", menu);
        start.characterSelection.AddComponent<UICharacterSelection>().readyPlayerMe = Panel("ReadyPlayerMe", start.characterSelection).AddComponent<UIReadyPlayerMe>();
        start.licenseLogin = Panel("LicenseLogin", menu);
        var login = start.licenseLogin.AddComponent<OnlineLogin>();
        login.statusText = Panel("Status", start.licenseLogin, true).AddComponent<TextMeshProUGUI>();
        login.inputField = Panel("LicenseInput", start.licenseLogin, true).AddComponent<TMP_InputField>();
        menu.SetActive(true);
    }
}
