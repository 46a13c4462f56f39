/*
 * Connects the goalkeeper minigame to the shared minigame flow. StartMinigame keeps the end
 * callback and shows the tutorial once per loader flag, otherwise starting play directly;
 * MinigameEnd forwards the final score to that callback.
 */
using System;
using UnityEngine;

namespace Mibelia
{
public class SoccerBallMinigameManager : MinigameManager
{
    public GameObject[] minigameObjects;
    private Action<int> onEndAction;

    public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
    {
        onEndAction = endAction;

        MinigameLoader loader = FindObjectOfType<MinigameLoader>();
        // Without a MinigameLoader in the scene, nothing starts.
        if (loader)
        {
            if (loader.showTutorial)
            {
                FindObjectOfType<SoccerBallMinigame>().ShowTutorial();
                loader.showTutorial = false;
            }
            else
            {
                FindObjectOfType<SoccerBallMinigame>().StartGame();
            }
        }
    }

    public override void MinigameEnd(int points)
    {
        onEndAction?.Invoke(points);
    }

    public override void MinigameUnload()
    {
        FindObjectOfType<SoccerBallMinigame>().StopGame();
    }
}
}
