/*
 * Shows the pose decoder's camera image with a position guide, like the Ctrl+Q setup view but
 * without a toggle. It closes itself once a user has been detected and centred for more than half
 * a second in a row. In Start it asks the pose manager to recalibrate when one exists. After
 * closing, playerDetected stays true and Update does nothing until the canvas is enabled again.
 */
using UnityEngine;
using UnityEngine.UI;
using PriteFen;


namespace Mibelia {
    public class UIStandaloneSetup : MonoBehaviour
    {
        public Canvas setupCanvas;
        public RawImage webcamImage;
        public Image positionGuide;

        public bool playerDetected;
        readonly float closeAfterSeconds = .5f;
        float playerDetectedTime;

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

            GenericPoseManager.instance?.Recalibrate();
        }

        // Update is called once per frame
        void Update()
        {
            if (setupCanvas == null)
            {
                return;
            }

            if (!setupCanvas.enabled)
            {
                return;
            }

            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }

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

                // Scaled seconds add up only over consecutive good frames, e.g. about 31 frames at
                // 60 fps.
                playerDetectedTime += Time.deltaTime;

                if (playerDetectedTime > closeAfterSeconds)
                {
                    playerDetected = true;
                    setupCanvas.enabled = false;
                    playerDetectedTime = 0f;
                }
            }
            else
            {
                Color c = Color.red;
                c.a = 0.5f;
                positionGuide.color = c;
                // Any frame without a centred user restarts the count.
                playerDetectedTime = 0f;
            }
            
        }
    }
}
