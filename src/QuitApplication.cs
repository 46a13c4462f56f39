/*
 * Exposes Application.Quit as an instance method that scene events can call.
 */
using UnityEngine;

public class QuitApplication : MonoBehaviour
{
    public void Quit()
    {
        Application.Quit();
    }
}
