/*
 * Shows the PoseNet webcam feed and scans it for a QR code. Every fifteenth frame the pixels are
 * copied on the main thread and a ZXing decode runs on a new thread. The last path segment of the
 * decoded text becomes the static MibevikData.playerId. Update then sees the non-empty id,
 * requests the player's name from Network, plays a checkmark animation and hides the object. A
 * countdown hides the object after readTimeout seconds, and a close button appears after 10
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using System.Threading;
using ZXing;
using Newtonsoft.Json.Linq;
using PriteFen;

namespace Mibelia
{
    /// <summary>
    /// The UI for reading a QR code.
    /// </summary>
    public class UIWebcamQrReader : MonoBehaviour
    {
        /// <summary>
        /// Seconds before the reader hides itself.
        /// </summary>
        public float readTimeout = 60;
        public TextMeshProUGUI timerText;
        public TextMeshProUGUI nameText;
        public GameObject closeButton;
        public CanvasGroup checkMarkCanvasGroup;

        /// <summary>
        /// Frame interval between scans.
        /// </summary>
        private int updateEveryFrame = 15;
        private int texWidth = 1;
        private int texHeight = 1;
        private int frameCounter = 0;
        private float readTimeoutTimer = 0;

        public RawImage webcamImage;

        private PoseNetPoseDecoder poseNet;

        Texture2D colorImageTexture;
        byte[] colorImageBytes;
        Color32[] color32Image;

        private bool closing;

        void Update()
        {
            if (closing)
            {
                return;
            }

            // Check if we've came this far after QR reading
            if (MibevikData.playerId != null && MibevikData.playerId.Length > 0)
            {
                closing = true;
                Network.instance.GetPlayerName(MibevikData.playerId, StoreLatestPlayerName);
                StartCoroutine(QrDetectedAnimation());
                return;
            }

            // Update the countdown timer and disable UI if it completes
            readTimeoutTimer += Time.deltaTime;
            // With readTimeout 60 and 12.7 seconds elapsed, 47.3 truncates to "47".
            timerText.text = ((int)(readTimeout - readTimeoutTimer)).ToString();
            if (readTimeoutTimer > readTimeout)
            {
                gameObject.SetActive(false);
            }

            if (readTimeoutTimer > 10 && !closeButton.activeSelf)
            {
                closeButton.SetActive(true);
            }

            // Find the posenet, get the webcam from it and show it.
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }
            // Uses the local camera when PoseNet has one. Otherwise it asks for a remote image and
            // shows remoteCam.
            if (poseNet.cam)
            {
                webcamImage.texture = poseNet.cam;
            }
            else
            {
                poseNet.RequestImage();
                webcamImage.texture = poseNet.remoteCam;
            }

            frameCounter++;

            // Once every 15 frames, start a thread to scan for a QR code
            if (frameCounter % updateEveryFrame == 0)
            {
                if (webcamImage.texture != null)
                {
                    // GetPixels32 is a Unity call and runs here on the main thread. The thread
                    // only reads the copied array and dimensions from these fields. A new thread
                    // starts every interval whether or not the previous one has finished.
                    colorImageTexture = (Texture2D)webcamImage.texture;
                    color32Image = colorImageTexture.GetPixels32();
                    texWidth = colorImageTexture.width;
                    texHeight = colorImageTexture.height;
                    var thread = new Thread(ScanForQr);
                    thread.Start();
                }
            }
        }

        // After QR code has been read, wait for a response from the server with a name. Then show a GUI
        System.Collections.IEnumerator QrDetectedAnimation()
        {
            float timeout = 0f;
            // Waits up to about one second for the name callback to fill playerName.
            while (MibevikData.playerName.Length == 0)
            {
                yield return null;
                timeout += Time.deltaTime;
                if (timeout > 1f)
                {
                    break;
                }
            }

            if (MibevikData.playerName.Length == 0)
            {
                nameText.text = "Hello!";
            }
            else
            {
                nameText.text = $"Hello {MibevikData.playerName}!";
            }

            // Animate a checkmark
            float timer = 0f;
            while (timer < 1f)
            {
                // Alpha rises by twice the frame time, so the fade lasts about half a second:
                // roughly 15 frames at 60 fps.
                timer += Time.deltaTime * 2f;
                checkMarkCanvasGroup.alpha = timer;
                yield return null;
            }

            // Wait a bit before hiding the checkmark
            checkMarkCanvasGroup.alpha = 1f;
            yield return new WaitForSeconds(1f);
            gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            checkMarkCanvasGroup.alpha = 0f;
            closing = false;
            readTimeoutTimer = 0f;
            // Cleared so an id from an earlier read does not trigger detection at once.
            MibevikData.playerId = "";
            MibevikData.playerName = "";
            if (nameText)
            {
                nameText.text = "";
            }
            if (timerText)
            {
                timerText.text = ((int)(readTimeout - readTimeoutTimer)).ToString();
            }
            closeButton.SetActive(false);
        }

        // The QR reading code was copied from https://forum.unity.com/threads/new-zxing-unity-qr-barcode-scanning-tool.642982/
        void ScanForQr()
        {
            try
            {
                var reader = new BarcodeReader();
                var result = reader.Decode(color32Image, texWidth, texHeight);

                if (result != null)
                {
                    string ss = "";
                    // Text "a/b/c" yields "c". Text "a/b/" yields an empty last segment, so no id
                    // is set.
                    string[] links = result.Text.Split('/');

                    if (links.Length > 0)
                    {
                        ss = links[links.Length - 1];
                    }

                    if (ss.Length > 0)
                    {
                        MibevikData.playerId = ss;
                    }
                }

            }
            catch (Exception ex)
            {
                // Decode failures are logged as warnings and the thread simply ends.
                Debug.LogWarning(ex.Message);
            }
        }

        /// <summary>
        /// Reads data.player.displayName from the JSON reply and stores it only when it is
        /// non-empty. In every other case playerName stays empty and QrDetectedAnimation falls back
        /// to "Hello!".
        /// </summary>
        public void StoreLatestPlayerName(QueryResponse response)
        {
            if (response.rawResponse != null)
            {
                var responseJson = JToken.Parse(response.rawResponse);
                var data = responseJson["data"] as JObject;
                var player = data?["player"] as JObject;
                if (data != null && player != null)
                {
                    var playerName = player["displayName"].Value<string>();
                    Debug.Log("Player name in reply: " + playerName);
                    if (playerName != null && playerName.Length > 0)
                    {
                        MibevikData.playerName = playerName;
                        return;
                    }
                }
                else
                {
                    Debug.Log("No player name in reply");
                    return;
                }
            }
            else
            {
                Debug.LogError("Error: No player data received");
            }
        }
    }
}
