/*
 * Runs a setup overlay that Ctrl+Q shows or hides. While visible, it shows the pose decoder's
 * camera image and tints the position guide half-transparent green when a user is detected and
 * centred, red otherwise. Missing canvas and image references are filled from this object in
 * Start, and the decoder is looked up on first use.
 */
using UnityEngine;
using UnityEngine.UI;
using PriteFen;

namespace Mibelia {
    public class UISetupView : MonoBehaviour
    {
        public Canvas setupCanvas;
        public RawImage webcamImage;
        public Image positionGuide;

        PoseNetPoseDecoder poseNet;

        // Start is called before the first frame update
        void Start()
        {
            if (setupCanvas == null)
            {
                setupCanvas = transform.GetComponent<Canvas>();
            }

            if (!webcamImage)
            {
                webcamImage = transform.GetComponentInChildren<RawImage>(true);
            }
        }

        // Update is called once per frame
        void Update()
        {
            if(setupCanvas == null)
            {
                return;
            }

            // GetKey for Control with GetKeyDown for Q flips the canvas once per Q press while
            // Control is held.
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Q)) {
                setupCanvas.enabled = !setupCanvas.enabled;
            }

            // While the canvas is hidden, no decoder lookup or image request happens.
            if(!setupCanvas.enabled)
            {
                return;
            }

            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }

            // Without a local camera texture, the decoder's RequestImage is called every frame and
            // its remoteCam texture is shown instead.
            if (poseNet.cam)
            {
                webcamImage.texture = poseNet.cam;
            }
            else
            {
                poseNet.RequestImage();
                webcamImage.texture = poseNet.remoteCam;
            }

            if (GenericPoseManager.instance.UserDetected && poseNet.IsSomeUserInMiddle())
            {
                Color c = Color.green;
                c.a = 0.5f;
                positionGuide.color = c;
            }
            else
            {
                Color c = Color.red;
                c.a = 0.5f;
                positionGuide.color = c;
            }
        }
    }
}
