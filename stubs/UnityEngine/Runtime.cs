// Stand-in of the engine API: time, input, logging, application paths, and the plain renderer side
// (camera, textures, sprites, materials, GPU readback: blank pixels, nothing drawn).
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 304, LeftControl = 306,
    }

    public static class Input
    {
        /// <summary>A key fed by the host counts as down, and held, for one frame; a held key until it is released.</summary>
        public static bool GetKeyDown(KeyCode key) => PlayerLoop.keysDown.Contains(key);
        public static bool GetKey(KeyCode key) => PlayerLoop.keysDown.Contains(key) || PlayerLoop.keysHeld.Contains(key);
        /// <summary>Held during the frame after a host click (0 left, 1 right).</summary>
        public static bool GetMouseButton(int button) => PlayerLoop.buttonsDown.Contains(button);
        public static bool anyKeyDown => PlayerLoop.keysDown.Count > 0;
        public static Vector3 mousePosition { get; internal set; }
    }

    public static class Debug
    {
        static readonly object gate = new object();
        public static void Log(object message) { lock (gate) Console.Out.WriteLine(message); }
        public static void LogWarning(object message) { lock (gate) Console.Out.WriteLine(message); }
        public static void LogError(object message) { lock (gate) Console.Error.WriteLine(message); }
    }

    public static class Application
    {
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string version => (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version.ToString(3);
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceVendor => "none (blank renderer)";
        public static bool supportsAsyncGPUReadback => true;
    }

    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        internal static Texture2D texture;
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class GUIStyleState { public Color textColor; }
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public TextAnchor alignment;
        public bool wordWrap;
    }
    public static class GUI
    {
        /// <summary>Kept for the frame's print: the text and where it would be drawn.</summary>
        public static void Label(Rect position, string text, GUIStyle style) =>
            PlayerLoop.guiLabels.Add($"\"{text}\" at ({position.x}, {position.y})");
    }
    public class Event
    {
        const float ScreenHeight = 1080;
        /// <summary>The pointer in GUI coordinates: origin at the top left, y downward.</summary>
        public Vector2 mousePosition => new Vector2(Input.mousePosition.x, ScreenHeight - Input.mousePosition.y);
        public static Event current { get; } = new Event();
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }
    public enum RenderTextureFormat { ARGB32, BGRA32 }
    public enum TextureFormat { RGBA32 = 4, BGRA32 = 14 }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
    }
    public class Texture2D : Texture
    {
        byte[] m_data;
        internal Texture2D(string name) { this.name = name; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            m_data = new byte[width * height * 4];
        }
        /// <summary>Reads from the active render texture, which draws nothing: the pixels stay blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) => Array.Clear(m_data);
        public Unity.Collections.NativeArray<T> GetRawTextureData<T>() where T : struct =>
            new Unity.Collections.NativeArray<T>(MemoryMarshal.Cast<byte, T>(m_data).ToArray());
    }

    public class Sprite : Object
    {
        internal Sprite(string name, float width, float height) { this.name = name; rect = new Rect(0, 0, width, height); }
        public Rect rect { get; }
    }

    public class Material : Object
    {
        internal Material(string name) { this.name = name; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public static Camera main => (Camera)FindObjectOfType<Camera>();
        /// <summary>Draws nothing: the renderer is blank.</summary>
        public void Render() { }
        /// <summary>Screen pixels are world units here (an orthographic camera at the origin).</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    /// <summary>Plays no clip; a state listed in events ("state=Method") calls that method on the
    /// object's scripts when its clip of clipLength seconds ends, as an animation event does.</summary>
    public class Animator : Behaviour
    {
        internal string state;
        public string[] events = new string[0];
        public float clipLength = 0.5f;
        float m_end = -1;
        public void Play(string stateName)
        {
            state = stateName;
            m_end = Time.time + clipLength;
        }
        void Update()
        {
            if (m_end < 0 || Time.time < m_end) return;
            m_end = -1;
            foreach (var e in events)
                if (e.StartsWith(state + "="))
                    foreach (var b in gameObject.GetComponents<Behaviour>()) PlayerLoop.Call(b, e.Substring(state.Length + 1));
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal Sprite[] sprites;
        public int spriteCount => sprites.Length;
        public int GetSprites(Sprite[] sprites)
        {
            int n = Math.Min(sprites.Length, this.sprites.Length);
            Array.Copy(this.sprites, sprites, n);
            return n;
        }
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        internal int frame, size;
        /// <summary>Done one frame after the request.</summary>
        public bool done => Time.frameCount > frame;
        public bool hasError => false;
        public Unity.Collections.NativeArray<T> GetData<T>() where T : struct => new Unity.Collections.NativeArray<T>(new T[size / Marshal.SizeOf<T>()]);
    }
    public static class AsyncGPUReadback
    {
        /// <summary>Reads the texture back: blank BGRA pixels of its size.</summary>
        public static AsyncGPUReadbackRequest Request(Texture src) =>
            new AsyncGPUReadbackRequest { frame = Time.frameCount, size = src.width * src.height * 4 };
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        readonly T[] m_items;
        internal NativeArray(T[] items) { m_items = items; }
        public int Length => m_items.Length;
        public void CopyTo(T[] array) => Array.Copy(m_items, array, m_items.Length);
    }
}

// Imported by the scripts, nothing in them called (a namespace only exists in another assembly through a type in it).
namespace UnityEngine.SceneManagement { internal static class Imported { } }
namespace UnityEngine.Assertions { internal static class Imported { } }
