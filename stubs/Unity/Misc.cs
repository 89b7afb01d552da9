// Stand-in for the Unity engine (UnityEngine): Time, Input, Screen, Debug (to the console), PlayerPrefs
// (kept in UnityStandIn.PlayerPrefsFile), Resources, Application, WWW, async loads, and assets and
// components that only keep their values (no renderer, no sound device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; } = 0.02f;
    }

    public static class Input
    {
        internal static bool held;
        internal static HashSet<KeyCode> keys = new(), pending = new();
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only button 0 can ever read as held in this stub. Unity also reports the right (1) and
        /// middle (2) buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 720;
        public static int height { get; internal set; } = 1280;
        public static float dpi { get; internal set; } = 320;
        public static bool fullScreen { get; set; } = true;
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => Console.Out.WriteLine("[Exception] " + exception);
    }

    public static class PlayerPrefs
    {
        class Store { public Dictionary<string, int> i { get; set; } = new(); public Dictionary<string, float> f { get; set; } = new(); public Dictionary<string, string> s { get; set; } = new(); }
        static Store st;
        static string from;
        static Store S
        {
            get
            {
                if (st == null || from != UnityStandIn.PlayerPrefsFile)
                {
                    from = UnityStandIn.PlayerPrefsFile;
                    st = File.Exists(from) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(from)) : new Store();
                }
                return st;
            }
        }
        /// <summary>
        /// Every Set here writes the whole store to disk at once. Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        static void Put<T>(Dictionary<string, T> d, string key, T value) { DeleteKey(key); d[key] = value; Save(); }
        public static int GetInt(string key, int defaultValue = 0) => S.i.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => S.f.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.s.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Put(S.i, key, value);
        public static void SetFloat(string key, float value) => Put(S.f, key, value);
        public static void SetString(string key, string value) => Put(S.s, key, value);
        public static void DeleteKey(string key) { S.i.Remove(key); S.f.Remove(key); S.s.Remove(key); }
        public static void DeleteAll() { S.i.Clear(); S.f.Clear(); S.s.Clear(); Save(); }
        public static void Save() { var s = S; File.WriteAllText(from, JsonSerializer.Serialize(s)); }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new(), blanks = new();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out var a) && type.IsInstanceOfType(a)) return a;
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in new[] { ".json", ".txt", ".bytes" })
                {
                    var f = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(f)) return new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) };
                }
            // For Sprite and AudioClip, a path with no asset behind it still gives an empty
            // object, cached per type and path. Unity returns null when nothing exists at the
            // path.
            if (type != typeof(Sprite) && type != typeof(AudioClip)) return null;
            var key = type.Name + ":" + path;
            if (!blanks.TryGetValue(key, out var b))
                blanks[key] = b = type == typeof(Sprite) ? new Sprite() : new AudioClip();
            b.name = path;
            return b;
        }
        public static T[] LoadAll<T>(string path) where T : Object =>
            registered.Where(kv => kv.Key.StartsWith(path.TrimEnd('/') + "/") && kv.Value is T).Select(kv => (T)kv.Value).ToArray();
        /// <summary>
        /// The load happens at once, so the request is already done. In Unity the load runs in the
        /// background and isDone becomes true later.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) => new ResourceRequest { asset = Load(path) };
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// This always reports a local-network connection, whatever the machine's state. Unity
        /// reports the device's actual reachability.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public class ResourceRequest : YieldInstruction
    {
        public bool isDone => true;
        public Object asset { get; internal set; }
    }

    public class WWW : YieldInstruction
    {
        readonly Task<byte[]> task;
        public WWW(string url)
        {
            task = Task.Run(async () =>
            {
                using var c = new System.Net.Http.HttpClient();
                var r = await c.GetAsync(url);
                r.EnsureSuccessStatusCode();
                return await r.Content.ReadAsByteArrayAsync();
            });
        }
        internal override bool Waiting => !isDone;
        public bool isDone => task.IsCompleted;
        public string error => task.IsFaulted ? task.Exception.GetBaseException().Message : null;
        public byte[] bytes => task.IsCompletedSuccessfully ? task.Result : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
    }

    public sealed class Sprite : Object { }
    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; }
        public string text => new StreamReader(new MemoryStream(bytes), Encoding.UTF8).ReadToEnd();
    }
    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only a flag is set and it never clears. Unity plays the clip, and isPlaying turns false
        /// when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// This does nothing here. Unity starts emitting particles.
        /// </summary>
        public void Play() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public static class Shader { public static int globalMaximumLOD { get; set; } = int.MaxValue; }
    public static class QualitySettings
    {
        static int level;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
    }
    public static class RenderSettings { public static bool fog { get; set; } }
}
