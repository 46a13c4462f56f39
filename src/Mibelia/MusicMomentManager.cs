// This manager should work on most simple minigames, copy this and replace runtime logic classes.
// For this the runtime logic needs two things:
//
// 1. A start game function that shows different instructions if tutorial is shown beforehand
//    and starts the game after that
// 2. Implement minigame end action 
//

using System;
using UnityEngine;

namespace Mibelia
{
	/// <summary>
	/// Starts the music moment and passes its end points to the callback given by the loader.
	/// </summary>
	public class MusicMomentManager : MinigameManager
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
			// With no MinigameLoader in the scene, neither start method is called.
			if (ml)
			{
				// First time, show instructions
				if (ml.showTutorial)
				{
					// First start, show instructions
					FindObjectOfType<MusicMoment>().ShowGameInstructions();
					// The tutorial flag is used up here, so later runs take the direct-start path.
					ml.showTutorial = false;
				}
				else
				{
					FindObjectOfType<MusicMoment>().StartMusicMoment();
				}
			}
		}
		public override void MinigameEnd(int points)
		{
			onEndAction?.Invoke(points);
		}
	}
}
