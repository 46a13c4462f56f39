/*
 * Starts the pump game when the minigame loads, showing the tutorial once if the loader asks for
 * it. It forwards the final score to the callback given at start.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class WaterPumpManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            
            // turn minigame into a self contained one
            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            // Without a MinigameLoader in the scene, nothing is started.
            if(loader)
            {
                if(loader.showTutorial)
                {
                    FindObjectOfType<WaterPumpGame>().ShowTutorial();
                    // Cleared so that later starts go straight to the game.
                    loader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<WaterPumpGame>().StartGame();
                }  
            }
        }
        
        public override void MinigameEnd(int points)
        {
            // Nothing is called if no callback was given.
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<WaterPumpGame>().StopGame();
        }
    }
}
