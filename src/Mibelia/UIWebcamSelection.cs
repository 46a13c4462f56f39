/*
 * Lists webcams, remembers the chosen one and launches the pose decoder with it, then waits for
 * the decoder to connect before letting the scene load. RefreshDevices fills the dropdown and
 * option selector, leaving out Kinect and Xbox devices, and restores the saved camera by name.
 * SelectCamera stores the choice, starts the connect timer and launches the decoder; with no
 * camera it enables the scene loader directly. Update waits for UIStartMenu.canLoadGame, then
 * reacts as the decoder connects and the loader turns on. After a timeout or a client crash it
 * shows an error, reports it once, and quits after quitTime seconds.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

namespace Mibelia
{
    public class UIWebcamSelection : MonoBehaviour
    {
        public Dropdown dropdown;
        public UIOptionSelector webcamOptions;
        public SceneLoader sceneLoader; // To check if sceneloader IS ENABLED, not null
        public TextMeshProUGUI status;

        /// <summary>
        /// Found by type in RefreshDevices; Update and SelectCamera use it, so RefreshDevices must
        /// run first, as Start does.
        /// </summary>
        PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Seconds of real time the decoder has to connect after SelectCamera.
        /// </summary>
        float timeout = 180f;
        float quitTime = 10f;
        /// <summary>
        /// -1 means not started; SelectCamera sets it to 0, and only then does Update advance it.
        /// </summary>
        float connectTimer = -1f;
        /// <summary>
        /// Counts real time spent in the failure branch while the scene loader is still disabled.
        /// </summary>
        float quitTimer;
        /// <summary>
        /// Lets ReportErrorDelayed send its report only once per component.
        /// </summary>
        bool errorReported;

        string errorReportUrl = "https://hooks.slack.com/services/YOUR_WEBHOOK_PATH";

        // Start is called before the first frame update
        void Start()
        {
            RefreshDevices();
        }

        // Update is called once per frame
        void Update()
        {
            if (!UIStartMenu.canLoadGame)
            {
                return;
            }

            Cursor.visible = true;
            // Normal path: timer below the timeout and client not crashed. While connectTimer
            // stays at -1 it never grows, so this branch keeps being taken.
            if (connectTimer < timeout && !poseNet.clientCrashed)
            {
                if (poseNet.connected)
                {
                    // Once connected, the whole UI root is hidden and the scene loader enabled;
                    // the next check sees that and reacts.
                    dropdown.transform.root.gameObject.SetActive(false);
                    sceneLoader.enabled = true;
                }
                if (sceneLoader.enabled)
                {
                    // If the root is the start menu, it is reactivated so its loading state shows;
                    // any other root stays hidden.
                    UIStartMenu uiStartMenu = dropdown.transform.root.GetComponent<UIStartMenu>();
                    if (uiStartMenu)
                    {
                        dropdown.transform.root.gameObject.SetActive(true);
                        uiStartMenu.LoadingGame();
                    }
                    else
                    {
                        dropdown.transform.root.gameObject.SetActive(false);
                    }
                }
                if (connectTimer >= 0f)
                {
                    // Uses unscaled time, so the timeout runs even at timeScale 0; for example,
                    // 180 s after SelectCamera the failure branch takes over.
                    connectTimer += Time.unscaledDeltaTime;
                }
                return;
            }
            else
            {
                // An enabled scene loader means loading has already begun, so no error is shown.
                if (!sceneLoader.enabled)
                {
                    // Error message
                    if (poseNet.clientError.Length > 0)
                    {
                        if (poseNet.clientError.Contains("Cannot use FaceTime"))
                        {
                            if (UIController.instance != null)
                            {
                                UIController.instance.ShowError("Cannot use camera. Please check your Mac's privacy settings and grant the game permission to use the camera.");
                            }
                            else
                            {
                                UIStartMenu uiStartMenu = FindObjectOfType<UIStartMenu>();
                                if (uiStartMenu != null)
                                {
                                    uiStartMenu.errorText.text = "Cannot use camera. Please check your Mac's privacy settings and grant the game permission to use the camera.";
                                    uiStartMenu.errorText.enabled = true;
                                }
                            }
                        }
                        else
                        {
                            if (UIController.instance != null)
                            {
                                UIController.instance.ShowError("An error occured and has been reported. Please contact Mibevik for help.");
                            }
                            else
                            {
                                UIStartMenu uiStartMenu = FindObjectOfType<UIStartMenu>();
                                if (uiStartMenu != null)
                                {
                                    uiStartMenu.errorText.text = "An error occured and has been reported. Please contact Mibevik for help.";
                                    uiStartMenu.errorText.enabled = true;
                                }
                            }
                        }
                        StartCoroutine(ReportErrorDelayed(poseNet.clientError));
                    }
                    else
                    {
                        if (UIController.instance != null)
                        {
                            UIController.instance.ShowError("Failed to reach servers. Please try again later.");
                        }
                        else
                        {
                            UIStartMenu uiStartMenu = FindObjectOfType<UIStartMenu>();
                            if (uiStartMenu != null)
                            {
                                uiStartMenu.errorText.text = "Failed to reach servers. Please try again later.";
                                uiStartMenu.errorText.enabled = true;
                            }
                        }
                    }

                    // With quitTime 10, the application quits about 10 s after the failure branch
                    // is first entered.
                    if (quitTimer > quitTime)
                    {
                        Application.Quit();
                    }
                    quitTimer += Time.unscaledDeltaTime;
                }
            }
        }

        // When you want to start using camera/pose client, REFRESH DROPDOWN and launch client
        public void RefreshDevices()
        {
            if (webcamOptions == null)
            {
                // Try to find it from a fresh scene
                GameObject cameraSelectionObject = GameObject.Find("CameraSelection");
                if (cameraSelectionObject != null)
                {
                    webcamOptions = cameraSelectionObject.GetComponent<UIOptionSelector>();
                }
            }

            // The decoder reference is refreshed on every call, so it follows scene changes.
            poseNet = FindObjectOfType<PoseNetPoseDecoder>();

            if (dropdown)
            {
                dropdown.ClearOptions();
            }

            // Populate the webcam list
            WebCamDevice[] devices = WebCamTexture.devices;
            List<string> options = new List<string>();
            for (int i = 0; i < devices.Length; i++)
            {
                // Case-insensitive filter on the device name; matching devices do not appear in
                // either list.
                if (!devices[i].name.ToLower().Contains("kinect") && !devices[i].name.ToLower().Contains("xbox"))
                {
                    options.Add(devices[i].name);
                }
            }
            if (dropdown)
            {
                dropdown.AddOptions(options);
            }
            if (webcamOptions)
            {
                webcamOptions.SetOptions(options.ToArray());
            }

            // Restores the previously chosen camera by exact name match; when nothing is saved or
            // no name matches, the selector keeps its current selection.
            string cameraName = PlayerPrefs.GetString("MibevikSelectedCameraName", "");
            if (cameraName.Length > 0)
            {
                for (int i = 0; i < options.Count; i++)
                {
                    if (options[i].Equals(cameraName))
                    {
                        if (webcamOptions)
                        {
                            webcamOptions.SetSelection(i);
                        }
                        return;
                    }
                }
            }
        }

        void OnDisable()
        {
            Cursor.visible = false;
        }

        public string GetCameraInfo()
        {
            // Returns "No information" when there are no options or the selected device name is
            // empty.
            if (webcamOptions && webcamOptions.options.Length > 0)
            {
                WebCamDevice device = WebCamTexture.devices[webcamOptions.GetSelection()];
                if (device.name != null && device.name.Length > 0)
                {
                    string info = new StringBuilder()
                        .AppendFormat("Camera name: {0}\nCamera type: {1}",
                        device.name,
                        device.kind.ToString()
                        ).ToString();
                    return info;
                }
            }
            return "No information";
        }

        public void SelectCamera()
        {
            // Once the client is launched, later calls do nothing, so the decoder starts only
            // once.
            if (poseNet.clientLaunched)
            {
                return;
            }

            // Refreshes the device list first so the selection reflects the devices connected now.
            RefreshDevices();

            if (webcamOptions && webcamOptions.options.Length > 0)
            {
                // Set camera/tracking device by index
                poseNet.cameraId = webcamOptions.GetSelection();
                string cameraName = webcamOptions.GetSelectionName();
                if (cameraName != null && cameraName.Length > 0)
                {
                    // Saved only for a non-empty name; RefreshDevices reads it back on the next
                    // run.
                    PlayerPrefs.SetString("MibevikSelectedCameraName", cameraName);
                }
                // Setting the timer to 0 arms the timeout check in Update.
                connectTimer = 0f;
                poseNet.LaunchPoseNet(-1);
            }
            else
            {
                // With no camera options, the scene loader is enabled without launching the
                // decoder.
                sceneLoader.enabled = true;
            }
        }

        IEnumerator ReportErrorDelayed(string error, float delay = 1f)
        {
            // errorReported is set before any wait, so the per-frame calls from Update stop here
            // after the first.
            if (errorReported)
            {
                yield break;
            }
            errorReported = true;
            // Backslashes become forward slashes and quotes are removed so the error can be placed
            // inside the hand-built JSON string.
            error = error.Replace("\\", "/");
            error = error.Replace("'", string.Empty);
            error = error.Replace("\"", string.Empty);
            string platform = System.Enum.GetName(typeof(RuntimePlatform), Application.platform);
            // A JSON object with a single text field holding the location, the platform name and
            // the error.
            string message = "{\"text\":\"Location: " + MibevikData.locationName + ", Platform: " + platform + ", Error in PoseNet client startup: " + error + "\"}";
            Debug.LogError(message);
            // Wait to make sure log file is written to
            yield return new WaitForSecondsRealtime(delay);
            UnityWebRequest request = new UnityWebRequest(errorReportUrl, "POST");
            byte[] bodyRaw = Encoding.UTF8.GetBytes(message);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.SetRequestHeader("Content-Type", "application/json");
            // Sends the UTF-8 body as a POST; the coroutine ends without reading the response.
            yield return request.SendWebRequest();
        }
    }
}
