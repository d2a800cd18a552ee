// Stand-in of the engine API: the frame loop that drives the lifecycle calls and coroutines, and the
// host's small API that the player and the tests use (run frames, feed input, click, print).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        /// <summary>Seconds of game time per frame (Time.deltaTime).</summary>
        public static float FrameTime = 1f / 30f;
        /// <summary>Exceptions thrown by scripts; the loop logs them and goes on, as the engine does.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> live = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        static readonly HashSet<int> pendingButtons = new HashSet<int>();
        internal static readonly HashSet<int> buttonsDown = new HashSet<int>();
        internal static readonly List<string> guiLabels = new List<string>();
        static GameObject hovered;

        internal static void AddRoot(GameObject g) => roots.Add(g);
        internal static void RemoveRoot(GameObject g) => roots.Remove(g);
        internal static IEnumerable<GameObject> SceneObjects() => roots.ToList().SelectMany(r => r.transform.Tree()).Select(t => t.gameObject);

        /// <summary>The scene object at "Root/Child/..." (inactive ones too), or null.</summary>
        public static GameObject FindPath(string path)
        {
            var parts = path.Split('/', 2);
            var root = roots.FirstOrDefault(g => g.name == parts[0]);
            return root is null || parts.Length == 1 ? root : root.transform.Find(parts[1])?.gameObject;
        }

        #region lifecycle
        internal static void Call(Behaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return;
            try
            {
                if (m.Invoke(b, null) is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        /// <summary>Logs a script exception and goes on, as the engine does.</summary>
        public static void Report(Exception e)
        {
            lock (Exceptions) Exceptions.Add(e);
            Debug.LogError("Exception: " + e);
        }

        internal static void Awaken(Component c)
        {
            if (c is not Behaviour b || b.awoken) return;
            b.awoken = true;
            live.Add(b);
            Call(b, "Awake");
            if (b.isActiveAndEnabled) Call(b, "OnEnable");
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (was != g.activeInHierarchy) Walk(g, !was);
        }

        static void Walk(GameObject g, bool on)
        {
            if (!g.activeSelf) return;
            foreach (var b in g.components.OfType<Behaviour>().ToList())
            {
                if (on && !g.activeInHierarchy) return;
                if (on && !b.awoken) Awaken(b);
                else if (b.awoken && b.enabled) Call(b, on ? "OnEnable" : "OnDisable");
            }
            if (!on) coroutines.RemoveAll(c => ReferenceEquals(c.owner.gameObject, g) && (c.done = true));
            foreach (var t in g.transform.children.ToList()) Walk(t.gameObject, on);
        }

        /// <summary>Public and [Serializable] fields get the engine's defaults: "", empty arrays and lists, new events.</summary>
        internal static void Serialized(object o)
        {
            // Only public fields get defaults here; Unity also serializes non-public fields marked
            // with SerializeField.
            foreach (var f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (Unserialized(f) || f.GetValue(o) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (!t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && (IsList(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t) || IsOwnSerializable(t)))
                    f.SetValue(o, Activator.CreateInstance(t, true));
            }
        }
        static bool Unserialized(FieldInfo f) => f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false);
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsOwnSerializable(Type t) => t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(src, map);
            foreach (var kv in map.ToList())
                if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
            copy.name = src.name + "(Clone)";
            copy.transform.Link(parent);
            if (position != null) copy.transform.position = position.Value;
            else if (worldPositionStays) copy.transform.position = src.transform.position;
            if (copy.activeInHierarchy) Walk(copy, true);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, false) { m_active = src.activeSelf };
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (var c in src.components.Skip(1))
            {
                map[c] = g.Add((Component)Activator.CreateInstance(c.GetType(), true));
                Serialized(map[c]);
            }
            foreach (var ch in src.transform.children)
                CopyTree(ch.gameObject, map).transform.Link(g.transform);
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            // Copies every field that is neither read-only nor NonSerialized, private ones
            // included; Unity's Instantiate copies only serialized fields and leaves other private
            // fields at their defaults.
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!Unserialized(f) && CopyValue(f.GetValue(src), map, out var v)) f.SetValue(dst, v);
        }

        /// <summary>The copy of a serialized value; references into the copied tree point to the copies.</summary>
        static bool CopyValue(object v, Dictionary<Object, Object> map, out object r)
        {
            r = v;
            switch (v)
            {
                case null: return false;
                case Object o: r = map.TryGetValue(o, out var m) ? m : o; return true;
                case string: return true;
                case ValueType: return true;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, out var e) ? e : null, i);
                    r = na;
                    return true;
                case IList l when IsList(v.GetType()):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(CopyValue(x, map, out var e2) ? e2 : null);
                    r = nl;
                    return true;
            }
            // UnityEvent fields are not copied, so the clone keeps the empty event that Serialized
            // gave it; Unity copies an event's persistent listeners to the clone.
            if (v is Events.UnityEventBase || !IsOwnSerializable(v.GetType())) return false;
            r = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, r, map);
            return true;
        }

        internal static void DestroyLater(Object o, float t)
        {
            if (!(o is null)) doomed.Add((o, Time.time + t));
        }

        /// <summary>Destroys at once: OnDisable, then OnDestroy on every behaviour that was awoken.</summary>
        public static void DestroyNow(Object o)
        {
            // A Transform passed here is ignored without any message; Unity refuses to destroy a
            // Transform and logs an error.
            if (o is null || o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) Walk(g, false);
                foreach (var t in g.transform.Tree().ToList())
                {
                    foreach (var c in Enumerable.Reverse(t.gameObject.components.ToList())) Kill(c);
                    t.gameObject.destroyed = true;
                }
                g.transform.Unlink();
            }
            else if (o is Component c && !(o is Transform))
            {
                if (c is Behaviour b && b.awoken && b.enabled && c.gameObject.activeInHierarchy) Call(b, "OnDisable");
                Kill(c);
                c.gameObject.components.Remove(c);
            }
            else if (!(o is Transform)) o.destroyed = true;
        }

        static void Kill(Component c)
        {
            coroutines.RemoveAll(r => ReferenceEquals(r.owner, c) && (r.done = true));
            if (c is Behaviour b && b.awoken) Call(b, "OnDestroy");
            c.destroyed = true;
        }

        /// <summary>Destroys the whole scene, last root first (the player's quit).</summary>
        public static void DestroyScene()
        {
            foreach (var r in Enumerable.Reverse(roots.ToList())) DestroyNow(r);
            live.Clear();
            doomed.Clear();
        }
        #endregion

        #region coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Report(ex); break; }
                if (!more) { c.stack.Pop(); continue; }
                if (e.Current is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = e.Current;
                c.frame = Time.frameCount;
                return;
            }
            c.done = true;
        }

        static void Tick(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || (c.wait is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && c.frame >= Time.frameCount)) continue;
                if (c.wait is Coroutine other && !other.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }
        #endregion

        #region frames
        /// <summary>Start on every behaviour that is enabled and has not started yet.</summary>
        public static void StartPending()
        {
            foreach (var b in live.ToList())
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Call(b, "Start");
                }
        }

        /// <summary>One frame: Start, Update, coroutines, OnGUI, end-of-frame coroutines, due destroys.</summary>
        public static void RunFrame()
        {
            // Only Start, Update and OnGUI are called; FixedUpdate and LateUpdate never run in
            // this stub, and OnGUI runs once per frame, whereas Unity calls it once for each GUI
            // event.
            Time.frameCount++;
            // Game time advances by the fixed FrameTime on every frame, not by the real time that
            // has passed as in Unity.
            Time.time += FrameTime;
            Time.deltaTime = FrameTime;
            keysDown.Clear();
            buttonsDown.Clear();
            lock (pendingKeys)
            {
                keysDown.UnionWith(pendingKeys);
                pendingKeys.Clear();
                buttonsDown.UnionWith(pendingButtons);
                pendingButtons.Clear();
            }
            StartPending();
            foreach (var b in live.ToList())
                if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            Tick(false);
            guiLabels.Clear();
            foreach (var b in live.ToList())
                if (b.started && b.isActiveAndEnabled) Call(b, "OnGUI");
            Tick(true);
            var due = doomed.Where(d => d.at <= Time.time).ToList();
            doomed.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
            live.RemoveAll(b => b.destroyed);
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }
        #endregion

        #region input
        /// <summary>The key counts as pressed down during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            lock (pendingKeys) pendingKeys.Add(key);
        }

        /// <summary>Holds the key (down during the next frame, held until released) or releases it.</summary>
        public static void HoldKey(KeyCode key, bool hold)
        {
            if (!hold) keysHeld.Remove(key);
            else if (keysHeld.Add(key)) PressKey(key);
        }

        public static void MoveMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);

        /// <summary>The active, hit-able object at the path; null with a reason when there is none.</summary>
        static GameObject Target(string path, out string error)
        {
            var g = FindPath(path);
            error = g is null ? "no object " + path : !g.activeInHierarchy ? "not active: " + path
                : Chain(g).SelectMany(o => o.GetComponents<CanvasGroup>()).Any(c => !c.blocksRaycasts) ? "blocked: " + path : null;
            return error == null ? g : null;
        }

        static bool Bubble<T>(GameObject g, Action<T> act)
        {
            for (var t = g.transform; t != null; t = t.parent)
            {
                var hs = Handlers<T>(t.gameObject);
                if (hs.Count == 0) continue;
                foreach (var h in hs) Safe(() => act(h));
                return true;
            }
            return false;
        }
        static List<T> Handlers<T>(GameObject g) => g.components.Where(c => c is not Behaviour b || b.isActiveAndEnabled).OfType<T>().ToList();
        static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Report(e); }
        }

        /// <summary>A pointer click (left or right) on the object at the path; returns an error or null.</summary>
        public static string Click(string path, bool right = false)
        {
            var g = Target(path, out var error);
            if (g == null) return error;
            lock (pendingKeys) pendingButtons.Add(right ? 1 : 0);
            var ev = new PointerEventData { button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left };
            return Bubble<IPointerClickHandler>(g, h => h.OnPointerClick(ev)) ? null : "no click handler at " + path;
        }

        /// <summary>The object and its parents, nearest first.</summary>
        internal static List<GameObject> Chain(GameObject g)
        {
            var l = new List<GameObject>();
            for (var t = g is null ? null : g.transform; t != null; t = t.parent) l.Add(t.gameObject);
            return l;
        }

        /// <summary>Moves the pointer onto the object: exit to what it left, enter to what it entered.</summary>
        public static string Hover(string path)
        {
            var g = Target(path, out var error);
            if (g == null) return error;
            var ev = new PointerEventData();
            List<GameObject> now = Chain(g), old = Chain(hovered);
            foreach (var o in old.Except(now)) foreach (var h in Handlers<IPointerExitHandler>(o)) Safe(() => h.OnPointerExit(ev));
            foreach (var n in now.Except(old)) foreach (var h in Handlers<IPointerEnterHandler>(n)) Safe(() => h.OnPointerEnter(ev));
            hovered = g;
            return null;
        }

        /// <summary>Moves the pointer off the object (and its parents).</summary>
        public static string Exit(string path)
        {
            var g = FindPath(path);
            if (g is null) return "no object " + path;
            var ev = new PointerEventData();
            foreach (var o in Chain(g)) foreach (var h in Handlers<IPointerExitHandler>(o)) Safe(() => h.OnPointerExit(ev));
            hovered = null;
            return null;
        }

        /// <summary>Opens the dropdown, runs a frame, and clicks the option's item.</summary>
        public static string Drop(string path, int index)
        {
            var dd = FindPath(path)?.GetComponent<Dropdown>();
            if (dd is null) return "no dropdown " + path;
            if (dd.template == null)
            {
                if (!dd.IsInteractable()) return "not interactable: " + path;
                dd.value = index;
                return null;
            }
            var error = Click(path);
            if (error != null) return error;
            RunFrame();
            var item = dd.Item(index);
            return item is null ? "no option " + index + " in " + path : Click(item.transform.Path);
        }

        public static string SetSlider(string path, float value)
        {
            var s = FindPath(path)?.GetComponent<Slider>();
            if (s is null) return "no slider " + path;
            if (!s.IsInteractable()) return "not interactable: " + path;
            s.value = value;
            return null;
        }
        #endregion

        #region printing
        /// <summary>Each active object under the path (default: the whole scene) with what it shows.</summary>
        public static string Print(string path = null)
        {
            var sb = new StringBuilder();
            var tops = path == null ? roots.ToList() : new List<GameObject> { FindPath(path) };
            foreach (var top in tops)
            {
                if (top is null) { sb.AppendLine("no object " + path); continue; }
                foreach (var t in top.transform.Tree())
                    if (t.gameObject.activeInHierarchy) sb.AppendLine(Describe(t.gameObject));
            }
            foreach (var l in guiLabels) sb.AppendLine("GUI " + l);
            return sb.ToString();
        }

        static string Describe(GameObject g)
        {
            var sb = new StringBuilder(g.transform.Path);
            foreach (var c in g.components)
            {
                if (c is Behaviour b && !b.enabled) continue;
                if (c is Text t) sb.Append("  text=\"").Append(t.text?.Replace("\n", "\\n")).Append('"');
                if (c is Image i) sb.Append("  sprite=").Append(i.sprite == null ? "-" : i.sprite.name).Append(i.fillAmount < 1 ? "  fill=" + i.fillAmount.ToString("0.###") : "");
                if (c is Graphic gr && gr.color != Color.white) sb.Append("  color=").Append(gr.color.Hex());
                if (c is Selectable s && !s.IsInteractable()) sb.Append("  disabled");
                if (c is Toggle tg) sb.Append("  isOn=").Append(tg.isOn);
                if (c is Dropdown dd) sb.Append("  value=").Append(dd.value);
                if (c is Slider sl) sb.Append("  value=").Append(sl.value);
                if (c is Animator an && an.state != null) sb.Append("  anim=").Append(an.state);
                if (c is CanvasGroup cg && cg.alpha < 1) sb.Append("  alpha=").Append(cg.alpha.ToString("0.##"));
            }
            return sb.ToString();
        }
        #endregion
    }
}
