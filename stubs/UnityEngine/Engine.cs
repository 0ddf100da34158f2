// Stand-in for the engine (UnityEngine), a host these machines lack: the frame loop, assets,
// scenes, physics, input, time and logging, with only the members that the project's scripts call,
// plus the host's side (Engine) that the example and the tests drive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host: holds the live scene, runs frames, and takes the device's input.
    /// </summary>
    public static class Engine
    {
        private static readonly object _lock = new object();
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, DateTime>> _destroys = new List<KeyValuePair<Object, DateTime>>();
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        private static string _pendingLevel;
        private static DateTime _lastFrame = DateTime.UtcNow;
        private static KeyCode _pendingKey = KeyCode.None;
        private static Rect? _typedRect;
        private static string _typedText;

        public static readonly List<string> Log = new List<string>();
        public static List<GuiControl> Controls = new List<GuiControl>();
        internal static List<GuiControl> FrameControls = new List<GuiControl>();

        public static IEnumerable<GameObject> LiveObjects
        {
            get
            {
                lock (_lock)
                    return _objects.Where(o => !o.IsDestroyed).ToList();
            }
        }

        public static void RegisterScene(string name, Action build)
        {
            _scenes[name] = build;
        }

        /// <summary>
        /// An object registered as an asset leaves the live scene; Resources.Load returns it.
        /// </summary>
        public static void RegisterAsset(string path, Object asset)
        {
            _assets[path] = asset;
            var prefab = asset as GameObject;
            if (prefab != null)
            {
                lock (_lock)
                {
                    foreach (Transform transform in prefab.GetComponentsInChildren<Transform>())
                    {
                        _objects.Remove(transform.gameObject);
                        _behaviours.RemoveAll(b => b.gameObject == transform.gameObject);
                    }
                }
            }
        }

        internal static Object LoadAsset(string path)
        {
            Object asset;
            return _assets.TryGetValue(path, out asset) ? asset : null;
        }

        public static void LoadScene(string name)
        {
            DestroyAll();
            _scenes[name]();
        }

        internal static void RequestLevel(string name)
        {
            _pendingLevel = name;
        }

        /// <summary>
        /// Every live object is destroyed and its OnDestroy runs.
        /// </summary>
        public static void DestroyAll()
        {
            foreach (GameObject gameObject in LiveObjects)
                DestroyNow(gameObject);
            lock (_lock)
            {
                _objects.Clear();
                _behaviours.Clear();
                _destroys.Clear();
            }
        }

        /// <summary>
        /// Forgets scenes, assets and the device's state, for a fresh start.
        /// </summary>
        public static void Reset()
        {
            DestroyAll();
            _assets.Clear();
            _scenes.Clear();
            Input.Clear();
            Screen.showCursor = true;
            _pendingLevel = null;
            _pendingKey = KeyCode.None;
            _typedRect = null;
            Controls = new List<GuiControl>();
            lock (Log)
                Log.Clear();
        }

        public static void KeyDown(KeyCode key)
        {
            _pendingKey = key;
        }

        /// <summary>
        /// The text field drawn at this screen rectangle in the next frame holds the text.
        /// </summary>
        public static void Type(Rect rect, string text)
        {
            _typedRect = rect;
            _typedText = text;
        }

        internal static bool TakeTyped(Rect rect, out string text)
        {
            text = _typedText;
            if (_typedRect.HasValue && _typedRect.Value.Equals(rect))
            {
                _typedRect = null;
                return true;
            }
            return false;
        }

        public static void Step()
        {
            DateTime now = DateTime.UtcNow;
            // deltaTime here is the raw wall-clock gap since the previous Step, or since the class
            // loaded for the first Step; Unity scales it by Time.timeScale and caps it at
            // Time.maximumDeltaTime.
            Time.deltaTime = (float)(now - _lastFrame).TotalSeconds;
            _lastFrame = now;
            Input.NextFrame();
            Event.current = Input.FrameEvent(_pendingKey);
            _pendingKey = KeyCode.None;

            foreach (MonoBehaviour behaviour in Runnable(false))
            {
                behaviour.Started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Runnable(true))
                Call(behaviour, "Update");

            FrameControls = new List<GuiControl>();
            // Each behaviour's OnGUI runs once per Step in this stub, unlike Unity, which calls
            // OnGUI at least twice a frame, once for each event such as layout and repaint.
            foreach (MonoBehaviour behaviour in Runnable(true))
            {
                GUI.BeginFrame();
                Call(behaviour, "OnGUI");
            }
            Controls = FrameControls;
            _typedRect = null;

            List<Object> due;
            now = DateTime.UtcNow;
            lock (_lock)
            {
                due = _destroys.Where(d => d.Value <= now).Select(d => d.Key).ToList();
                _destroys.RemoveAll(d => d.Value <= now);
            }
            foreach (Object obj in due)
                DestroyNow(obj);

            if (_pendingLevel != null)
            {
                string level = _pendingLevel;
                _pendingLevel = null;
                LoadScene(level);
            }
        }

        private static List<MonoBehaviour> Runnable(bool started)
        {
            lock (_lock)
                return _behaviours.Where(b => b.Started == started && b.enabled && !b.IsDestroyed && b.gameObject.activeInHierarchy).ToList();
        }

        internal static void AddObject(GameObject gameObject)
        {
            lock (_lock)
                _objects.Add(gameObject);
        }

        internal static void AddComponent(Component component)
        {
            var behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                lock (_lock)
                    _behaviours.Add(behaviour);
            }
        }

        internal static void DestroyLater(Object obj, float seconds)
        {
            lock (_lock)
                _destroys.Add(new KeyValuePair<Object, DateTime>(obj, DateTime.UtcNow.AddSeconds(seconds)));
        }

        private static void DestroyNow(Object obj)
        {
            var gameObject = obj as GameObject ?? (obj is Transform ? ((Transform)obj).gameObject : null);
            if (gameObject == null)
            {
                obj.IsDestroyed = true;
                return;
            }
            if (gameObject.IsDestroyed)
                return;
            foreach (Transform transform in gameObject.transform.Children.ToList())
                DestroyNow(transform.gameObject);
            foreach (MonoBehaviour behaviour in gameObject.Components.OfType<MonoBehaviour>())
                Call(behaviour, "OnDestroy");
            foreach (Component component in gameObject.Components)
                component.IsDestroyed = true;
            gameObject.IsDestroyed = true;
            if (gameObject.transform.parent != null)
                gameObject.transform.parent.Children.Remove(gameObject.transform);
            lock (_lock)
            {
                _objects.Remove(gameObject);
                _behaviours.RemoveAll(b => b.gameObject == gameObject);
            }
        }

        /// <summary>
        /// Clones the object and its children; a field that pointed inside the original tree
        /// points at the clone's counterpart.
        /// </summary>
        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = CloneObject(source, null, map);
            foreach (Object copy in map.Values)
            {
                if (copy is Component && !(copy is Transform))
                {
                    for (Type type = copy.GetType(); type != typeof(Component); type = type.BaseType)
                    {
                        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            var value = field.GetValue(copy) as Object;
                            Object counterpart;
                            if (!ReferenceEquals(value, null) && map.TryGetValue(value, out counterpart))
                                field.SetValue(copy, counterpart);
                        }
                    }
                }
            }
            return clone;
        }

        private static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, false) { tag = source.tag, layer = source.layer };
            clone.SetActive(source.activeSelf);
            map[source] = clone;
            foreach (Component component in source.Components)
            {
                Component copy;
                if (component is Transform)
                {
                    var transform = (Transform)component;
                    copy = new Transform { localPosition = transform.localPosition, localRotation = transform.localRotation, localScale = transform.localScale };
                }
                else
                {
                    copy = (Component)component.CloneObject();
                    copy.OnCloned();
                    var behaviour = copy as MonoBehaviour;
                    if (behaviour != null)
                        behaviour.Started = false;
                }
                clone.Attach(copy);
                map[component] = copy;
            }
            if (parent != null)
                clone.transform.SetParentLocal(parent);
            foreach (Transform child in source.transform.Children)
                CloneObject(child.gameObject, clone.transform, map);
            return clone;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            lock (_methods)
            {
                MethodInfo method;
                if (_methods.TryGetValue(key, out method))
                    return method;
                for (Type current = type; method == null && current != null && current != typeof(MonoBehaviour); current = current.BaseType)
                {
                    method = current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                }
                _methods[key] = method;
                return method;
            }
        }

        private static void Call(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), name);
            if (method != null)
                Invoke(behaviour, method, new object[0]);
        }

        /// <summary>
        /// An exception from a script is printed and the frame goes on.
        /// </summary>
        internal static void Invoke(MonoBehaviour behaviour, MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogError(behaviour.GetType().Name + "." + method.Name + ": " + exception.InnerException);
            }
            catch (Exception exception)
            {
                Debug.LogError(behaviour.GetType().Name + "." + method.Name + ": " + exception);
            }
        }
    }

    public static class Application
    {
        public static void LoadLevel(string name)
        {
            Engine.RequestLevel(name);
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return Engine.LoadAsset(path);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Screen
    {
        public static bool showCursor = true;

        public static int width
        {
            // Width and height are fixed at 1024 by 768 in this stub, unlike Unity, which reports
            // the actual screen or window size.
            get { return 1024; }
        }

        public static int height
        {
            get { return 768; }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(Convert.ToString(message));
        }

        public static void LogError(object message)
        {
            // LogError writes the same plain line as Log in this stub, with none of the error
            // marking that Unity gives it.
            Write(Convert.ToString(message));
        }

        /// <summary>
        /// Both DrawLine overloads do nothing in this stub, unlike Unity, which draws the line in
        /// the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private static void Write(string line)
        {
            lock (Engine.Log)
            {
                Engine.Log.Add(line);
                Console.WriteLine(line);
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Transform transform;
    }

    public static class Physics
    {
        /// <summary>
        /// Each enabled Collider of a live, active object off layer 2 is a box at its transform's
        /// world position, sized by its world scale; a box that holds the origin is not hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (GameObject gameObject in Engine.LiveObjects)
            {
                if (gameObject.layer == 2 || !gameObject.activeInHierarchy)
                    continue;
                foreach (Collider collider in gameObject.Components.OfType<Collider>())
                {
                    if (!collider.enabled)
                        continue;
                    // The box comes only from the transform's world position and world scale,
                    // unlike Unity, which tests the collider's own shape, size and center.
                    Vector3 min = collider.transform.position - Abs(collider.transform.lossyScale) / 2;
                    Vector3 max = collider.transform.position + Abs(collider.transform.lossyScale) / 2;
                    float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                    Vector3 normal = Vector3.zero;
                    bool miss = false;
                    for (int axis = 0; axis < 3 && !miss; axis++)
                    {
                        float o = Get(origin, axis), d = Get(dir, axis), lo = Get(min, axis), hi = Get(max, axis);
                        if (Math.Abs(d) < 1e-8f)
                        {
                            miss = o < lo || o > hi;
                            continue;
                        }
                        float t1 = (lo - o) / d, t2 = (hi - o) / d;
                        if (Math.Min(t1, t2) > enter)
                        {
                            enter = Math.Min(t1, t2);
                            normal = Vector3.zero;
                            Set(ref normal, axis, d > 0 ? -1 : 1);
                        }
                        exit = Math.Min(exit, Math.Max(t1, t2));
                    }
                    if (miss || enter > exit || enter < 0 || enter > distance || (found && enter >= hitInfo.distance))
                        continue;
                    found = true;
                    hitInfo = new RaycastHit { point = origin + dir * enter, normal = normal, distance = enter, transform = collider.transform };
                }
            }
            return found;
        }

        /// <summary>
        /// IgnoreCollision does nothing in this stub, unlike Unity, which stops the two colliders
        /// from colliding with each other.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
        }

        private static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        }

        private static float Get(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }

        private static void Set(ref Vector3 v, int axis, float value)
        {
            if (axis == 0) v.x = value;
            else if (axis == 1) v.y = value;
            else v.z = value;
        }
    }
}
