/*
 * Colors the Image on the first child of the icon at the given child index, using success or
 * failure color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class BasketballIcons : MonoBehaviour
    {
        [SerializeField] Color successColor;
        [SerializeField] Color failureColor;

        public void SetIconColor(bool state, int index) {
            transform.GetChild(index).GetChild(0).GetComponent<Image>().color = state ? successColor : failureColor;
        }
    }
}
