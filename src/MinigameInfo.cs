/*
 * Describes a minigame as an asset: its scene path, which movements it allows and a cognitive
 * difficulty that defaults to 0.5.
 */
using UnityEngine;

public class MinigameInfo : ScriptableObject {
    public string scene;
    public bool canRun;
    public bool canJump;
    public bool canSquat;
    public bool canBend;
    public float cognitiveDifficulty = 0.5f;
    public bool canRaiseHand = true;
    public bool canExtendHand = true;
}
