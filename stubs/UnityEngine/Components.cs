// Stand-in for the Unity engine's components, input, physics query, screen, player prefs and scenes.
// Nothing is drawn or heard: texts and images keep the state that the table sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Sprite : Object
    {
        /// <summary>
        /// The rect and pivot are ignored and the sprite only takes the texture's name; Unity cuts
        /// the sprite from that rect of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
    }

    public class Texture2D : Object
    {
        public int width, height;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
    }

    /// <summary>A box of <see cref="size"/> around the object's position.</summary>
    public class Collider2D : Behaviour
    {
        public Vector2 size = new Vector2(0.5f, 0.8f);
    }

    public static class Physics2D
    {
        /// <summary>The collider under the point; where several overlap, the one with the lowest z wins.</summary>
        public static Collider2D OverlapPoint(Vector2 point)
        {
            Collider2D hit = null;
            foreach (Collider2D c in Engine.colliders)
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                Vector3 p = c.transform.position;
                if (Math.Abs(point.x - p.x) > c.size.x / 2f || Math.Abs(point.y - p.y) > c.size.y / 2f) continue;
                if (hit == null || p.z < hit.transform.position.z) hit = c;
            }
            return hit;
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Play does nothing here; Unity starts the clip.
        /// </summary>
        public void Play() { }
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string trigger) { }
        public void SetBool(string parameter, bool value) { }
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
    }

    public static class Input
    {
        static bool pressed, wasPressed, next;
        static Vector3 nextPosition;
        public static Vector3 mousePosition { get; private set; }

        /// <summary>The host's finger: the state takes effect at the next frame.</summary>
        public static void SetMouse(bool down, Vector3 position) { next = down; nextPosition = position; }

        internal static void NextFrame() { wasPressed = pressed; pressed = next; mousePosition = nextPosition; }

        /// <summary>
        /// The button number is ignored, so every button reads the one simulated press; Unity
        /// reports each mouse button apart.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => pressed && !wasPressed;
        public static bool GetMouseButton(int button) => pressed;
        public static bool GetMouseButtonUp(int button) => !pressed && wasPressed;
    }

    /// <summary>Screen points and world points are the same here.</summary>
    public class Camera
    {
        public static Camera main { get; } = new Camera();
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Screen
    {
        public static int width = 1080, height = 1920;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.MachineName;
    }

    public static class Handheld
    {
        public static void Vibrate() => Debug.Log("Vibrate");
    }

    /// <summary>Kept in a JSON file: UNITY_PLAYERPREFS names it, else playerprefs.json in the working folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "playerprefs.json";

        static Dictionary<string, JsonElement> Values => values ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
            : new Dictionary<string, JsonElement>();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out JsonElement v) ? v.GetInt32() : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out JsonElement v) ? v.GetString() : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        static void Set(string key, object value)
        {
            // Each set writes the whole file at once; Unity keeps changes in memory until
            // PlayerPrefs.Save or the application quits.
            Values[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        /// <summary>Forgets what was read, so the file is read again.</summary>
        public static void Reload() => values = null;
    }

    public static class Debug
    {
        public static readonly Logger unityLogger = new Logger();
        public static void Log(object message) => unityLogger.Write("", message);
        public static void LogWarning(object message) => unityLogger.Write("Warning: ", message);
        public static void LogError(object message) => unityLogger.Write("Error: ", message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public class Logger
    {
        public bool logEnabled = true;
        internal void Write(string level, object message) { if (logEnabled) Console.Error.WriteLine(level + message); }
    }

    /// <summary>Fetches a URL over HTTP.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<byte[]> download;

        public WWW(string url) { download = client.GetByteArrayAsync(url); }

        public override bool keepWaiting => !download.IsCompleted;
        public string error => download.IsFaulted ? download.Exception.GetBaseException().Message : null;
        /// <summary>
        /// Every read gives a new 100 by 100 texture whatever the downloaded bytes were; Unity
        /// decodes the downloaded image.
        /// </summary>
        public Texture2D texture => new Texture2D { name = "download", width = 100, height = 100 };
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Button : Behaviour { }

    public class InputField : Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.LoadScene(sceneName);
            Debug.Log("LoadScene " + sceneName);
        }
    }
}
