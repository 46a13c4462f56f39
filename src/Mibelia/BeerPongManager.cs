/*
 * Starts the beer pong minigame by activating its objects and keeping the end callback. When a
 * loader is present, it puts the game in non-standalone mode and shows the tutorial once, then
 * clears the loader's flag. MinigameEnd passes the final points to that callback.
 */
using UnityEngine;

namespace Mibelia
{
	public class BeerPongManager : MinigameManager
	{
		public GameObject[] minigameObjects;

		System.Action<int> onEndAction;

		public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
		{
			onEndAction = endAction;
			foreach (GameObject mGameObject in minigameObjects)
				mGameObject.SetActive(true);

			MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();
			BeerPongMinigame beerPongMinigame = FindObjectOfType<BeerPongMinigame>();
			// Started by a loader, the game reports its points instead of reloading its scene.
			if (minigameLoader)
			{
				beerPongMinigame.SetStandAlone(false);
			}
			if (minigameLoader && minigameLoader.showTutorial)
			{
				beerPongMinigame.ShowTutorial();
				minigameLoader.showTutorial = false;
			}
		}

		public override void MinigameEnd(int points)
		{
			// Does nothing if StartMinigame has not stored a callback.
			onEndAction?.Invoke(points);
		}
	}
}
