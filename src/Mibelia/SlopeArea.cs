using UnityEngine;

namespace Mibelia
{
    public class SlopeArea : MonoBehaviour
    {

        /// <summary>
        /// The value is only stored here. Whatever reads it decides the scale.
        /// </summary>
        public float slopeSpeedAdjust = 1f;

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
