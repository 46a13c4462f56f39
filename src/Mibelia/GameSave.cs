using System;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// An object which holds all the save values, which initialized from the saves.json. This
    /// way the save file is written to only when a new game is started. Otherwise leaves the
    /// file intact and only functions with the object in the memory for better performance.
    /// </summary>
    [System.Serializable]
    public class GameSave
    {
        [Header("Save elements")]
        [HideInInspector]
        public int playerIconId = -1;
        public int rank;
        /// <summary>
        /// MaxValue marks a save whose start date has not been set yet, so any real date compares
        /// earlier than it.
        /// </summary>
        public DateTime startDate = DateTime.MaxValue;
        public int difficultyLevel = 1;
        public float volumeAmount = 1.0f;
        /// <summary>
        /// Each PlayData field gets its own instance from SaveController at construction, so the
        /// game, session and overall totals never share one object.
        /// </summary>
        public PlayData playDataGame = SaveController.CreatePlayData();
        public PlayData playDataSession = SaveController.CreatePlayData();
        public PlayData playDateOverall = SaveController.CreatePlayData();
    }
}
