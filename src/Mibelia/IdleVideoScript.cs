/*
 * Plays a looping idle video on the main camera's near plane when nobody is in front of the camera
 * and an overlay is blocking movement. Awake and Start find the camera, the UI root and the
 * VideoPlayer by tag or name when they are unassigned, and pick a horizontal or vertical clip by
 * screen aspect, falling back to a Resources file. Update counts the time the idle condition
 * holds; past startDelay it plays the video, and any frame outside the condition stops it.
 * PlayVideo switches the player object and the UIController's video overlay together and does
 * nothing while a dialogue runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Rendering;
using UnityEngine.Events;

namespace Mibelia
{
    public class IdleVideoScript : MonoBehaviour
    {

        public static IdleVideoScript instance;
        public VideoPlayer videoPlayer = null;
        public VideoClip verticalVideoClip;
        public VideoClip horizontalVideoClip;
        VideoClip videoClip;

        // Set scene specific variables
        public GameObject mainCamera;
        public GameObject Ui;
        public float timeUntilVideoStarts;
        public float timeUntilGameStarts;
        /// <summary>
        /// Seconds the idle condition in Update must hold before the video starts.
        /// </summary>
        public float startDelay;
        /// <summary>
        /// Seconds the idle condition has held so far; it is reset whenever the condition breaks or
        /// a dialogue is running.
        /// </summary>
        float startTimer = 0.0f;

        private bool isSearchingBodies = false;

        private readonly string verticalVideoFile = "SquatIdleVideo_Vert"; // Resources path, do not include extension type
        private readonly string horizontalVideoFile = "SquatIdleVideo"; // Resources path, do not include extension type


        /// <summary>
        /// Resolves references and picks the clip early; Start repeats the same lookups, which are
        /// skipped for anything already found.
        /// </summary>
        void Awake()
        {
            if (!mainCamera)
                mainCamera = GameObject.FindWithTag("MainCamera");
            if (!Ui)
                Ui = GameObject.FindWithTag("ui");

            if (!videoPlayer)
                videoPlayer = GameObject.Find("VideoPlane").GetComponent<VideoPlayer>();

            if (!videoClip)
            {
                // On a wider-than-tall screen the horizontal clip field is used. Each branch
                // falls back to its matching Resources file.
                if ((float)Screen.width / (float)Screen.height > 1f) // if window is wider than it is high
                {
                    if (horizontalVideoClip)
                        videoClip = horizontalVideoClip;
                    else
                        videoClip = Resources.Load(horizontalVideoFile) as VideoClip;
                }
                else
                {
                    if (verticalVideoClip)
                        videoClip = verticalVideoClip;
                    else
                        videoClip = Resources.Load(verticalVideoFile) as VideoClip;
                }
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            if (!mainCamera)
                mainCamera = GameObject.FindWithTag("MainCamera");
            if (!Ui)
                Ui = GameObject.FindWithTag("ui");

            if (!videoPlayer)
                videoPlayer = GameObject.Find("VideoPlane").GetComponent<VideoPlayer>();

            if (!videoClip)
            {
                if ((float)Screen.width / (float)Screen.height > 1f) // if window is wider than it is high
                {
                    if (horizontalVideoClip)
                        videoClip = horizontalVideoClip;
                    else
                        videoClip = Resources.Load(horizontalVideoFile) as VideoClip;
                }
                else
                {
                    if (verticalVideoClip)
                        videoClip = verticalVideoClip;
                    else
                        videoClip = Resources.Load(verticalVideoFile) as VideoClip;
                }
            }

            // The player loops on the camera's near plane but starts inactive, so nothing shows
            // until PlayVideo(true).
            videoPlayer.playOnAwake = false;
            videoPlayer.isLooping = true;
            videoPlayer.clip = videoClip;
            videoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
            videoPlayer.targetCamera = mainCamera.GetComponent<Camera>();
            videoPlayer.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (!videoPlayer)
                videoPlayer = GameObject.Find("VideoPlane").GetComponent<VideoPlayer>();
            if (!Ui)
                Ui = GameObject.FindWithTag("ui");

            DelayVideo(5, true);
            DelayVideo(3, false);

            // VideoPlayer should not activate while a dialog is playing
            if (!GenericPoseManager.instance.UserDetected && UIController.instance.IsOverlayBlockingMovement())
            {
                startTimer += Time.deltaTime;
            }
            else
            {
                startTimer = 0f;
                PlayVideo(false);
            }

            // Once past startDelay, PlayVideo(true) is called on every frame while the condition
            // holds.
            if (startTimer > startDelay)
            {
                PlayVideo(true);
            }
        }

        /// <summary>
        /// Drops the camera and player references and looks them up again; here the player is found
        /// by the "Video" tag, not by the "VideoPlane" name.
        /// </summary>
        void OnSceneLoaded()
        {
            mainCamera = null;
            videoPlayer = null;

            if (!mainCamera)
                mainCamera = GameObject.FindWithTag("MainCamera");
            if (!videoPlayer)
                videoPlayer = GameObject.FindWithTag("Video").GetComponent<VideoPlayer>();
        }

        
        /// <summary>
        /// Checks for a running dialogue first: if one is found, the timer resets and nothing
        /// changes, so the delay starts over afterwards. Stopping also restores the UI for the
        /// current scene.
        /// </summary>
        public void PlayVideo(bool isPlaying)
        {
            PlayerController player = FindObjectOfType<PlayerController>();
            if (player && player.IsDialogueRunning())
            {
                startTimer = 0f;
                return;
            }

            videoPlayer.gameObject.SetActive(isPlaying);

            if (isPlaying)
            {
                Ui.GetComponent<UIController>().EnableVideoOverlay(true);
                videoPlayer.Play();
            }
            else
            {
                Ui.GetComponent<UIController>().EnableVideoOverlay(false);
                Ui.GetComponent<UIController>().EnableSceneUI(SceneController.instance.GetCurrentScene());
                videoPlayer.Stop();
            }
        }

        /// <summary>
        /// Waits the given seconds of scaled time, then calls PlayVideo with play.
        /// </summary>
        IEnumerator DelayVideo(int seconds, bool play)
        {
            yield return new WaitForSeconds(seconds);

            PlayVideo(play);
        }
    }
}
