/*
 * Each frame, shows selectedSprite on this object's Image while the swipe view's current slot is
 * this object's parent; otherwise it shows defaultSprite, if one is set. The public name field
 * hides the inherited Object.name inside this type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIProgramInfo : MonoBehaviour
    {
        public string name;
        public int number;
        public float difficulty;
        public string description;
        public UISwipeView swipeView;
        public Sprite defaultSprite;
        public Sprite selectedSprite;

        private Image image;
        // Start is called before the first frame update
        void Start()
        {
            image = GetComponent<Image>();
        }

        // Update is called once per frame
        void Update()
        {
            if (swipeView && image && swipeView.GetCurrentSlot() == transform.parent.gameObject)
            {
                image.sprite = selectedSprite;
            }
            else
            {
                if (defaultSprite)
                {
                    image.sprite = defaultSprite;
                }
            }
        }
    }
}
