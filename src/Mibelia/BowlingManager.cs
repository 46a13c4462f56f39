/*
 * Keeps the end callback, starts BowlingGame with or without its tutorial, stops it on unload and
 * passes the final points to that callback.
 */
using PriteFen;
using Mibelia;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia {
public class BowlingManager : MinigameManager
{
    System.Action<int> onEndAction;


    public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
    {
        onEndAction = endAction;

        MinigameLoader loader = FindObjectOfType<MinigameLoader>();
        if(loader)
        {
            // The tutorial flag is cleared after use, so later starts skip it; without a loader
            // nothing is started.
            if(loader.showTutorial)
            {
                FindObjectOfType<BowlingGame>().ShowTutorial();
                loader.showTutorial = false;
            }
            else
            {
                FindObjectOfType<BowlingGame>().StartGame();
            }
        }
    }
        
    public override void MinigameEnd(int points)
    {
        onEndAction?.Invoke(points);
    }

    public override void MinigameUnload()
    {
        var game = FindObjectOfType<BowlingGame>();
        game.StopGame();
    }
}
}
