// The headless engine loop that stands in for Unity's player: frames of 1/60 s, lifecycle messages in Unity's order,
// coroutines, Invoke, deferred Destroy and scene loading. The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string name, float due, float rate)> _invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object obj, float due)> _destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<AsyncOperation> PendingOperations = new List<AsyncOperation>();
        static float _fixedAccumulator;
        static bool _launched;

        /// <summary>One builder per scene name: it creates the scene's root objects.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static bool QuitRequested { get; private set; }
        internal static bool BuildingAsset;
        internal static string PendingScene;
        /// <summary>Stand-in setting for Application.internetReachability.</summary>
        public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Drops every object and all state and starts over with the given data folder.</summary>
        public static void Reset(string persistentDataPath)
        {
            foreach (var go in RootObjects().ToArray()) DestroyNow(go);
            foreach (var go in _objects.ToArray()) MarkDestroyed(go);
            _objects.Clear(); _coroutines.Clear(); _invokes.Clear(); _destroyQueue.Clear(); PendingOperations.Clear();
            _fixedAccumulator = 0; _launched = false; QuitRequested = false; PendingScene = null;
            Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Time.Reset();
            Input.Reset();
            Application.persistentDataPath = persistentDataPath;
            System.IO.Directory.CreateDirectory(persistentDataPath);
            PlayerPrefs.Load();
            Resources.ClearCache();
            Physics2D.Reset();
            SceneManagement.SceneManager.Reset();
            // The generator is seeded with 0 on every reset, so random sequences repeat from run
            // to run, unlike a Unity player, which starts from a different seed each launch.
            Random.InitState(0);
        }

        /// <summary>A prefab asset under Assets/ (e.g. "Prefabs/Scenes/MainMenu"), loaded once.</summary>
        public static GameObject Prefab(string path) => (GameObject)Resources.LoadReference(path, typeof(GameObject));

        /// <summary>Loads a scene at once (the start of the program).</summary>
        public static void LoadScene(string name) { PendingScene = null; SceneManagement.SceneManager.DoLoad(name); }

        public static void RunSeconds(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        public static void RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (float t = 0; t < maxSeconds && !QuitRequested && !condition(); t += FrameTime) Step();
        }

        /// <summary>One frame, in Unity's order.</summary>
        public static void Step()
        {
            Time.Advance(FrameTime);
            Input.BeginFrame();
            RunStarts();
            _fixedAccumulator += Time.deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.InFixedStep = true;
                ForEachBehaviour("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                TickCoroutines(c => c.Waiting is WaitForFixedUpdate);
                Time.InFixedStep = false;
            }
            ForEachBehaviour("Update");
            TickCoroutines(c => c.Waiting is not WaitForEndOfFrame && c.Waiting is not WaitForFixedUpdate);
            RunInvokes();
            foreach (var t in Behaviours().OfType<IEngineTick>().ToArray()) Guard(() => t.Tick(Time.deltaTime));
            ForEachBehaviour("LateUpdate");
            TickCoroutines(c => c.Waiting is WaitForEndOfFrame);
            RunDestroys();
            foreach (var op in PendingOperations.ToArray()) op.Tick();
            if (PendingScene != null) { var s = PendingScene; PendingScene = null; SceneManagement.SceneManager.DoLoad(s); }
            if (!_launched) { _launched = true; Broadcast("OnApplicationFocus", true); }
        }

        /// <summary>Sends a message (OnApplicationPause, OnApplicationFocus, ...) to every live MonoBehaviour.</summary>
        public static void Broadcast(string message, object arg = null)
        {
            foreach (var b in Behaviours().OfType<MonoBehaviour>().ToArray()) SendMessage(b, message, arg);
        }

        public static void Quit()
        {
            if (QuitRequested) return;
            Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        // ---- objects ----
        internal static void Register(GameObject go) => _objects.Add(go);
        internal static IEnumerable<GameObject> SceneObjects() => _objects.Where(g => !g._destroyed).ToArray();
        public static IEnumerable<GameObject> RootObjects() => SceneObjects().Where(g => g.transform.parent == null);

        internal static IEnumerable<Object> FindObjects(Type type) =>
            SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.LiveComponents().Where(type.IsInstanceOfType).Cast<Object>()
                .Concat(type.IsInstanceOfType(g) ? new Object[] { g } : Array.Empty<Object>()));

        static IEnumerable<Component> Behaviours() =>
            SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.LiveComponents()).ToArray();

        internal static void ScheduleDestroy(Object obj, float t)
        {
            // A ScriptableObject or asset object is marked destroyed at once and the delay t is
            // ignored, whereas Unity's Destroy waits out the delay and acts at the end of the
            // frame.
            if (obj is ScriptableObject || (obj as GameObject)?._asset == true) { obj._destroyed = true; return; }
            _destroyQueue.Add((obj, Time.time + t));
        }

        static void RunDestroys()
        {
            var due = _destroyQueue.Where(d => d.due <= Time.time).ToList();
            _destroyQueue.RemoveAll(d => d.due <= Time.time);
            foreach (var d in due) if (d.obj) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.LiveComponents().Reverse().ToArray()) DestroyComponent(c, true);
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
                go._destroyed = true;
                _objects.Remove(go);
            }
            else if (obj is Component c && c is not Transform) DestroyComponent(c, false);
            else obj._destroyed = true;
        }

        static void DestroyComponent(Component c, bool withObject)
        {
            if (c is Behaviour b)
            {
                CallDisable(b);
                if (b._awoken) SendMessage(b, "OnDestroy");
            }
            else if (c.gameObject.activeInHierarchy && !(c is Transform)) SendMessage(c, "OnDestroy");
            if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); CancelInvoke(mb, null); }
            c._destroyed = true;
            if (!withObject) c.gameObject._components.Remove(c);
        }

        static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            foreach (var c in go._components) c._destroyed = true;
        }

        // ---- lifecycle ----
        internal static void AwakeAndEnable(Component c)
        {
            if (c is Behaviour b)
            {
                if (!b._awoken) { b._awoken = true; SendMessage(b, "Awake"); }
                if (b.enabled && !b._destroyed && b.gameObject.activeInHierarchy && !b._enabledCalled) CallEnable(b);
            }
            else if (c is IEngineAwake a) Guard(a.EngineAwake);
        }

        internal static void CallEnable(Behaviour b)
        {
            b._enabledCalled = true;
            SendMessage(b, "OnEnable");
        }

        internal static void CallDisable(Behaviour b)
        {
            if (!b._enabledCalled) return;
            b._enabledCalled = false;
            SendMessage(b, "OnDisable");
        }

        internal static void HierarchyActivationChanged(GameObject root, bool nowActive)
        {
            foreach (var g in root.SelfAndDescendants(true).ToArray())
            {
                if (g.activeInHierarchy != nowActive) continue;
                foreach (var c in g.LiveComponents().ToArray())
                {
                    if (nowActive) AwakeAndEnable(c);
                    else if (c is Behaviour b)
                    {
                        CallDisable(b);
                        if (b is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                    }
                }
            }
        }

        static void RunStarts()
        {
            foreach (var b in Behaviours().OfType<Behaviour>()) EnsureStarted(b);
        }

        static bool EnsureStarted(Behaviour b)
        {
            if (!b.isActiveAndEnabled || b._destroyed) return false;
            if (!b._started) { b._started = true; SendMessage(b, "Start"); }
            return !b._destroyed && b.isActiveAndEnabled;
        }

        static void ForEachBehaviour(string message)
        {
            foreach (var b in Behaviours().OfType<MonoBehaviour>())
                if (EnsureStarted(b) && FindMethod(b.GetType(), message) != null) SendMessage(b, message);
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
            return _methods[(type, name)] = m;
        }

        /// <summary>Calls the named method (public or private, without or with one argument) if the object has one.</summary>
        public static bool SendMessage(Object target, string name, object arg = null)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { ps[0].ParameterType.IsInstanceOfType(arg) || arg == null && !ps[0].ParameterType.IsValueType ? arg : ConvertArg(arg, ps[0].ParameterType) };
            Guard(() => m.Invoke(target, args));
            return true;
        }

        static object ConvertArg(object arg, Type t)
        {
            if (arg == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsEnum) return arg is string s ? Enum.Parse(t, s) : Enum.ToObject(t, arg);
            return Convert.ChangeType(arg, t, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Runs game code the way Unity does: an exception is logged and the frame goes on.</summary>
        internal static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
            co.Stack.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in _coroutines.Where(c => c.Owner == (object)owner && match(c)).ToArray()) { c.Done = true; _coroutines.Remove(c); }
        }

        static void TickCoroutines(Func<Coroutine, bool> phase)
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (co.Done) continue;
                if (co.Owner._destroyed || !co.Owner.gameObject.activeInHierarchy) { co.Done = true; _coroutines.Remove(co); continue; }
                if (!phase(co) || !Ready(co)) continue;
                Advance(co);
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.Waiting)
            {
                case WaitForSeconds _: return Time.time >= co.ResumeAt;
                case Coroutine other: return other.Done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return true;
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                var top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; co.Stack.Clear(); }
                if (!moved)
                {
                    if (co.Stack.Count > 0) co.Stack.Pop();
                    if (co.Stack.Count == 0) { co.Done = true; _coroutines.Remove(co); }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && y is not CustomYieldInstruction) { co.Stack.Push(nested); continue; }
                co.Waiting = y;
                if (y is WaitForSeconds w) co.ResumeAt = Time.time + w.Seconds;
                if (y is CustomYieldInstruction cy && !cy.keepWaiting) continue;
                return;
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            if (FindMethod(owner.GetType(), name) == null) { Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{name} couldn't be called."); return; }
            _invokes.Add((owner, name, Time.time + time, rate));
        }
        internal static void CancelInvoke(MonoBehaviour owner, string name) => _invokes.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name));

        static void RunInvokes()
        {
            while (true)
            {
                int idx = -1;
                for (int i = 0; i < _invokes.Count; i++)
                    if (_invokes[i].due <= Time.time && (idx < 0 || _invokes[i].due < _invokes[idx].due)) idx = i;
                if (idx < 0) return;
                var inv = _invokes[idx];
                if (inv.rate > 0) _invokes[idx] = (inv.owner, inv.name, inv.due + inv.rate, inv.rate); else _invokes.RemoveAt(idx);
                if (inv.owner._destroyed) { CancelInvoke(inv.owner, null); continue; }
                SendMessage(inv.owner, inv.name);
            }
        }
    }

    /// <summary>An engine component that advances its own state each frame (Animator, AudioSource, ...).</summary>
    internal interface IEngineTick { void Tick(float deltaTime); }
    /// <summary>An engine component (not a Behaviour) that sets itself up when its object becomes active.</summary>
    internal interface IEngineAwake { void EngineAwake(); }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress stays at 0.9 until the operation is done, where Unity's value rises from 0
        /// while the work runs.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;
        /// <summary>
        /// The priority is stored but not read anywhere here, while Unity uses it to order pending
        /// asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// A handler added after Finish has run is never called here, whereas Unity calls a handler
        /// at once when it is added to an operation that has already completed.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal Action OnComplete;
        internal int StartFrame = Time.frameCount;
        internal virtual void Tick()
        {
            if (Time.frameCount <= StartFrame || !allowSceneActivation) return;
            Engine.PendingOperations.Remove(this);
            OnComplete?.Invoke();
            Finish();
        }
        internal void Finish() { isDone = true; completed?.Invoke(this); }
    }
}
