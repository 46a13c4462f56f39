using System.Collections;
using System.IO;
using UnityEngine;
using Mibelia;

namespace Mibelia
{
    /// <summary>
    /// Handler for the json file. Give the .json and the code uses variales in it to change game behaviors. Parameters
    /// are set and read on the "Settings" folder on your device.
    /// </summary>
    public class JSONHandler : MonoBehaviour
    {
        public static JSONHandler instance;
        private string path;
        private TextAsset jsonAsset;
        public ConfigurationJSON currentConfig;
        public JalrarexJson jalrarexInputJson;
        public string jalrarexPath;
        public bool loopGame;

        /// <summary>
        /// The first instance survives scene loads, and any later copy destroys its whole
        /// GameObject, so only one handler ever holds the loaded config.
        /// </summary>
        private void Awake()
        {
            // Singleton pattern.
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
                return;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }
        }

        /// <summary>
        /// SaveController may not exist yet; the difficulty is synced again every frame in Update.
        /// </summary>
        private void Start()
        {
            if (SaveController.instance)
            {
                SaveController.instance.gameSave.difficultyLevel = currentConfig.GameSettings.difficultyLevel;
            }
        }


        /// <summary>
        /// The config is the source of truth: any change made to the save's difficulty elsewhere is
        /// overwritten here on the next frame.
        /// </summary>
        private void Update()
        {
            if (SaveController.instance && SaveController.instance.gameSave.difficultyLevel != currentConfig.GameSettings.difficultyLevel)
            {
                SaveController.instance.gameSave.difficultyLevel = currentConfig.GameSettings.difficultyLevel;
            }
        }

        /// <summary>
        /// Load proscription input file from a certain path to get correct patient parameters.
        /// </summary>
        /// <param name="path">File path in format 'projectroot/input_data/*</param>
        public void LoadInputJson(string path)
        {
            // Throws if the file is missing; nothing below runs in that case.
            string json = File.ReadAllText(path);
            //Dynamic path here. Each game session was loaded using input json
            this.jalrarexPath = path;

            Debug.Log("Loaded jalrarex input");
            Debug.Log(json);
            JalrarexJson jalrarexInput = JsonUtility.FromJson<JalrarexJson>(json);
            this.jalrarexInputJson = jalrarexInput;

            // Prescription input always switches pro mode off before the patient values are
            // applied.
            MibevikData.Instance.SetMode(false);
            //Location Id to MIBEVIK-API
            MibevikData.locationId = jalrarexInput.GameSettings.LocationId;
            Debug.Log($"Scores saving for location: [{MibevikData.locationId}]");
            //Program number from the input file
            MibevikData.Instance.program = (Program)jalrarexInput.GameSettings.Program;
            //Language in Finnish -> 02
            MibevikData.language = jalrarexInput.GameSettings.Language;

            // The game configuration in this path always comes from the bundled resource, not from
            // the input file.
            jsonAsset = Resources.Load<TextAsset>("testpackage");

            ConfigurationJSON resultObj = JsonUtility.FromJson<ConfigurationJSON>(jsonAsset.text);

            this.currentConfig = resultObj;
        }


        public void LoadJson(string name)
        {
            path = name;
            // reading text data from disc and sending it for parsing
            string json = File.ReadAllText(name);

            Debug.Log("Loaded config");

            ConfigurationJSON resultObj = JsonUtility.FromJson<ConfigurationJSON>(json);

            this.currentConfig = resultObj;

            // A duration of zero means no time limit, so the game loops. The flag is only ever set
            // here, never cleared.
            if (currentConfig.TrainingParameters.duration == 0)
            {
                loopGame = true;
            }

            // A location set online takes priority over the one in the config file.
            if(!MibevikData.Instance.onlineLocationSet)
            {
                MibevikData.scoreLocation = resultObj.NetworkSettings.scoreLocation;
                MibevikData.locationId = resultObj.NetworkSettings.scoreLocationId;
                MibevikData.totemId = resultObj.NetworkSettings.totemId;
            }

            // Language is applied in a coroutine because LocalizationManager may not exist yet.
            StartCoroutine(UpdateLanguage());
        }

        /// <summary>
        /// Same steps as the path overload, but the config comes from an already loaded asset.
        /// </summary>
        public void LoadJson(TextAsset json)
        {
            this.jsonAsset = json;

            ConfigurationJSON resultObj = JsonUtility.FromJson<ConfigurationJSON>(json.text);

            this.currentConfig = resultObj;

            if (currentConfig.TrainingParameters.duration == 0)
            {
                loopGame = true;
            }

            if(!MibevikData.Instance.onlineLocationSet)
            {
                MibevikData.scoreLocation = resultObj.NetworkSettings.scoreLocation;
                MibevikData.locationId = resultObj.NetworkSettings.scoreLocationId;
                MibevikData.totemId = resultObj.NetworkSettings.totemId;
            }

            StartCoroutine(UpdateLanguage());
        }

        public void LoadDifficultyLevels()
        {
            //Load file from disk or resources
            string jsonText;
            // A Difficulty.json next to the working directory overrides the bundled Difficulty
            // resource.
            if (File.Exists("Difficulty.json"))
            {
                jsonText = File.ReadAllText("Difficulty.json");
            }
            else
            {
                jsonText = Resources.Load<TextAsset>("Difficulty").text;
            }
            DifficultyLevelsJson difficultyLevels = JsonUtility.FromJson<DifficultyLevelsJson>(jsonText);

            MibevikData.Instance.DifficultyLevels = difficultyLevels.difficultyLevels;

        }

        public void CreateJson<T>(ref T obj, string name)
        {
            // No separator is added, so the name must start with a path separator to land inside
            // persistentDataPath.
            string path = Application.persistentDataPath + name + ".json";
            // turning object to json string
            string json = JsonUtility.ToJson(obj);
            Debug.LogError("Creating a json with data: " + json);

            // creating the file if it doesn't exist
            File.Create(path).Dispose();

            // writing to json file
            if (File.Exists(path))
            {
                Debug.LogError("Writing json");
                File.WriteAllText(path, json);
            }
            else Debug.LogError("Incorrect path, no file to write");
        }

        /// <summary>
        /// Copies the game totals from the save back into the config, so they are written out with
        /// the next config save.
        /// </summary>
        public void UpdateJSONData()
        {
            currentConfig.GameSettings.gems = SaveController.instance.gameSave.playDataGame.currency;
            currentConfig.GameSettings.squats = SaveController.instance.gameSave.playDataGame.squats;
            currentConfig.GameSettings.difficultyLevel = SaveController.instance.gameSave.difficultyLevel;
        }

        public void WriteToJson<T>(ref T obj)
        {
        }

        /// <summary>
        /// Polls once per frame for up to 10 seconds of game time, waiting for LocalizationManager.
        /// </summary>
        private IEnumerator UpdateLanguage()
        {
            float startTime = Time.time;
            float timeout = 10f;

            while (Time.time < startTime + timeout)
            {
                if (LocalizationManager.instance != null)
                {
                    // A stored MibevikLanguage preference wins over the config; the config
                    // language is used only when none is stored (-1).
                    if (PlayerPrefs.GetInt("MibevikLanguage", -1) == -1)
                    {
                        //Change language after start to update localization text
                        LocalizationManager.instance.ChangeLang(currentConfig.GameSettings.language);
                        Debug.Log($"Set language from config: {currentConfig.GameSettings.language}");
                    }

                    yield break;
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            Debug.LogError("Could not change language. No instance of localization manager exists.");
        }
    }
}
