using System;
using UnityEngine;

namespace Mibelia
{
	/// <summary>
	/// Starts the paddle game and passes its end points to the callback given by the loader.
	/// </summary>
	public class PongManager : MinigameManager
	{
		public GameObject[] minigameObjects;

		// Save starting actions
		private Action<int> onEndAction;

		// Called when this is created
		public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
		{
			// Save end action
			onEndAction = endAction;

			// Turn on necessary objects
			foreach (GameObject go in minigameObjects)
			{
				go.SetActive(true);
			}

			// Check if tutorial is wanted
			MinigameLoader ml = FindObjectOfType<MinigameLoader>();
			if (ml)
			{
				// First time, show instructions
				if (ml.showTutorial)
				{
					// First start, show instructions
					FindObjectOfType<PongMinigame>().ShowTutorial();
					// The tutorial flag is used up here. With no MinigameLoader, the game is never
					// started from this method.
					ml.showTutorial = false;
				}
				else
				{
					StartCoroutine(FindObjectOfType<PongMinigame>().StartGame());
				}
			}
		}
		public override void MinigameEnd(int points)
		{
			onEndAction?.Invoke(points);
		}
	}
}
