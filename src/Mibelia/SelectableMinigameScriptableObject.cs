/*
 * Defines a ScriptableObject asset, created from the ScriptableObjects/SelectableMinigame menu,
 * that describes one selectable minigame: its name, scene name, preview image, exercises, allowed
 * movements and a cognitive difficulty that defaults to 0.5 of a 1.0 maximum.
 */
using UnityEngine;

namespace Mibelia
{
    [CreateAssetMenu(fileName = "MinigameData", menuName = "ScriptableObjects/SelectableMinigame", order = 2)]
    public class SelectableMinigameScriptableObject : ScriptableObject
    {
        public string minigameName;
        public string sceneName;
        public Sprite previewImage;
        public ExerciseCustom[] exercises;
        public bool canRun;
        public bool canJump;
        public bool canSquat;
        public bool canBend;
        public float cognitiveDifficulty = 0.5f;
        public float cognitiveDifficultyMax = 1.0f;
        public bool canRaiseHand = true;
        public bool canExtendHand = true;
    }
}
