// Stand-in for the Unity engine (not Unity's code): screen, display, cursor and quality settings.
// Plain: the values are kept, nothing is drawn.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Locked, Confined }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// Fixed at 1920 x 1080 at 60 Hz here, whatever SetResolution sets; Unity reports the
        /// display's actual mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static float dpi => 96;

        /// <summary>
        /// Width, height and mode change at once here; in Unity the switch happens only when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public static Display[] displays { get; } = { main };
        public int systemWidth => 1920;
        public int systemHeight => 1080;
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
        public bool active { get; private set; } = true;
        public void Activate() => active = true;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        static int level;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Stand-in graphics device";
        public static string graphicsDeviceVendor => "Stand-in";
        public static string operatingSystem => System.Environment.OSVersion.ToString();
        public static string deviceModel => "PC";
        /// <summary>
        /// Returns the machine name here, while Unity returns an identifier it generates to be
        /// unique per device.
        /// </summary>
        public static string deviceUniqueIdentifier => System.Environment.MachineName;
        public static int systemMemorySize => 8192;
        public static string processorType => "CPU";
    }
}
