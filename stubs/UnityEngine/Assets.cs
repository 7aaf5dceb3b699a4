// Stand-in for UnityEngine's asset types (TextAsset, ScriptableObject, Texture, Texture2D, Font, Material, Shader, AudioClip, PhysicMaterial): data kept, nothing drawn or played.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        internal byte[] data = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public partial class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here; Unity's CreateInstance also calls the new object's Awake
        /// and OnEnable.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public partial class Texture : Object
    {
        internal int w = 4, h = 4;
        public int width { get { return w; } set { w = value; } }
        public int height { get { return h; } set { h = value; } }
        public int anisoLevel { get; set; } = 1;
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>
        /// This stub returns the object's instanceId, where Unity returns the texture's native
        /// graphics handle.
        /// </summary>
        public int GetNativeTextureID() { return instanceId; }
    }

    public sealed partial class Texture2D : Texture
    {
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        internal Texture2D() { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { w = width; h = height; this.format = format; }

        /// <summary>Takes the size from a PNG (IHDR) or JPEG (SOFn) header; the pixels are not decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = BigEndian(data, 16); h = BigEndian(data, 20); format = TextureFormat.RGBA32; return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    int marker = data[i + 1], len = data[i + 2] << 8 | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = data[i + 5] << 8 | data[i + 6]; w = data[i + 7] << 8 | data[i + 8]; format = TextureFormat.RGB24; return true;
                    }
                    i += 2 + len;
                }
            // Data this stub cannot read returns false and leaves the texture as it was; Unity's
            // LoadImage then replaces the texture with its small red question-mark image.
            return false;
        }
        static int BigEndian(byte[] d, int at) { return d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]; }
    }

    public partial class Font : Object
    {
        Material mat;
        /// <summary>The font's material (a blank one made on first use when none was set).</summary>
        public Material material { get { return mat ?? (mat = new Material { name = name }); } set { mat = value; } }
    }
    public partial class AudioClip : Object { }
    public partial class PhysicMaterial : Object { }

    public sealed partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            Shader s;
            // An unknown name gives a new empty shader here, while Unity's Shader.Find returns
            // null.
            if (!known.TryGetValue(name, out s) || !s) known[name] = s = new Shader { name = name };
            return s;
        }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get; set; }

        internal Material() { }
        public Material(Material source)
        {
            name = source.name; shader = source.shader; renderQueue = source.renderQueue; mainTextureOffset = source.mainTextureOffset;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
        }
        public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
        public void SetTexture(string propertyName, Texture value) { props[propertyName] = value; }
        public Texture GetTexture(string propertyName) { object v; return props.TryGetValue(propertyName, out v) ? v as Texture : null; }
        public void SetVector(string propertyName, Vector4 value) { props[propertyName] = value; }
    }
}
