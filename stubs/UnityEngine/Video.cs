// Stand-in for the Unity engine (not Unity's code): the video player. Plain: values are kept, no
// video is read or shown (Prepare is done at once).
namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    public class VideoPlayer : Behaviour
    {
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; }
        public Camera targetCamera { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        public void Prepare() => isPrepared = true;
        public void Play() => isPrepared = isPlaying = true;
        public void Stop() => isPrepared = isPlaying = false;
    }
}
