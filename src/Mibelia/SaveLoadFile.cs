/*
 * Reads and writes the game's persistence files as XML under Application.persistentDataPath. There
 * is a single gamesave.xml for the GameSave and one scores file per day, named from the current
 * UTC date. Load and LoadScores catch parse errors and return null, while a missing save file is
 * replaced at once by a default one written to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using UnityEngine;


namespace Mibelia
{
    public static class SaveLoadFile
    {
        public static void Save(GameSave save)
        {
            string path = Application.persistentDataPath + "/gamesave.xml";
            // Also asks JSONHandler to update its JSON data, so every game save refreshes that
            // data too; JSONHandler.instance must exist.
            JSONHandler.instance.UpdateJSONData();
            XmlSerializer serializer = new XmlSerializer(typeof(GameSave));

            // FileMode.Create truncates an existing file, so each save replaces the whole previous
            // contents.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                serializer.Serialize(stream, save);
                stream.Close();
            }
        }

        public static GameSave Load()
        {
            string path = Application.persistentDataPath + "/gamesave.xml";
            GameSave save = null;

            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GameSave));
                using (FileStream stream = new FileStream(path, FileMode.Open))
                {
                    try
                    {
                        // Both the as cast and the catch leave save null on a bad file; that null
                        // return makes SaveController start a new GameSave.
                        save = serializer.Deserialize(stream) as GameSave;
                        stream.Close();
                    }
                    catch(Exception)
                    {
                        Debug.LogWarning("Failed to load save from: " + path);
                    }
                    
                    if(save == null)
                    {
                        Debug.LogWarning("Failed to load save from: " + path);
                    }
                    else
                    {
                        Debug.LogWarning("Game loaded from: " + path);
                    }
                }

                return save;
            }
            else
            {
                // When no file exists yet, a default save is written straight away so later loads
                // find it.
                save = new GameSave();

                XmlSerializer serializer = new XmlSerializer(typeof(GameSave));

                using (FileStream stream = new FileStream(path, FileMode.Create))
                {
                    serializer.Serialize(stream, save);
                    Debug.LogError("Cannot find existing save. A new game save file has been created to: " + path);
                    stream.Close();
                    return save;
                }
            }
        }

        public static void SaveScores(List<PlayData> scores)
        {
            // Nothing is written for a null or empty list, so an emptied list never replaces an
            // existing file.
            if (scores == null || scores.Count == 0) return;
            // The long date pattern uses the current culture's day and month names, so the same
            // day can give different file names under different culture settings. The UTC date
            // decides which day's file is used.
            string dateInText = DateTime.UtcNow.ToString("dddd, dd MMMM yyyy");
            string path = Application.persistentDataPath + "/" + dateInText + " scores.xml";

            XmlSerializer serializer = new XmlSerializer(typeof(List<PlayData>));
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                serializer.Serialize(stream, scores);
                Debug.Log("Scores saved to: " + path);
                stream.Close();
            }
        }

        public static List<PlayData> LoadScores()
        {
            DateTime utcTime = DateTime.UtcNow;
            // Must build the same name as SaveScores, so only a file written earlier on the same
            // UTC day is found.
            string dateInText = utcTime.ToString("dddd, dd MMMM yyyy");
            string path = Application.persistentDataPath + "/" + dateInText + " scores.xml";

            List<PlayData> scores = null;

            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<PlayData>));
                using (FileStream stream = new FileStream(path, FileMode.Open))
                {
                    try
                    {
                        scores = serializer.Deserialize(stream) as List<PlayData>;
                        stream.Close();
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Failed to load scores from: " + path + ". Error: " + e.Message);
                    }

                    if (scores == null)
                    {
                        Debug.LogWarning("Failed to load scores from: " + path);
                    }
                }
                // Null here means the file existed but could not be parsed into a list.
                return scores;
            }

            return null;
        }
    }
}
