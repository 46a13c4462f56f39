/*
 * Counts scaled seconds from each enable. Past 20 seconds it shows a countdown on the parent
 * minigame canvas. Past 30 it ends the minigame through the scene's MinigameLoader with 0 and
 * records a skip event.
 */
using UnityEngine;
using PriteFen;

namespace Mibelia {
    public class UISkipMinigame : MonoBehaviour
    {
        readonly float skipAfterSeconds = 30f;
        readonly float notifyAfterSeconds = 20f;
        float timer;
        bool skipping;

        UIMinigameCanvas minigameCanvas;

        void OnEnable()
        {
            timer = 0f;
            skipping = false;

            if (minigameCanvas == null)
            {
                minigameCanvas = GetComponentInParent<UIMinigameCanvas>();
            }
        }

        // Update is called once per frame
        void Update()
        {
            // skipping makes EndMinigame run once per enable.
            if (skipping) return;
         
            timer += Time.deltaTime;
            if (timer > skipAfterSeconds)
            {
                MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();
                // If no loader is found, the lookup repeats each frame, and the countdown no
                // longer updates because the else branch is skipped.
                if (minigameLoader)
                {
                    skipping = true;
                    minigameLoader.EndMinigame(0);
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(MibevikEvent.MinigameSkipped);
                    }
                }
            }
            else if (timer > notifyAfterSeconds)
            {
                // The cast truncates, e.g. a timer of 24.3 shows 5.
                minigameCanvas.UpdateSkipTimer((int) (skipAfterSeconds - timer));
            }
        }
    }
}
