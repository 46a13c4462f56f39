/*
 * Manager for the Molkky minigame scene. StartMinigame stores the loader's callback, activates the
 * scene's objects, and either shows the tutorial or starts play as the loader's flag says.
 * MinigameEnd passes the points to that callback, and MinigameUnload stops the game when the
 * loader aborts.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class MolkkyManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        Action<int> onEndAction = null;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            foreach(GameObject go in minigameObjects)
            {
                go.SetActive(true);
            }
            MinigameLoader ml = FindObjectOfType<MinigameLoader>();
            // Without a MinigameLoader in the loaded scenes, the objects are activated but neither
            // the tutorial nor the game is started.
            if(ml)
            {
                if(ml.showTutorial)
                {
                    FindObjectOfType<MolkkyMinigame>().ShowTutorial();
                    ml.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<MolkkyMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<MolkkyMinigame>().StopGame();
        }
    }
}
