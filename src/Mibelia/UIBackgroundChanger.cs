using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Controls background images when starting minigame or returning from it.
    /// </summary>
    public class UIBackgroundChanger : MonoBehaviour
    {
        public UIImageAspectChanger imageChanger;

        public Sprite normalLandscape;
        public Sprite normalPortrait;
        public Sprite minigameLandscape;
        public Sprite minigamePortrait;

        // Use this for initialization
        void Start ()
        {
            if (imageChanger == null)
            {
                imageChanger = GetComponent<UIImageAspectChanger>();
            }
	    }

        /// <summary>
        /// Changes to normal background.
        /// </summary>
        public void ChangeToNormal()
        {
            if(!imageChanger)
            {
                return;
            }
            imageChanger.portraitImage = normalPortrait;
            imageChanger.landscapeImage = normalLandscape;
            imageChanger.CheckAspect();
        }

        /// <summary>
        /// Changes to minigame background.
        /// </summary>
        public void ChangeToMinigame()
        {
            if (!imageChanger)
            {
                return;
            }
            imageChanger.portraitImage = minigamePortrait;
            imageChanger.landscapeImage = minigameLandscape;
            imageChanger.CheckAspect();
        }
    }
}
