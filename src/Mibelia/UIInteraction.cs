/*
 * Holds a reference to QrMaskImage for other components to reach.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UIInteraction : MonoBehaviour
    {
        public Image QrMaskImage;
    }
}
