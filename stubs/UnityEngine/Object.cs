// Stand-in for UnityEngine.Object, ScriptableObject, GameObject, Component and Behaviour: the headless object model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

    public class Object
    {
        static int _nextId = 1;
        /// <summary>
        /// Ids here count up from 1 in creation order. Unity gives objects created at runtime
        /// negative instance ids.
        /// </summary>
        readonly int _id = _nextId++;
        string _name = "";
        internal bool _destroyed;
        internal bool _native = true;   // false for objects Unity would treat as null (a ScriptableObject made with new)

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public int GetInstanceID() => _id;

        internal bool IsAlive => !_destroyed && _native;
        static bool IsNull(Object o) => ReferenceEquals(o, null) || !o.IsAlive;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => _id;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t) { if (obj) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go) go.transform.root.gameObject._keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Engine.FindObjects(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Engine.FindObjects(type).ToArray();
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { _native = false; }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so._native = true;
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
            return so;
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public Component() { _native = false; }
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject?.name ?? ""; set { if (_gameObject != null) _gameObject.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
        internal virtual void OnAttached() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (_gameObject != null && _gameObject.activeInHierarchy && _awoken)
                {
                    if (value) Engine.CallEnable(this); else Engine.CallDisable(this);
                }
            }
        }
        public bool isActiveAndEnabled => enabled && _gameObject != null && _gameObject.activeInHierarchy;
        internal bool _awoken, _started, _enabledCalled;
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _keep;     // DontDestroyOnLoad root
        internal bool _asset;    // part of a prefab asset: not in any scene, never awake
        /// <summary>
        /// Any int is kept here. Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored here. In Unity, setting a tag that is not defined in the project
        /// throws.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _asset = Engine.BuildingAsset;
            Attach(new Transform());
            if (!_asset) Engine.Register(this);
            foreach (var c in components) AddComponent(c);
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public bool activeInHierarchy => !_destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Every object reports the active scene here, including objects kept by DontDestroyOnLoad.
        /// Unity gives the scene the object is actually in, with a separate scene for kept objects.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        internal void Attach(Component c)
        {
            c._gameObject = this;
            c._native = true;
            _components.Add(c);
            c.OnAttached();
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (!_asset && was != activeInHierarchy) Engine.HierarchyActivationChanged(this, !was);
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform) && transform is not RectTransform) { ReplaceTransform(); return transform; }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (!_asset && activeInHierarchy) Engine.AwakeAndEnable(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        void ReplaceTransform()
        {
            var old = transform;
            var rt = new RectTransform();
            rt._gameObject = this; rt._native = true;
            rt.CopyFrom(old);
            _components[0] = rt;
            old._destroyed = true;
        }

        internal IEnumerable<Component> LiveComponents() => _components.Where(c => !c._destroyed);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => LiveComponents().FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => LiveComponents().FirstOrDefault(c => c.GetType().Name == type);
        public T[] GetComponents<T>() => LiveComponents().OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => LiveComponents().Where(type.IsInstanceOfType).ToArray();

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            yield return this;
            foreach (var child in transform._children.ToArray())
                if (includeInactive || child.gameObject.activeInHierarchy)
                    foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        /// <summary>
        /// SelfAndDescendants always yields this object, so an inactive object's own components are
        /// still found here. Unity returns components only from active GameObjects unless
        /// includeInactive is true, and the same holds for GetComponentsInChildren.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants(includeInactive || _asset).SelectMany(g => g.LiveComponents()).OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants(includeInactive || _asset).SelectMany(g => g.LiveComponents()).OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || _asset || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.LiveComponents().OfType<T>());
            return list.ToArray();
        }

        public bool CompareTag(string t) => tag == t;

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored in this stub. With RequireReceiver, Unity logs an
            // error when no component has the method.
            foreach (var c in LiveComponents().ToArray()) Engine.SendMessage(c, methodName, value);
        }

        /// <summary>Finds an active object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.transform; bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.parent; ok = t != null && t.name == parts[i]; }
                if (ok && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }
    }
}
