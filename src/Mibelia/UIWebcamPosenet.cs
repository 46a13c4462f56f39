using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    /// <summary>
    /// Mirrors the pose decoder's camera texture, using the local camera when present and otherwise
    /// the requested remote image.
    /// </summary>
    public class UIWebcamPosenet : MonoBehaviour
    {
        public RawImage webcamImage;
        PoseNetPoseDecoder poseNet = null;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }

            // If no decoder exists in the scene, poseNet is still null here.
            if (poseNet.cam)
            {
                webcamImage.texture = poseNet.cam;
            }
            else
            {
                // A fresh remote image is requested every frame while there is no local camera.
                poseNet.RequestImage();
                webcamImage.texture = poseNet.remoteCam;
            }
        }
    }
}
