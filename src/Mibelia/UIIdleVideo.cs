/*
 * Plays an idle video through a render texture that is picked once in Awake by screen aspect.
 * Videos can be loaded and started in one call, or preloaded and started later once IsPrepared
 * reports ready.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIIdleVideo : MonoBehaviour
    {
        public UnityEngine.Video.VideoPlayer videoPlayer;
        public RenderTexture portraitRenderTexture;
        public RenderTexture landscapeRenderTexture;
        public RawImage videoTarget;

        private string aspectUrl;

        void Awake()
        {
            // A width-to-height ratio above 1 selects the landscape texture; square and taller
            // screens use the portrait one.
            if ((float)Screen.width / Screen.height > 1f)
            {
                videoPlayer.targetTexture = landscapeRenderTexture;
                videoTarget.texture = landscapeRenderTexture;
            }
            else
            {
                videoPlayer.targetTexture = portraitRenderTexture;
                videoTarget.texture = portraitRenderTexture;
            }
        }

        public void EnableWithVideo(string fileUrl)
        {
            videoPlayer.Stop();
            videoPlayer.url = fileUrl;
            videoPlayer.Prepare();

            gameObject.SetActive(true);
            // Play is called right after Prepare, so playback can start before preparation
            // finishes; preload first to avoid that wait.
            videoPlayer.Play();
        }

        public void PreloadVideo(string fileUrl)
        {
            videoPlayer.Stop();
            videoPlayer.url = fileUrl;
            videoPlayer.Prepare();
        }

        public void EnableAndPlay()
        {
            gameObject.SetActive(true);
            videoPlayer.Play();
        }

        public bool IsPrepared()
        {
            return videoPlayer.isPrepared;
        }
    }
}
