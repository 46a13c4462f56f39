/*
 * Displays one row of a score list. It writes a name into timeText, a score into gemsText and a
 * totem label, shows or hides an avatar by toggling the avatar image's parent object, and tints or
 * swaps the tab background image. The text and avatar setters skip fields left unassigned, while
 * SetBlank expects all three text fields to be set.
 */
using UnityEngine;
using PriteFen;
using TMPro;
using UnityEngine.UI;

namespace Mibelia {
    public class UIScoreTab : MonoBehaviour
    {
        public TextMeshProUGUI rankText;
        public TextMeshProUGUI timeText;
        public TextMeshProUGUI totemText;
        public TextMeshProUGUI gemsText;
        public Image avatarImage;
        public Image tabImage;

        void Start () {
        }

        private void OnEnable()
        {
        }

        /// <summary>
        /// The default empty avatarName hides the avatar, so callers that want an icon call
        /// SetAvatarIcon afterwards.
        /// </summary>
        public void SetNameAndScoreTexts(string name, int score, string totem = "", string avatarName = "")
        {
            if (timeText) { timeText.text = name; }
            if (gemsText) { gemsText.text = score.ToString(); }
            if (totemText) { totemText.text = totem; }

            SetAvatarIcon(avatarName);
        }

        /// <summary>
        /// The avatar image's parent is the object shown or hidden; a null or empty name, or one
        /// for which SpriteCache returns no sprite, hides it.
        /// </summary>
        public void SetAvatarIcon(string avatarName)
        {
            if (avatarImage)
            {
                if (avatarName == null || avatarName == "") 
                {
                    avatarImage.transform.parent.gameObject.SetActive(false);
                    return;
                }
                Sprite avatarSprite = SpriteCache.instance.GetIcon(avatarName);
                if (avatarSprite != null)
                {
                    avatarImage.transform.parent.gameObject.SetActive(true);
                    avatarImage.sprite = avatarSprite;
                }
                else
                {
                    avatarImage.transform.parent.gameObject.SetActive(false);
                }
            }
        }

        public void SetValuesFromPlayData(PlayData playData)
        {
            SetNameAndScoreTexts("Guest", playData.score);
        }

        /// <summary>
        /// Clears name, score and totem but leaves rankText and the tab color to the caller.
        /// </summary>
        public void SetBlank()
        {
            timeText.text = "";
            gemsText.text = "";
            totemText.text = "";
            if (avatarImage)
            {
                avatarImage.transform.parent.gameObject.SetActive(false);
            }
        }

        public void SetSameUserHighlight()
        {

        }

        public void SetNoHighlight()
        {

        }
        public void SetTabSprite(Sprite sprite)
        {
            // When no image was assigned, the Image on this object is fetched once and kept for
            // later calls; SetTabColor does the same.
            if (!tabImage)
            {
                tabImage = GetComponent<Image>();
            }
            if (tabImage)
            {
                tabImage.sprite = sprite;
            }
        }
        public void SetTabColor(Color color)
        {
            if (!tabImage)
            {
                tabImage = GetComponent<Image>();
            }
            if (tabImage)
            {
                tabImage.color = color;
            }
        }
    }

}
