// Stand-in for the Unity engine: the player loop and the host's side (scenes, quitting, time,
// input, preferences, resources), for a program with no window, renderer or physics engine.
// `Host` is the stand-in's own API for the host program (the example) and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        private static readonly List<Action> endOfFrame = new List<Action>();
        private static string pendingScene;
        private static AsyncOperation pendingOperation;
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private static double lastFrame = -1;
        private static volatile bool closeRequested;

        public static bool quit { get; private set; }
        public static string currentScene { get; private set; }

        // Says what a scene holds: the action builds its objects.
        public static void AddScene(string name, Action build) => scenes[name] = build;

        // Hands the asset database's object for a resource path; the object leaves the scene.
        public static void SetResource(string path, Object asset)
        {
            resources[path] = asset;
            if (asset is GameObject go) MarkAsset(go);
        }

        private static void MarkAsset(GameObject go)
        {
            go.isAsset = true;
            foreach (Transform child in go.transform) MarkAsset(child.gameObject);
        }

        internal static bool TryGetResource(string path, out Object asset) => resources.TryGetValue(path, out asset);

        internal static int failingReadbacks;

        // Makes the next `count` GPU readbacks complete with an error, as one does when the GPU fails it.
        public static void FailReadbacks(int count) => failingReadbacks = count;

        // The window's close button: asks to quit as Application.Quit does, at the next frame.
        public static void RequestClose() => closeRequested = true;

        internal static AsyncOperation LoadScene(string name)
        {
            // Unity logs an error at once and returns null for a scene not in the build; here the
            // name is checked only when the next frame switches scenes, and the operation is then
            // marked done anyway.
            pendingScene = name;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        // Runs the player loop until the application quits.
        public static void Run()
        {
            while (!quit)
            {
                double frame = 1.0 / Application.targetFrameRate;
                if (Application.targetFrameRate > 0 && lastFrame >= 0)
                {
                    double wait = lastFrame + frame - clock.Elapsed.TotalSeconds;
                    if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                Frame();
            }
        }

        // Runs frames for the given number of seconds (or until the application quits).
        public static void RunFor(float seconds, int frameRate = 60)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (!quit && clock.Elapsed.TotalSeconds < end)
            {
                Frame();
                System.Threading.Thread.Sleep(1000 / frameRate);
            }
        }

        // Runs frames until the condition holds, at most for the given number of seconds.
        public static bool RunUntil(Func<bool> condition, float seconds = 10f, int frameRate = 60)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (!condition())
            {
                if (quit || clock.Elapsed.TotalSeconds > end) return false;
                Frame();
                System.Threading.Thread.Sleep(1000 / frameRate);
            }
            return true;
        }

        // One frame: scene load, Start, Update, coroutines, LateUpdate, rendering, destruction.
        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = lastFrame < 0 ? 0.02f : (float)Math.Min(now - lastFrame, 0.3333);
            Time.time = (float)now;
            lastFrame = now;
            Input.BeginFrame();

            if (closeRequested)
            {
                closeRequested = false;
                Application.Quit();
            }
            if (pendingScene != null) SwitchScene();

            // The frame sends no FixedUpdate; Unity runs its fixed-timestep FixedUpdate calls
            // before Update.
            StartNew();
            foreach (var b in Live()) if (b.started) Invoke(b, "Update", null);
            StepCoroutines(false);
            StartNew();
            foreach (var b in Live()) if (b.started) Invoke(b, "LateUpdate", null);
            Rendering.RenderPipelineManager.RenderCameras(LiveBehaviours().OfType<Camera>().ToList());
            StepCoroutines(true);
            List<Action> callbacks;
            lock (endOfFrame) { callbacks = endOfFrame.ToList(); endOfFrame.Clear(); }
            foreach (var callback in callbacks) callback();
            // Queued destruction happens at the very end of the frame, after rendering and
            // end-of-frame work; Unity destroys such objects after the Update loop and before
            // rendering.
            DestroyQueued();
        }

        internal static void AtEndOfFrame(Action action)
        {
            lock (endOfFrame) endOfFrame.Add(action);
        }

        private static void SwitchScene()
        {
            string name = pendingScene;
            var operation = pendingOperation;
            pendingScene = null;
            foreach (var go in Roots()) DestroyNow(go);
            coroutines.Clear();
            Time.levelLoadTime = Time.time;
            currentScene = name;
            if (scenes.TryGetValue(name, out var build)) build();
            else Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
            operation.isDone = true;
        }

        private static List<GameObject> Roots()
        {
            lock (objects) return objects.Where(o => !o.destroyed && !o.isAsset && o.transform.parent == null).ToList();
        }

        // The scene's objects that are active in the hierarchy.
        internal static List<GameObject> LiveObjects()
        {
            lock (objects) return objects.Where(o => !o.destroyed && !o.isAsset && o.activeInHierarchy).ToList();
        }

        private static List<Behaviour> LiveBehaviours() =>
            LiveObjects().SelectMany(o => o.components.OfType<Behaviour>()).Where(b => !b.destroyed && b.enabled).ToList();

        private static List<MonoBehaviour> Live() => LiveBehaviours().OfType<MonoBehaviour>().ToList();

        private static void StartNew()
        {
            List<MonoBehaviour> fresh;
            while ((fresh = Live().Where(b => !b.started).ToList()).Count > 0)
                foreach (var b in fresh)
                {
                    b.started = true;
                    Invoke(b, "Start", null);
                }
        }

        // Calls a message on a behaviour: the most derived method of that name, whatever its access.
        internal static void Invoke(MonoBehaviour target, string name, object value)
        {
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                              .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (method == null) continue;
                object result;
                try
                {
                    result = method.Invoke(target, method.GetParameters().Length == 1 ? new[] { value } : null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                    return;
                }
                if (result is IEnumerator routine) target.StartCoroutine(routine);
                return;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            Step(c, false);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.stopped || c.done || !c.owner || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                if (c.endOfFrame != endOfFrame || (c.waitFor != null && !c.waitFor.done) || Time.time < c.resumeAt) continue;
                Step(c, true);
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void Step(Coroutine c, bool resumed)
        {
            c.waitFor = null;
            c.endOfFrame = false;
            c.resumeAt = 0;
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case Coroutine other: if (other.done) continue; c.waitFor = other; return;
                    case WaitForSeconds wait: c.resumeAt = Time.time + wait.seconds; return;
                    case WaitForEndOfFrame _: c.endOfFrame = true; return;
                    // Anything else, null or an AsyncOperation included, only waits for a later
                    // coroutine step; Unity holds a coroutine on an AsyncOperation until the
                    // operation is done.
                    default: return;
                }
            }
            c.done = true;
        }

        private static void DestroyQueued()
        {
            List<Object> queue;
            lock (destroyQueue) { queue = destroyQueue.ToList(); destroyQueue.Clear(); }
            foreach (var obj in queue)
            {
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c) { c.destroyed = true; c.owner.components.Remove(c); SendDestroy(c); }
                else obj.destroyed = true;
            }
        }

        private static void DestroyNow(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyNow(child.gameObject);
            foreach (var c in go.components) SendDestroy(c);
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
            go.transform.SetParent(null, false);
            lock (objects) objects.Remove(go);
        }

        private static void SendDestroy(Component c)
        {
            if (c is MonoBehaviour b && b.started && !b.destroyed) Invoke(b, "OnDestroy", null);
        }

        internal static void SendQuit()
        {
            foreach (var b in Live()) Invoke(b, "OnApplicationQuit", null);
            quit = true;
        }

        // Empties the scene and the host's state, for a fresh start.
        public static void Reset()
        {
            foreach (var go in Roots()) DestroyNow(go);
            lock (objects) objects.Clear();
            coroutines.Clear();
            resources.Clear();
            lock (endOfFrame) endOfFrame.Clear();
            lock (destroyQueue) destroyQueue.Clear();
            failingReadbacks = 0;
            pendingScene = null;
            currentScene = null;
            quit = false;
            closeRequested = false;
            lastFrame = -1;
            Application.ResetHandlers();
            Input.Reset();
            Cursor.lockState = CursorLockMode.None;
            Rendering.RenderPipelineManager.Reset();
            Time.levelLoadTime = (float)clock.Elapsed.TotalSeconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        internal static float levelLoadTime;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
        /// <summary>
        /// Equal to deltaTime here; Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
    }

    public static class Application
    {
        private static readonly List<Func<bool>> quitHandlers = new List<Func<bool>>();

        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>
        /// A fixed folder under the user's application data unless set; Unity derives the folder
        /// from the company and product names.
        /// </summary>
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Duckiematrix");
        public static string absoluteURL { get; set; } = "";
        /// <summary>
        /// A settable fixed string; Unity reads the version from the player settings.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;

        public static event Func<bool> wantsToQuit
        {
            add { lock (quitHandlers) quitHandlers.Add(value); }
            remove { lock (quitHandlers) quitHandlers.Remove(value); }
        }

        public static void Quit()
        {
            List<Func<bool>> handlers;
            lock (quitHandlers) handlers = quitHandlers.ToList();
            bool agree = true;
            foreach (var handler in handlers) agree &= handler();
            if (agree) Host.SendQuit();
        }

        internal static void ResetHandlers()
        {
            lock (quitHandlers) quitHandlers.Clear();
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    // The keyboard and mouse as the host feeds them; all keys are up until the host presses them.
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        // Host side: a key goes down or up; the change shows from the next frame on.
        public static void SetKey(KeyCode key, bool isDown)
        {
            lock (held)
            {
                if (isDown && held.Add(key)) pressed.Add(key);
                if (!isDown && held.Remove(key)) released.Add(key);
            }
        }

        // Host side: the value of an axis such as "Mouse X" or "Mouse ScrollWheel".
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void BeginFrame()
        {
            lock (held)
            {
                down.Clear(); up.Clear();
                down.UnionWith(pressed); up.UnionWith(released);
                pressed.Clear(); released.Clear();
            }
        }

        internal static void Reset()
        {
            lock (held) { held.Clear(); pressed.Clear(); released.Clear(); down.Clear(); up.Clear(); }
            axes.Clear();
            mousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) { lock (held) return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        // The default input manager's axes: Horizontal and Vertical follow the keys.
        public static float GetAxis(string axisName)
        {
            // A value the host sets stays until it sets another or Input.Reset runs, so a mouse
            // axis keeps its last delta across frames; Unity's mouse axes give each frame's own
            // movement.
            if (axes.TryGetValue(axisName, out float value)) return value;
            switch (axisName)
            {
                // Each key pair yields exactly -1, 0 or 1 at once; Unity's Horizontal and Vertical
                // axes ease toward the key state by their sensitivity and gravity.
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                default: return 0f;
            }
        }

        private static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        // No window: there is no cursor to draw.
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is a settable fixed value, 1920 by 1080 unless changed, where Unity
        /// reports the size of the actual window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class QualitySettings
    {
        private static int level = 3;

        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get; set; }

        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = Mathf.Clamp(index, 0, names.Length - 1) == index ? index : level;
    }

    public static class SystemInfo
    {
        public static bool supportsAsyncGPUReadback { get; set; } = true;
        public static string graphicsDeviceVersion => "Null";
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "None";
        public static bool supportsAudio => false;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    // Preferences persisted in a JSON file under Application.persistentDataPath.
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values =>
            values ??= File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static void SetString(string key, string value) => Values[key] = JsonSerializer.SerializeToElement(value);

        /// <summary>
        /// Only Save writes the file; Unity also writes preferences on its own when the application
        /// quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        // Host side: forget what is in memory; the next read loads the file again.
        public static void Reload() => values = null;
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        public TextAsset(byte[] bytes) { this.bytes = bytes; }
    }

    // Text assets are files under <dataPath>/Resources; art the project lacks is a blank placeholder.
    public static class Resources
    {
        public static Object Load(string path) => Load(path, null);

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (Host.TryGetResource(path, out var asset)) return asset;
            string dir = Path.GetDirectoryName(Path.Combine(Application.dataPath, "Resources", path));
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault()
                : null;
            if (file != null && (type == null || type == typeof(TextAsset) || type == typeof(Object)))
                return new TextAsset(File.ReadAllBytes(file));
            // Unity returns null for a path with no asset; here a missing prefab becomes an empty
            // object, registered so later loads of the path return that same object.
            if (type == typeof(GameObject))
            {
                var placeholder = new GameObject(Path.GetFileName(path));
                Host.SetResource(path, placeholder);
                return placeholder;
            }
            if (type == typeof(Texture2D)) return new Texture2D(1, 1) { name = path };
            if (type == typeof(Material)) return new Material { name = path };
            return null;
        }
    }

    // Reads and writes public fields by their exact names.
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Public properties are written and read too, and private fields marked SerializeField are
        /// not; Unity's JsonUtility handles serializable fields only, SerializeField private ones
        /// included.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName) => Host.LoadScene(sceneName);
    }
}
