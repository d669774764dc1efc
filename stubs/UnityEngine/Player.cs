// Part of the Unity stand-in (not Unity): the player. It loads the scenes that the program names, runs their scripts
// frame by frame in simulated game time, and takes a user's commands from a console, printing what changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static string Pending;

        // the switch is made at the end of the frame
        public static void LoadScene(string sceneName) { Pending = sceneName; }

        internal static IEnumerable<GameObject> Objects() { return Roots.ToArray().SelectMany(root => root.SelfAndDescendants()); }
    }
}

namespace UnityEngine
{
    public static class Player
    {
        private const float FrameTime = 0.02f;
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static IDictionary<string, Type[]> scenes;
        private static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static int frame;

        public static TextWriter Out = Console.Out;
        public static bool Quitting { get; private set; }

        // Runs the player from the first scene with the commands read from input, until quit or the end of input.
        public static void Run(IDictionary<string, Type[]> sceneScripts, string first, TextReader input)
        {
            Start(sceneScripts, first);
            string line;
            while (!Quitting && (line = input.ReadLine()) != null) { Command(line); }
        }

        public static void Start(IDictionary<string, Type[]> sceneScripts, string first)
        {
            scenes = sceneScripts;
            Quitting = false;
            frame = 0;
            Load(first);
        }

        // click NAME, type NAME TEXT, key KEY, wait SECONDS, show [NAME], quit; then 0.1 s passes (wait: its seconds)
        public static void Command(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) { return; }
            string argument = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "click":
                    Selectable selectable = Target<Selectable>(argument);
                    if (selectable != null) { Guard(selectable.Click); }
                    break;
                case "type":
                    InputField field = Target<InputField>(argument);
                    if (field != null)
                    {
                        field.text = words.Length > 2 ? words[2] : string.Empty;
                        field.Select();
                        Input.Press(null, field.text);
                    }
                    break;
                case "key":
                    KeyCode code;
                    if (Enum.TryParse(argument, true, out code)) { Input.Press(code, code == KeyCode.Return ? "\r" : code == KeyCode.Backspace ? "\b" : string.Empty); }
                    else if (argument != null && argument.Length == 1) { Input.Press(null, argument); }
                    else { Print("[refused] no key " + argument); }
                    break;
                case "wait":
                    float seconds;
                    if (float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) { Pass(seconds); }
                    else { Print("[refused] no time " + argument); }
                    return;
                case "show":
                    IEnumerable<GameObject> tops = argument == null ? SceneManager.Roots.ToArray() : new[] { Find(argument) }.Where(g => g != null);
                    foreach (GameObject top in tops) { Show(top, 0); }
                    break;
                case "quit":
                    Quitting = true;
                    return;
                default:
                    Print("[refused] unknown command " + words[0]);
                    return;
            }
            Pass(0.1f);
        }

        internal static void Print(string line) { Out.WriteLine(line.Replace("\r\n", "\\n").Replace("\n", "\\n")); }

        // a text that changes on a shown object is printed
        internal static void SetText(GameObject go, ref string content, string value)
        {
            if (content == value) { return; }
            content = value;
            if (go.activeInHierarchy) { Print("[text] " + go.Path + " = " + value); }
        }

        internal static void Quit()
        {
            Quitting = true;
            Print("[quit]");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine, name = name };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine coroutine in coroutines.Where(c => c.owner == owner && (name == null || c.name == name)).ToArray())
            {
                coroutine.stopped = true;
                coroutines.Remove(coroutine);
            }
        }

        // the scene's scripts each get an object named after the class, and each empty public field of type GameObject
        // or of a component type gets an object named after the field under it; panels (pName) start hidden
        private static void Load(string name)
        {
            SceneManager.Pending = null;
            // The old objects are dropped without any OnDisable or OnDestroy call, which Unity
            // makes on a scene change.
            SceneManager.Roots.Clear();
            scripts.Clear();
            coroutines.Clear();
            EventSystem.current = new EventSystem();
            if (!scenes.ContainsKey(name))
            {
                Print("[error] Scene '" + name + "' couldn't be loaded");
                return;
            }
            Print("[scene] " + name);
            foreach (Type type in scenes[name])
            {
                GameObject holder = new GameObject(type.Name);
                MonoBehaviour script = (MonoBehaviour)holder.AddComponent(type);
                scripts.Add(script);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    bool isObject = field.FieldType == typeof(GameObject);
                    if (field.GetValue(script) != null || !(isObject || typeof(Component).IsAssignableFrom(field.FieldType))) { continue; }
                    GameObject go = new GameObject(field.Name) { active = !(isObject && Regex.IsMatch(field.Name, "^p[A-Z]")) };
                    go.transform.SetParent(holder.transform, false);
                    field.SetValue(script, isObject ? go : (object)go.AddComponent(field.FieldType));
                }
            }
            // Call skips a disabled script, so Awake is skipped too, and neither Awake nor Start
            // is retried when a hidden object is shown later; Unity runs Awake on a disabled
            // script of an active object, and runs Awake and Start once an inactive object first
            // becomes active.
            foreach (MonoBehaviour script in scripts.ToArray()) { Call(script, "Awake"); }
            foreach (MonoBehaviour script in scripts.ToArray()) { Call(script, "Start"); }
        }

        // a frame: Update, FixedUpdate, then the coroutines that are due; a scene switch comes at its end
        private static void Frame()
        {
            frame++;
            foreach (MonoBehaviour script in scripts.ToArray()) { Call(script, "Update"); }
            // FixedUpdate comes after Update, once a frame, while Unity runs FixedUpdate before
            // Update, as often as its fixed time step requires.
            foreach (MonoBehaviour script in scripts.ToArray()) { Call(script, "FixedUpdate"); }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.stopped && coroutine.resumeFrame <= frame) { Step(coroutine); }
            }
            Input.Release();
            if (SceneManager.Pending != null && !Quitting) { Load(SceneManager.Pending); }
        }

        private static void Pass(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameTime); i > 0 && !Quitting; i--) { Frame(); }
        }

        // runs the coroutine to its next yield: null or a WWW resumes next frame, a WaitForSeconds after its time
        private static void Step(Coroutine coroutine)
        {
            bool more = false;
            Guard(() => more = coroutine.routine.MoveNext());
            if (!more || coroutine.stopped)
            {
                coroutine.stopped = true;
                coroutines.Remove(coroutine);
                return;
            }
            WWW www = coroutine.routine.Current as WWW;
            // The request already ended in its constructor, so a yielded WWW is marked done here
            // and the coroutine goes on next frame; Unity resumes it only when the download
            // finishes.
            if (www != null) { www.isDone = true; }
            WaitForSeconds wait = coroutine.routine.Current as WaitForSeconds;
            // Waits are counted in whole 0.02 s frames, at least one: WaitForSeconds(0.5) resumes
            // 25 frames on and WaitForSeconds(0) next frame, while Unity measures the wait in game
            // time.
            coroutine.resumeFrame = frame + (wait == null ? 1 : Math.Max(1, (int)Math.Round(wait.seconds / FrameTime)));
        }

        private static void Call(MonoBehaviour script, string method)
        {
            MethodInfo info = script.GetType().GetMethod(method, AnyInstance, null, Type.EmptyTypes, null);
            if (info != null && script.enabled && script.gameObject.activeInHierarchy) { Guard(() => info.Invoke(script, null)); }
        }

        // as in Unity, an exception in a script is printed and the player goes on
        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Print("[exception] " + inner.GetType().Name + ": " + inner.Message + " " + inner.StackTrace?.Split('\n')[0].Trim());
            }
        }

        // an object's name, or the end of its path such as item1/bPoint
        private static GameObject Find(string name)
        {
            GameObject found = SceneManager.Objects().FirstOrDefault(g => ("/" + g.Path).EndsWith("/" + name));
            if (found == null) { Print("[refused] no object " + name); }
            return found;
        }

        private static T Target<T>(string name) where T : Selectable
        {
            GameObject go = name == null ? null : Find(name);
            T target = go == null ? null : go.GetComponent<T>();
            string refusal = go == null ? null
                : !go.activeInHierarchy ? "is hidden"
                : target == null ? "is no " + typeof(T).Name
                : !target.enabled ? "is disabled"
                : !target.interactable ? "is not interactable" : null;
            if (refusal != null) { Print("[refused] " + go.Path + " " + refusal); }
            return refusal == null ? target : null;
        }

        private static void Show(GameObject go, int depth)
        {
            IEnumerable<string> parts = go.components.Select(c => c.Describe()).Where(d => d != null);
            Print(new string(' ', depth * 2) + go.name + (go.active ? " shown" : " hidden")
                + (go.tag != null ? " #" + go.tag : string.Empty) + string.Concat(parts.Select(p => ", " + p)));
            foreach (Transform child in go.transform.children.ToArray()) { Show(child.gameObject, depth + 1); }
        }
    }
}
