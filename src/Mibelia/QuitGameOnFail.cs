using UnityEngine;

namespace Mibelia {
    /// <summary>
    /// Quits the application if the game has not been started within a timeout after this object
    /// was enabled, so that it can be left unattended.
    /// </summary>
    public class QuitGameOnFail : MonoBehaviour
    {
        private float activationTime = -1.0f;

        private readonly float quitTime = 60.0f;

        private void OnEnable()
        {
            activationTime = Time.time;
        }

        void Update()
        {
            // A negative activationTime means the timer is disarmed; it is set back to -1 so that
            // Quit is requested only once.
            if(activationTime >= 0.0f && Time.time - activationTime > quitTime)
            {
                Debug.LogError("Game has not started after " + quitTime + "s. Quitting");
                activationTime = -1.0f;
                Application.Quit();
            }
        }
    }
}
