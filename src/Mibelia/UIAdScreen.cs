using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    /// <summary>
    /// Provides UI controls for the Title Screen.
    /// </summary>
    public class UIAdScreen : MonoBehaviour
    {
        public Image logo;
        public Text title, body;

        /// <summary>
        /// Sets the title text.
        /// </summary>
        /// <param name="text">Title text.</param>
        public void SetTitle(string text)
        {
            if(title)
            {
                title.text = text;
            }
        }

        /// <summary>
        /// Sets the body text.
        /// </summary>
        /// <param name="text">Body text.</param>
        public void SetBody(string text)
        {
            if(body)
            {
                body.text = text;
            }
        }

        /// <summary>
        /// Sets the logo image.
        /// </summary>
        /// <param name="newLogo">Image sprite.</param>
        public void SetLogo(Sprite newLogo)
        {
            if(logo)
            {
                logo.sprite = newLogo;
            }
        }
    }
}
