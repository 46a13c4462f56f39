/*
 * Starts the dart-throwing minigame by activating its objects and then either opening the
 * tutorial, one time only, or starting play. The final points are passed to the stored end
 * callback.
 */
using System;
using UnityEngine;

namespace Mibelia
{
	public class DartThrowManager : MinigameManager
	{
		public GameObject[] minigameObjects;

		private Action<int> onEndAction;

		public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
		{
			onEndAction = endAction;

			foreach(GameObject obj in minigameObjects)
			{
				obj.SetActive(true);
			}

			MinigameLoader loader = FindObjectOfType<MinigameLoader>();

			if(loader)
			{
				if(loader.showTutorial)
				{
					FindObjectOfType<DartThrowMinigame>().ShowTutorial();
					// Cleared so that later runs go straight to play.
					loader.showTutorial = false;
				}
				else
				{
					FindObjectOfType<DartThrowMinigame>().StartGame();
				}
			}	
		}

		public override void MinigameEnd(int points)
		{
			if (onEndAction != null)
			{
				onEndAction(points);
			}
		}
	}
}
