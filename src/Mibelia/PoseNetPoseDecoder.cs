/*
 * Turns pose-estimation messages from a local WebSocket endpoint into tracked users and smoothed,
 * normalized joint positions for the game. LaunchPoseNet starts an external capture or pose
 * process, and Update keeps the socket alive by retrying it on an interval. Update also watches
 * how long it has been since the last message, to show or clear a connection error or quit the
 * application. Each message is parsed as pose JSON. A message that fails to parse is loaded as a
 * raw camera frame into remoteCam. Parsed poses are filtered by score and horizontal position,
 * then matched to entries in users, and GetAllGenericPoses and GetGenericPoseData turn each user's
 * keypoints into joint data. When asynchronous is false, the socket callback only stores the
 * newest message in syncPose, and Update decodes it on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WebSocketSharp;
using WebSocketState = WebSocketSharp.WebSocketState;
using Debug = UnityEngine.Debug;

namespace Mibelia
{
    public class PoseNetPoseDecoder : PoseDecoder
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        public static extern int SetForegroundWindow(int hwnd);

        /// <summary>
        /// Passed as command-line arguments by LaunchPoseNet; cameraId is used in both launch
        /// modes, the rest only when the camera proxy is off.
        /// </summary>
        [Header("PoseNet launch parameters")]
        public int cameraId = 0;
        public int cameraWidth = 320;
        public int cameraHeight = 240;
        public bool drawPreview = false;
        /// <summary>
        /// LaunchPoseNet uses the enum's integer value to index the table {50, 75, 100, 101}, so
        /// the enum values must stay within 0 to 3.
        /// </summary>
        public PoseNetModel model = PoseNetModel.high;
        public float scale = 1;

        /// <summary>
        /// Seconds between reconnect attempts while the socket is missing or closed;
        /// lastConnectionRetry holds the Time.time of the latest attempt, starting at 0.
        /// </summary>
        [Space] [SerializeField] private float connectionRetryInterval = 5;
        private float lastConnectionRetry = 0;
        public float threshold = 0.0001f;
        public float maxAcceleration = 50;

        public float recalibrationScaleThreshold = 1;
        public float recalibrationXThreshold = 100;

        /// <summary>
        /// clientLaunched is set only after a successful Start, clientCrashed is set by Update once
        /// that process has exited, and clientError collects the redirected error stream with the
        /// lines joined without separators.
        /// </summary>
        public bool clientLaunched = false;
        public bool clientCrashed = false;
        public string clientError;

        public Text debugText;
        private Process server;
        private Process client;
        private WebSocket webSocket;

        /// <summary>
        /// Frame and message counters that Update copies into fps and ups and resets roughly once
        /// per second of unscaled time.
        /// </summary>
        private int numFrames = 0;
        private int fps;
        private float lastCounterUpdate = 0;

        private int numUpdates = 0;
        public float ups;

        /// <summary>
        /// Seconds between the last two pose messages, floored at 0.00001 so dividing by it stays
        /// finite; alphaUpdate grows by frame time over this interval and resets to 0 on each
        /// message, so it tracks how far the frame has moved into the expected gap.
        /// </summary>
        public float deltaUpdate;
        private float alphaUpdate;
        /// <summary>
        /// Seconds between GetAllGenericPoses calls, used as the interpolation weight base for
        /// joint and floor smoothing.
        /// </summary>
        private float deltaGeneric;

        private float lastUpdateTime = 0;
        private float lastGenericUpdateTime = 0;
        /// <summary>
        /// Copy of Time.unscaledTime refreshed in Update; pose handlers and GetAllGenericPoses
        /// measure intervals against this copy rather than reading the clock themselves.
        /// </summary>
        private float time = 0;

        /// <summary>
        /// Image width and height from the latest parsed pose message; keypoint x divided by w
        /// gives a 0 to 1 position and w / h is the aspect used by every horizontal test, and both
        /// are 0 until the first message arrives.
        /// </summary>
        private float w, h;

        public int numUsers = 0;
        public bool connected = false;
        /// <summary>
        /// minScale and maxScale map a user's torso-length scale onto a -1 to 1 depth;
        /// GetGenericPoseData overwrites them, and areaWidth, from the current config whenever one
        /// is loaded.
        /// </summary>
        [SerializeField] private float minScale = 0.15f;
        [SerializeField] private float maxScale = 0.35f;
        [SerializeField] private float areaWidth = 0.9f;
        /// <summary>
        /// userMinAge is the number of seconds of complete poses a user must accumulate before
        /// being reported; userLostDelay is how long an unmatched user is kept.
        /// </summary>
        [SerializeField] private float userMinAge = 1f;
        [SerializeField] private float userLostDelay = 1f;
        [SerializeField] private float laptopModeSquatSensitivity = 1f;

        /// <summary>
        /// Gate for grabbing webcam frames when the proxy is off: cleared when a frame is taken,
        /// and reopened by DataSent or when the connection-lost error is shown.
        /// </summary>
        bool canSend = true;

        [SerializeField] string masterUrl = "https://cloud-master.service.example";
        readonly string httpKey = "YOUR_HTTP_KEY";

        /// <summary>
        /// Selects the external capture program, which signals connection (first message versus
        /// open socket), and the request bookkeeping in Update.
        /// </summary>
        bool useCamProxy = true;
        /// <summary>
        /// Tracked users keyed by id; ids are assigned in UpdateUsers starting at 1.
        /// </summary>
        Dictionary<int, PoseNetUser> users;
        public bool lockFloor = false;

        /// <summary>
        /// canRequest reopens on every pose message or after requestTimeout seconds, so the request
        /// bookkeeping never waits longer than that timeout.
        /// </summary>
        bool canRequest = true;
        bool canRequestProxyImage = true;
        [SerializeField] float requestTimeout = 2;

        /// <summary>
        /// Smoothed, centered and scaled keypoint positions of the primary user, keyed by keypoint
        /// name and updated in place each frame.
        /// </summary>
        Dictionary<string, Vector2> processedPositions;
        /// <summary>
        /// Raw payload handed from the socket thread to Update; if several messages arrive within
        /// one frame only the last is decoded.
        /// </summary>
        byte[] syncPose;

        bool asynchronous = false;
        /// <summary>
        /// Set in laptop mode by the squat measure; while true, Update freezes the scale lerp and
        /// UpdateUsers keeps unmatched users five times longer.
        /// </summary>
        bool userSquatting = false;
        public bool shouldUpdateCamTexture = true;

        /// <summary>
        /// Upper-body tracking: legs are synthesized from the hip and a squat measure instead of
        /// read from the knees and ankles.
        /// </summary>
        bool laptopMode = false;

        public WebCamTexture cam;
        public GameObject camPreview;

        bool proxyImageRequested = false;
        private float lastRequestTime = 0;

        public bool showError = false;
        public float lastImageTime = 0;

        private PlayerController playerController;
        public Texture2D remoteCam;
        object computeFrameLock = new object();
        object displayFrameLock = new object();
        byte[] computeFrame;
        byte[] displayFrame;
        Thread computeThread;
        volatile bool computeThreadRunning;

        public bool useNativeClient;
        private bool nativeClientStarted;
        private AndroidJavaObject javaCloudClient;

        /// <summary>
        /// Creates the collections before any message can arrive, and reads laptop mode and squat
        /// sensitivity from the config when one is loaded.
        /// </summary>
        private void Start()
        {
            useNativeClient = false;
            shouldUpdateCamTexture = true;
            processedPositions = new Dictionary<string, Vector2>();
            users = new Dictionary<int, PoseNetUser>();
            // Raw image messages are loaded straight into this texture, so LoadRawTextureData
            // needs exactly 320 * 240 * 3 = 230400 bytes per frame in RGB24.
            remoteCam = new Texture2D(320, 240, TextureFormat.RGB24, false);

            if(JSONHandler.instance != null && JSONHandler.instance.currentConfig != null)
            {
                laptopMode = JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode;
                laptopModeSquatSensitivity = JSONHandler.instance.currentConfig.AdditionalSettings.laptopModeSquatSensitivity;
            }
        }

        /// <summary>
        /// Teardown is skipped while FindObjectsOfType still reports any other decoder in the scene.
        /// </summary>
        private void OnDestroy()
        {
            if (FindObjectsOfType<PoseNetPoseDecoder>().Any(d => d != this))
                return;
            ClosePoseNet();
            if (webSocket != null)
            {
                webSocket.Close();
            }
        }

        /// <summary>
        /// Closes the socket with a normal close code, then stops the external processes that are
        /// still running.
        /// </summary>
        public void ClosePoseNet()
        {
            if (webSocket != null)
            {
                Debug.Log("Closing connection");
                webSocket.Close(CloseStatusCode.Normal);
            }

            if (client != null && !client.HasExited)
            {
                Debug.Log("Closing PoseNet client");
                // CloseMainWindow returns false when no close message could be posted, for example
                // when the process has no main window, and the process is then killed instead;
                // Close releases the handle without waiting for exit.
                if (!client.CloseMainWindow())
                    client.Kill();
                client.Close();
            }

            if (server != null && !server.HasExited)
            {
                server.CloseMainWindow();
                server.Close();
            }
        }

        /// <summary>
        /// Starts either the webcam capture program for the camera proxy or the local pose program,
        /// both from subfolders of the current directory; returns false after any exception, with
        /// the process fields cleared and clientLaunched left as it was.
        /// </summary>
        public bool LaunchPoseNet(int cameraOverride = -1)
        {
            try
            {
                if (useCamProxy)
                {
                    client = new Process();
                    client.StartInfo.FileName = Environment.CurrentDirectory + "\\posenet\\cloud\\WebcamCapture.exe";
                    // A non-negative override replaces cameraId for good, so later launches
                    // without an override reuse it.
                    if (cameraOverride > -1)
                    {
                        cameraId = cameraOverride;
                    }
                    // Quotes and trailing backslashes are stripped because the URL is wrapped in
                    // quotes below, and a backslash right before the closing quote would escape it
                    // in Windows argument parsing.
                    string masterUrlArgument = PlayerPrefs.GetString("MibevikCloudMasterUrl", "https://cloud-master.service.example").Replace("\"", "").TrimEnd('\\');
                    string arguments = String.Format("--cam_id {0} --master_url \"{1}\"", cameraId, masterUrlArgument);
                    Debug.Log("Launching webcam capture with following arguments: " + arguments);
                    client.StartInfo.Arguments = arguments;
                    client.StartInfo.UseShellExecute = false;
                    client.StartInfo.RedirectStandardError = true;
                    // Runs on a background thread for each stderr line; BeginErrorReadLine must
                    // follow Start for these events to be raised.
                    client.ErrorDataReceived += (s, e) =>
                    {
                        clientError += e.Data;
                    };
                    client.StartInfo.CreateNoWindow = true;
                    client.Start();
                    client.BeginErrorReadLine();
                    clientLaunched = true;
                }
                else
                {
                    client = new Process();
                    client.StartInfo.FileName = Environment.CurrentDirectory + "\\posenet\\posenet.exe";

                    int[] models = { 50, 75, 100, 101 };
                    // Scale is formatted with the invariant culture, so 0.8 is passed as "0.8" and
                    // never "0,8" on systems that use a comma for decimals.
                    string arguments = String.Format("--cam_id {0} --cam_width {1} --cam_height {2} --model {3} --scale {4} --nodraw",
                        cameraId, cameraWidth, cameraHeight, models[(int)model], scale.ToString(CultureInfo.InvariantCulture));
                    Debug.Log("Launching PoseNet with following arguments: " + arguments);
                    client.StartInfo.Arguments = arguments;
                    client.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    client.Start();

                    clientLaunched = true;
                }
            }
            catch (System.Exception)
            {
                Debug.Log("PoseNet executables not found.");
                server = null;
                client = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a new deflate-compressed socket for the URL and returns without waiting; Update
        /// learns the outcome through ReadyState on later frames.
        /// </summary>
        private void ConnectTo(string url)
        {
            webSocket = new WebSocket(url);
            webSocket.Compression = WebSocketSharp.CompressionMethod.Deflate;

            // The handler is chosen once per connection, so changing asynchronous takes effect
            // only on the next reconnect; in asynchronous mode UpdatePose runs on the socket's
            // receive thread.
            if (asynchronous)
            {
                webSocket.OnMessage += (sender, e) =>
                {
                    UpdatePose(e.RawData);
                };
            }
            else
            {
                webSocket.OnMessage += (sender, e) =>
                {
                    UpdatePoseSync(e.RawData);
                };
            }

            webSocket.ConnectAsync();
        }

        /// <summary>
        /// Copies the pixel array byte for byte while it is pinned, four bytes per Color32 in RGBA
        /// order, so a 320 by 240 frame yields 307200 bytes; null or empty input gives null.
        /// </summary>
        static byte[] Color32ArrayToByteArray(Color32[] colors)
        {
            if (colors == null || colors.Length == 0)
                return null;

            int lengthOfColor32 = Marshal.SizeOf(typeof(Color32));
            int length = lengthOfColor32 * colors.Length;
            byte[] bytes = new byte[length];

            GCHandle handle = default(GCHandle);
            try
            {
                handle = GCHandle.Alloc(colors, GCHandleType.Pinned);
                Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, length);
            }
            finally
            {
                // The handle is freed in the finally block even if the copy throws, and the
                // default check skips the free when Alloc itself failed.
                if (handle != default(GCHandle))
                    handle.Free();
            }

            return bytes;
        }

        /// <summary>
        /// Completion callback that reopens the frame-grab gate whatever the send result was.
        /// </summary>
        private void DataSent(bool success)
        {
            canSend = true;
        }

        /// <summary>
        /// Looks for the PlayerController on each physics step until one exists, so one created
        /// after this component is still found.
        /// </summary>
        private void FixedUpdate()
        {
            if (playerController == null)
            {
                playerController = FindObjectOfType<PlayerController>();
            }
        }

        private void Update()
        {
            Scene currentScene = SceneManager.GetActiveScene();
            int sceneIndex = currentScene.buildIndex;

            // Without the proxy, connected follows the socket state; with it, only a received
            // message sets connected.
            if(!useCamProxy && webSocket != null && webSocket.ReadyState == WebSocketState.Open)
            {
                connected = true;
            }

            // While there is no usable socket, the rest of the frame is skipped. Because
            // lastConnectionRetry starts at 0, with the default 5-second interval the first
            // attempt happens once Time.time passes 5, then no more than once every 5 seconds.
            if (webSocket == null || webSocket.ReadyState == WebSocketState.Closed)
            {
                if (Time.time > lastConnectionRetry + connectionRetryInterval)
                {
                    lastConnectionRetry = Time.time;
                    ConnectTo("ws://127.0.0.1:24240");
                }

                return;
            }

            // Only records that the external process has exited; nothing here relaunches it.
            if (clientLaunched && client.HasExited)
            {
                clientCrashed = true;
            }

            if (camPreview == null)
            {
                camPreview = GameObject.Find("CamPreview");
            }

            // These checks read time from the previous frame because it is refreshed further down.
            // Under 3 seconds of silence the error is cleared, over 5 it is shown, and over 30 the
            // application quits; between 3 and 5 seconds the error stays as it was.
            if (connected && time - lastUpdateTime < 3f)
            {
                UIController.instance?.CloseError();
                showError = false;
            }

            if (connected && time - lastUpdateTime > 5f)
            {
                UIController.instance?.ShowError("Connection lost! Reconnecting...");
                showError = true;
                canSend = true;
            }

            if (connected && time - lastUpdateTime > 30f)
            {
                Debug.Log("Connection lost timeout at " + DateTime.UtcNow.ToString());
                UIController.instance?.ShowError("Restarting");
                Application.Quit();
            }

            // Request bookkeeping in proxy mode: once the timeout passes or a message arrives, an
            // open socket stamps lastRequestTime and closes canRequest again, and a pending proxy
            // image flag is consumed.
            if (useCamProxy)
            {
                if (Time.time > lastRequestTime + requestTimeout)
                {
                    canRequest = true;
                }

                if (canRequest && webSocket != null && webSocket.ReadyState == WebSocketState.Open)
                {
                    if (proxyImageRequested)
                    {
                        proxyImageRequested = false;
                        canRequestProxyImage = false;
                    }

                    lastRequestTime = Time.time;
                    canRequest = false;
                }
            }
            else
            {
                if (cam != null)
                {
                    // Takes at most one frame per open gate; the gate stays closed until DataSent
                    // or the connection-lost branch reopens it.
                    if (webSocket != null && webSocket.ReadyState == WebSocketState.Open && canSend)
                    {
                        canSend = false;

                        Color32[] pixels = cam.GetPixels32();
                        var frameBuffer = Color32ArrayToByteArray(pixels);

                        cam.Pause();
                        cam.Play();
                    }
                }
            }

            time = Time.unscaledTime;

            // Decodes the newest stored payload on the main thread and clears it, so the same
            // message is not applied twice.
            if (!asynchronous && syncPose != null && syncPose.Length > 0)
            {
                UpdatePose(syncPose);
                syncPose = null;
            }

            foreach (KeyValuePair<int, PoseNetUser> user in users)
            {
                // A user created by UpdateUsers has a pose but no mapped pose yet, and this
                // rebuild gives it one before its keypoints are read by name.
                if (user.Value.pose != null)
                {
                    user.Value.mappedPose = new PoseNetMappedPose(user.Value.pose, w, h);
                }

                var keypoints = user.Value.mappedPose.keypoints;
                PoseNetKeypoint leftHip = keypoints["leftHip"];
                PoseNetKeypoint rightHip = keypoints["rightHip"];

                Vector2 leftHipPosition = new Vector2(leftHip.position.x, leftHip.position.y);
                Vector2 rightHipPosition = new Vector2(rightHip.position.x, rightHip.position.y);
                Vector2 hipCenter = (leftHipPosition + rightHipPosition) * 0.5f;

                if (laptopMode)
                {
                    PoseNetKeypoint leftShoulder = keypoints["leftShoulder"];
                    PoseNetKeypoint rightShoulder = keypoints["rightShoulder"];
                    Vector2 leftShoulderPosition = new Vector2(leftShoulder.position.x, leftShoulder.position.y);
                    Vector2 rightShoulderPosition = new Vector2(rightShoulder.position.x, rightShoulder.position.y);
                    Vector2 shoulderCenter = (leftShoulderPosition + rightShoulderPosition) * 0.5f;

                    // Torso length from shoulder center to hip center serves as the user's scale,
                    // eased with weight unscaledDeltaTime * 4; at 60 fps that is about 0.067, so
                    // roughly 6.7 percent of the gap is closed per frame.
                    float height = Vector2.Distance(shoulderCenter, hipCenter);

                    // Laptop mode anchors the center lower, at y 0.9 instead of 0.6, and leaves
                    // the scale unchanged while the user is squatting.
                    user.Value.center = new Vector2(0.5f, 0.9f);

                    if (!userSquatting)
                    {
                        user.Value.scale = Mathf.Lerp(user.Value.scale, height, Time.unscaledDeltaTime * 4);
                    }
                }
                else
                { 
                    PoseNetKeypoint leftShoulder = keypoints["leftShoulder"];
                    PoseNetKeypoint rightShoulder = keypoints["rightShoulder"];
                    Vector2 leftShoulderPosition = new Vector2(leftShoulder.position.x, leftShoulder.position.y);
                    Vector2 rightShoulderPosition = new Vector2(rightShoulder.position.x, rightShoulder.position.y);
                    Vector2 shoulderCenter = (leftShoulderPosition + rightShoulderPosition) * 0.5f;

                    float height = Vector2.Distance(shoulderCenter, hipCenter);

                    user.Value.scale = Mathf.Lerp(user.Value.scale, height, Time.unscaledDeltaTime * 4);
                    user.Value.center = new Vector2(0.5f, 0.6f);
                }

                // For the primary user each keypoint becomes (position - center) / scale with y
                // flipped, then moves 40 percent of the way toward that value each frame; a
                // keypoint seen for the first time is seeded with its own value so it does not
                // slide in from zero.
                if (GenericPoseManager.instance && GenericPoseManager.instance.primaryUser == user.Key)
                {
                    foreach (KeyValuePair<string, PoseNetKeypoint> kp in keypoints)
                    {
                        PoseNetKeypoint keypoint = kp.Value;
                        Vector2 pos = (new Vector2(keypoint.position.x, keypoint.position.y) - user.Value.center) / user.Value.scale;
                        pos.y = -pos.y;

                        if (!processedPositions.ContainsKey(kp.Key))
                            processedPositions[kp.Key] = pos;

                        Vector2 newPos = Vector2.Lerp(processedPositions[kp.Key], pos, 0.4f);
                        processedPositions[kp.Key] = newPos;
                    }
                }
            }

            // Fraction of the last measured message interval that has passed since the latest
            // message.
            alphaUpdate += Time.unscaledDeltaTime / deltaUpdate;

            // Counters roll over about once per second; numFrames is only incremented past the
            // debugText check, so fps stays 0 when no debug text is assigned.
            if (time > lastCounterUpdate + 1)
            {
                fps = numFrames;
                ups = numUpdates;

                numFrames = 0;
                numUpdates = 0;

                lastCounterUpdate = time;
            }

            if (!debugText)
                return;

            debugText.text = "";
            debugText.text += "FPS " + fps + System.Environment.NewLine;
            debugText.text += "UPS " + ups + System.Environment.NewLine;
            debugText.text += "Users " + numUsers + System.Environment.NewLine;

            if (users != null)
            {
                foreach (KeyValuePair<int, PoseNetUser> user in users)
                {
                    debugText.text += "Scale " + user.Value.scale + System.Environment.NewLine;
                    debugText.text += "Height" + user.Value.feetHeight + System.Environment.NewLine;
                }
            }

            numFrames++;
        }

        void UpdateComputeFrame()
        {
        }

        /// <summary>
        /// Cloud mode means any stored master URL other than exactly "localhost", and an unset
        /// preference also counts as cloud mode through the default value.
        /// </summary>
        public static bool InCloudMode()
        {
            return PlayerPrefs.GetString("MibevikCloudMasterUrl", "https://cloud-master.service.example") != "localhost";
        }

        /// <summary>
        /// Switches the stored master URL between the default and "localhost", then launches
        /// Active.exe from the current directory and quits, so the new value is read by
        /// LaunchPoseNet in the next run.
        /// </summary>
        public static void ToggleCloudMode()
        {
            if (PlayerPrefs.GetString("MibevikCloudMasterUrl", "https://cloud-master.service.example") == "localhost")
            {
                PlayerPrefs.SetString("MibevikCloudMasterUrl", "https://cloud-master.service.example");
            }
            else
            {
                PlayerPrefs.SetString("MibevikCloudMasterUrl", "localhost");
            }

            ApplicationStarter.StartApplication(Environment.CurrentDirectory + "\\Active.exe", Environment.CurrentDirectory, "");
            UnityEngine.Application.Quit();
        }

        /// <summary>
        /// Runs on the socket thread and only stores the reference; Update does the decoding.
        /// </summary>
        private void UpdatePoseSync(byte[] data)
        {
            syncPose = data;
        }

        /// <summary>
        /// Every message, pose or image, counts as an update and resets lastUpdateTime, so
        /// image-only traffic also keeps the connection-lost timers from firing.
        /// </summary>
        private void UpdatePose(byte[] data)
        {
            if(useCamProxy)
            {
                connected = true;
            }
            
            canRequest = true;

            numUpdates++;

            // deltaUpdate is measured against the time copy Update refreshed last frame, not the
            // exact arrival time.
            deltaUpdate = Mathf.Max(time - lastUpdateTime, 0.00001f);
            alphaUpdate = 0;

            lastUpdateTime = time;
            PoseNetPoseData poseData = new PoseNetPoseData();
            try
            {
                poseData = JsonUtility.FromJson<PoseNetPoseData>(Encoding.UTF8.GetString(data, 0, data.Length));
                canRequestProxyImage = true;

                if(showError)
                {
                    UIController.instance.uiErrorPopup.SetActive(false);
                }
            }
            catch (Exception)
            {
                // Anything that is not valid UTF-8 JSON for JsonUtility is treated as a raw RGB24
                // camera frame; this path returns before w, h or users change.
                remoteCam.LoadRawTextureData(data);
                remoteCam.Apply();

                lastImageTime = Time.time;
                return;
            }

            // w and h must be set before filtering and matching, since both read every keypoint x
            // relative to the image width.
            w = poseData.image.width;
            h = poseData.image.height;

            poseData = RemoveLowScorePoses(poseData);
            poseData = UpdateUsers(poseData);

            numUsers = users.Count;
        }

        private void UpdatePoseNative()
        {
        }

        private void UpdatePoseWeb()
        {
        }

        private void UpdatePoseJava()
        {
        }

        /// <summary>
        /// Same flow as UpdatePose for a JSON string, except connected is set unconditionally and
        /// unparsable, null or imageless data is dropped with no image fallback.
        /// </summary>
        private void UpdatePoseIos(string jsonPose)
        {
            connected = true;
            numUpdates++;

            deltaUpdate = Mathf.Max(time - lastUpdateTime, 0.00001f);
            alphaUpdate = 0;

            lastUpdateTime = time;
            PoseNetPoseData poseData = new PoseNetPoseData();
            try
            {
                poseData = JsonUtility.FromJson<PoseNetPoseData>(jsonPose);
            }
            catch (Exception)
            {
                return;
            }

            if (poseData == null || poseData.image == null)
            {
                return;
            }

            w = poseData.image.width;
            h = poseData.image.height;

            poseData = RemoveLowScorePoses(poseData);
            poseData = UpdateUsers(poseData);

            numUsers = users.Count;
        }

        private void UpdatePoseMac()
        {
        }

        private void CheckImage()
        {
        }

        /// <summary>
        /// Keeps poses scoring at least 0.15 that have any keypoint inside a central horizontal
        /// band of half-width 0.2 * aspect. For a 320 by 240 image the aspect is 1.333, giving a
        /// band from 0.233 to 0.767 of the width, about 75 to 245 pixels.
        /// </summary>
        private PoseNetPoseData RemoveLowScorePoses(PoseNetPoseData poseData)
        {
            float minimumPoseScore = 0.15f;
            // This local areaWidth hides the serialized field of the same name inside this method.
            float areaWidth = 0.2f;

            List<PoseNetPose> okPoses = new List<PoseNetPose>();

            foreach(PoseNetPose pose in poseData.poses)
            {
                if(pose.score >= minimumPoseScore)
                {
                    float normArea = areaWidth;
                    float normAspect = w / h;

                    foreach (PoseNetKeypoint keypoint in pose.keypoints)
                    {
                        if (keypoint.position.x / w > 0.5f - normArea * normAspect
                                && keypoint.position.x / w < 0.5f + normArea * normAspect)
                        {
                            okPoses.Add(pose);
                            break;
                        }
                    }
                }
            }

            poseData.poses = okPoses;

            return poseData;
        }

        private PoseNetPoseData CombineOverlappingPoses(PoseNetPoseData poseData)
        {
            foreach (PoseNetPose poseA in poseData.poses)
            {
            }

            return poseData;
        }

        /// <summary>
        /// Matches this message's poses to tracked users and writes each match's key into
        /// pose.index; which branch runs depends on whether there are fewer poses than users.
        /// </summary>
        private PoseNetPoseData UpdateUsers(PoseNetPoseData poseData)
        {
            // Fewer poses than users: each pose, in list order, takes the nearest user not yet
            // matched, using the float that PoseNetPose subtraction returns as the distance.
            if (poseData.poses.Count < users.Count)
            {
                foreach (KeyValuePair<int, PoseNetUser> user in users)
                {
                    user.Value.poseIndex = -1;
                }

                for (int i = 0; i < poseData.poses.Count; i++)
                {
                    PoseNetPose pose = poseData.poses[i];
                    float minDist = float.PositiveInfinity;

                    foreach (KeyValuePair<int, PoseNetUser> user in users)
                    {
                        float dist = pose - user.Value.pose;
                        if (dist < minDist && user.Value.poseIndex == -1)
                        {
                            minDist = dist;
                            pose.index = user.Key;
                        }
                    }

                    users[pose.index].poseIndex = i;
                    users[pose.index].pose = pose;
                    users[pose.index].mappedPose = new PoseNetMappedPose(pose, w, h);
                    users[pose.index].lastUpdated = Time.time;
                }

                // Users are only ever removed here. An unmatched user survives for userLostDelay
                // seconds, or five times that while squatting; with the default 1 second, a user
                // last seen 3 seconds ago is kept only during a squat.
                Dictionary<int, PoseNetUser> newUsers = new Dictionary<int, PoseNetUser>();
                foreach (KeyValuePair<int, PoseNetUser> user in users)
                {
                    if (user.Value.poseIndex != -1)
                    {
                        newUsers.Add(user.Key, user.Value);
                    }
                    else
                    {
                        if (user.Value.lastUpdated > Time.time - userLostDelay)
                        {
                            newUsers.Add(user.Key, user.Value);
                        }
                        else if (userSquatting && user.Value.lastUpdated > Time.time - userLostDelay*5)
                        { 
                            newUsers.Add(user.Key, user.Value);
                        }
                    }
                }
                users = newUsers;
            }
            else
            {
                // At least as many poses as users: each user takes the nearest pose whose index is
                // still 0, and a claimed pose gets the user key, which starts at 1, so no two
                // users share a pose. If none qualifies, pose 0 is used.
                foreach (KeyValuePair<int, PoseNetUser> user in users)
                {
                    int poseIndex = 0;
                    float minDist = float.PositiveInfinity;

                    for (int i = 0; i < poseData.poses.Count(); i++)
                    {
                        PoseNetPose pose = poseData.poses[i];

                        var box = poseData.poses[i].keypoints;

                        float normArea = 0.15f;
                        float normAspect = w / h;

                        // Keypoints 11 and 12 are read as the hips to find the pose's horizontal
                        // center.
                        Vector2 leftHip = box[11].position.ToVector();
                        Vector2 rightHip = box[12].position.ToVector();

                        float x = (leftHip.x + rightHip.x) * 0.5f;

                        float dist = user.Value.pose - pose;

                        // A pose whose hip center lies outside the band of half-width 0.15 *
                        // aspect gets a distance proportional to its offset. For 320 by 240 the
                        // band spans 0.3 to 0.7, and a hip at 0.15 of the width scores 0.35 *
                        // 1.333 * 50000, about 23333, which ranks it behind poses inside the band.
                        if (x / w < 0.5f - normArea*normAspect || x / w > 0.5f + normArea*normAspect)
                        {
                            dist = Mathf.Abs(x/w - 0.5f) * normAspect * 50000;
                        }

                        if (dist < minDist)
                        {
                            if (pose.index == 0)
                            {
                                poseIndex = i;
                                minDist = dist;
                            }
                        }
                    }

                    user.Value.position = poseData.poses[poseIndex].keypoints[0].position;
                    user.Value.poseIndex = poseIndex;
                    user.Value.pose = poseData.poses[poseIndex];
                    user.Value.mappedPose = new PoseNetMappedPose(poseData.poses[poseIndex], w, h);
                    user.Value.lastUpdated = Time.time;
                    poseData.poses[poseIndex].index = user.Key;
                }

                // Creates a user only while none exist, so at most one user is added per call and
                // it gets key 1 and the starting scale 0.35.
                for (int i = 0; i < poseData.poses.Count; i++)
                {
                    if (users.Count > 0)
                    {
                        break;
                    }

                    PoseNetPose pose = poseData.poses[i];

                    if (pose.index != 0)
                    {
                        continue;
                    }

                    int index = 1;

                    if (users.Count > 0)
                        index = users.Keys.Max() + 1;

                    users.Add(index, new PoseNetUser());
                    users[index].position = pose.keypoints[0].position;
                    users[index].poseIndex = i;
                    users[index].pose = pose;
                    users[index].scale = 0.35f;

                    pose.index = index;
                }
            }

            return poseData;
        }

        /// <summary>
        /// Returns the live dictionary, which Update keeps changing in place.
        /// </summary>
        public Dictionary<string, Vector2> GetProcessedPositions()
        {
            return processedPositions;
        }

        /// <summary>
        /// Maps each user to a -1 to 1 box, with x from center over aspect, y from center and z
        /// from scale between minScale and maxScale, and returns the vector nearest the box origin;
        /// with no users it returns zero. With the defaults, a scale of 0.25 gives z = 0.5 * 2 - 1
        /// = 0.
        /// </summary>
        public Vector3 GetUserPosition()
        {
            if (users.Count == 0)
                return Vector2.zero;

            int closestUser = -1;
            Vector3 pos = Vector3.positiveInfinity;

            foreach (KeyValuePair<int, PoseNetUser> user in users)
            {
                Vector3 point = user.Value.center;
                float dist = user.Value.scale;

                // In laptop mode the nose replaces the center and a fixed 0.2 replaces the scale,
                // which puts z at -0.5 with the default limits.
                if (laptopMode)
                {
                    point = user.Value.mappedPose.keypoints["nose"].position.ToVector();
                    dist = 0.2f;
                }

                float aspect = w / h;

                float x = ((point.x / aspect) * 2) - 1;
                float y = (point.y * 2) - 1;
                float z = (dist - minScale) / (maxScale - minScale);

                z = z * 2 - 1;

                Vector3 vec = new Vector3(x, y, z);

                if (closestUser == -1 || vec.sqrMagnitude < pos.sqrMagnitude)
                {
                    closestUser = user.Key;
                    pos = vec;
                }
            }

            return pos;
        }

        /// <summary>
        /// Like the method above for one key, except y is the user's feetHeight from
        /// GetGenericPoseData; a key that is missing while other users exist makes the dictionary
        /// lookup throw.
        /// </summary>
        public Vector3 GetUserPosition(int userIndex)
        {
            if (users.Count == 0)
                return Vector2.zero;

            float aspect = w / h;

            float x = ((users[userIndex].center.x / aspect) * 2) - 1;
            float y = users[userIndex].feetHeight;
            float z = (users[userIndex].scale - minScale) / (maxScale - minScale);

            z = z * 2 - 1;

            return new Vector3(x, y, z);
        }

        public bool IsUserInMiddle(int userIndex)
        {
            // Laptop mode tests whether the nose and hip center, mapped to -1 to 1, fall inside
            // fixed windows; a pass also makes this user the primary user.
            if (laptopMode)
            {
                if(users.Count == 0)
                    return false;

                Vector2 nose = users[userIndex].mappedPose.keypoints["nose"].position.ToVector();
                Vector2 leftHip = users[userIndex].mappedPose.keypoints["leftHip"].position.ToVector();
                Vector2 rightHip = users[userIndex].mappedPose.keypoints["rightHip"].position.ToVector();
                Vector2 leftKnee = users[userIndex].mappedPose.keypoints["leftKnee"].position.ToVector();
                Vector2 rightKnee = users[userIndex].mappedPose.keypoints["rightKnee"].position.ToVector();

                float noseX = nose.x * 2 - 1;
                float noseY = nose.y * 2 - 1;
                float hipX = ((leftHip.x + rightHip.x) * 0.5f) * 2 - 1;
                float hipY = ((leftHip.y + rightHip.y) * 0.5f) * 2 - 1;

                bool res = (noseX > -0.3f && noseX < 0.3f) && (noseY > -0.7f && noseY < 0.75f)
                        && (hipX > -0.3f && hipX < 0.3f) && (hipY > -0.45f && hipY < 0.98f);

                if (res)
                {
                    GenericPoseManager.instance.primaryUser = userIndex;
                }

                return res;
            }
            else
            {
                if (!users.ContainsKey(userIndex))
                    return false;

                // Full-body mode needs x within ±0.275, feet height between -0.98 and -0.88, and a
                // scale below 0.24 so the user is not too close.
                float positionThreshold = 0.275f;
                float topThreshold = -0.98f;
                float bottomThreshold = -0.88f;
                float sizeThreshold = 0.24f;

                Vector3 position = GetUserPosition(userIndex);
                float z = users[userIndex].scale;

                return position.x > -positionThreshold && position.x < positionThreshold 
                        && position.y > topThreshold && position.y < bottomThreshold 
                        && z < sizeThreshold;
            }
        }

        /// <summary>
        /// Stops at the first match; in laptop mode that match also becomes the primary user.
        /// </summary>
        public bool IsSomeUserInMiddle()
        {
            foreach (int userIndex in users.Keys)
            {
                if (IsUserInMiddle(userIndex))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// In laptop mode the limits are wider once the pose manager already reports the user in
        /// the play area (0.9 and 0.5 instead of 0.7 and 0.6), so staying in is easier than
        /// entering. Because &amp;&amp; binds tighter than ||, the nose-height test and the hip
        /// alternative form one group, and the nose-x and ankle tests always apply.
        /// </summary>
        public bool IsUserInPlayArea(int userIndex)
        {
            if (laptopMode)
            {
                if (users.Count == 0)
                    return false;

                Vector2 nose = users[userIndex].mappedPose.keypoints["nose"].position.ToVector();
                Vector2 leftHip = users[userIndex].mappedPose.keypoints["leftHip"].position.ToVector();
                Vector2 rightHip = users[userIndex].mappedPose.keypoints["rightHip"].position.ToVector();
                Vector2 leftAnkle = users[userIndex].mappedPose.keypoints["leftAnkle"].position.ToVector();
                Vector2 rightAnkle = users[userIndex].mappedPose.keypoints["rightAnkle"].position.ToVector();

                float noseX = nose.x * 2 - 1;
                float noseY = nose.y * 2 - 1;
                float hipX = ((leftHip.x + rightHip.x) * 0.5f) * 2 - 1;
                float hipY = ((leftHip.y + rightHip.y) * 0.5f) * 2 - 1;
                float ankleY = ((leftAnkle.y + rightAnkle.y) * 0.5f) * 2 - 1;

                if(GenericPoseManager.instance.UserInPlayArea)
                {
                    return (noseX > -0.9f && noseX < 0.9f) && (noseY > -0.95f && noseY < 0.95f
                        || hipX > -0.9f && hipX < 0.9f && hipY > 0.95f && hipY < 0.95f) && ankleY > 0.5f;
                }
                else
                {
                    return (noseX > -0.7f && noseX < 0.7f) && (noseY > -0.95f && noseY < 0.95f
                        || hipX > -0.7f && hipX < 0.7f && hipY > 0.95f && hipY < 0.95f) && ankleY > 0.6f;
                }
            }
            else
            {
                if (!users.ContainsKey(userIndex))
                    return false;

                // Full body only requires x within ±0.9 and a scale under 0.28.
                float positionThreshold = 0.9f;
                float sizeThreshold = 0.28f;

                Vector3 position = GetUserPosition(userIndex);
                float z = users[userIndex].scale;

                return position.x > -positionThreshold && position.x < positionThreshold && z < sizeThreshold;
            }
        }

        public void RequestImage()
        {
        }

        /// <summary>
        /// User count as of the last parsed pose message, not a live count of users.
        /// </summary>
        public override int GetUserCount()
        {
            return numUsers;
        }

        /// <summary>
        /// A user's complete poses are held back until their age reaches userMinAge; age only grows
        /// on complete frames and incomplete ones do not reset it. With userMinAge 1 and 60 calls
        /// per second, the first report comes after about 60 complete frames.
        /// </summary>
        public override Dictionary<int, GenericPoseData> GetAllGenericPoses()
        {
            deltaGeneric = Mathf.Max(time - lastGenericUpdateTime, 0.00001f);
            lastGenericUpdateTime = time;

            Dictionary<int, GenericPoseData> poses = new Dictionary<int, GenericPoseData>();
            
            foreach(KeyValuePair<int, PoseNetUser> user in users)
            {
                GenericPoseData poseData = GetGenericPoseData(user.Key);
                if (poseData.complete)
                {
                    if (user.Value.age < userMinAge)
                    {
                        user.Value.age += deltaGeneric;
                    }
                    else
                    {
                        user.Value.age = userMinAge;
                        poses.Add(user.Key, poseData);
                    }
                }
            }

            return poses;
        }

        /// <summary>
        /// Normalizes the user's mapped keypoints around center and scale, smooths them into the
        /// pose object the manager already holds for this user, and updates the floor and feet
        /// heights.
        /// </summary>
        public override GenericPoseData GetGenericPoseData(int userIndex)
        {
            if (users[userIndex].pose != null)
            {
                users[userIndex].mappedPose = new PoseNetMappedPose(users[userIndex].pose, w, h);
            }

            Dictionary<string, PoseNetKeypoint> mappedKeypoints = users[userIndex].mappedPose.keypoints;

            if (JSONHandler.instance && JSONHandler.instance.currentConfig != null)
            {
                minScale = JSONHandler.instance.currentConfig.AdditionalSettings.poseNetMinScale;
                maxScale = JSONHandler.instance.currentConfig.AdditionalSettings.poseNetMaxScale;
                areaWidth = JSONHandler.instance.currentConfig.AdditionalSettings.poseNetAreaWidth;
            }

            float scale = users[userIndex].scale;
            Vector2 userCenter = users[userIndex].center;

            Vector2 invertY = new Vector2(1, -1);

            Vector2 leftHip = mappedKeypoints["leftHip"].position.ToVector();
            Vector2 rightHip = mappedKeypoints["rightHip"].position.ToVector();

            Vector2 leftShoulder = mappedKeypoints["leftShoulder"].position.ToVector();
            Vector2 rightShoulder = mappedKeypoints["rightShoulder"].position.ToVector();

            // Each joint becomes (position - center) / scale with y flipped. With center (0.5,
            // 0.6) and scale 0.3, a neck at (0.5, 0.3) maps to (0, 1).
            Vector2 neckPos = ((leftShoulder + rightShoulder) * 0.5f - userCenter) / scale * invertY;
            Vector2 hipPos = ((leftHip + rightHip) * 0.5f - userCenter) / scale * invertY;

            float jointScale = 1.2f;

            // Entry i of positions and of confs is read as joint (int)j, so both arrays must
            // follow the Joints enum order with one entry per value; ankle entries are stretched
            // by jointScale 1.2.
            Vector2[] positions =
            {
                hipPos,
                (hipPos + neckPos) * 0.5f,
                neckPos,
                (rightShoulder - userCenter) / scale * invertY,
                (leftShoulder - userCenter) / scale * invertY,
                (rightHip - userCenter) / scale * invertY,
                (leftHip - userCenter) / scale * invertY,
                (mappedKeypoints["rightElbow"].position.ToVector() - userCenter) / scale * invertY,
                (mappedKeypoints["leftElbow"].position.ToVector() - userCenter) / scale * invertY,
                (mappedKeypoints["rightWrist"].position.ToVector() - userCenter) / scale * invertY,
                (mappedKeypoints["leftWrist"].position.ToVector() - userCenter) / scale * invertY,
                (mappedKeypoints["rightKnee"].position.ToVector() - userCenter) / scale * invertY,
                (mappedKeypoints["leftKnee"].position.ToVector() - userCenter) / scale * invertY,
                (mappedKeypoints["rightAnkle"].position.ToVector() - userCenter) / scale * invertY * jointScale,
                (mappedKeypoints["leftAnkle"].position.ToVector() - userCenter) / scale * invertY * jointScale,
                (mappedKeypoints["rightAnkle"].position.ToVector() - userCenter) / scale * invertY * jointScale,
                (mappedKeypoints["leftAnkle"].position.ToVector() - userCenter) / scale * invertY * jointScale
            };

            float[] confs =
            {
                (mappedKeypoints["leftHip"].score + mappedKeypoints["rightHip"].score) * 0.5f,
                (mappedKeypoints["leftHip"].score + mappedKeypoints["rightHip"].score + mappedKeypoints["leftShoulder"].score + mappedKeypoints["rightShoulder"].score) * 0.25f,
                (mappedKeypoints["leftShoulder"].score + mappedKeypoints["rightShoulder"].score) * 0.5f,
                mappedKeypoints["rightShoulder"].score,
                mappedKeypoints["leftShoulder"].score,
                mappedKeypoints["rightHip"].score,
                mappedKeypoints["leftHip"].score,
                mappedKeypoints["rightElbow"].score,
                mappedKeypoints["leftElbow"].score,
                mappedKeypoints["rightWrist"].score,
                mappedKeypoints["leftWrist"].score,
                mappedKeypoints["rightKnee"].score,
                mappedKeypoints["leftKnee"].score,
                mappedKeypoints["rightAnkle"].score,
                mappedKeypoints["leftAnkle"].score,
                mappedKeypoints["rightAnkle"].score,
                mappedKeypoints["leftAnkle"].score
            };

            float normAspect = w / h;
            float userFaceX = mappedKeypoints["nose"].position.x / normAspect;

            // A user outside the play area gets a new GenericPoseData, returned without Finish
            // being called.
            if(GenericPoseManager.instance.primaryUser != userIndex)
            {
                if(!IsUserInPlayArea(userIndex))
                {
                    return new GenericPoseData();
                }
            }
            else
            {
                if (!IsUserInPlayArea(userIndex))
                {
                    return new GenericPoseData();
                }
                    
            }

            GenericPoseData poseData;
            // Reusing the manager's existing pose lets the lerp below continue from last call's
            // joints; a new object starts from its default joints.
            if (GenericPoseManager.instance.poses.ContainsKey(userIndex))
            {
                poseData = GenericPoseManager.instance.poses[userIndex];
            }
            else
            {
                poseData = new GenericPoseData();
            }

            poseData.userIndex = userIndex;

            // This local threshold of 0 hides the field, so every non-negative confidence passes.
            float threshold = 0;

            Joints[] jointsNotToUpdate =
            {
                Joints.LeftKnee, Joints.LeftFoot, Joints.LeftToe,
                Joints.RightKnee, Joints.RightFoot, Joints.RightToe
            };

            if (laptopMode)
            {
                // Laptop mode ignores the detected hips and places them 0.15 to either side of the
                // hip center.
                positions[5] = hipPos - new Vector2(0.15f, 0);
                positions[6] = hipPos + new Vector2(0.15f, 0);
            }

            foreach (Joints j in Enum.GetValues(typeof(Joints)))
            {
                if(confs[(int)j] >= threshold)
                {
                    if(!laptopMode || !jointsNotToUpdate.Contains(j))
                    {
                        Vector2 jp = positions[(int)j];

                        // Smoothing weight is deltaGeneric * 8 unless a positive smooth factor
                        // replaces the 8. At 30 calls per second that is about 0.27, and since
                        // Lerp clamps t at 1, any gap of 0.125 seconds or more snaps joints
                        // straight to their targets.
                        float delta = deltaGeneric * 8;

                        if (MibevikData.Instance.posenetSmoothFactor > 0f)
                        {
                            delta = deltaGeneric * MibevikData.Instance.posenetSmoothFactor;
                        }
                        
                        Vector2 newJp = Vector2.Lerp(poseData.joints[(int)j].position.ToVector(), positions[(int)j], delta);
                        poseData.joints[(int)j].position = new GenericPoseDataPosition(newJp);
                    }
                }
            }

            if (laptopMode)
            {
                Vector2 nose = mappedKeypoints["nose"].position.ToVector();
                float userAspect = nose.x / normAspect;
                // Laptop mode uses the negated nose height as the feet height, and the floor eases
                // toward it at rates that depend on the game and on sitting.
                users[userIndex].feetHeight = -nose.y;

                if (!lockFloor)
                {
                    if (playerController)
                    {
                        if (playerController.game == Game.Squat)
                        {
                            // In the squat game the floor follows upward movement twice as fast as
                            // downward (0.2 vs 0.1), so a squat dip is absorbed only slowly.
                            if (users[userIndex].feetHeight > users[userIndex].floorHeight)
                            {
                                users[userIndex].floorHeight = Mathf.Lerp(users[userIndex].floorHeight, users[userIndex].feetHeight, deltaGeneric * 0.2f);
                            }
                            else
                            {
                                users[userIndex].floorHeight = Mathf.Lerp(users[userIndex].floorHeight, users[userIndex].feetHeight, deltaGeneric * 0.1f);
                            }
                        }
                        else if (!playerController.sitting)
                        {
                            users[userIndex].floorHeight = Mathf.Lerp(users[userIndex].floorHeight, users[userIndex].feetHeight, deltaGeneric * 0.5f);
                        }
                    }
                    else
                    {
                        users[userIndex].floorHeight = Mathf.Lerp(users[userIndex].floorHeight, users[userIndex].feetHeight, deltaGeneric * 0.5f);
                    }

                    // Runs in addition to the branch above, so with no controller, or in a nonzero
                    // game while standing, the floor is eased a second time in the same call.
                    if (playerController == null || ((int)playerController.game != 0 && !playerController.sitting))
                    {
                        users[userIndex].floorHeight = Mathf.Lerp(users[userIndex].floorHeight, users[userIndex].feetHeight, deltaGeneric * 0.5f);
                    }
                }

                poseData.distanceFromFloor = (users[userIndex].feetHeight - users[userIndex].floorHeight) * 4;
                poseData.squatBaseline = -((-users[userIndex].floorHeight - userCenter.y) / scale);

                // Measures how far the feet are below floor + 0.03, scaled by 4 and the
                // sensitivity. Feet 0.1 below the floor give (0.1 + 0.03) * 4 = 0.52, which is
                // over 0.2 and counts as squatting.
                var squat = -(users[userIndex].feetHeight - (users[userIndex].floorHeight + 0.03f)) * 4 * laptopModeSquatSensitivity;

                userSquatting = squat > 0.2f;

                float delta = deltaGeneric * 8;

                if (MibevikData.Instance.posenetSmoothFactor > 0f)
                {
                    delta = deltaGeneric * MibevikData.Instance.posenetSmoothFactor;
                }

                // Synthesized legs: squat, clamped to 0 to 1 by Lerp, moves the knees from 0.5 to
                // 0.1 below the hip and the feet and toes from 1 to 0.45 below, each 0.3 to the
                // side.
                poseData.joints[(int)Joints.LeftKnee].position = new GenericPoseDataPosition(Vector2.Lerp(poseData.joints[(int)Joints.LeftKnee].position.ToVector(), hipPos + new Vector2(-0.3f, Mathf.Lerp(-0.5f, -0.1f, squat)), delta));
                poseData.joints[(int)Joints.RightKnee].position = new GenericPoseDataPosition(Vector2.Lerp(poseData.joints[(int)Joints.RightKnee].position.ToVector(), hipPos + new Vector2(0.3f, Mathf.Lerp(-0.5f, -0.1f, squat)), delta));

                poseData.joints[(int)Joints.LeftFoot].position = new GenericPoseDataPosition(Vector2.Lerp(poseData.joints[(int)Joints.LeftFoot].position.ToVector(), hipPos + new Vector2(-0.3f, Mathf.Lerp(-1f, -0.45f, squat)), delta));
                poseData.joints[(int)Joints.RightFoot].position = new GenericPoseDataPosition(Vector2.Lerp(poseData.joints[(int)Joints.RightFoot].position.ToVector(), hipPos + new Vector2(0.3f, Mathf.Lerp(-1f, -0.45f, squat)), delta));

                poseData.joints[(int)Joints.LeftToe].position = new GenericPoseDataPosition(Vector2.Lerp(poseData.joints[(int)Joints.LeftToe].position.ToVector(), hipPos + new Vector2(-0.3f, Mathf.Lerp(-1f, -0.45f, squat)), delta));
                poseData.joints[(int)Joints.RightToe].position = new GenericPoseDataPosition(Vector2.Lerp(poseData.joints[(int)Joints.RightToe].position.ToVector(), hipPos + new Vector2(0.3f, Mathf.Lerp(-1f, -0.45f, squat)), delta));
            }
            else
            {
                // Full body takes the smaller of the two y-flipped ankle values as the feet
                // height, lets the floor ease toward it at deltaGeneric * 0.5, and reports the gap
                // scaled by 6.
                users[userIndex].feetHeight = Mathf.Min((mappedKeypoints["leftAnkle"].position.ToVector() * invertY).y, (mappedKeypoints["rightAnkle"].position.ToVector() * invertY).y);
                users[userIndex].floorHeight = Mathf.Lerp(users[userIndex].floorHeight, users[userIndex].feetHeight, deltaGeneric*0.5f);

                poseData.distanceFromFloor = (users[userIndex].feetHeight - users[userIndex].floorHeight) * 6;
            }

            poseData.Finish();

            return poseData;
        }

        /// <summary>
        /// Full-body tracking is the inverse of laptop mode; the config is updated too, so a config
        /// must be loaded.
        /// </summary>
        public void SetFullBodyTracking(bool enabled)
        {
            laptopMode = !enabled;
            JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode = !enabled;
        }

        /// <summary>
        /// Only affects which program LaunchPoseNet starts next and which branch Update takes; the
        /// current connection is not changed.
        /// </summary>
        public void SetCloudComputing(bool enabled)
        {
            useCamProxy = enabled;
            JSONHandler.instance.currentConfig.AdditionalSettings.cloudComputing = enabled;
        }

        /// <summary>
        /// Maps quality linearly onto the pose program's scale argument, for example quality 5
        /// gives 1.0; it is used at the next launch with the proxy off.
        /// </summary>
        public void SetTrackingQuality(float quality)
        {
            scale = 0.5f + 0.1f * quality;
        }
    }
}
