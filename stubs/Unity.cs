// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement, UnityEngine.Events): not
// Unity and no renderer, a plain headless world with only the members that the scripts in src/ call,
// keeping Unity's behaviour where they depend on it. EngineLoop is the player loop that a host runs.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            lock (EngineLoop.Sync)
            {
                // Casting to GameObject throws for a Component original, where Unity clones that
                // component's GameObject and returns the copy of the component.
                GameObject source = (GameObject)(Object)original;
                var map = new Dictionary<Object, Object>();
                GameObject copy = source.Clone(map, null);
                copy.name = source.name + "(Clone)";
                // The rotation argument is ignored, unlike Unity, which applies it.
                copy.transform.position = position;
                // Fields that point inside the original point inside the clone.
                foreach (Component c in map.Values.OfType<Component>().ToList()) c.Remap(map);
                // Awake runs on every cloned component, inactive ones too; Unity calls it only on
                // active objects.
                foreach (Component c in map.Values.OfType<Component>().ToList()) EngineLoop.Call(c, "Awake");
                return (T)map[original];
            }
        }

        public static void Destroy(Object obj)
        {
            lock (EngineLoop.Sync) EngineLoop.doomed.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).kept = true;
        }

        public static T FindObjectOfType<T>() where T : Component
        {
            lock (EngineLoop.Sync)
                return EngineLoop.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool kept, inWorld;
        bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            inWorld = !Resources.building;
            if (inWorld) lock (EngineLoop.Sync) EngineLoop.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag: OnEnable and OnDisable aren't called as in Unity, and the object's
        /// coroutines keep running where Unity stops them.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            lock (EngineLoop.Sync) components.Add(c);
            if (inWorld) EngineLoop.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            if (!active) return default;
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            return found;
        }

        public static GameObject Find(string name)
        {
            // Matches the whole name only; Unity also accepts a path through the hierarchy with
            // '/'.
            lock (EngineLoop.Sync) return EngineLoop.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that isn't defined gives an empty array here, unlike Unity, which throws.
            lock (EngineLoop.Sync) return EngineLoop.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        internal GameObject Clone(Dictionary<Object, Object> map, Transform parent)
        {
            var copy = new GameObject(name) { tag = tag, active = active };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.position = transform.position;
            copy.transform.eulerAngles = transform.eulerAngles;
            copy.transform.SetParent(parent);
            foreach (Component c in components)
            {
                Component clone = c.Copy();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in transform) child.gameObject.Clone(map, copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// A shallow copy of every field, private ones too, so lists are shared with the original;
        /// Unity deep-copies serialized fields and resets the rest.
        /// </summary>
        internal virtual Component Copy() => (Component)MemberwiseClone();

        internal void Remap(Dictionary<Object, Object> map)
        {
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(this);
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(this, mapped);
                    else if (value is Object[] items)
                    {
                        var copy = (Object[])items.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy[i] != null && map.TryGetValue(copy[i], out Object item)) copy[i] = item;
                        f.SetValue(this, copy);
                    }
                }
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 position;
        public Vector3 eulerAngles;
        public Transform parent { get; private set; }
        readonly List<Transform> children = new List<Transform>();

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            lock (EngineLoop.Sync)
            {
                parent?.children.Remove(this);
                // worldPositionStays is ignored and position is kept as stored, so moving a parent
                // doesn't move its children, unlike Unity's world position.
                parent = newParent;
                newParent?.children.Add(this);
            }
        }

        /// <summary>
        /// Adds to the Euler angles without wrapping them into 0 to 360, where Unity rotates in
        /// local space and keeps eulerAngles in that range.
        /// </summary>
        public void Rotate(float x, float y, float z) => eulerAngles = new Vector3(eulerAngles.x + x, eulerAngles.y + y, eulerAngles.z + z);

        // A copy, so children may be destroyed while they are iterated.
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Light : Behaviour { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override Component Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.started = false;
            return copy;
        }

        // Runs the routine at once up to its first yield; safe from any thread.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts even on an inactive object, where Unity refuses with an error.
            lock (EngineLoop.Sync)
            {
                var c = new Coroutine { routine = routine, owner = this };
                c.Step();
                if (!c.done) EngineLoop.routines.Add(c);
                return c;
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            lock (EngineLoop.Sync)
                foreach (Coroutine c in EngineLoop.routines.Where(c => c.routine == routine)) c.done = true;
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        object wait;
        float resumeAt;
        int frame;

        /// <summary>
        /// A yielded IEnumerator only waits one frame, where Unity runs it as a nested coroutine.
        /// </summary>
        internal bool Ready => Time.frameCount > frame && (wait is Coroutine c ? c.done : Time.time >= resumeAt);

        internal void Step()
        {
            try
            {
                done = !routine.MoveNext();
                wait = done ? null : routine.Current;
                resumeAt = wait is WaitForSeconds w ? Time.time + w.seconds : 0;
                frame = Time.frameCount;
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogError(e);
            }
        }
    }

    // The player loop: Start, FixedUpdate and Update on active objects, posted work, coroutines, then
    // the deferred Destroys (with OnDestroy) and a pending scene load at the end of the frame.
    public static class EngineLoop
    {
        public static readonly object Sync = new object();
        // Unity's main-thread SynchronizationContext: current on the thread that runs the frames; what
        // is posted to it runs in the next frame.
        public static readonly SynchronizationContext Context = new FrameContext();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> methods = new ConcurrentDictionary<(Type, string), MethodInfo>();

        public static void Frame()
        {
            lock (Sync)
            {
                SynchronizationContext.SetSynchronizationContext(Context);
                Time.Tick();
                List<MonoBehaviour> live = Live();
                foreach (MonoBehaviour c in live.Where(c => !c.started))
                {
                    c.started = true;
                    Call(c, "Start");
                }
                // FixedUpdate runs once a frame, where Unity runs it zero or more times by the
                // fixed time step.
                foreach (MonoBehaviour c in Live()) Call(c, "FixedUpdate");
                foreach (MonoBehaviour c in Live()) Call(c, "Update");
                while (FrameContext.posted.TryDequeue(out Action posted)) posted();
                foreach (Coroutine c in routines.ToList())
                    if (!c.done && !c.owner.destroyed && c.Ready) c.Step();
                routines.RemoveAll(c => c.done || c.owner.destroyed);
                Flush();
                SceneManager.LoadPending();
            }
        }

        // Runs frames in real time, about 60 a second, until the condition holds or the time is up.
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end)
            {
                Frame();
                lock (Sync) if (condition()) return true;
                Thread.Sleep(16);
            }
            return false;
        }

        public static void Run(float seconds) => RunUntil(() => false, seconds);

        static List<MonoBehaviour> Live() =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                .Where(c => c.enabled && !c.destroyed).ToList();

        internal static void Flush()
        {
            // OnDestroy is called even for objects that were never active, unlike Unity.
            foreach (Object o in doomed.ToList())
            {
                if (o is GameObject g)
                {
                    g.transform.SetParent(null);
                    Doom(g);
                }
                else if (o is Component c)
                {
                    if (!c.destroyed) Call(c, "OnDestroy");
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
            }
            doomed.Clear();
        }

        static void Doom(GameObject g)
        {
            g.destroyed = true;
            objects.Remove(g);
            foreach (Component c in g.components)
            {
                if (!c.destroyed) Call(c, "OnDestroy");
                c.destroyed = true;
            }
            foreach (Transform child in g.transform) Doom(child.gameObject);
        }

        // Calls a message such as Start or Update; an exception is logged and the loop goes on.
        internal static void Call(Component c, string message)
        {
            MethodInfo m = methods.GetOrAdd((c.GetType(), message), key =>
            {
                for (Type t = key.Item1; t != null; t = t.BaseType)
                {
                    MethodInfo found = t.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (found != null) return found;
                }
                return null;
            });
            try
            {
                // A Start that returns IEnumerator is invoked but its routine never runs, where
                // Unity starts it as a coroutine.
                m?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    sealed class FrameContext : SynchronizationContext
    {
        internal static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(() => d(state));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// In memory only and lost when the process ends, where Unity saves the values on disk.
        /// </summary>
        static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();
        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key) => values.TryGetValue(key, out string value) ? value : "";
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.TryRemove(key, out _);
        public static void DeleteAll() => values.Clear();
    }

    public static class Application
    {
        public static string version = "7.4.0";
    }

    public static class Handheld
    {
        public static void Vibrate() => Debug.Log("Vibrate");
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float last;
        public static float time, deltaTime, timeScale = 1f;
        public static int frameCount;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Tick()
        {
            float now = realtimeSinceStartup;
            // As Unity's maximumDeltaTime, a stalled frame counts for a third of a second at most.
            deltaTime = Math.Min(now - last, 1f / 3) * timeScale;
            time += deltaTime;
            last = now;
            frameCount++;
        }
    }

    public static class Mathf
    {
        public static float Sin(float f) => (float)Math.Sin(f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public class Texture2D : Object
    {
        public readonly int width, height;
        readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// An out-of-range coordinate throws or lands in another row, where Unity clamps or repeats
        /// it by the wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = "Texture" };
    }

    // Prefabs are the ones a host registers; a Sprite is a blank placeholder named after its path,
    // since the art is missing.
    public static class Resources
    {
        public static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();
        internal static bool building;

        public static Object Load(string path)
        {
            lock (EngineLoop.Sync)
            {
                if (!built.ContainsKey(path) && prefabs.TryGetValue(path, out Func<GameObject> build))
                {
                    building = true;
                    try { built[path] = build(); }
                    finally { building = false; }
                }
                return built.GetValueOrDefault(path);
            }
        }

        // The scripts load only Sprites this way.
        public static T Load<T>(string path) where T : Object => (T)(Object)new Sprite { name = path };
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string active, pending;

        public static void LoadScene(string name) => pending = name;
        public static Scene GetActiveScene() => new Scene { name = active };

        // Destroys everything not kept and builds the named scene from its registered definition.
        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            // An unknown scene is reported only after the current scene is destroyed; Unity logs
            // the error and keeps the current scene.
            foreach (GameObject g in EngineLoop.objects.Where(g => g.transform.parent == null && !g.kept).ToList())
                Object.Destroy(g);
            EngineLoop.Flush();
            active = name;
            if (scenes.TryGetValue(name, out Action build)) build();
            else Debug.LogError("Scene '" + name + "' couldn't be loaded");
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() => calls.ToList().ForEach(call => call());
    }
}
