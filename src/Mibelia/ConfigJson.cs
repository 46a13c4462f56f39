/*
 * Defines the shapes that configuration and input JSON are read into. JSONHandler parses a
 * settings file into ConfigurationJSON, a prescription input file into JalrarexJson and the
 * difficulty table into DifficultyLevelsJson, all with JsonUtility, so public field names must
 * match the JSON keys. Field initializers set the values that a newly constructed object starts
 * with. ConfigurationJSON's + operator builds a merged copy of two configurations: it sums the
 * running totals and takes each other value from one side. Other code then reads the parsed
 * values; for example, LoadJson copies the network location into MibevikData and UpdateLanguage
 * applies the language.
 */
using System.Collections.Generic;
using UnityEngine;
using Mibelia;

namespace Mibelia
{
    /// <summary>
    /// Key-value pair extended with constructor.
    /// </summary>
    public class KeyValue
    {
        public string key;
        public string value;

        public KeyValue(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }

    /// <summary>
    /// Main JSON configuration. All configuration parameters.
    /// </summary>
    [System.Serializable]
    public class ConfigurationJSON
    {
        /// <summary>
        /// Each section starts as its own new instance, so a freshly constructed ConfigurationJSON
        /// has no null sections, and the nested initializers in the + operator have an object to
        /// write into.
        /// </summary>
        public TrainingParameters TrainingParameters = new TrainingParameters();
        public GameSettings GameSettings = new GameSettings();
        public GraphicsSettings GraphicsSettings = new GraphicsSettings();
        public AudioSettings AudioSettings = new AudioSettings();
        public AdditionalSettings AdditionalSettings = new AdditionalSettings();
        public NetworkSettings NetworkSettings = new NetworkSettings();
        public ProSettings ProSettings = new ProSettings();

        /// <summary>
        /// Merges two configurations into a new object without changing either one. Gems and squats
        /// are summed; difficultyLevel, level and language come from newC; every other copied value
        /// comes from oldC. For example, oldC with 10 gems and level 2 plus newC with 5 gems and
        /// level 4 gives 15 gems and level 4. Both operands and their sections must be non-null,
        /// because each one is dereferenced.
        /// </summary>
        public static ConfigurationJSON operator +(ConfigurationJSON oldC, ConfigurationJSON newC)
        {
            // The section initializers have no new, so they assign fields on the section objects
            // that the field initializers already created. AudioSettings and
            // GameSettings.forceLanguage are not assigned here, so the result keeps the values of
            // a newly constructed object for them.
            ConfigurationJSON json = new ConfigurationJSON
            {
                TrainingParameters =
                {
                    duration = oldC.TrainingParameters.duration,
                },
                GameSettings =
                {
                    gems = oldC.GameSettings.gems + newC.GameSettings.gems,
                    squats = oldC.GameSettings.squats + newC.GameSettings.squats,
                    difficultyLevel = newC.GameSettings.difficultyLevel,
                    level = newC.GameSettings.level,
                    name = oldC.GameSettings.name,
                    language = newC.GameSettings.language,
                },
                GraphicsSettings =
                {
                    autoResolution = oldC.GraphicsSettings.autoResolution,
                    width = oldC.GraphicsSettings.width,
                    height = oldC.GraphicsSettings.height,
                    windowMode = oldC.GraphicsSettings.windowMode,
                },
                AdditionalSettings =
                {
                    endQuestionFrequency = oldC.AdditionalSettings.endQuestionFrequency,
                    squatGestureVersion = oldC.AdditionalSettings.squatGestureVersion,
                    squatDeepness = oldC.AdditionalSettings.squatDeepness,
                    squatDeadzone = oldC.AdditionalSettings.squatDeadzone,
                    stepHeight = oldC.AdditionalSettings.stepHeight,
                    allowRecalibration = oldC.AdditionalSettings.allowRecalibration,
                    waveToCalibrate = oldC.AdditionalSettings.waveToCalibrate,
                    calibrationDuration = oldC.AdditionalSettings.calibrationDuration,
                    calibrationHandHeight = oldC.AdditionalSettings.calibrationHandHeight,
                    calibrationHandWidth = oldC.AdditionalSettings.calibrationHandWidth,
                    kinectMinDistance = oldC.AdditionalSettings.kinectMinDistance,
                    kinectMaxDistance = oldC.AdditionalSettings.kinectMaxDistance,
                    kinectMaxLeftRightDistance = oldC.AdditionalSettings.kinectMaxLeftRightDistance,
                    poseNetMinScale = oldC.AdditionalSettings.poseNetMinScale,
                    poseNetMaxScale = oldC.AdditionalSettings.poseNetMaxScale,
                    poseNetAreaWidth = oldC.AdditionalSettings.poseNetAreaWidth,
                    enableCameraSetup = oldC.AdditionalSettings.enableCameraSetup,
                    laptopMode = oldC.AdditionalSettings.laptopMode,
                    laptopModeSquatSensitivity = oldC.AdditionalSettings.laptopModeSquatSensitivity,
                    cloudComputing = oldC.AdditionalSettings.cloudComputing,
                    freeCursor = oldC.AdditionalSettings.freeCursor,
                    showAd = oldC.AdditionalSettings.showAd,
                    notificationDuration = oldC.AdditionalSettings.notificationDuration,
                    showNameDays = oldC.AdditionalSettings.showNameDays,
                    showQrReader = oldC.AdditionalSettings.showQrReader,
                    readQrAfterGame = oldC.AdditionalSettings.readQrAfterGame,
                    showDateAndTime = oldC.AdditionalSettings.showDateAndTime,
                    showRobotSpeech = oldC.AdditionalSettings.showRobotSpeech,
                    showScores = oldC.AdditionalSettings.showScores,
                    showAnonymousAvatars = oldC.AdditionalSettings.showAnonymousAvatars,
                    dynamicDifficulty = oldC.AdditionalSettings.dynamicDifficulty,
                    closeGameWhenIdle = oldC.AdditionalSettings.closeGameWhenIdle,
                    closeGameWhenIdleAfter = oldC.AdditionalSettings.closeGameWhenIdleAfter,
                    showWeather = oldC.AdditionalSettings.showWeather,
                    weatherTown = oldC.AdditionalSettings.weatherTown,
                    weatherCountry = oldC.AdditionalSettings.weatherCountry,
                    weatherLanguage = oldC.AdditionalSettings.weatherLanguage,
                },
                NetworkSettings =
                {
                    scoreLocation = oldC.NetworkSettings.scoreLocation,
                    scoreLocationId = oldC.NetworkSettings.scoreLocationId,
                    totemId = oldC.NetworkSettings.totemId,
                    showQrCode = oldC.NetworkSettings.showQrCode,
                },
                ProSettings =
                {
                    loadProgramAtStartup = oldC.ProSettings.loadProgramAtStartup,
                    askPainBefore = oldC.ProSettings.askPainBefore,
                    askPainAfter = oldC.ProSettings.askPainAfter,
                    loseHearts = oldC.ProSettings.loseHearts,
                }
            };

            return json;
        }

        /// <summary>
        /// Logs only the game settings and then the training parameters, through Unity's console;
        /// the other sections are not printed.
        /// </summary>
        public void debugObject()
        {
            this.GameSettings.debugObject();
            this.TrainingParameters.debugObject();
        }
    }

    /// <summary>
    /// Training parameters.
    /// Duration in seconds (f.ex. "duration": 300, means 5 minutes.).
    /// </summary>
    [System.Serializable]
    public class TrainingParameters
    {
        /// <summary>
        /// JSONHandler.LoadJson sets its loopGame flag when this is 0, which is also the value an
        /// int field holds when the JSON does not set it.
        /// </summary>
        public int duration;

        public void debugObject()
        {
            Debug.Log("Training parameters\n" +
                duration);
        }
    }

    /// <summary>
    /// Game settings.
    /// </summary>
    [System.Serializable]
    public class GameSettings
    {
        /// <summary>
        /// JSONHandler pushes difficultyLevel into SaveController's gameSave on Start, and again in
        /// Update whenever the two differ; UpdateJSONData copies it back the other way.
        /// </summary>
        public int difficultyLevel = 1;
        public int level = 3;
        public string name = "default";
        public bool forceLanguage = false;
        /// <summary>
        /// UpdateLanguage passes this to LocalizationManager.ChangeLang only when no
        /// MibevikLanguage preference is stored in PlayerPrefs.
        /// </summary>
        public string language = "English";
        /// <summary>
        /// Gems and squats are the running totals that the + operator sums; UpdateJSONData
        /// overwrites them with playDataGame's currency and squats.
        /// </summary>
        public int gems = 0;
        public int squats = 0;

        /// <summary>
        /// Builds one multi-line string so all values appear as a single log entry; forceLanguage
        /// is left out.
        /// </summary>
        public void debugObject()
        {
            string debug = "Game settings\n";
            debug += "Level: " + level + "\nDifficulty: " + difficultyLevel + "\nUsername: " + name + "\nLanguage: " + language + "\nGems: " + gems + "\nSquats: " + squats;
            Debug.Log(debug);
        }
    }

    /// <summary>
    /// All four graphics values are copied from the older configuration by the + operator.
    /// </summary>
    [System.Serializable]
    public class GraphicsSettings
    {
        public bool autoResolution = true;
        public int width = 1920;
        public int height = 1080;
        public int windowMode = 3;
    }

    /// <summary>
    /// The + operator does not copy this section, so a merged configuration holds these initial
    /// values.
    /// </summary>
    [System.Serializable]
    public class AudioSettings
    {
        public bool muteForNight = false;
        /// <summary>
        /// The mute times are three-element arrays created for each object, so two AudioSettings
        /// instances never share an array through these initializers.
        /// </summary>
        public int[] muteStartTime = new int[] { 22, 0, 0 };
        public int[] muteEndTime = new int[] { 7, 0, 0 };
        public bool blankScreenWhenMuted = false;
        public bool muteIdle = true;
        public float masterVolume = 1.0f;
    }

    /// <summary>
    /// Additional settings not directly visible to an end user.
    /// </summary>
    [System.Serializable]
    public class AdditionalSettings
    {
        /// <summary>
        /// Every field of this section is copied from the older configuration by the + operator, so
        /// a merge never takes these values from the newer side.
        /// </summary>
        public int endQuestionFrequency = 0;
        public int squatGestureVersion = 5;
        public float squatDeepness = 0.2f;
        public float squatDeadzone = 0.04f;
        public float stepHeight = 0.05f;
        public bool allowRecalibration = false;
        public bool waveToCalibrate = true;
        public float calibrationDuration = 1.0f;
        public float calibrationHandHeight = -0.7f;
        public float calibrationHandWidth = 0.6f;
        public float kinectMinDistance = 1.75f;
        public float kinectMaxDistance = 2.75f;
        public float kinectMaxLeftRightDistance = 0.75f;
        public float poseNetMinScale = 0.12f;
        public float poseNetMaxScale = 0.25f;
        public float poseNetAreaWidth = 0.75f;
        public bool enableCameraSetup = true;
        public bool laptopMode = true;
        public float laptopModeSquatSensitivity = 1f;
        public bool cloudComputing = true;
        public bool showNameDays = false;
        public bool freeCursor = true;
        public bool showAd = true;
        public bool showQrReader = false;
        public bool readQrAfterGame = false;
        public bool showDateAndTime = true;
        public bool showRobotSpeech = true;
        public bool showScores = true;
        public bool showAnonymousAvatars = true;
        public bool dynamicDifficulty = false;
        /// <summary>
        /// closeGameWhenIdleAfter pairs with this switch, which is off by default.
        /// </summary>
        public bool closeGameWhenIdle = false;
        public float notificationDuration = 2f;
        public float closeGameWhenIdleAfter = 5f;
        /// <summary>
        /// weatherTown, weatherCountry and weatherLanguage go with this switch, which defaults to
        /// true.
        /// </summary>
        public bool showWeather = true;
        public string weatherTown = "Helsinki";
        public string weatherCountry = "fi";
        public string weatherLanguage = "en";
    }

    /// <summary>
    /// LoadJson copies scoreLocation, scoreLocationId and totemId into MibevikData's static fields
    /// unless MibevikData.Instance.onlineLocationSet is true; showQrCode is not copied there.
    /// </summary>
    [System.Serializable]
    public class NetworkSettings
    {
        public int totemId = 0;
        public string scoreLocation = "DefaultLocation";
        public int scoreLocationId = 2;
        public bool showQrCode = true;
    }

    /// <summary>
    /// All four pro switches are copied from the older configuration by the + operator.
    /// </summary>
    [System.Serializable]
    public class ProSettings
    {
        public bool loadProgramAtStartup = false;
        public bool askPainBefore = false;
        public bool askPainAfter = false;
        public bool loseHearts = false;
    }

    /// <summary>
    /// Shape of the prescription input file read by JSONHandler.LoadInputJson. Both sections have
    /// no initializer, so they stay null unless deserialization fills them.
    /// </summary>
    [System.Serializable]
    public class JalrarexJson
    {
        public JalrarexTrainingParameters TrainingParameters;
        public JalrarexGameSettings GameSettings;
    }

    /// <summary>
    /// LoadInputJson reads only the GameSettings section, not these fields.
    /// </summary>
    [System.Serializable]
    public class JalrarexTrainingParameters
    {
        public string playerId;
        public float duration;
        public int repeats;
    }

    /// <summary>
    /// LoadInputJson casts Program to the Program enum and writes LocationId to
    /// MibevikData.locationId, which replaces any location the settings file set.
    /// </summary>
    [System.Serializable]
    public class JalrarexGameSettings
    {
        /// <summary>
        /// A numeric language code, stored as-is in MibevikData.language.
        /// </summary>
        public int Language;
        public int Program;
        public int LocationId;
    }

    /// <summary>
    /// JsonUtility reads a top-level object, so the table is held in this field, and the key in the
    /// JSON must be difficultyLevels. LoadDifficultyLevels hands the list to
    /// MibevikData.Instance.DifficultyLevels, which MibevikData.Difficulty then indexes by
    /// currentDifficultyLevel.
    /// </summary>
    [System.Serializable]
    public class DifficultyLevelsJson
    {
        public List<DifficultyData> difficultyLevels;
    }
}
