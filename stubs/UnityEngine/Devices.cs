// Stand-in for the Unity engine (not Unity's code): webcams, Android's Java bridge and permissions.
// Plain: no device is read; a webcam shows the frames a test or the start gives it.
using System.Linq;

namespace UnityEngine
{
    public enum WebCamKind { WideAngle = 1 }

    public struct WebCamDevice
    {
        /// <summary>Stand-in only (Unity lists the machine's cameras): a device to put in WebCamTexture.devices.</summary>
        public WebCamDevice(string name) { this.name = name; kind = WebCamKind.WideAngle; }
        public string name { get; }
        public WebCamKind kind { get; }
    }

    public class WebCamTexture : Texture
    {
        Color32[] frame = new Color32[0];

        /// <summary>No camera is read here: empty unless set (settable in the stand-in only).</summary>
        public static WebCamDevice[] devices { get; set; } = new WebCamDevice[0];

        public WebCamTexture(string deviceName) { this.deviceName = deviceName; }
        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Plays when <see cref="deviceName"/> is one of the listed devices, as a camera that is there starts.</summary>
        public void Play() => isPlaying = devices.Any(d => d.name == deviceName);
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;

        /// <summary>The last frame put in with SetPixels32 (empty before).</summary>
        public Color32[] GetPixels32() => (Color32[])frame.Clone();
        /// <summary>Stand-in only (Unity fills the frame from the camera): the frame the camera shows now, bottom row first.</summary>
        public void SetPixels32(Color32[] frame, int width, int height)
        {
            this.frame = (Color32[])frame.Clone();
            this.width = width;
            this.height = height;
        }
    }

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public T GetStatic<T>(string fieldName) => default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string Camera = "android.permission.CAMERA";
        /// <summary>Every permission counts as granted (there is no Android to ask).</summary>
        public static bool HasUserAuthorizedPermission(string permission) => true;
    }
}
