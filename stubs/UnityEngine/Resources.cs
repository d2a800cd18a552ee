// Stand-in of the engine API: Resources reads the data files under <program folder>/Resources.
// "<path>.json" with "sprites" is a SpriteAtlas of blank sprites ({"sprites": [names], "sizes": {name: [w, h]}},
// 100x100 by default); any other is a prefab: {"name", "active", "components": [{"type", field: value}],
// "children": [...]}. Field values: numbers, strings, bools, enum names, "#RRGGBBAA", [x, y(, z)], sprite
// names, material/texture names, "@child/path" ("@" = the root) or a prefab path for objects and components,
// arrays and lists of these, objects for [Serializable] classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.U2D;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static Dictionary<string, Sprite> sprites;
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load<Object>(path);

        /// <summary>The asset at the path (the same object on every call), or null when there is none or it is broken (logged).</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!assets.TryGetValue(path, out var asset))
            {
                var file = Path.Combine(Root, path + ".json");
                try { asset = File.Exists(file) ? Read(path, file) : null; }
                catch (Exception e) { PlayerLoop.Report(e is InvalidDataException ? e : Bad(path, e.Message)); }
                assets[path] = asset;
            }
            return asset as T;
        }

        /// <summary>Every asset of type T in the folder and its subfolders, in file name order.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load<Object>(Path.GetRelativePath(Root, f)[..^5].Replace('\\', '/'))).OfType<T>().ToArray();
        }

        static Object Read(string path, string file)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var e = doc.RootElement;
            if (e.TryGetProperty("sprites", out var names))
            {
                var size = e.TryGetProperty("sizes", out var s) ? s : default;
                return new SpriteAtlas
                {
                    name = Path.GetFileName(path),
                    sprites = names.EnumerateArray().Select(n => n.GetString()).Select(n =>
                        size.ValueKind == JsonValueKind.Object && size.TryGetProperty(n, out var wh)
                            ? new Sprite(n, wh[0].GetSingle(), wh[1].GetSingle()) : new Sprite(n, 100, 100)).ToArray(),
                };
            }
            var fields = new List<(object, JsonElement)>();
            var root = Build(e, null, fields, path);
            foreach (var (target, spec) in fields) Apply(target, spec, root, path);
            return root;
        }

        static GameObject Build(JsonElement e, Transform parent, List<(object, JsonElement)> fields, string path)
        {
            var g = new GameObject(e.GetProperty("name").GetString(), true);
            if (e.TryGetProperty("active", out var active)) g.m_active = active.GetBoolean();
            g.transform.Link(parent);
            if (e.TryGetProperty("components", out var cs))
                foreach (var c in cs.EnumerateArray())
                {
                    var t = TypeOf(c.GetProperty("type").GetString()) ?? throw Bad(path, "no component type " + c.GetProperty("type"));
                    object comp = t.IsAssignableFrom(typeof(RectTransform)) ? g.transform : g.Add((Component)Activator.CreateInstance(t, true));
                    PlayerLoop.Serialized(comp);
                    fields.Add((comp, c));
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray()) Build(ch, g.transform, fields, path);
            return g;
        }

        static Exception Bad(string path, string what) => new InvalidDataException("Resources/" + path + ".json: " + what);

        /// <summary>The component class of that simple name in the engine, the tween library or the game's scripts.</summary>
        static Type TypeOf(string name)
        {
            if (types.Count == 0)
            {
                foreach (var n in new[] { "Assembly-CSharp", "DOTween" })
                    try { Assembly.Load(n); } catch (IOException) { }
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (a == typeof(Component).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                        foreach (var t in a.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t))) types.TryAdd(t.Name, t);
            }
            return types.GetValueOrDefault(name);
        }

        static void Apply(object target, JsonElement spec, GameObject root, string path)
        {
            foreach (var p in spec.EnumerateObject())
            {
                if (p.Name == "type") continue;
                const BindingFlags all = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo f = null;
                PropertyInfo prop = null;
                for (var t = target.GetType(); t != null && f == null && prop == null; t = t.BaseType)
                {
                    f = t.GetField(p.Name, all);
                    prop = t.GetProperty(p.Name, all);
                    if (prop?.SetMethod == null) prop = null;
                }
                if (f == null && prop == null) throw Bad(path, target.GetType().Name + " has no field " + p.Name);
                var value = Value(p.Value, f?.FieldType ?? prop.PropertyType, root, path);
                if (f != null) f.SetValue(target, value); else prop.SetValue(target, value);
            }
        }

        static object Value(JsonElement v, Type t, GameObject root, string path)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return v.GetString();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t == typeof(Color))
            {
                var h = v.GetString().TrimStart('#');
                float C(int i) => i * 2 < h.Length ? Convert.ToInt32(h.Substring(i * 2, 2), 16) / 255f : 1f;
                return new Color(C(0), C(1), C(2), C(3));
            }
            if (t == typeof(Vector2) || t == typeof(Vector3))
            {
                var a = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                var v3 = new Vector3(a[0], a[1], a.Length > 2 ? a[2] : 0);
                return t == typeof(Vector2) ? (object)(Vector2)v3 : v3;
            }
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = v.EnumerateArray().Select(x => Value(x, et, root, path)).ToList();
                var list = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                    if (list is Array a) a.SetValue(items[i], i); else list.Add(items[i]);
                return list;
            }
            if (t == typeof(Sprite)) return FindSprite(v.GetString()) ?? throw Bad(path, "no sprite " + v.GetString() + " in Resources/Atlases");
            // Each Material or Texture2D field gets a new object named after its string, so two
            // fields naming the same material never share one object, unlike Unity, where
            // references to one asset resolve to the same instance.
            if (t == typeof(Material)) return new Material(v.GetString());
            if (t == typeof(Texture2D)) return new Texture2D(v.GetString());
            if (typeof(Object).IsAssignableFrom(t))
            {
                var s = v.GetString();
                var g = !s.StartsWith("@") ? Load<GameObject>(s) : s == "@" ? root : root.transform.Find(s.Substring(1))?.gameObject;
                Object o = t == typeof(GameObject) ? g : g?.GetComponent(t);
                return o ?? throw Bad(path, "no " + t.Name + " at " + s);
            }
            if (v.ValueKind == JsonValueKind.String) return Activator.CreateInstance(t, v.GetString());
            var obj = Activator.CreateInstance(t, true);
            Apply(obj, v, root, path);
            return obj;
        }

        /// <summary>The atlas sprite of that name (the first atlas that has it).</summary>
        internal static Sprite FindSprite(string name)
        {
            if (sprites == null)
            {
                sprites = new Dictionary<string, Sprite>();
                foreach (var s in LoadAll<SpriteAtlas>("Atlases").SelectMany(a => a.sprites)) sprites.TryAdd(s.name, s);
            }
            return sprites.TryGetValue(name, out var sprite) ? sprite : null;
        }
    }
}
