/*
 * Starts the quiz minigame for a host that supplies an end callback, and passes the quiz's final
 * score back through that callback. StartMinigame activates the minigame objects and, if a
 * MinigameLoader exists, either shows the quiz tutorial once or starts play directly.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class QuizManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        Action<int> onEndAction;
        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            foreach (GameObject gameObject in minigameObjects)
            {
                gameObject.SetActive(true);
            }

            MinigameLoader loader = FindObjectOfType<MinigameLoader>();

            // If the scene has no loader, the objects are activated but neither the tutorial nor
            // the game starts.
            if (loader)
            {
                if (loader.showTutorial)
                {
                    FindObjectOfType<QuizMinigame>().ShowTutorial();
                    // Clearing the flag means the tutorial appears only on the first run.
                    loader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<QuizMinigame>().StartGame();
                }
            }
        }
        public override void MinigameEnd(int points)
        {
            // The quiz's GameEnding calls this; if no callback was stored, nothing happens.
            onEndAction?.Invoke(points);
        }
    }
}
