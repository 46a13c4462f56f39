using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Holds only a counter and does nothing each frame.
    /// </summary>
    public class ScreenShotter : MonoBehaviour
    {
        int screenshotCounter = 0;

        // Update is called once per frame
        void Update()
        {
        }
    }
}
