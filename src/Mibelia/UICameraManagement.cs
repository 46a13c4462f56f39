using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia {
    /// <summary>
    /// Camera setup menu manager.
    /// </summary>
    public class UICameraManagement : MonoBehaviour
    {
        public TextMeshProUGUI infoText;
        public RawImage webcamImage;
        public GameObject poseImage;

        private WebCamTexture camTexture;
        private UIWebcamSelection webcamSelection;

        private void Start () { }

        /// <summary>
        /// Creates a webcam texture when entering the scene.
        /// </summary>
        private void OnEnable ()
        {
            if(webcamSelection == null)
            {
                webcamSelection = FindObjectOfType<UIWebcamSelection>();
            }
            if(!webcamSelection)
            {
                return;
            }
            CreateCamTexture();
            infoText.text = webcamSelection.GetCameraInfo();
        }

        /// <summary>
        /// On exit, stops the webcam.
        /// </summary>
        private void OnDisable ()
        {
            // OnDisable may run before any texture exists, so the texture is checked before it is
            // stopped.
            if(camTexture != null && camTexture.isPlaying)
            {
                camTexture.Stop();
            }
            webcamImage.texture = null;
        }

        /// <summary>
        /// Action taken when pressing Start PoseNet button.
        /// </summary>
        public void OnStartPoseNet()
        {
            camTexture.Stop();
            webcamImage.texture = null;
            StartPoseNet();
        }


        /// <summary>
        /// Creates a webcam texture for the menu.
        /// </summary>
        private void CreateCamTexture()
        {
            camTexture = new WebCamTexture(webcamSelection.webcamOptions.GetSelectionName());
            webcamImage.texture = camTexture;
            camTexture.Play ();
        }

        /// <summary>
        /// Starts the pose net.
        /// </summary>
        private void StartPoseNet()
        {
            poseImage.SetActive(true);
            // Loading the game is blocked while pose tracking starts.
            UIStartMenu.canLoadGame = false;
            webcamSelection.SelectCamera();
        }   
    }
}
