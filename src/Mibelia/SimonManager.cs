/*
 * Starts and ends the Simon minigame for the surrounding game flow. StartMinigame keeps the end
 * callback, turns on the minigame's objects and clears any pending tutorial flag on the scene's
 * MinigameLoader.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class SimonManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise=null)
        {
            onEndAction = endAction;

            foreach(GameObject g in minigameObjects)
            {
                g.SetActive(true);
            }

            var loader = FindObjectOfType<MinigameLoader>();
            if (loader)
            {
                if (loader.showTutorial)
                {
                    loader.showTutorial = false;
                }
            }
        }

        /// <summary>
        /// Forwards the score to the stored callback; before StartMinigame has run there is no
        /// callback, and nothing happens.
        /// </summary>
        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        void OnEnable()
        {

        }

        void OnDisable()
        {

        }
    }
}
