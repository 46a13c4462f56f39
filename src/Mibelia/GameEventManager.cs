/*
 * Collects the current game's events as entries of type, message and UTC ticks, and serializes
 * them to JSON with Newtonsoft. The singleton is set in Start, so instance is null until the first
 * Start runs. A GameStart event clears the list, so each serialized batch covers one game.
 */
using UnityEngine;

namespace Mibelia
{
    public class GameEventManager : MonoBehaviour
    {
        public static GameEventManager instance;
        public System.Collections.Generic.List<PriteFen.GameEvent> mibevikEvents;

        // Start is called before the first frame update
        void Start()
        {
            if (instance == null)
            {
                instance = this;
                mibevikEvents = new System.Collections.Generic.List<PriteFen.GameEvent>();
            }
            else
            {
                Destroy(this);
            }
        }

        void TestEvents()
        {
            AddEvent(PriteFen.MibevikEvent.GameStart);
            AddEvent(PriteFen.MibevikEvent.PlayerHitSquatObstacle);
            AddEvent(PriteFen.MibevikEvent.MinigameStart, "Name");
            AddEvent(PriteFen.MibevikEvent.MinigameEnd);
            AddEvent(PriteFen.MibevikEvent.GameEndComplete);

            UnityEngine.Debug.Log(GetEventsJSON());
        }

        public void ClearEvents()
        {
            Debug.Log("Clearing event list, removing " + mibevikEvents.Count + " events");

            mibevikEvents.Clear();
        }

        /// <summary>
        /// eventType is stored as its integer value, so the JSON carries numbers rather than enum
        /// names.
        /// </summary>
        public void AddEvent(PriteFen.MibevikEvent eventType, string eventMessage = "")
        {
            if (eventType == PriteFen.MibevikEvent.GameStart)
            {
                ClearEvents();
            }

            PriteFen.GameEvent pEvent = new PriteFen.GameEvent();
            pEvent.type = (int)eventType;
            pEvent.message = eventMessage;
            pEvent.time = System.DateTime.UtcNow.Ticks;

            mibevikEvents.Add(pEvent);
        }

        /// <summary>
        /// Returns an empty string before Start has created the list.
        /// </summary>
        public string GetEventsJSON()
        {
            if (mibevikEvents == null)
            {
                return "";
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(mibevikEvents);
        }

        public void PrintEvents()
        {
            UnityEngine.Debug.Log(GetEventsJSON());
        }
    }
}
