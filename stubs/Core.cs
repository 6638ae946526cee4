// Stand-in for the Unity engine core (UnityEngine): the object model, the Transform hierarchy, Unity's
// lifecycle messages, coroutines, prefabs, scenes, time, Application, Debug, the legacy Input and the
// attributes the game uses. One engine for each process, with static state; Engine is the stand-in's own
// entry point for start/ (it registers scenes and prefabs and runs the frame loop, see Device.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    // A component that the `screen` command lists.
    internal interface IScreenItem
    {
        string ScreenLine();
    }

    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name;

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static Object Instantiate(Object original) => Engine.Instantiate(original, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Instantiate(original, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original, null, null);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.root.gameObject.keepOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset, isPrefabInstance, keepOnLoad;
        internal string prefabPath;
        // The scene that built it, and its place in that build, by which Netcode's peers match their scene objects.
        internal string scene;
        internal int sceneOrder;
        private bool active = true;

        public int layer;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.Created(this);
            AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => t != typeof(RectTransform)))
                AddComponent(type);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            var before = Engine.ActiveStates(this);
            active = value;
            Engine.Refresh(before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null)
                    AddComponent(require.m_Type0);
            if (type == typeof(RectTransform) && components.Count > 0)
            {
                if (transform is RectTransform rect)
                    return rect;
                var old = transform;
                var replacement = new RectTransform();
                replacement.gameObject = this;
                replacement.CopyFrom(old);
                components[0] = replacement;
                return replacement;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Engine.Added(component);
            return component;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach (var child in t.children.ToArray())
                Collect(child, includeInactive, found);
        }

        /// <summary>
        /// Unlike Unity, whose GetComponentInParent skips inactive objects unless asked to include
        /// them, this walk returns components on inactive parents too; it skips only destroyed
        /// components.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal bool awoken, enableNotified, started;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (value && gameObject.activeInHierarchy && awoken && !enableNotified)
                {
                    enableNotified = true;
                    Engine.Send(this, "OnEnable");
                }
                else if (!value && enableNotified)
                {
                    enableNotified = false;
                    Engine.Send(this, "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            parentTransform = other.parentTransform;
            if (parentTransform != null)
                parentTransform.children[parentTransform.children.IndexOf(other)] = this;
            children.AddRange(other.children);
            foreach (var child in children)
                child.parentTransform = this;
        }

        public Transform parent => parentTransform;

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            var before = Engine.ActiveStates(gameObject);
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = space == null ? Vector3.one : space.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            Engine.Refresh(before);
        }

        // A Canvas stands for the screen whatever its parents are, so its pose is its own.
        private Transform space => parentTransform == null || gameObject.GetComponent<Canvas>() != null ? null : parentTransform;

        public Vector3 position
        {
            get => space == null ? localPosition : space.TransformPoint(localPosition);
            set => localPosition = space == null ? value : space.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => space == null ? localRotation : space.rotation * localRotation;
            set => localRotation = Quaternion.Normalize(space == null ? value : Quaternion.Inverse(space.rotation) * value);
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => space == null ? localScale : Vector3.Scale(space.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = Quaternion.Inverse(rotation) * (point - position);
            var scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction != Vector3.zero)
                rotation = Quaternion.LookRotation(direction, worldUp);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 anchoredPosition
        {
            // Anchors and pivot are ignored in this stub: the anchored position is just the local
            // position's x and y, whereas Unity measures it from the anchor reference point to the
            // pivot.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int stepFrame;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is a fixed step whatever the real frame took, unlike Unity, where deltaTime follows
        /// the measured frame time. fixedDeltaTime below equals it, where Unity defaults to 0.02 s,
        /// and Time.time advances by this step each frame.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        // The real time that the last frame took, measured in the frame loop; the other times keep the fixed step.
        public static float unscaledDeltaTime { get; internal set; } = deltaTime;
        public static float fixedDeltaTime => deltaTime;
        public static float time { get; internal set; }
    }

    public static class Application
    {
        public static bool isEditor => false;
        /// <summary>
        /// This is the program's base directory, not Unity's game data folder. isEditor is always
        /// false, and version and unityVersion are fixed strings rather than values from the build.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory;
        public static string version => "0.1";
        public static string unityVersion => "stand-in";
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => Engine.quitRequested = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 1920x1080, unlike Unity, which reports the real window or display
        /// size. Camera's projections and mouse positions are computed against these numbers.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        // DEVICE_ID stands for another device, for a second player on the same machine.
        public static string deviceUniqueIdentifier { get; } = Environment.GetEnvironmentVariable("DEVICE_ID") ?? Convert.ToHexString(
            SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    /// <summary>
    /// Only a subset of Unity's keys is listed, numbered from zero in this order. Their integer
    /// values therefore differ from Unity's, so casting a number to KeyCode gives a different key
    /// than in Unity.
    /// </summary>
    public enum KeyCode
    {
        None, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        LeftControl,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static Vector2 scrollDelta;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        internal static void Press(KeyCode key)
        {
            if (held.Add(key))
                down.Add(key);
        }

        internal static void Release(KeyCode key)
        {
            if (held.Remove(key))
                up.Add(key);
        }

        internal static void Clear()
        {
            down.Clear();
            up.Clear();
            scrollDelta = Vector2.zero;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Only paths registered with Engine.RegisterPrefab load, and each loads as a GameObject
        /// asset built once and then reused. An unregistered path gives null. Unity also loads any
        /// asset placed under a Resources folder.
        /// </summary>
        public static Object Load(string path) => Engine.LoadPrefab(path);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }

    /// <summary>
    /// The header text here and the range bounds below are dropped, whereas Unity's attributes keep
    /// them in public fields for the Inspector.
    /// </summary>
    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// This holds only one required type. Unity's RequireComponent also has m_Type1 and
        /// m_Type2, with constructors that take two or three types.
        /// </summary>
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName)
        {
            menuItem = itemName;
        }
    }

    // The stand-in's engine: the object registry, the lifecycle, coroutines, prefabs and scenes.
    // The frame loop and the typed commands are in Device.cs.
    public static partial class Engine
    {
        private sealed class Build
        {
            public bool asset;
            public string scene;
            public readonly List<GameObject> created = new List<GameObject>();
        }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly Stack<Build> builds = new Stack<Build>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();
        private static readonly List<Object> destroys = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static string sceneToLoad;
        internal static bool quitRequested;
        internal static int frame;
        private static readonly System.Diagnostics.Stopwatch frameClock = System.Diagnostics.Stopwatch.StartNew();

        internal static event Action beforeUpdate;

        // Clears every object, scene, prefab, coroutine and the time, for a fresh run in this process.
        public static void Reset()
        {
            foreach (var go in objects.Concat(assets.Values).ToList())
                MarkDestroyed(go);
            objects.Clear();
            builds.Clear();
            scenes.Clear();
            prefabs.Clear();
            assets.Clear();
            destroys.Clear();
            coroutines.Clear();
            sceneToLoad = null;
            quitRequested = false;
            frame = 0;
            Time.time = 0;
            Input.held.Clear();
            Input.Clear();
            Input.mousePosition = Vector3.zero;
            beforeUpdate = null;
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void RegisterPrefab(string path, Func<GameObject> build) => prefabs[path] = build;

        internal static IEnumerable<GameObject> Live() => objects.Where(g => !g.destroyed && !g.isAsset).ToList();

        internal static void Created(GameObject go)
        {
            if (builds.Count > 0)
            {
                builds.Peek().created.Add(go);
                go.isAsset = builds.Peek().asset;
                go.scene = builds.Peek().scene;
                go.sceneOrder = builds.Peek().created.Count;
            }
            if (!go.isAsset)
                objects.Add(go);
        }

        internal static void Added(Component component)
        {
            var go = component.gameObject;
            if (!go.isAsset && !builds.Any(b => b.created.Contains(go)) && go.activeInHierarchy)
                Wake(component);
        }

        private static GameObject Building(bool asset, Func<GameObject> build, string scene = null)
        {
            var context = new Build { asset = asset, scene = scene };
            builds.Push(context);
            GameObject root;
            try
            {
                root = build();
            }
            finally
            {
                builds.Pop();
            }
            if (!asset)
                WakeAll(context.created);
            return root;
        }

        internal static Object LoadPrefab(string path)
        {
            if (!assets.TryGetValue(path, out var asset))
            {
                if (!prefabs.TryGetValue(path, out var factory))
                    return null;
                asset = Building(true, factory);
                asset.prefabPath = path;
                assets[path] = asset;
            }
            return asset;
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            // Unity can clone any object, but this stub throws for anything that is not a
            // registered prefab or a clone of one. A clone is rebuilt by running the prefab's
            // factory again, so changes made to the source object after it was built do not carry
            // over to the copy.
            if (source?.prefabPath == null)
                throw new ArgumentException("The stand-in instantiates registered prefabs only: " + original?.name);
            var copy = Building(false, () =>
            {
                var root = prefabs[source.prefabPath]();
                root.name = source.name + "(Clone)";
                root.prefabPath = source.prefabPath;
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                    t.gameObject.isPrefabInstance = true;
                if (position.HasValue)
                    root.transform.position = position.Value;
                if (rotation.HasValue)
                    root.transform.rotation = rotation.Value;
                return root;
            });
            return original is Component ? copy.GetComponent(original.GetType()) : copy;
        }

        // The active state of each object under root, before a change that may alter it.
        internal static List<(GameObject go, bool wasActive)> ActiveStates(GameObject root) =>
            root.GetComponentsInChildren<Transform>(true).Select(t => (t.gameObject, t.gameObject.activeInHierarchy)).ToList();

        internal static void Refresh(List<(GameObject go, bool wasActive)> before)
        {
            var waking = new List<GameObject>();
            foreach (var (go, wasActive) in before)
            {
                if (go.isAsset || builds.Any(b => b.created.Contains(go)))
                    continue;
                if (!wasActive && go.activeInHierarchy)
                    waking.Add(go);
                else if (wasActive && !go.activeInHierarchy)
                    foreach (var c in go.components.ToList())
                        Disable(c);
            }
            WakeAll(waking);
        }

        private static void WakeAll(IEnumerable<GameObject> created)
        {
            foreach (var go in created.ToList())
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToList())
                        Wake(c);
        }

        private static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy)
                return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (!c.enableNotified && !(c is Behaviour b && !b.enabled) && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                c.enableNotified = true;
                Send(c, "OnEnable");
            }
        }

        private static void Disable(Component c)
        {
            if (c.enableNotified)
            {
                c.enableNotified = false;
                Send(c, "OnDisable");
            }
        }

        internal static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue((type, name), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, name)] = method;
            }
            return method;
        }

        internal static object Send(Component c, string name)
        {
            var method = Message(c.GetType(), name);
            if (method == null)
                return null;
            try
            {
                return method.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException, $"{c.GetType().Name}.{name} on {c.name}");
                return null;
            }
        }

        // An exception in the game's code is logged, and the frame goes on, as in Unity.
        internal static void Report(Exception e, string where) => Console.WriteLine($"{e.GetType().Name}: {e.Message} ({where})\n{e.StackTrace}");

        internal static void Destroy(Object target)
        {
            if (target != null)
                destroys.Add(target);
        }

        private static void DestroyNow(Object target)
        {
            if (target == null)
                return;
            if (target is GameObject go)
            {
                foreach (var t in go.GetComponentsInChildren<Transform>(true))
                    foreach (var c in t.gameObject.components.ToList())
                        Disable(c);
                foreach (var t in go.GetComponentsInChildren<Transform>(true).Reverse())
                    foreach (var c in t.gameObject.components.ToList())
                        if (c.awoken)
                            Send(c, "OnDestroy");
                go.transform.parent?.children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (target is Component c)
            {
                Disable(c);
                if (c.awoken)
                    Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
                target.destroyed = true;
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.destroyed = true;
                foreach (var c in t.gameObject.components)
                    c.destroyed = true;
            }
        }

        internal static void LoadScene(string name) => sceneToLoad = name;

        private static void LoadSceneNow(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.Log($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var go in Live().Where(g => g.transform.parent == null && !g.keepOnLoad))
                DestroyNow(go);
            objects.RemoveAll(g => g.destroyed);
            Building(false, () =>
            {
                build();
                return null;
            }, name);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        // Runs a coroutine until its next yield, and notes what it waits for.
        private static void Step(Coroutine c)
        {
            c.stepFrame = frame;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e, $"coroutine on {c.owner.name}");
                more = false;
            }
            if (!more)
                c.done = true;
            else if (c.routine.Current is WaitForSeconds wait)
                c.resumeAt = Time.time + wait.seconds;
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.routine.Current)
            {
                case WaitForSeconds _:
                    return Time.time >= c.resumeAt - 0.0001f;
                case WaitUntil until:
                    return until.predicate();
                default:
                    return true;
            }
        }

        private static void RunCoroutines()
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || c.stepFrame == frame)
                    continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
                    c.done = true;
                else if (Ready(c))
                    Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void Broadcast(string name)
        {
            foreach (var go in Live())
                foreach (var c in go.components.ToList())
                    if (c.started && c.enableNotified && !c.destroyed && go.activeInHierarchy)
                        Send(c, name);
        }

        private static void StartPending()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var go in Live())
                    foreach (var c in go.components.ToList())
                        if (!c.started && c.enableNotified && !c.destroyed)
                        {
                            c.started = any = true;
                            if (Send(c, "Start") is IEnumerator routine && c is MonoBehaviour mono)
                                StartCoroutine(mono, routine);
                        }
            }
        }

        // One frame: input, FixedUpdate, Update, coroutines, LateUpdate, then destroys and scene loads.
        internal static void Frame()
        {
            frame++;
            Time.time += Time.deltaTime;
            Time.unscaledDeltaTime = (float)frameClock.Elapsed.TotalSeconds;
            frameClock.Restart();
            beforeUpdate?.Invoke();
            StartPending();
            // FixedUpdate runs exactly once per frame here, just before Update. Unity instead runs
            // it zero or more times per frame to keep pace with its fixed timestep.
            Broadcast("FixedUpdate");
            Broadcast("Update");
            RunCoroutines();
            Broadcast("LateUpdate");
            foreach (var target in destroys.ToList())
            {
                destroys.Remove(target);
                DestroyNow(target);
            }
            objects.RemoveAll(g => g.destroyed);
            if (sceneToLoad != null)
            {
                var name = sceneToLoad;
                sceneToLoad = null;
                LoadSceneNow(name);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
