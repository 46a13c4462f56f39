/*
 * Starts and ends the sit minigame for the surrounding game flow. StartMinigame logs the start
 * time, keeps the end callback, activates the minigame's objects and clears any pending tutorial
 * flag on the scene's MinigameLoader.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class SitManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            Debug.Log("Minigame start at " + Time.time);
            onEndAction = endAction;

            foreach (GameObject g in minigameObjects)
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
        /// Passes the score to the stored callback, if StartMinigame has set one; otherwise nothing
        /// happens.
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
