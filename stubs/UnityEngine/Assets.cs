// Stand-in for the Unity engine's assets: TextAsset, Texture/Texture2D with real pixels (PNG/JPEG through StbImageSharp and
// StbImageWriteSharp), AudioClip, Resources.Load from dataPath/Resources in plain formats, and AssetBundle.LoadFromFile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(byte[] data) { this.data = data; }
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
        public byte[] bytes { get { return data; } }
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Resize(width, height);
            format_ = format;
        }

        readonly TextureFormat format_;
        public TextureFormat format { get { return format_; } }

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color32[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(205, 205, 205, 255);
        }

        /// <summary>
        /// Coordinates outside the texture always clamp to the nearest edge pixel here, whereas
        /// Unity clamps or repeats them according to the texture's wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        /// <summary>
        /// A colors array shorter than the texture fills only the first pixels here and leaves the
        /// rest as they were; Unity reports an error when the array is too small for the texture.
        /// </summary>
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }

        /// <summary>The pixels are the texture itself: there is no GPU copy to update.</summary>
        public void Apply() { }

        /// <summary>Rows bottom-up as in Unity; image files are top-down.</summary>
        byte[] ToRgbaTopDown()
        {
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int o = (y * width + x) * 4;
                    rgba[o] = c.r; rgba[o + 1] = c.g; rgba[o + 2] = c.b; rgba[o + 3] = c.a;
                }
            return rgba;
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(ToRgbaTopDown(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        /// <summary>Decodes PNG or JPEG data and takes its size; false, and the texture unchanged, when it is not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Resize(img.Width, img.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int o = (y * width + x) * 4;
                    pixels[(height - 1 - y) * width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
                }
            return true;
        }

        internal static Texture2D FromImage(byte[] data)
        {
            Texture2D t = new Texture2D(8, 8);
            return t.LoadImage(data) ? t : null;
        }
    }

    /// <summary>A clip's length in seconds, read from a WAV file's header.</summary>
    public class AudioClip : Object
    {
        public float length { get; internal set; }

        internal static AudioClip FromWav(byte[] data)
        {
            AudioClip clip = new AudioClip();
            if (data.Length >= 44)
            {
                int byteRate = BitConverter.ToInt32(data, 28);
                clip.length = byteRate > 0 ? (data.Length - 44) / (float)byteRate : 0f;
            }
            return clip;
        }
    }

    public static class Resources
    {
        static readonly string[] extensions = { ".txt", ".bytes", ".json", ".png", ".jpg", ".wav", ".prefab" };

        public static Object Load(string path)
        {
            string dir = Path.Combine(Application.dataPath, "Resources");
            foreach (string ext in extensions)
            {
                string file = Path.Combine(dir, path + ext);
                if (File.Exists(file)) return LoadFile(file);
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        /// <summary>
        /// Like Load&lt;T&gt;, this tries only the first file found in the extension order above.
        /// With both icon.txt and icon.png present, asking for a Texture2D gives null here, while
        /// Unity returns the asset of the requested type.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o = Load(path);
            return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }

        /// <summary>One asset from a file, by its kind: text, image, sound or a prefab's JSON tree.</summary>
        internal static Object LoadFile(string file)
        {
            return LoadData(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file).ToLowerInvariant(), File.ReadAllBytes(file));
        }

        internal static Object LoadData(string name, string kind, byte[] data)
        {
            Object asset;
            switch (kind)
            {
                case ".png":
                case ".jpg":
                    asset = Texture2D.FromImage(data);
                    break;
                case ".wav":
                    asset = AudioClip.FromWav(data);
                    break;
                case ".prefab":
                    return Prefab.Build(JsonDocument.Parse(data).RootElement, null);
                default:
                    asset = new TextAsset(data);
                    break;
            }
            if (asset != null) asset.name = name;
            return asset;
        }
    }

    /// <summary>A prefab file: {"name": "...", "active": true, "components": [{"type": "UILabel", "fields": {...}}], "children": [...]}.</summary>
    static class Prefab
    {
        internal static GameObject Build(JsonElement node, Transform parent)
        {
            GameObject go = new GameObject(node.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject", false);
            if (parent != null) go.transform.SetParentQuiet(parent);
            if (node.TryGetProperty("active", out JsonElement a) && !a.GetBoolean()) go.SetActive(false);
            if (node.TryGetProperty("components", out JsonElement comps))
                foreach (JsonElement c in comps.EnumerateArray())
                {
                    string typeName = c.ValueKind == JsonValueKind.String ? c.GetString() : c.GetProperty("type").GetString();
                    Type t = FindType(typeName);
                    if (t == null) { Debug.LogError("Prefab component type not found: " + typeName); continue; }
                    Component comp = go.AddComponentInternal(t);
                    if (c.ValueKind == JsonValueKind.Object && c.TryGetProperty("fields", out JsonElement fields))
                        foreach (JsonProperty f in fields.EnumerateObject()) SetMember(comp, f.Name, f.Value);
                }
            if (node.TryGetProperty("children", out JsonElement kids))
                foreach (JsonElement k in kids.EnumerateArray()) Build(k, go.transform);
            return go;
        }

        static void SetMember(object target, string member, JsonElement value)
        {
            Type t = target.GetType();
            var field = t.GetField(member);
            var prop = field == null ? t.GetProperty(member) : null;
            Type mt = field != null ? field.FieldType : prop?.PropertyType;
            if (mt == null) return;
            object v = JsonSerializer.Deserialize(value.GetRawText(), mt, new JsonSerializerOptions { IncludeFields = true });
            if (field != null) field.SetValue(target, v); else prop.SetValue(target, v);
        }

        internal static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name) ?? asm.GetType("UnityEngine." + name);
                if (t != null) return t;
            }
            return null;
        }
    }

    public class AssetBundle : Object
    {
        public Object mainAsset { get; private set; }

        /// <summary>The file's one asset, its kind told by its content as Resources tells it by the extension; null when the file is missing.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            // Any existing file counts as a bundle here, and its whole content becomes one asset;
            // Unity returns null for a file that is not an asset bundle.
            if (!File.Exists(path)) return null;
            byte[] data = File.ReadAllBytes(path);
            string kind = ".bytes";
            if (data.Length > 4 && data[0] == 0x89 && data[1] == (byte)'P') kind = ".png";
            else if (data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8) kind = ".jpg";
            else if (data.Length > 12 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF") kind = ".wav";
            else if (data.Length > 0 && data[0] == (byte)'{' && Encoding.UTF8.GetString(data).Contains("\"components\"")) kind = ".prefab";
            string name = Path.GetFileNameWithoutExtension(path);
            return new AssetBundle { mainAsset = Resources.LoadData(name.Substring(name.LastIndexOf('.') + 1), kind, data) };
        }

        /// <summary>
        /// The name is ignored here and the file's one asset is always returned; Unity returns the
        /// asset of that name, or null when the bundle has none.
        /// </summary>
        public Object LoadAsset(string name) { return mainAsset; }

        public T LoadAsset<T>(string name) where T : Object { return mainAsset as T; }

        /// <summary>
        /// Unload(false) does nothing here, and Unload(true) only marks the main asset destroyed.
        /// In Unity both unload the bundle itself, and true also destroys the assets loaded from
        /// it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { if (unloadAllLoadedObjects && mainAsset != null) mainAsset.destroyed = true; }
    }
}
