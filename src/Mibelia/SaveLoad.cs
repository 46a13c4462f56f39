using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Mibelia;

namespace Mibelia
{
    /// <summary>
    /// The serializable version of the game save data.
    /// </summary>
    [System.Serializable]
    public class GameSaveSerializer
    {
        public int rank;
        public float currencyTotal;
        public float timeTotal;
        public int squatsTotal;
        public float squatSuccessPercent;
        public float squatAverageQuality;
        public int obstaclesHit;

        [HideInInspector]
        [Header("Save elemants")]
        public int playerIcon = -1;

        /// <summary>
        /// If for some reason, such as the file not existing, sets all the save data to zeroes.
        /// </summary>
        public GameSaveSerializer()
        {
            playerIcon = -1;
            rank = 0;
            currencyTotal = 0.0f;
            timeTotal = 0.0f;
            squatsTotal = 0;
            squatSuccessPercent = 0.0f;
            squatAverageQuality = 0.0f;
            obstaclesHit = 0;
        }
    }

    /// <summary>
    /// Easy saving and loading of serializable classes into xml files. Can be an alternative for json saving.
    /// </summary>
    public class SaveLoad : MonoBehaviour
    {
        public static SaveLoad saveLoadInstance;
        public bool saveNow = false;
        public bool saveNowGameSave = false;
        public bool loadNow = false;
        public ScoreController scoreController = null;
        public GameSaveSerializer gamesSaveSerializer;
        public GameSave gameSave;

        /// <summary>
        /// Sets the instace and score controller as references for this instance.
        /// </summary>
        void Awake()
        {
            saveLoadInstance = this;
            scoreController = FindObjectOfType(typeof(ScoreController)) as ScoreController;
        }

        /// <summary>
        /// For debugging, set save info flags in editor to enforce saving.
        /// </summary>
        void Update()
        {
            if (saveNow)
            {
                Save(gamesSaveSerializer);
                saveNow = false;
            }
            if(saveNowGameSave)
            {
                Save(gameSave);
                saveNowGameSave = false;
            }
            if (loadNow)
            {
                gamesSaveSerializer = Load();
                loadNow = false;
            }
        }

        /// <summary>
        /// Converts the score controller's data into serializable form and saves it to a new xml file.
        /// </summary>
        public void Save(GameSaveSerializer save)
        {
            // Fills the totals from the live ScoreController before writing; the controller found
            // in Awake must exist.
            save.squatsTotal = scoreController.qualityOfSquats.Count;
            // Counts only time since the current scene loaded.
            save.timeTotal = Time.timeSinceLevelLoad;
            save.squatSuccessPercent = scoreController.SquatSuccessPercentage();
            save.currencyTotal = scoreController.points;
            save.squatAverageQuality = scoreController.AverageSquatQuality();
            save.obstaclesHit = scoreController.obstaclesHit;

            string destination = Application.dataPath + "/Save/gamesave.xml";
            XmlSerializer serializer = new XmlSerializer(typeof(GameSaveSerializer));

            // FileMode.Create truncates the file, and both Save overloads write the same
            // gamesave.xml.
            using (var stream = new FileStream(destination, FileMode.Create)) //lets the file close safely after serializing and writing
            {
                serializer.Serialize(stream, save);
                Debug.Log("game saved to: " + destination);
                stream.Close();
            }
        }

        /// <summary>
        /// Writes a GameSave to the same path, so it replaces any GameSaveSerializer save. Load
        /// cannot read this file back as the type it expects.
        /// </summary>
        public void Save(GameSave save)
        {
            string destination = Application.dataPath + "/Save/gamesave.xml";
            XmlSerializer serializer = new XmlSerializer(typeof(GameSave));

            using (var stream = new FileStream(destination, FileMode.Create)) //lets the file close safely after serializing and writing
            {
                serializer.Serialize(stream, save);
                Debug.Log("game saved to: " + destination);
                stream.Close();
            }
        }

        /// <summary>
        /// Loads the serialized version of the saved data to the game.
        /// </summary>
        public static GameSaveSerializer Load()
        {
            // Throws if no save file exists yet.
            string destination = Application.dataPath + "/Save/gamesave.xml";
            XmlSerializer serializer = new XmlSerializer(typeof(GameSaveSerializer));
            using (var stream = new FileStream(destination, FileMode.Open)) //lets the file close safely after loading the XML.
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return serializer.Deserialize(reader) as GameSaveSerializer;
            }

        }
    }
}
