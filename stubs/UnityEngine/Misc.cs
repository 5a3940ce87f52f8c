// Stand-in for Unity's input, settings, saved preferences, logging, audio, animation and rendering
// classes: they keep state only, as no device, sound or screen is behind them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Pressed keys, preference values and playing flags live in static collections and
    /// auto-properties that callers set directly; PlayerPrefs fills its dictionary from a
    /// tab-separated file in UseFile and writes it back only when Save runs after such a file was
    /// named.
    /// </summary>
    public enum KeyCode
    {
        Escape = 27, A = 97, D = 100, UpArrow = 273, DownArrow = 274
    }

    // Set by the player and the tests.
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Vector3 acceleration { get; set; }
        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }

        internal static void Clear()
        {
            keys.Clear();
            acceleration = Vector3.zero;
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    // Kept in memory; Save() writes them to the file given to UseFile (one "type<TAB>key<TAB>value" a line).
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        static string file;

        public static void UseFile(string path)
        {
            file = path;
            prefs.Clear();
            if (path == null || !File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Unescape(p[1]), v = Unescape(p[2]);
                if (p[0] == "i") prefs[key] = int.Parse(v, CultureInfo.InvariantCulture);
                else if (p[0] == "f") prefs[key] = float.Parse(v, CultureInfo.InvariantCulture);
                else if (p[0] == "s") prefs[key] = v;
            }
        }

        public static void Save()
        {
            if (file == null) return;
            var sb = new StringBuilder();
            foreach (var kv in prefs)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
            }
            File.WriteAllText(file, sb.ToString());
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    c = n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        static T Get<T>(string key, T defaultValue) { object v; return prefs.TryGetValue(key, out v) && v is T t ? t : defaultValue; }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { prefs[key] = value; }
        public static void SetFloat(string key, float value) { prefs[key] = value; }
        public static void SetString(string key, string value) { prefs[key] = value ?? ""; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// The clip is ignored here and isPlaying is left unchanged, while Unity's PlayOneShot
        /// plays the clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// The value is dropped here, while Unity's Animator stores it as a parameter of its
        /// controller.
        /// </summary>
        public void SetFloat(string name, float value) { }
    }

    public class Camera : Behaviour { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshRenderer : Renderer { }

    public class Sprite : Object { }
}
