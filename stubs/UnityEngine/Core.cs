// Stand-in of the engine API: objects, the object tree, components and their lifecycle calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as the engine's objects do.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj, float t = 0f) => PlayerLoop.DestroyLater(obj, t);
        /// <summary>
        /// Does nothing in this stub; Unity marks the object so that it survives the loading of a
        /// new scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        public static T FindObjectOfType<T>() where T : Object =>
            PlayerLoop.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        public static Object Instantiate(Object original) => Instantiate(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) =>
            PlayerLoop.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        /// <summary>
        /// The rotation argument is ignored here, unlike Unity, which applies it to the copy; the
        /// position is set as a world position, as in Unity.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)PlayerLoop.Clone(original, parent, true, position);
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        internal bool m_active = true;

        public GameObject(string name) : this(name, false) { transform.Link(null); }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            // Every object gets a RectTransform in this stub, unlike Unity, where a new GameObject
            // gets a plain Transform.
            Add(new RectTransform());
        }
        internal T Add<T>(T c) where T : Component { c.gameObject = this; components.Add(c); return c; }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => !destroyed && m_active && (transform.parent == null ? !isAsset : transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == m_active) return;
            bool was = activeInHierarchy;
            m_active = value;
            PlayerLoop.ActiveChanged(this, was);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.Tree().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components).OfType<T>().ToArray();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = Add((Component)Activator.CreateInstance(type, true));
            PlayerLoop.Serialized(c);
            if (activeInHierarchy) PlayerLoop.Awaken(c);
            return c;
        }

        /// <summary>An active object by name, or by path from a root when the name has a '/'.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var g = PlayerLoop.FindPath(name.TrimStart('/'));
                return g != null && g.activeInHierarchy ? g : null;
            }
            return PlayerLoop.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        [NonSerialized] GameObject m_go;
        public GameObject gameObject { get => m_go; internal set => m_go = value; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// Searches inactive parents too in this stub; in Unity this overload only finds components
        /// on active objects.
        /// </summary>
        public T GetComponentInParent<T>() => PlayerLoop.Chain(gameObject).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool awoken, started;
        bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (value == m_enabled) return;
                m_enabled = value;
                if (awoken && gameObject.activeInHierarchy) PlayerLoop.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => m_enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] Transform m_parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value); }
        public Vector3 position
        {
            // The world position is the sum of the local positions up the parent chain, so
            // parents' rotation and scale are ignored, unlike Unity, which applies both.
            get => m_parent == null ? localPosition : m_parent.position + localPosition;
            set => localPosition = m_parent == null ? value : value - m_parent.position;
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            bool was = gameObject.activeInHierarchy;
            Unlink();
            Link(p);
            if (worldPositionStays) position = world;
            PlayerLoop.ActiveChanged(gameObject, was);
        }
        internal void Link(Transform p)
        {
            m_parent = p;
            if (p != null) p.children.Add(this); else if (!gameObject.isAsset) PlayerLoop.AddRoot(gameObject);
        }
        internal void Unlink()
        {
            if (m_parent != null) m_parent.children.Remove(this); else PlayerLoop.RemoveRoot(gameObject);
            m_parent = null;
        }

        /// <summary>A child by relative path ("a/b"), inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Tree()));
        internal string Path => m_parent == null ? name : m_parent.Path + "/" + name;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal bool done;
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}
