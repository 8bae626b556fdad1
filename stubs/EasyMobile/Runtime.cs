// Stand-in for EasyMobile's runtime object: a hidden, kept GameObject that holds the plug-in's state for one engine run
// and delivers the store and ad answers on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace EasyMobile
{
    internal class EasyMobileRuntime : MonoBehaviour
    {
        static EasyMobileRuntime _current;

        // Purchasing
        internal int PurchasingState;   // 0 not started, 1 initializing, 2 initialized
        internal readonly Dictionary<string, Product> Products = new Dictionary<string, Product>();
        internal readonly HashSet<string> Owned = new HashSet<string>();
        internal bool PayNext;
        // Advertising
        internal readonly IronSourceClientImpl IronSourceClient = new IronSourceClientImpl();
        internal bool BannerShown;
        // Notifications
        internal readonly List<NotificationRequest> Scheduled = new List<NotificationRequest>();

        readonly List<(int frame, Action action)> _later = new List<(int, Action)>();

        /// <summary>The state of this engine run; a reset engine (a new test) starts with a fresh one.</summary>
        internal static EasyMobileRuntime Current
        {
            get
            {
                if (_current == null)
                {
                    var go = new GameObject("EasyMobile");
                    DontDestroyOnLoad(go);
                    _current = go.AddComponent<EasyMobileRuntime>();
                }
                return _current;
            }
        }

        /// <summary>Runs the action on a later frame than this one.</summary>
        internal void Later(Action action) => _later.Add((Time.frameCount, action));

        void Update()
        {
            var due = _later.FindAll(l => l.frame < Time.frameCount);
            _later.RemoveAll(l => l.frame < Time.frameCount);
            foreach (var l in due) Engine.Guard(l.action);
        }
    }
}
