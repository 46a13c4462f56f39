/*
 * Configures the Animals minigame. Its scene has low cognitive difficulty and allows raising a
 * hand, but not running, jumping, squatting or bending.
 */
using UnityEngine;

public class AnimalsMinigameInfo : MinigameInfo {
	public AnimalsMinigameInfo() {
		scene = "Assets/Scenes/Calvato/Minigames/Animals.unity";
		cognitiveDifficulty = 0.1f;
		canRaiseHand = true;
		canRun = false;
		canJump = false;
		canSquat = false;
		canBend = false;
	}
}
