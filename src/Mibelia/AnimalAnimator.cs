using UnityEngine;

namespace Mibelia
{
    public class AnimalAnimator : MonoBehaviour
    {

        /// <summary>
        /// The component is fetched but not used further.
        /// </summary>
        Animation ani;

        // Start is called before the first frame update
        void Start()
        {
            ani = GetComponent<Animation>();
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
