// Stand-in for Unity's Animator: parameters, and per trigger/bool a clip (Assets/Animators/<name>.json) that sets fields along curves and calls animation events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// A controller read once from Assets/Animators/&lt;name&gt;.json:
    /// <c>{ "parameters": [ { "name": "End", "type": "Trigger", "clip": { "duration": 1, "events": [ {"time": 1, "function": "Close", "arg": ...} ],
    /// "curves": [ {"field": "RouletteScreen.AnimationValue", "keys": [[0, 0], [1, 1]]} ] } }, { "name": "IsShow", "type": "Bool", "default": false } ] }</c>
    /// An optional <c>"entry": {clip}</c> is the default state's clip, played each time the Animator is enabled.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal sealed class Clip
        {
            public string Name;
            public float Duration;
            public List<(float time, string function, object arg)> Events = new List<(float, string, object)>();
            public List<(string component, string field, AnimationCurve curve)> Curves = new List<(string, string, AnimationCurve)>();
        }

        static readonly Dictionary<string, RuntimeAnimatorController> _cache = new Dictionary<string, RuntimeAnimatorController>();
        internal readonly HashSet<int> TrueByDefault = new HashSet<int>();
        internal readonly Dictionary<int, Clip> Clips = new Dictionary<int, Clip>();
        internal Clip Entry;

        internal static RuntimeAnimatorController Load(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_cache.TryGetValue(name, out var c)) return c;
            var file = Path.Combine(Resources.AssetsRoot, "Animators", name + ".json");
            if (!File.Exists(file))
            {
                Debug.LogWarning("Animator: no controller " + file);
                return _cache[name] = null;
            }
            c = new RuntimeAnimatorController { name = name };
            using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            foreach (var p in doc.RootElement.GetProperty("parameters").EnumerateArray())
            {
                var pname = p.GetProperty("name").GetString();
                int id = Animator.StringToHash(pname);
                if (p.TryGetProperty("default", out var d) && d.ValueKind == JsonValueKind.True) c.TrueByDefault.Add(id);
                if (p.TryGetProperty("clip", out var ce)) c.Clips[id] = ReadClip(pname, ce);
            }
            if (doc.RootElement.TryGetProperty("entry", out var entry)) c.Entry = ReadClip("entry", entry);
            return _cache[name] = c;
        }

        static Clip ReadClip(string name, JsonElement e)
        {
            var clip = new Clip { Name = name, Duration = e.TryGetProperty("duration", out var d) ? d.GetSingle() : 0 };
            if (e.TryGetProperty("events", out var evs))
                foreach (var ev in evs.EnumerateArray())
                {
                    object arg = null;
                    if (ev.TryGetProperty("arg", out var a))
                        arg = a.ValueKind switch
                        {
                            JsonValueKind.String => a.GetString(),
                            JsonValueKind.Number => a.GetSingle(),
                            JsonValueKind.True => true,
                            JsonValueKind.False => false,
                            _ => null
                        };
                    clip.Events.Add((ev.GetProperty("time").GetSingle(), ev.GetProperty("function").GetString(), arg));
                }
            clip.Events = clip.Events.OrderBy(x => x.time).ToList();   // stable: equal times keep the data order
            if (e.TryGetProperty("curves", out var cvs))
                foreach (var cv in cvs.EnumerateArray())
                {
                    var field = cv.GetProperty("field").GetString();
                    int dot = field.LastIndexOf('.');
                    var keys = cv.GetProperty("keys").EnumerateArray().Select(k => new Keyframe(k[0].GetSingle(), k[1].GetSingle())).ToArray();
                    clip.Curves.Add((field.Substring(0, dot), field.Substring(dot + 1), new AnimationCurve(keys)));
                }
            return clip;
        }
    }

    public class Animator : Behaviour, IEngineTick
    {
        /// <summary>The controller's name under Assets/Animators (set by prefab data).</summary>
        [SerializeField] string m_Controller = "";
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        RuntimeAnimatorController _controller;
        bool _loaded;
        RuntimeAnimatorController.Clip _clip;
        float _clipTime;
        int _eventsFired;

        /// <summary>
        /// Unlike Unity's Animator, where runtimeAnimatorController can also be set, here it can
        /// only be read: the named JSON controller is loaded once, on first use, and a missing file
        /// stays null.
        /// </summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get
            {
                if (!_loaded) { _loaded = true; _controller = RuntimeAnimatorController.Load(m_Controller); }
                return _controller;
            }
        }

        // Enabling the Animator starts its default state's clip.
        void OnEnable()
        {
            if (runtimeAnimatorController?.Entry == null) return;
            _clip = runtimeAnimatorController.Entry;
            _clipTime = 0;
            _eventsFired = 0;
        }

        /// <summary>A fixed hash of the name (FNV-1a), the same in every run.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name) { h ^= ch; h *= 16777619; }
            return (int)h;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>Starts the trigger's clip, unless that clip is already playing (a state has no transition to itself).</summary>
        public void SetTrigger(int id) { if (_clip == null || StringToHash(_clip.Name) != id) StartClip(id); }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        /// <summary>
        /// No transition conditions are checked here: a bool going from false to true starts its
        /// clip, and setting it to false leaves the current clip running.
        /// </summary>
        public void SetBool(int id, bool value)
        {
            bool was = GetBool(id);
            _bools[id] = value;
            if (value && !was) StartClip(id);
        }

        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) =>
            _bools.TryGetValue(id, out var v) ? v : runtimeAnimatorController != null && runtimeAnimatorController.TrueByDefault.Contains(id);

        void StartClip(int id)
        {
            if (runtimeAnimatorController == null || !runtimeAnimatorController.Clips.TryGetValue(id, out var clip)) return;
            _clip = clip;
            _clipTime = 0;
            _eventsFired = 0;
        }

        /// <summary>
        /// Unlike Unity's states, each clip plays once with no looping or blending: curves are
        /// sampled at a time clamped to the duration, each event fires once in time order, and the
        /// clip is dropped when its duration is reached.
        /// </summary>
        void IEngineTick.Tick(float deltaTime)
        {
            var clip = _clip;
            if (clip == null || !enabled) return;
            _clipTime += deltaTime;
            float t = Mathf.Min(_clipTime, clip.Duration);
            foreach (var (component, field, curve) in clip.Curves) SetField(component, field, curve.Evaluate(t));
            var events = clip.Events;
            while (_eventsFired < events.Count && events[_eventsFired].time <= _clipTime)
            {
                var (_, function, arg) = events[_eventsFired++];
                if (!gameObject.LiveComponents().Any(c => Engine.FindMethod(c.GetType(), function) != null))
                    Debug.LogError($"AnimationEvent '{function}' on animation '{clip.Name}' has no receiver! Are you missing a component?");
                gameObject.SendMessage(function, arg);
                if (_clip != clip || _destroyed) return;   // the event started another clip or destroyed the object
            }
            if (_clipTime >= clip.Duration) _clip = null;
        }

        void SetField(string componentType, string member, float value)
        {
            var target = gameObject.GetComponent(componentType);
            if (target == null) return;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var f = type.GetField(member, flags);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType)); return; }
                var p = type.GetProperty(member, flags);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType)); return; }
            }
        }

        static object Convert(float value, Type t) =>
            t == typeof(bool) ? value != 0 : System.Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
    }
}
