// Stand-in for the Unity engine (not Unity's code): Application (paths beside the running program,
// moved by the GAME_DATA_ROOT environment variable; Quit stops the player loop, its frame's end
// destroying the objects), Debug (to the console and to logMessageReceived), PlayerPrefs (persisted
// to a file), Resources (text assets read from the game's Resources folder copied to the output,
// prefabs registered by the start), JsonUtility (through Newtonsoft.Json, fields as Unity
// serializes them) and Input (keys the start or a test presses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Application, Debug, PlayerPrefs, Resources, JsonUtility and Input using the
    /// local file system, the console and Newtonsoft.Json. Folders are built from the environment
    /// variable or the program's directory. Log lines go to standard output or standard error and
    /// then to logMessageReceived. Preferences live in one JSON file, and key state changes only
    /// through PressKeys, Reset and EndFrame.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        static string Root => Environment.GetEnvironmentVariable("GAME_DATA_ROOT") is string r && r != "" ? r : AppDomain.CurrentDomain.BaseDirectory;
        static string Dir(params string[] parts)
        {
            var d = Path.Combine(new[] { Root }.Concat(parts).ToArray());
            Directory.CreateDirectory(d);
            return d.Replace('\\', '/');
        }
        public static string dataPath => Dir("Data");
        public static string streamingAssetsPath => Dir("Data", "StreamingAssets");
        public static string persistentDataPath => Dir("PersistentData");
        /// <summary>
        /// These are fixed values in this stub, while Unity reports the real editor state,
        /// platform, version and product name of the build.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static string version => "1.0";
        public static string productName => "Game";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Always reachable by local network in this stub, while Unity reports the device's actual
        /// connection state.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitting?.Invoke();
            Engine.Quit();
        }
        /// <summary>
        /// Only logs the address, while Unity opens it in the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        /// <summary>
        /// Done at once and always granted in this stub, while Unity may ask the user on some
        /// platforms.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation { isDone = true, progress = 1 };
        public static bool HasUserAuthorization(UserAuthorization mode) => true;

        internal static void Log(string message, string stackTrace, LogType type)
        {
            var w = type == LogType.Log ? Console.Out : Console.Error;
            if (type == LogType.Exception)
                message += "\n" + string.Join("\n", stackTrace.Split('\n').Where(l => !l.Contains("System.Reflection") && !l.Contains("(wrapper")));
            w.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        static string Text(object message) => message == null ? "Null" : message.ToString();
        public static void Log(object message) => Application.Log(Text(message), "", LogType.Log);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Application.Log(Text(message), "", LogType.Warning);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Application.Log(Text(message), Environment.StackTrace, LogType.Error);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// These draw nothing, while Unity draws the lines in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0, bool depthTest = true) { }
        public static void Assert(bool condition, object message = null) { if (!condition) Application.Log("Assertion failed " + Text(message), "", LogType.Assert); }
    }

    /// <summary>Kept in a JSON file under Application.persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom)) : new Dictionary<string, object>();
                }
                return values;
            }
        }
        /// <summary>
        /// Unity, unlike this stub, keeps changes in memory until Save is called or the application
        /// quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        static T Get<T>(string key, T defaultValue)
        {
            if (!Values.TryGetValue(key, out var v)) return defaultValue;
            try { return (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
            catch (Exception) { return defaultValue; }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && !(v is string) ? Get(key, defaultValue) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && !(v is string) ? Get(key, defaultValue) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static string Folder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
        static readonly Type[] art = { typeof(Sprite), typeof(Texture), typeof(AudioClip), typeof(Video.VideoClip) };

        /// <summary>Stand-in only: registers an asset under a path (a prefab built by the start or a test).
        /// A GameObject becomes a prefab: it leaves the scene and runs nothing until instantiated.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) Engine.MakeAsset(go);
            registered[path] = asset;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registered.TryGetValue(path, out var asset) && systemTypeInstance.IsInstanceOfType(asset)) return asset;
            var dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : FromFile(file, systemTypeInstance);
        }

        /// <summary>A text file is a TextAsset; a shipped art file is a blank placeholder of the asked type
        /// (a sprite on a blank texture of its name).</summary>
        static Object FromFile(string file, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            if (!IsArt(file)) return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) { name = name } : null;
            if (type.IsAbstract || !art.Any(a => a.IsAssignableFrom(type))) return null;
            var o = type == typeof(Sprite) ? Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero) : (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
        static bool IsArt(string file) => new[] { ".png", ".jpg", ".wav", ".ogg", ".mp3", ".mp4", ".mat" }.Contains(Path.GetExtension(file).ToLowerInvariant());

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Folder, path);
            var files = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
            return registered.Where(r => r.Key.StartsWith(path + "/") && r.Value is T).Select(r => (T)r.Value)
                .Concat(files.Select(f => FromFile(f, typeof(T))).OfType<T>()).ToArray();
        }
        /// <summary>
        /// Completes at once and frees nothing, while Unity unloads unreferenced assets in the
        /// background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1 };
    }

    public static class JsonUtility
    {
        /// <summary>Unity's JSON: public and [SerializeField] fields, no properties; DateTime is not one of Unity's serializable types.</summary>
        class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && f.FieldType != typeof(DateTime)));
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject(json, type, settings);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }

    /// <summary>Key state that the start (lines typed on standard input) or a test sets.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), release = new HashSet<KeyCode>();
        /// <summary>
        /// Settable in this stub, while in Unity it is read-only and comes from the mouse.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>Stand-in only: the keys go down for the next frame and up after it.</summary>
        public static void PressKeys(params KeyCode[] keys)
        {
            foreach (var k in keys) { held.Add(k); down.Add(k); release.Add(k); }
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;

        internal static void EndFrame()
        {
            up.Clear();
            if (down.Count > 0) { down.Clear(); return; }
            foreach (var k in release) { held.Remove(k); up.Add(k); }
            release.Clear();
        }
        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); release.Clear(); }
    }

    /// <summary>
    /// Only some of Unity's key codes, each with the same number Unity gives it.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    }
}
