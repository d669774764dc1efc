// Part of the Unity stand-in (not Unity): values, assets, input, the application and the web requests that the
// scripts call, with only the members they call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f, 1); } }
        public static Color green { get { return new Color(0, 1, 0, 1); } }
        public static Color blue { get { return new Color(0, 0, 1, 1); } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Resolution
    {
        public int width, height;
    }

    // There is no window here: one resolution, and setting it does nothing.
    public static class Screen
    {
        public static Resolution currentResolution { get { return new Resolution { width = 1280, height = 720 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }

        public static void SetResolution(int width, int height, bool fullscreen) { }
    }

    public class Texture2D : Object { }

    public class Sprite : Object
    {
        // what a scene's art gives every Image
        internal static readonly Sprite Blank = new Sprite { name = "blank", textureRect = new Rect(0, 0, 100, 100) };

        public Rect textureRect { get; private set; }

        /// <summary>
        /// The pivot and the texture's pixels are ignored here, while Unity's Sprite.Create keeps
        /// the pivot and draws the sprite from the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture.name, textureRect = rect }; }
    }

    public class AudioSource : Behaviour
    {
        public void Play() { Player.Print("[sound] " + gameObject.Path); }
    }

    public static class Debug
    {
        public static void Log(object message) { Player.Print("[log] " + message); }
        public static void LogWarning(object message) { Player.Print("[warning] " + message); }
        public static void LogError(object message) { Player.Print("[error] " + message); }
    }

    // Nothing is stored in PlayerPrefs here.
    public static class PlayerPrefs
    {
        public static void DeleteAll() { }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    public enum KeyCode { Backspace = 8, Tab = 9, Return = 13, Escape = 27, UpArrow = 273, DownArrow = 274 }

    // What the player's last `key` or `type` command pressed, for one frame.
    public static class Input
    {
        private static KeyCode? key;
        private static string typed = string.Empty;

        public static bool anyKeyDown { get; private set; }
        public static string inputString { get { return typed; } }

        public static bool GetKeyDown(KeyCode code) { return key == code; }

        internal static void Press(KeyCode? code, string text)
        {
            key = code;
            typed = text;
            anyKeyDown = true;
        }

        internal static void Release()
        {
            key = null;
            typed = string.Empty;
            anyKeyDown = false;
        }
    }

    public static class Resources
    {
        // Assets/Resources beside the program: a Sprite is path.png, anything else comes from the prefab path.prefab
        public static T Load<T>(string path) where T : Object
        {
            string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path);
            if (typeof(T) == typeof(Sprite))
            {
                return File.Exists(file + ".png") ? (T)(Object)new Sprite { name = path } : null;
            }
            if (!File.Exists(file + ".prefab")) { return null; }
            GameObject prefab = Prefab(File.ReadAllLines(file + ".prefab"));
            prefab.transform.Detach();
            // Each call here builds new objects from the file, whereas Unity returns the prefab
            // asset itself, which is in no scene.
            return typeof(T) == typeof(GameObject) ? (T)(Object)prefab : prefab.GetComponent<T>();
        }

        // one object a line, two spaces of indent a level: its name, an optional #Tag, then its component types
        private static GameObject Prefab(string[] lines)
        {
            List<GameObject> levels = new List<GameObject>();
            foreach (string line in lines.Where(l => l.Trim() != string.Empty))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ');
                GameObject go = new GameObject(words[0]);
                foreach (string word in words.Skip(1))
                {
                    if (word.StartsWith("#")) { go.tag = word.Substring(1); }
                    else { go.AddComponent(Type.GetType("UnityEngine.UI." + word) ?? Type.GetType("UnityEngine." + word, true)); }
                }
                if (depth > 0) { go.transform.SetParent(levels[depth - 1].transform, false); }
                levels.RemoveRange(depth, levels.Count - depth);
                levels.Add(go);
            }
            return levels[0];
        }
    }

    public static class Application
    {
        // the player is the editor's play mode
        public static bool isEditor { get { return true; } }
        public static string persistentDataPath { get { return Directory.CreateDirectory("PersistentData").FullName; } }

        /// <summary>
        /// Unity ignores Application.Quit in the editor, yet here, where isEditor is true, it ends
        /// the player.
        /// </summary>
        public static void Quit() { Player.Quit(); }
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    // The request is done in the constructor: a GET, a POST of the form, or a file:/// read. As in Unity, its error
    // and text are there only once it is done: when a coroutine has yielded it.
    public class WWW
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false });
        private readonly string url;
        private byte[] bytes = new byte[0];

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file:///"))
                {
                    bytes = File.ReadAllBytes(url.Substring("file:///".Length));
                }
                else
                {
                    HttpResponseMessage response = form == null
                        ? Client.GetAsync(url).Result
                        : Client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
                    bytes = response.Content.ReadAsByteArrayAsync().Result;
                    if (!response.IsSuccessStatusCode) { failure = (int)response.StatusCode + " " + response.ReasonPhrase; }
                }
            }
            catch (Exception e)
            {
                failure = e.GetBaseException().Message;
            }
            // progress is 1 at once while isDone stays false until a coroutine yields the request,
            // whereas in Unity progress rises as the download runs.
            progress = 1;
        }

        private string failure;

        public bool isDone { get; internal set; }
        public string text { get { return isDone ? Encoding.UTF8.GetString(bytes) : string.Empty; } }
        public string error { get { return isDone ? failure : null; } }
        public float progress { get; private set; }
        /// <summary>
        /// The bytes are not decoded: this texture has only a name, taken from the URL's file name.
        /// </summary>
        public Texture2D texture { get { return new Texture2D { name = System.IO.Path.GetFileName(url) }; } }

        /// <summary>
        /// Here a space becomes %20 and hex digits are upper-case, while Unity's EscapeURL writes a
        /// space as + and uses lower-case hex.
        /// </summary>
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
    }
}
