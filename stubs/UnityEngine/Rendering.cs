// Stand-in for the Unity engine (not Unity's code): renderers, materials, shaders, lights, cameras,
// render settings and immediate-mode GUI. Plain: values are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly List<string> propertyNames = new List<string>();

        /// <summary>The shader of that name (one object per name; any name is found).</summary>
        public static Shader Find(string name)
        {
            // Unity gives null for a shader it cannot find; this stub makes and caches a new
            // Shader for any name, so Find never returns null here.
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name)
        {
            int id = propertyNames.IndexOf(name);
            if (id < 0) { id = propertyNames.Count; propertyNames.Add(name); }
            return id;
        }
        internal static string PropertyName(int id) => propertyNames[id];
        /// <summary>
        /// These global setters have empty bodies, so the value is dropped, while Unity stores it
        /// as a global shader property that shaders can read.
        /// </summary>
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        internal Renderer owner;

        public Material(Shader shader)
        {
            this.shader = shader;
            properties["_Color"] = Color.white;
        }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => Get<Texture>("_MainTex"); set => properties["_MainTex"] = value; }
        public Vector2 mainTextureOffset { get => Get<Vector2>("_MainTex offset"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => Get("_MainTex scale", Vector2.one); set => properties["_MainTex scale"] = value; }

        T Get<T>(string key, T fallback = default) => properties.TryGetValue(key, out var v) && v is T t ? t : fallback;
        public Color GetColor(string name) => Get<Color>(name);
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.PropertyName(nameID), value);
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => properties[name + " offset"] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public void SetColor(string name, Color value) => properties[name] = value;
    }

    public class Renderer : Component
    {
        Material[] slots = new Material[0];
        MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The first material, shared with whatever else uses it.</summary>
        public Material sharedMaterial
        {
            get => slots.Length > 0 ? slots[0] : null;
            set { if (slots.Length == 0) slots = new Material[1]; slots[0] = value; }
        }
        /// <summary>This renderer's own copy of the first material, made on first access (a new one if there is none).</summary>
        public Material material
        {
            get => Own(0);
            set { sharedMaterial = value; if (value != null) value.owner = this; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < slots.Length; i++) Own(i); return (Material[])slots.Clone(); }
            set { slots = (Material[])value.Clone(); foreach (var m in slots) if (m != null) m.owner = this; }
        }
        Material Own(int i)
        {
            if (slots.Length == 0) slots = new Material[1];
            var m = slots[i];
            if (m != null && m.owner == this) return m;
            var copy = m != null ? new Material(m) : new Material(Shader.Find("Standard"));
            copy.name = (m != null ? m.name : "Default-Material") + " (Instance)";
            copy.owner = this;
            return slots[i] = copy;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> blendShapes = new Dictionary<int, float>();
        public void SetBlendShapeWeight(int index, float value) => blendShapes[index] = value;
        public float GetBlendShapeWeight(int index) => blendShapes.TryGetValue(index, out var v) ? v : 0f;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        /// <summary>The sprite's size at 100 pixels per unit, scaled like the object (axes kept, rotation not applied).</summary>
        public override Bounds bounds
        {
            get
            {
                var size = sprite ? new Vector3(sprite.rect.width, sprite.rect.height, 0f) / 100f : Vector3.zero;
                var s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
            }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public float startWidth { get; set; } = 1f;
        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        /// <summary>Sets the first positionCount points (positionCount itself is left as it is).</summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Length);
            Array.Copy(points, positions, n);
            return n;
        }
    }

    public class Mesh : Object { }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored in this stub, while Unity uses it for the bits of the
        /// depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Perspective projection onto the screen (pixels); z is the depth along the camera's forward axis.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float w = targetTexture ? targetTexture.width : Screen.width, h = targetTexture ? targetTexture.height : Screen.height;
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), d = p.z == 0 ? 1e-6f : p.z;
            return new Vector3((p.x / (d * t * w / h) + 1f) * 0.5f * w, (p.y / (d * t) + 1f) * 0.5f * h, p.z);
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static Color ambientLight { get; set; } = Color.gray;
        public static Material skybox { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>
        /// Empty body in this stub: nothing is drawn, while Unity draws the label when it is called
        /// during OnGUI.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class ImageConversion
    {
        /// <summary>Sizes the texture to the PNG or JPEG image in <paramref name="data"/> (blank pixels: nothing is decoded); false if it is neither.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (!ImageSize(data, out int w, out int h)) return false;
            tex.width = w;
            tex.height = h;
            tex.SetPixels32(new Color32[w * h]);
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            int Be16(int i) => d[i] << 8 | d[i + 1];
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = Be16(16) << 16 | Be16(18);
                h = Be16(20) << 16 | Be16(22);
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length && d[i] == 0xFF;)
            {
                int marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = Be16(i + 5);
                    w = Be16(i + 7);
                    return w > 0 && h > 0;
                }
                i += 2 + Be16(i + 2);
            }
            return false;
        }

        /// <summary>
        /// Unity has this one on Texture2D (here it is an extension, Texture2D lives in Assets.cs): fills the
        /// pixels from raw bytes in the texture's format, first row at the bottom as Unity keeps them.
        /// </summary>
        public static void LoadRawTextureData(this Texture2D tex, byte[] data)
        {
            // Only Alpha8 and RGB24 are read with their own byte counts here; every other format,
            // compressed ones included, is read as four bytes per pixel, while Unity reads each
            // format in its own layout.
            int bpp = tex.format == TextureFormat.Alpha8 ? 1 : tex.format == TextureFormat.RGB24 ? 3 : 4;
            int n = tex.width * tex.height;
            if (data.Length < n * bpp) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            var pixels = new Color32[n];
            for (int i = 0, o = 0; i < n; i++, o += bpp)
                switch (tex.format)
                {
                    case TextureFormat.Alpha8: pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.RGB24: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    default: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            tex.SetPixels32(pixels);
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Unity's enum in this namespace; here so that the game's `using UnityEngine.Rendering;` resolves.</summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
