// Stand-in for Unity's serialization: Resources.Load of the JSON assets and prefabs under Assets/, JsonUtility,
// and Instantiate's deep copy with references inside the copied tree remapped to the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; } = "";
        public override string ToString() => text;
    }

    /// <summary>
    /// Each texture here reports a fixed width and height of 1, where Unity gives the texture's
    /// real size in pixels.
    /// </summary>
    public class Texture : Object { public int width => 1; public int height => 1; }
    public class Texture2D : Texture { }
    public class Sprite : Object
    {
        /// <summary>
        /// A new Texture2D carrying the sprite's name comes back on every read, so two reads are
        /// never the same object, unlike Unity, which returns the sprite's own texture each time.
        /// </summary>
        public Texture2D texture => new Texture2D { name = name };
        /// <summary>
        /// The rect is always a 1 by 1 square at the origin, where Unity gives the sprite's area on
        /// its texture in pixels.
        /// </summary>
        public Rect rect => new Rect(0, 0, 1, 1);
        /// <summary>
        /// The bounds are always a unit box centred at zero, where Unity derives them from the
        /// sprite's size, pivot and pixels per unit.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, Vector3.one);
    }
    public class Material : Object { public Color color { get; set; } = Color.white; }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        /// <summary>The Assets folder copied next to the program.</summary>
        public static string AssetsRoot => Path.Combine(AppContext.BaseDirectory, "Assets");
        internal static void ClearCache() => _cache.Clear();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type) => LoadFile(Path.Combine(AssetsRoot, "Resources", path), type, path);
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(AssetsRoot, "Resources", path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)))).Where(o => o != null).Distinct().ToArray();
        }
        /// <summary>
        /// Nothing is freed here and the operation is done before it is returned, while Unity's
        /// unload runs and completes later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }

        /// <summary>"@path" in data: a Resources path, else a path under Assets/.</summary>
        internal static Object LoadReference(string path, Type type) =>
            LoadFile(Path.Combine(AssetsRoot, "Resources", path), type, path, quiet: true) ?? LoadFile(Path.Combine(AssetsRoot, path), type, path);

        static Object LoadFile(string basePath, Type type, string name, bool quiet = false)
        {
            // A .json file is found first and is read as a data asset or prefab, so loading it as
            // a TextAsset never yields the file's text as it would in Unity.
            string file = new[] { ".json", ".csv", ".txt", ".bytes" }.Select(e => basePath + e).FirstOrDefault(File.Exists);
            string key = file ?? basePath;
            if (_cache.TryGetValue(key, out var cached) && cached)
                return Pick(cached, type);
            Object result;
            if (file == null)
            {
                // When no file exists, an art type still gets a blank object named after the path,
                // where Unity's Load gives null for a missing asset.
                if (!DataReader.IsArtType(type)) return null;
                result = DataReader.Blank(type, Path.GetFileName(name));
            }
            else if (!file.EndsWith(".json"))
                result = new TextAsset { name = Path.GetFileName(basePath), text = File.ReadAllText(file) };
            else
                result = DataReader.LoadJsonAsset(file, type, key, _cache);
            _cache[key] = result;
            return Pick(result, type);
        }

        static Object Pick(Object o, Type type)
        {
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            using var doc = JsonDocument.Parse(json);
            // An instance is made for any type, including MonoBehaviour and ScriptableObject
            // types, for which Unity's FromJson refuses to create new instances.
            var obj = DataReader.New(type);
            new DataReader(null).Populate(obj, doc.RootElement, 0);
            return obj;
        }
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            JsonSerializer.Serialize(DataReader.ToPlain(obj), new JsonSerializerOptions { WriteIndented = prettyPrint });
    }

    /// <summary>Reads the data formats of DESIGN.md: asset JSON, prefab JSON and Unity's JSON rules.</summary>
    internal class DataReader
    {
        readonly GameObject _prefabRoot;          // set while reading a prefab: "#Path" references and placeholders
        readonly List<Action> _late = new List<Action>();
        GameObject _owner;
        DataReader(GameObject prefabRoot, bool asset) { _prefabRoot = prefabRoot; _asset = asset; }
        public DataReader(GameObject prefabRoot) : this(prefabRoot, false) { }
        readonly bool _asset;

        // ---- type facts ----
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static FieldInfo[] SerializedFields(Type t)
        {
            if (_fields.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var bt = t; bt != null && bt != typeof(object) && bt != typeof(Object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType)
                        && !f.Name.Contains('<'))
                        list.Insert(0, f);
            return _fields[t] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }
        static bool IsSerializableElement(Type t) =>
            t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)
            || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition && !typeof(Delegate).IsAssignableFrom(t) && !t.IsArray
                && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && t.Namespace?.StartsWith("System") != true);

        /// <summary>Art and other engine assets that are never drawn here: a reference to one is a blank object with its name.</summary>
        public static bool IsArtType(Type t) =>
            typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly && !typeof(Component).IsAssignableFrom(t)
            && t != typeof(GameObject) && t != typeof(Object) && !typeof(ScriptableObject).IsAssignableFrom(t) && t != typeof(TextAsset);

        static bool IsEngineSceneType(Type t) =>
            t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly;

        public static Object Blank(Type t, string name)
        {
            var o = (Object)Activator.CreateInstance(t, true);
            o.name = name;
            o._native = true;
            return o;
        }

        public static Type TypeByName(string name)
        {
            if (_types.TryGetValue(name, out var t)) return t;
            var candidates = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == typeof(Object).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == typeof(Object).Assembly.GetName().Name))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
                .Where(x => x.FullName == name || x.Name == name).ToList();
            t = candidates.FirstOrDefault(x => x.FullName == name) ?? candidates.FirstOrDefault();
            if (t == null) throw new InvalidDataException("No type named " + name);
            return _types[name] = t;
        }

        public static object New(Type t) => t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);

        // ---- assets and prefabs ----
        public static Object LoadJsonAsset(string file, Type type, string key, Dictionary<string, Object> cache)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var root = doc.RootElement;
            string name = Path.GetFileNameWithoutExtension(file);
            if (root.TryGetProperty("components", out _) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = LoadPrefab(root);
                go.name = name;
                cache[key] = go;
                return go;
            }
            var t = root.TryGetProperty("$type", out var tp) ? TypeByName(tp.GetString()) : type;
            if (t == typeof(Object) || t.IsAbstract) throw new InvalidDataException($"{file}: give the asset's class as \"$type\"");
            var so = (Object)Activator.CreateInstance(t, true);
            so.name = name;
            so._native = true;
            cache[key] = so;
            new DataReader(null, true).Populate(so, root, 0);
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
            return so;
        }

        static GameObject LoadPrefab(JsonElement root)
        {
            var built = new List<(Component c, JsonElement data)>();
            bool was = Engine.BuildingAsset;
            Engine.BuildingAsset = true;
            try
            {
                var go = BuildObject(root, null, built);
                var reader = new DataReader(go, true);
                foreach (var (c, data) in built) { reader._owner = c.gameObject; reader.Populate(c, data, 0); }
                foreach (var a in reader._late) a();
                return go;
            }
            finally { Engine.BuildingAsset = was; }
        }

        static GameObject BuildObject(JsonElement e, Transform parent, List<(Component, JsonElement)> built)
        {
            GameObject go;
            if (e.TryGetProperty("prefab", out var nested))
            {
                // A nested prefab: a copy of another prefab file, with this entry's name, place and state.
                var source = (GameObject)Resources.LoadReference(nested.GetString(), typeof(GameObject));
                go = (GameObject)Cloner.Instantiate(source, parent, false, null, null, asset: true);
                go.name = e.TryGetProperty("name", out var nn) ? nn.GetString() : source.name;
            }
            else go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject");
            if (e.TryGetProperty("active", out var a)) go._activeSelf = a.GetBoolean();
            if (e.TryGetProperty("layer", out var l)) go.layer = l.ValueKind == JsonValueKind.Number ? l.GetInt32() : LayerMask.NameToLayer(l.GetString());
            if (e.TryGetProperty("tag", out var tg)) go.tag = tg.GetString();
            if (parent != null && go.transform._parent == null) { go.transform._parent = parent; parent._children.Add(go.transform); }
            if (e.TryGetProperty("components", out var comps))
                foreach (var ce in comps.EnumerateArray())
                {
                    var type = TypeByName(ce.GetProperty("type").GetString());
                    var c = type == typeof(Transform) || type == typeof(RectTransform) ? go.AddComponent(type) : (Component)Activator.CreateInstance(type, true);
                    if (c.gameObject == null) go.Attach(c);
                    built.Add((c, ce));
                }
            var t = go.transform;
            if (e.TryGetProperty("position", out var p)) t.m_LocalPosition = (Vector3)new DataReader(null).Read(p, typeof(Vector3), "position", 0);
            if (e.TryGetProperty("rotation", out var r)) t.m_LocalRotation = Quaternion.Euler(0, 0, r.GetSingle());
            if (e.TryGetProperty("scale", out var s)) t.m_LocalScale = s.ValueKind == JsonValueKind.Number ? Vector3.one * s.GetSingle() : (Vector3)new DataReader(null).Read(s, typeof(Vector3), "scale", 0);
            if (e.TryGetProperty("children", out var ch))
                foreach (var ce in ch.EnumerateArray()) BuildObject(ce, go.transform, built);
            return go;
        }

        // ---- values ----
        public void Populate(object target, JsonElement obj, int depth)
        {
            if (obj.ValueKind != JsonValueKind.Object) throw new InvalidDataException($"{target.GetType().Name}: an object is needed, not {obj}");
            var fields = SerializedFields(target.GetType());
            if (_asset)
                foreach (var p in obj.EnumerateObject())
                    if (p.Name != "type" && p.Name != "$type" && !fields.Any(f => f.Name == p.Name) && !SetProperty(target, p))
                        Debug.LogWarning($"Data: {target.GetType().Name} has no field {p.Name}");
            foreach (var f in fields)
            {
                if (obj.TryGetProperty(f.Name, out var v))
                {
                    var value = Read(v, f.FieldType, f.Name, depth + 1);
                    if (value is Deferred d) _late.Add(() => f.SetValue(target, d.Resolve()));
                    else f.SetValue(target, value);
                }
                else FillDefault(target, f, depth);
            }
        }

        // A stand-in component may take its data through a property (Text.text, Image.sprite, ...).
        bool SetProperty(object target, JsonProperty p)
        {
            var prop = target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
            if (prop == null || !prop.CanWrite || prop.DeclaringType.Assembly != typeof(Object).Assembly) return false;
            var value = Read(p.Value, prop.PropertyType, p.Name, 1);
            if (value is Deferred d) _late.Add(() => prop.SetValue(target, d.Resolve())); else prop.SetValue(target, value);
            return true;
        }

        void FillDefault(object target, FieldInfo f, int depth)
        {
            var t = f.FieldType;
            if (f.GetValue(target) != null && !(f.GetValue(target) is Object o && !o)) return;
            if (!_asset) { if (!typeof(Object).IsAssignableFrom(t) && depth < 7 && t.IsClass && t != typeof(string)) f.SetValue(target, Empty(t, depth)); return; }
            if (IsArtType(t)) f.SetValue(target, Blank(t, f.Name));
            else if (IsEngineSceneType(t) && _owner != null && !f.Name.Contains("Prefab") && !f.Name.Contains("prefab"))
            {
                var owner = _owner;
                _late.Add(() => { if (!(f.GetValue(target) is Object cur && cur)) f.SetValue(target, Placeholder(owner, f.Name, t)); });
            }
            else if (!typeof(Object).IsAssignableFrom(t) && depth < 7 && t.IsClass) f.SetValue(target, Empty(t, depth));
        }

        object Empty(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            var o = New(t);
            if (!(o is IList)) using (var doc = JsonDocument.Parse("{}")) Populate(o, doc.RootElement, depth + 1);
            return o;
        }

        static object Placeholder(GameObject owner, string fieldName, Type t)
        {
            var child = owner.transform.Find(fieldName)?.gameObject;
            if (child == null)
            {
                child = new GameObject(fieldName);
                child.transform._parent = owner.transform;
                owner.transform._children.Add(child.transform);
            }
            if (t == typeof(GameObject)) return child;
            if (t == typeof(Transform)) return child.transform;
            return child.GetComponent(t) ?? child.AddComponent(t);
        }

        sealed class Deferred { public Func<object> Resolve; }

        public object Read(JsonElement e, Type t, string fieldName, int depth)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.Number ? e.GetInt32() != 0 : e.GetBoolean();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, e.GetInt64()) : Enum.Parse(t, e.GetString().Replace("|", ","), true);
            if (t.IsPrimitive || t == typeof(decimal))
                return Convert.ChangeType(e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText(), t, CultureInfo.InvariantCulture);
            if (t == typeof(LayerMask)) return ReadMask(e);
            if (t == typeof(Color) && e.ValueKind == JsonValueKind.String) return ReadColor(e.GetString());
            if ((t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Color)) && e.ValueKind == JsonValueKind.Array)
            {
                var a = e.EnumerateArray().Select(x => x.GetSingle()).Concat(new[] { 0f, 0f, 0f, 1f }).ToArray();
                if (t == typeof(Vector2)) return new Vector2(a[0], a[1]);
                if (t == typeof(Vector3)) return new Vector3(a[0], a[1], a[2]);
                if (t == typeof(Color)) return new Color(a[0], a[1], a[2], e.GetArrayLength() > 3 ? a[3] : 1);
                return new Vector4(a[0], a[1], a[2], a[3]);
            }
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => Read(x, et, fieldName, depth + 1)).ToList() : new List<object>();
                if (items.Any(i => i is Deferred))
                    return new Deferred { Resolve = () => MakeList(t, et, items.Select(i => i is Deferred d ? d.Resolve() : i).ToList()) };
                return MakeList(t, et, items);
            }
            if (typeof(Object).IsAssignableFrom(t)) return ReadObjectRef(e, t, depth);
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t) && e.ValueKind == JsonValueKind.Array)
            {
                var ev = (Events.UnityEventBase)New(t);
                foreach (var call in e.EnumerateArray()) ev.AddPersistent(_owner, call.GetString());
                return ev;
            }
            var target = New(t);
            if (e.ValueKind == JsonValueKind.Object) Populate(target, e, depth);
            return target;
        }

        static object MakeList(Type t, Type et, List<object> items)
        {
            if (t.IsArray) { var arr = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i); return arr; }
            var list = (IList)Activator.CreateInstance(t);
            foreach (var i in items) list.Add(i);
            return list;
        }

        object ReadObjectRef(JsonElement e, Type t, int depth)
        {
            if (e.ValueKind == JsonValueKind.Object)
            {
                if (e.TryGetProperty("instanceID", out _)) return null;
                var type = e.TryGetProperty("$type", out var tp) ? TypeByName(tp.GetString()) : t;
                var o = (Object)Activator.CreateInstance(type, true);
                o._native = true;
                Populate(o, e, depth);
                if (o is ScriptableObject) { Engine.SendMessage(o, "Awake"); Engine.SendMessage(o, "OnEnable"); }
                return o;
            }
            var s = e.GetString();
            if (s.StartsWith("@")) return Resources.LoadReference(s.Substring(1), t) ?? Warn(s);
            if (s.StartsWith("#") && _prefabRoot != null)
            {
                var root = _prefabRoot;
                return new Deferred { Resolve = () => ResolveInPrefab(root, s.Substring(1), t) };
            }
            if (IsArtType(t)) return Blank(t, s);
            return Warn(s);
        }

        static object Warn(string s) { Debug.LogWarning("Data: cannot resolve " + s); return null; }

        static object ResolveInPrefab(GameObject root, string path, Type t)
        {
            var go = path == "" || path == "." ? root : root.transform.Find(path)?.gameObject;
            if (go == null) return Warn("#" + path);
            if (t == typeof(GameObject) || t == typeof(Object)) return go;
            if (t == typeof(Transform)) return go.transform;
            return go.GetComponent(t) ?? Warn($"#{path} ({t.Name})");
        }

        static LayerMask ReadMask(JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.Number) return e.GetInt32();
            var names = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => x.GetString()).ToArray() : e.GetString().Split(',');
            return LayerMask.GetMask(names.Select(x => x.Trim()).ToArray());
        }

        static Color ReadColor(string s)
        {
            s = s.TrimStart('#');
            float C(int i) => Convert.ToInt32(s.Substring(i, 2), 16) / 255f;
            return new Color(C(0), C(2), C(4), s.Length >= 8 ? C(6) : 1);
        }

        /// <summary>A plain value tree of an object's serialized fields (JsonUtility.ToJson).</summary>
        public static object ToPlain(object o)
        {
            switch (o)
            {
                case null: return null;
                case string _: return o;
                case Enum en: return Convert.ToInt64(en);
                case Object uo: return new Dictionary<string, object> { ["instanceID"] = uo.GetInstanceID() };
                case IList list: return list.Cast<object>().Select(ToPlain).ToList();
            }
            if (o.GetType().IsPrimitive) return o;
            return SerializedFields(o.GetType()).ToDictionary(f => f.Name, f => ToPlain(f.GetValue(o)));
        }
    }

    /// <summary>Instantiate: a deep copy of a GameObject tree and its serialized component fields.</summary>
    internal static class Cloner
    {
        public static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot, bool asset = false)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var srcRoot = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                var pairs = new List<(Component src, Component dst)>();
                bool was = Engine.BuildingAsset;
                Engine.BuildingAsset = true;
                GameObject copy;
                try { copy = CopyTree(srcRoot, map, pairs); }
                finally { Engine.BuildingAsset = was; }
                foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
                copy.name = srcRoot.name + "(Clone)";
                var t = copy.transform;
                if (parent != null)
                {
                    t._parent = parent; parent._children.Add(t);
                    if (worldStays && pos == null) { t.position = srcRoot.transform.position; t.rotation = srcRoot.transform.rotation; }
                }
                if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
                asset |= parent != null && parent.gameObject._asset;
                foreach (var g in copy.SelfAndDescendants(true)) { g._asset = asset; if (!asset) Engine.Register(g); }
                if (!asset && copy.activeInHierarchy) Engine.HierarchyActivationChanged(copy, true);
                return original is GameObject ? copy : map[original];
            }
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            clone._native = true;
            CopyFields(original, clone, new Dictionary<Object, Object>());
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject) { Engine.SendMessage(clone, "Awake"); Engine.SendMessage(clone, "OnEnable"); }
            return clone;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            dst._activeSelf = src._activeSelf;
            map[src] = dst;
            foreach (var c in src.LiveComponents())
            {
                Component d;
                if (c is Transform) d = c is RectTransform ? dst.AddComponent(typeof(RectTransform)) : dst.transform;
                else { d = (Component)Activator.CreateInstance(c.GetType(), true); dst.Attach(d); }
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (Transform child in src.transform)
            {
                if (child.gameObject._destroyed) continue;
                var cc = CopyTree(child.gameObject, map, pairs);
                cc.transform._parent = dst.transform;
                dst.transform._children.Add(cc.transform);
            }
            return dst;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in DataReader.SerializedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var r) ? r : o;
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType && t.Assembly == typeof(Object).Assembly) return v;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var x in list) copy.Add(CopyValue(x, map));
                return copy;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return v;
            var n = DataReader.New(t);
            CopyFields(v, n, map);
            return n;
        }
    }
}
