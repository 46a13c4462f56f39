/*
 * Runs a play-area prompt that shows the camera feed behind a position guide and waits until a
 * user is detected in place. Start picks which guide graphic is visible and stored in
 * positionGuide. OnEnable sets setup mode and the opening texts. Update then runs every frame: it
 * pulls the current camera texture from the pose decoder, tests the detection condition, and tints
 * the guide and sets texts to match. Once detection has held for closeDelay seconds, it marks the
 * user as in the play area. It then either asks the parent UIOverlays to hide the prompt or
 * deactivates itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIPlayArea : MonoBehaviour
    {
        public RectTransform playerIndicator;
        public RawImage webcamImage;
        public Image webcamFrame;
        [SerializeField]
        Image positionGuide;
        public Image laptopPositionGuide;
        public Image totemPositionGuide;
        public Image fullBodyPositionGuide;

        public TextMeshProUGUI text;
        public TextMeshProUGUI bottomText;
        public TextMeshProUGUI posDebugText;
        public TextMeshProUGUI scaleDebugText;

        public GameObject raiseHand;


        PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Seconds of unscaled time the detection condition must hold before the prompt closes.
        /// </summary>
        float closeDelay = 1f;
        float closeTime;
        bool closing;

        /// <summary>
        /// True when the parent has no UIOverlays. It selects the "step back" wording and lets an
        /// enabled keyboard count as detection.
        /// </summary>
        bool setup;

        // Start is called before the first frame update
        void Start()
        {
            if (JSONHandler.instance && JSONHandler.instance.currentConfig != null && JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode)
            {
                laptopPositionGuide.gameObject.SetActive(false);
                totemPositionGuide.gameObject.SetActive(true);
                fullBodyPositionGuide.gameObject.SetActive(false);

                // In laptop mode the totem guide is shown and colored; otherwise the full-body
                // guide is. The laptop guide is hidden in both branches.
                positionGuide = totemPositionGuide;
            }
            else
            {
                laptopPositionGuide.gameObject.SetActive(false);
                totemPositionGuide.gameObject.SetActive(false);
                fullBodyPositionGuide.gameObject.SetActive(true);
                positionGuide = fullBodyPositionGuide;
            }
        }

        private void OnEnable()
        {
            // Assumes the component has a parent transform; the result is decided on each enable.
            if (!transform.parent.GetComponent<UIOverlays>())
            {
                setup = true;
            }
            // The decoder is looked up again on each enable, and Update looks it up if it is
            // missing.
            poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            poseNet.shouldUpdateCamTexture = true;
            if (setup)
            {
                text.text = LocalizationManager.instance.GetText("I_PLAY_AREA_SEARCHING");
                bottomText.text = LocalizationManager.instance.GetText("I_PLAY_AREA_STEP_BACK");
            }
            else
            {
                text.text = LocalizationManager.instance.GetText("I_PLAY_AREA_SEARCHING");
                bottomText.text = LocalizationManager.instance.GetText("I_PLAY_AREA_POSITION_SELF");
            }
        }

        private void OnDisable()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }
            // Prefers the local camera texture. Without one it requests a remote image and shows
            // remoteCam instead.
            if (poseNet.cam)
            {
                webcamImage.texture = poseNet.cam;
            }
            else
            {
                poseNet.RequestImage();

                webcamImage.texture = poseNet.remoteCam;
            }

            if (gameObject.activeInHierarchy)
            {
                poseNet.shouldUpdateCamTexture = true;
            }

            // Counts as found when a detected user is in the middle, when the last active decoder
            // index is 0, or in setup mode with the keyboard enabled.
            if ((GenericPoseManager.instance.UserDetected && poseNet.IsSomeUserInMiddle()) || PoseDecoderSelector.lastActiveDecoderIndex == 0 || (setup && GenericPoseManager.instance.keyboardEnabled))
            {
                if (!closing)
                {
                    text.text = LocalizationManager.instance.GetText("I_PLAY_AREA_FOUND");
                    bottomText.text = LocalizationManager.instance.GetText("I_PLAY_AREA_PLAY_SPOT");
                    Color goodColor = Color.green;
                    goodColor.a = 0.5f;
                    positionGuide.color = goodColor;
                    // Unscaled time keeps the countdown independent of Time.timeScale, which is
                    // set back to 1 when it ends. Example: first found at 10.0 s, so the prompt
                    // closes on the first frame after 11.0 s.
                    closeTime = Time.unscaledTime + closeDelay;
                    closing = true;
                }
                else
                {
                    if (Time.unscaledTime > closeTime)
                    {
                        Time.timeScale = 1f;
                        UIOverlays overlays = transform.parent.GetComponent<UIOverlays>();
                        closing = false;
                        GenericPoseManager.instance.UserInPlayArea = true;
                        // With overlays the prompt is hidden through the parent; standalone, this
                        // object turns itself off.
                        if (overlays) transform.parent.GetComponent<UIOverlays>().ShowPlayAreaPrompt(false);
                        else gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Any frame without detection clears closing, so the full delay starts over on the
                // next detection.
                closing = false;
                Color badColor = Color.red;
                badColor.a = 0.5f;
                positionGuide.color = badColor;
                if (setup)
                {
                    text.text = LocalizationManager.instance.GetText("I_PLAY_AREA_SEARCHING");
                    bottomText.text = LocalizationManager.instance.GetText("I_PLAY_AREA_STEP_BACK");
                }
                else
                {
                    text.text = LocalizationManager.instance.GetText("I_PLAY_AREA_SEARCHING");
                    bottomText.text = LocalizationManager.instance.GetText("I_PLAY_AREA_POSITION_SELF");
                }
            }
        }
    }
}
