// Stand-in for the engine (UnityEngine), a host these machines lack: the object model, with only
// the members that the project's scripts and the example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public class Object
    {
        private string _name = string.Empty;
        internal bool IsDestroyed;

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.IsDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Compares references only, so a destroyed object never equals null here, while Unity's
        /// Equals treats a destroyed object as equal to null.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return _name + " (" + GetType().Name + ")";
        }

        internal Object CloneObject()
        {
            return (Object)MemberwiseClone();
        }

        public static Object Instantiate(Object original)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");

            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject clone = Engine.CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            return map[original];
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object clone = Instantiate(original);
            Transform transform = clone is GameObject ? ((GameObject)clone).transform : ((Component)clone).transform;
            transform.position = position;
            transform.rotation = rotation;
            return clone;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
                Engine.DestroyLater(obj, t);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;
        private Transform _transform;

        /// <summary>
        /// A plain field takes any tag and any layer. Unity throws on a tag that is not defined and
        /// rejects a layer outside 0 to 31.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
            : this(name, true)
        {
        }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            Engine.AddObject(this);
            if (withTransform)
                AddComponent<Transform>();
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes in this stub, while Unity also calls OnEnable or OnDisable on the
        /// object's behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            _activeSelf = value;
        }

        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            if (component is Transform)
                _transform = (Transform)component;
            Engine.AddComponent(component);
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in Components)
            {
                if (component is T && !component.IsDestroyed)
                    return component as T;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            var found = new List<T>();
            CollectInChildren(this, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject gameObject, List<T> found) where T : class
        {
            if (!gameObject.activeInHierarchy)
                return;
            found.AddRange(gameObject.Components.OfType<T>());
            foreach (Transform child in gameObject.transform.Children)
                CollectInChildren(child.gameObject, found);
        }

        /// <summary>
        /// Only exact names match here, while Unity reads a name containing '/' as a path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.LiveObjects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Send(new[] { this }, methodName, null, false, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Send(new[] { this }, methodName, value, true, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            Send(GetComponentsInChildren<Transform>().Select(t => t.gameObject), methodName, null, false, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Send(GetComponentsInChildren<Transform>().Select(t => t.gameObject), methodName, parameter, true, options);
        }

        private static void Send(IEnumerable<GameObject> targets, string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject target in targets.ToList())
            {
                foreach (MonoBehaviour behaviour in target.Components.OfType<MonoBehaviour>().ToList())
                {
                    MethodInfo method = Engine.FindMethod(behaviour.GetType(), methodName);
                    if (method == null)
                        continue;
                    received = true;
                    object[] args = method.GetParameters().Length == 1 ? new[] { hasValue ? value : null } : new object[0];
                    Engine.Invoke(behaviour, method, args);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
            internal set { _gameObject = value; }
        }

        public Transform transform
        {
            get { return _gameObject.transform; }
        }

        public new string name
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public Camera camera { get { return GetComponent<Camera>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        public T GetComponent<T>() where T : class
        {
            return _gameObject.GetComponent<T>();
        }

        internal virtual void OnCloned()
        {
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            return _gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
            // Keeps world position and rotation but leaves localScale as it is, so world scale can
            // change. Unity's parent setter also keeps world scale.
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                if (_parent != null)
                    _parent.Children.Remove(this);
                _parent = value;
                if (_parent != null)
                    _parent.Children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        internal void SetParentLocal(Transform newParent)
        {
            _parent = newParent;
            newParent.Children.Add(this);
        }

        public int childCount
        {
            get { return Children.Count; }
        }

        public Transform GetChild(int index)
        {
            return Children[index];
        }

        public Vector3 lossyScale
        {
            get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition); }
            set
            {
                if (_parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                Vector3 scale = _parent.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Texture mainTexture;

        public Color GetColor(string propertyName)
        {
            Color color;
            return _colors.TryGetValue(propertyName, out color) ? color : Color.white;
        }

        public void SetColor(string propertyName, Color color)
        {
            _colors[propertyName] = color;
        }

        internal Material Copy()
        {
            var copy = new Material { mainTexture = mainTexture };
            foreach (var pair in _colors)
                copy._colors[pair.Key] = pair.Value;
            return copy;
        }
    }

    public class Renderer : Component
    {
        public Material material = new Material();

        internal override void OnCloned()
        {
            material = material.Copy();
        }

        /// <summary>
        /// A box at the transform's position sized by its lossy scale, where Unity's bounds enclose
        /// the rendered mesh.
        /// </summary>
        public Bounds bounds
        {
            get { return new Bounds(transform.position, transform.lossyScale); }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Empty here, while Unity applies the force in its physics step.
        /// </summary>
        public void AddForce(Vector3 force)
        {
        }
    }

    public class Animation : Behaviour
    {
        public List<string> Played = new List<string>();

        internal override void OnCloned()
        {
            Played = new List<string>();
        }

        /// <summary>
        /// Only records the clip name; Unity blends to the animation over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength)
        {
            Played.Add(animation);
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Plays nothing in this stub, unlike Unity.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = Screen.height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float depth = Math.Abs(local.z) < 1e-5f ? 1e-5f : local.z;
            return new Vector3(Screen.width / 2f + focal * local.x / depth, Screen.height / 2f + focal * local.y / depth, local.z);
        }
    }
}
