/*
 * Pauses the game while the menu object is active by setting Time.timeScale to 0, and restores the
 * previous scale on disable. The cursor is visible while the menu is open and hidden when it
 * closes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the pause menu.
/// </summary>
public class UIPauseMenu : MonoBehaviour
{
    private float unpausedTimeScale = 1;

    void OnEnable()
    {
        unpausedTimeScale = Time.timeScale;
        Time.timeScale = 0;
    }

    void OnDisable()
    {
        Time.timeScale = unpausedTimeScale;
        Cursor.visible = false;
    }

    void Update()
    {
        Cursor.visible = true;
    }
}
