using UnityEngine;
using Skinner;

namespace Mibelia
{
    /// <summary>
    /// Holds references to the player and a SkinnerTrail. It has no behaviour of its own.
    /// </summary>
    public class SkinnerManager : MonoBehaviour
    {
        public GameObject player;
        public SkinnerTrail skinner;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
