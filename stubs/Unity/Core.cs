// Stand-in for the rest of the Unity engine that the scripts call: Debug, Application, PlayerPrefs
// (kept in a file), JsonUtility (over System.Text.Json), Resources (what the host registers),
// assets, audio, particles, renderers, a raycast against stand-in colliders, and the attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every exception logged so far; the tests fail on any.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine(message); }
        public static void LogException(Exception exception) { exceptions.Add(exception); Console.WriteLine(exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

    public static class Application
    {
        /// <summary>False, as on a device; a test may set it.</summary>
        public static bool isEditor { get; set; }
        /// <summary>
        /// Fixed here; Unity reads the version set in the project's Player Settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        public static string identifier { get { return "com.example.bubbles"; } }
        public static RuntimePlatform platform
        {
            get { return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; }
        }

        /// <summary>Delivers OnApplicationQuit; the host then exits.</summary>
        public static void Quit()
        {
            Engine.Broadcast("OnApplicationQuit");
            Engine.quitRequested = true;
        }

        public static void OpenURL(string url) { Debug.Log("[Application] OpenURL " + url); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "device-" + Environment.MachineName.ToLowerInvariant(); } }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size here; Unity reports the actual screen.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            // Takes the first Camera on an active object, whatever its tag or enabled state; Unity
            // returns the first enabled camera tagged MainCamera.
            get { return Engine.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        /// <summary>World units are screen pixels, the origin at the bottom left.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
    }

    /// <summary>Kept in a JSON file: PLAYERPREFS_PATH, else the user's data folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;

        static string Path
        {
            get
            {
                return Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ??
                    System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn", "PlayerPrefs.json");
            }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) : new Dictionary<string, string>();
                return _values;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllText(Path, JsonSerializer.Serialize(Values));
        }

        /// <summary>Reads the file again, as a restarted game does.</summary>
        public static void Reload() { _values = null; }

        /// <summary>
        /// All values are kept as strings, so a key set with SetString("5") reads back 5 from
        /// GetInt here; Unity keeps ints and strings apart.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        /// <summary>
        /// Writes the file on every set here; Unity keeps changes in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); Save(); }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// With fields included, System.Text.Json takes public fields and public properties but not
        /// private [SerializeField] fields, whereas Unity's JsonUtility takes no properties and
        /// does take those private fields.
        /// </summary>
        static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            try { return JsonSerializer.Deserialize<T>(json, _options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
        }

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), _options); }
    }

    public static class Resources
    {
        /// <summary>What Resources.Load returns, by path; the host registers it.</summary>
        public static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return registry.TryGetValue(path, out Object o) ? o as T : null; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture.name }; }
    }

    public class Font : Object { }
    public class AudioClip : Object { }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop here; Unity clears it once the clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { Debug.Log("[Audio] " + (clip == null ? "no clip" : clip.name)); }
    }

    public class Gradient
    {
        public Color startColor = Color.white, endColor = Color.white;
        public Color Evaluate(float time) { return Color.Lerp(startColor, endColor, time); }
    }

    public class ParticleSystem : Component
    {
        Color _startColor = Color.white, _lifetimeColor = Color.white;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public MainModule main { get { return new MainModule { system = this }; } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule { system = this }; } }

        public struct MainModule
        {
            internal ParticleSystem system;
            public Color startColor { get { return system._startColor; } set { system._startColor = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            internal ParticleSystem system;
            public Color color { get { return system._lifetimeColor; } set { system._lifetimeColor = value; } }
        }
    }

    public class Renderer : Behaviour { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A sphere the raycast can hit.</summary>
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>Hits the nearest active collider whose sphere the ray passes through within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            Vector3 d = direction.normalized;
            foreach (GameObject g in Engine.objects.Where(g => g.activeInHierarchy))
            {
                Collider c = g.GetComponent<Collider>();
                if (c == null) continue;
                Vector3 to = g.transform.position - origin;
                float along = Vector3.Dot(to, d);
                if (along < 0 || along > maxDistance || along >= best || (to - d * along).magnitude > c.radius) continue;
                best = along;
                // The hit point is the ray's closest approach to the sphere's centre, not the
                // surface point that Unity's RaycastHit gives.
                hitInfo = new RaycastHit { point = origin + d * along, collider = c };
            }
            return hitInfo.collider != null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }
}
