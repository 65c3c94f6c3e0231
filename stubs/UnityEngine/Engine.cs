// Stand-in for the Unity player loop: the host side that registers scenes and resources, builds
// a scene, steps frames in Unity's order and hands input to the scripts. Also Time, Input, Screen,
// Application, Debug, PlayerPrefs, Resources, SceneManager and ScreenCapture.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>While set, new game objects are templates: not live, never found or updated.</summary>
        public static bool MakingTemplates;
        /// <summary>While set, a scene is being built: Awake and OnEnable wait until it is done.</summary>
        public static bool Building;
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly Dictionary<string, Object> Resources = new Dictionary<string, Object>();
        public static string CurrentScene;
        public static int FrameCount;
        public static Action<string> LogHandler = Console.WriteLine;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static AsyncOperation pendingLoad;
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static IEnumerable<GameObject> LiveObjects { get { return objects; } }

        public static void LoadScene(string name)
        {
            foreach (var go in objects.ToArray())
                if (go._transform._parent == null) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            pendingLoad = null;
            CurrentScene = name;
            Building = true;
            try { Scenes[name](); }
            finally { Building = false; }
            foreach (var go in objects.ToArray())
                if (go._transform._parent == null) Reconcile(go);
        }

        public static void Step()
        {
            FrameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;

            var snapshot = objects.ToArray();
            ForEachBehaviour(snapshot, b => !b.started, b =>
            {
                b.started = true;
                Send(b, "Start");
            });
            ForEachBehaviour(snapshot, b => b.started, b => Send(b, "Update"));
            foreach (var co in coroutines.ToArray()) Resume(co);
            coroutines.RemoveAll(c => c.done);
            ForEachBehaviour(snapshot, b => b.started, b => Send(b, "LateUpdate"));
            // Animators tick after LateUpdate here; Unity updates animation between Update and
            // LateUpdate, so a LateUpdate there can override the same frame's animated values.
            foreach (var go in snapshot)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var animator in go.GetComponents<Animator>())
                        if (animator.enabled) animator.Tick(Time.deltaTime);

            var doomed = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (var o in doomed) DestroyNow(o);

            if (pendingLoad != null && pendingLoad.allowSceneActivation)
            {
                var op = pendingLoad;
                LoadScene(op.sceneName);
                op.isDone = true;
            }
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            for (var frames = Mathf.RoundToInt(seconds / FrameTime); frames > 0; frames--) Step();
        }

        private static void ForEachBehaviour(GameObject[] snapshot, Func<MonoBehaviour, bool> filter, Action<MonoBehaviour> action)
        {
            foreach (var go in snapshot)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour b && !b.destroyed && b.enabled && b.enabledCalled && filter(b)) action(b);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (_methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            return _methods[key] = found;
        }

        /// <summary>Calls a message on a behaviour; an exception is logged and the frame goes on.</summary>
        public static void Send(Behaviour b, string message)
        {
            var method = FindMethod(b.GetType(), message, 0);
            if (method == null) return;
            try
            {
                if (method.Invoke(b, null) is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Reconcile(GameObject go)
        {
            if (!go.live || Building || go.destroyed) return;
            var active = go.activeInHierarchy;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed) continue;
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                var enable = active && b.enabled && !b.destroyed;
                if (enable && !b.enabledCalled)
                {
                    b.enabledCalled = true;
                    Send(b, "OnEnable");
                }
                else if (!enable && b.enabledCalled)
                {
                    b.enabledCalled = false;
                    Send(b, "OnDisable");
                }
            }
            foreach (var child in go._transform.children.ToArray()) Reconcile(child.gameObject);
        }

        internal static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = top.Current;
                co.yieldedFrame = FrameCount;
                if (top.Current is WaitForSeconds wait) co.waitLeft = wait.seconds;
                return;
            }
        }

        private static void Resume(Coroutine co)
        {
            if (co.done) return;
            if (!Object.Alive(co.owner) || !co.owner.gameObject.activeInHierarchy)
            {
                co.done = true;
                return;
            }
            if (co.yieldedFrame == FrameCount) return;
            switch (co.waitingOn)
            {
                case WaitForSeconds _:
                    co.waitLeft -= Time.deltaTime;
                    if (co.waitLeft > 1e-5f) return;
                    break;
                case Coroutine other when !other.done:
                    return;
                case AsyncOperation op when !op.isDone:
                    return;
            }
            Advance(co);
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject go)
            {
                if (go._transform._parent != null) go._transform._parent.children.Remove(go._transform);
                go._transform._parent = null;
                DestroyTree(go);
                objects.RemoveAll(g => g.destroyed);
            }
            else if (o is Component c)
            {
                // Neither this nor DestroyTree sends OnDestroy, only OnDisable; Unity calls
                // OnDestroy on each destroyed behaviour that had been awoken.
                if (c is Behaviour b && b.enabledCalled)
                {
                    b.enabledCalled = false;
                    Send(b, "OnDisable");
                }
                c.destroyed = true;
                c._go.components.Remove(c);
            }
            else o.destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && b.enabledCalled)
                {
                    b.enabledCalled = false;
                    Send(b, "OnDisable");
                }
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            foreach (var child in go._transform.children.ToArray()) DestroyTree(child.gameObject);
        }
    }

    public static class Time
    {
        public static float deltaTime = Engine.FrameTime;
        public static float unscaledDeltaTime = Engine.FrameTime;
        public static float time;
        public static float timeScale = 1f;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        private static bool _mouseDown;
        private static readonly HashSet<string> _keysDown = new HashSet<string>();

        /// <summary>Host side: a tap at a screen point, seen by the scripts for the next frame.</summary>
        public static void Tap(Vector3 screenPoint)
        {
            mousePosition = screenPoint;
            _mouseDown = true;
        }

        /// <summary>Host side: a key pressed for the next frame.</summary>
        public static void PressKey(string key) { _keysDown.Add(key.ToLowerInvariant()); }

        /// <summary>
        /// Only button 0 can report a press; Unity also reports the right and middle buttons as 1
        /// and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && _mouseDown; }

        /// <summary>
        /// Any string is accepted as a key name; Unity throws an ArgumentException for a key name
        /// it does not know.
        /// </summary>
        public static bool GetKeyDown(string key) { return _keysDown.Contains(key.ToLowerInvariant()); }

        internal static void EndFrame()
        {
            _mouseDown = false;
            _keysDown.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size; Unity reports the real size of the window or display.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
    }

    public static class Application
    {
        public static string dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");

        /// <summary>
        /// Only logs the address; Unity opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.LogHandler(message?.ToString()); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Log("Warning: " + message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogException(Exception e) { Log("Exception: " + e); }
    }

    /// <summary>
    /// Kept in the file named by GAME_PREFS (default: game.prefs in the working folder), a
    /// key=value line each; written on Save and when the program ends, as Unity does.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> _values;
        private static string _path;
        private static bool _changed;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Save();
        }

        private static Dictionary<string, int> Values
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_PREFS") ?? "game.prefs";
                if (_values == null || path != _path)
                {
                    if (_values != null) Save();
                    _path = path;
                    _values = new Dictionary<string, int>();
                    if (File.Exists(path))
                        foreach (var line in File.ReadAllLines(path))
                        {
                            var split = line.LastIndexOf('=');
                            if (split > 0) _values[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
                        }
                }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) ? v : defaultValue; }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            _changed = true;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteAll()
        {
            Values.Clear();
            _changed = true;
        }

        public static void Save()
        {
            if (!_changed) return;
            File.WriteAllLines(_path, _values.Select(p => p.Key + "=" + p.Value));
            _changed = false;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (!Engine.Resources.TryGetValue(path, out var found)) return null;
            if (found is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            return found as T;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0.9f; } }
    }

    public static class ScreenCapture
    {
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        public static void CaptureScreenshot(string filename)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            // Writes a fixed image at once instead of the rendered frame; Unity captures the
            // screen at the end of the frame.
            File.WriteAllBytes(filename, BlankPng);
            Debug.Log("Screenshot saved: " + filename);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { sceneName = sceneName };
            Engine.pendingLoad = op;
            return op;
        }
    }
}
