// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners and persistent calls wired in prefab data
// as "<Component>.<Method>[:arg]".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public GameObject Owner;
        public string Call;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(GameObject owner, string call) => m_PersistentCalls.Add(new PersistentCall { Owner = owner, Call = call });

        /// <summary>
        /// Unlike Unity, which stores a target object and method for each persistent call, this
        /// stub resolves the target at invoke time by type name, searching the owner, its parents,
        /// its root's tree and then the scene. It logs an error and skips the call when no target
        /// or method is found.
        /// </summary>
        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach (var pc in m_PersistentCalls.ToArray())
            {
                var (typeName, method, arg) = Parse(pc.Call);
                var type = DataReader.TypeByName(typeName);
                // The nearest one: on the owner, then up its parents, then anywhere in its tree, then in the scene.
                var target = pc.Owner == null ? null : pc.Owner.GetComponentsInParent<Component>(true).FirstOrDefault(type.IsInstanceOfType)
                    ?? pc.Owner.transform.root.gameObject.SelfAndDescendants(true).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
                target = target ?? Object.FindObjectOfType(type) as Component;
                // A static handler (e.g. a menu's Show) needs no instance.
                var sm = target == null ? type.GetMethod(method, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, Type.EmptyTypes) : null;
                if (sm != null) { Engine.Guard(() => sm.Invoke(null, null)); continue; }
                if (target == null) { Debug.LogError($"UnityEvent: no {typeName} for {pc.Call}"); continue; }
                var m = Engine.FindMethod(type, method);
                if (m == null) { Debug.LogError($"UnityEvent: no method {pc.Call}"); continue; }
                Engine.SendMessage(target, method, arg ?? (m.GetParameters().Length == 1 && dynamicArgs.Length > 0 ? dynamicArgs[0] : null));
            }
        }

        internal static (string type, string method, string arg) Parse(string call)
        {
            string arg = null;
            int colon = call.IndexOf(':');
            if (colon >= 0) { arg = call.Substring(colon + 1); call = call.Substring(0, colon); }
            int dot = call.LastIndexOf('.');
            return (call.Substring(0, dot), call.Substring(dot + 1), arg);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => (_listeners ??= new List<UnityAction>()).Add(call);
        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (var l in (_listeners ?? new List<UnityAction>()).ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => (_listeners ??= new List<UnityAction<T0>>()).Add(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in (_listeners ?? new List<UnityAction<T0>>()).ToArray()) l(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0, T1>> _listeners = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => (_listeners ??= new List<UnityAction<T0, T1>>()).Add(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(new object[] { arg0, arg1 });
            foreach (var l in (_listeners ?? new List<UnityAction<T0, T1>>()).ToArray()) l(arg0, arg1);
        }
    }
}
