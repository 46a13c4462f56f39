using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mibelia
{
    public class PoseNetVis : MonoBehaviour
    {
        public PoseNetPoseDecoder decoder;

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            var processedPositions = decoder.GetProcessedPositions();

            // Each direct child is a marker matched by its GameObject name to a decoded key;
            // children with no matching key keep their last position.
            foreach (Transform markerTransform in transform)
            {
                Vector2 newPos;
                if (processedPositions.TryGetValue(markerTransform.name, out newPos))
                {
                    // Z is fixed at zero so markers stay flat on the parent's local plane.
                    markerTransform.localPosition = new Vector3(newPos.x, newPos.y, 0);
                }
            }
        }
    }
}
