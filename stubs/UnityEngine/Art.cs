// Stand-in for Unity's art, rendering, physics, input and IMGUI: blank placeholders that keep the values set on
// them. Nothing is drawn, no ray hits anything, no pointer is pressed (taps come through NGUI's UICamera).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
    }

    // keeps its pixels (rows bottom to top); LoadImage reads a PNG's size only
    public class Texture2D : Texture
    {
        Color[] pixels;
        Texture2D() : this(0, 0) { } // a texture asset loaded from Resources: blank
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Resize(width, height); }
        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        public static Texture2D blackTexture { get { return new Texture2D(4, 4); } }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && x < width && y >= 0 && y < height) pixels[y * width + x] = color; }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            Resize(BigEndian(data, 16), BigEndian(data, 20));
            return true;
        }
        static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        z.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
                    }
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            header.Write(BigEndian((uint)width), 0, 4);
            header.Write(BigEndian((uint)height), 0, 4);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static byte[] BigEndian(uint v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            s.Write(BigEndian((uint)data.Length), 0, 4);
            s.Write(body, 0, body.Length);
            s.Write(BigEndian(~crc), 0, 4);
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class Mesh : Object { }
    public class MeshFilter : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
        public string sortingLayerName = "";
        public int sortingOrder;
    }
    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public MinMaxGradient startColor = new MinMaxGradient { color = Color.white };
        public float flipU, flipV;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        // the modules write through to their particle system, as in Unity
        public MainModule main { get { return new MainModule { system = this }; } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule { system = this }; } }
        public struct MainModule
        {
            internal ParticleSystem system;
            public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
        }
        public struct TextureSheetAnimationModule
        {
            internal ParticleSystem system;
            public float flipU { get { return system.flipU; } set { system.flipU = value; } }
            public float flipV { get { return system.flipV; } set { system.flipV = value; } }
        }
        public struct MinMaxGradient { public Color color; }
    }

    // holds no clips: it never plays
    public class Animation : Behaviour
    {
        public bool isPlaying { get { return false; } }
        public bool Play() { return false; }
    }

    // no projection: a screen point is taken as the world point
    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
        // the whole screen is its viewport
        public int pixelWidth { get { return Screen.width; } }
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(position, Vector3.forward); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class Collider : Component { public bool enabled = true; }
    public class BoxCollider : Collider { public Vector3 center, size; }
    public class Collider2D : Behaviour { }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }
    }
    public static class Physics2D
    {
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return new RaycastHit2D[0]; }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool GetMouseButtonDown(int button) { return false; }
    }

    public class GUIContent { public static GUIContent none { get { return new GUIContent(); } } }
    public class GUIStyle
    {
        public static GUIStyle none { get { return new GUIStyle(); } }
        public int fontSize;
        public TextAnchor alignment;
    }
    public class GUISkin
    {
        public GUIStyle GetStyle(string styleName) { return new GUIStyle(); }
    }
    public sealed class GUILayoutOption { }

    // immediate-mode GUI: nothing is drawn and no button is ever pressed
    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static bool enabled = true;
        public static GUISkin skin = new GUISkin();
        public static void Box(Rect position, GUIContent content) { }
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return clientRect; }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, Texture image, GUIStyle style) { return clientRect; }
        public static void BringWindowToFront(int windowID) { }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
    }
}
