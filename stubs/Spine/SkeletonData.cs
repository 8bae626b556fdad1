// Stand-in for the Spine runtime's skeleton data: bones, slots, animations and events read from Assets/Spine/<name>.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Spine
{
    /// <summary>A list whose backing array the callers read directly through Items.</summary>
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[0];
        public int Count;

        internal void Add(T item)
        {
            if (Count == Items.Length) Array.Resize(ref Items, Math.Max(4, Count * 2));
            Items[Count++] = item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return Items[i];
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BoneData
    {
        public string Name { get; }
        internal readonly BoneData Parent;
        internal readonly int Index;
        internal readonly float X, Y;
        internal BoneData(int index, string name, BoneData parent, float x, float y) { Index = index; Name = name; Parent = parent; X = x; Y = y; }
    }

    public class SlotData
    {
        public string Name { get; }
        internal readonly BoneData BoneData;
        internal readonly Attachment SetupAttachment;
        internal SlotData(string name, BoneData boneData, Attachment setupAttachment) { Name = name; BoneData = boneData; SetupAttachment = setupAttachment; }
    }

    public class Attachment
    {
        internal readonly string Name;
        internal Attachment(string name) { Name = name; }
    }

    public class MeshAttachment : Attachment
    {
        /// <summary>Indices of the skeleton bones that weight this mesh.</summary>
        public int[] Bones;
        /// <summary>
        /// Unlike Spine's VertexAttachment bones array, which holds for each vertex a bone count
        /// followed by that many bone indices, this array holds one plain bone index per entry of
        /// the slot's "mesh" list, in the listed order.
        /// </summary>
        internal MeshAttachment(string name, int[] bones) : base(name) { Bones = bones; }
    }

    public class EventData
    {
        public string Name { get; }
        internal EventData(string name) { Name = name; }
    }

    public class Event
    {
        public EventData Data { get; }
        internal readonly float Time;
        /// <summary>
        /// Only the time and event name are kept; Spine's Event also carries int, float and string
        /// values, which this stub has no fields for and Read never reads.
        /// </summary>
        internal Event(float time, EventData data) { Time = time; Data = data; }
    }

    public class Animation
    {
        public string Name { get; }
        public float Duration;
        /// <summary>Events in time order.</summary>
        internal List<Event> Events = new List<Event>();
        internal Animation(string name, float duration) { Name = name; Duration = duration; }
    }

    public class SkeletonData
    {
        internal readonly string Name;
        internal readonly List<BoneData> Bones = new List<BoneData>();
        internal readonly List<SlotData> Slots = new List<SlotData>();
        readonly Dictionary<string, Animation> _animations = new Dictionary<string, Animation>();

        static readonly Dictionary<string, SkeletonData> _cache = new Dictionary<string, SkeletonData>();

        SkeletonData(string name) { Name = name; }

        /// <summary>
        /// A null name gives null here, unlike Spine's runtime, which throws ArgumentNullException.
        /// </summary>
        public Animation FindAnimation(string animationName) =>
            animationName != null && _animations.TryGetValue(animationName, out var a) ? a : null;

        /// <summary>Reads Assets/Spine/&lt;name&gt;.json once; null (with an error logged) when the file is missing.</summary>
        internal static SkeletonData Load(string name)
        {
            if (_cache.TryGetValue(name, out var cached)) return cached;
            var file = Path.Combine(Resources.AssetsRoot, "Spine", name + ".json");
            if (!File.Exists(file))
            {
                Debug.LogError("Spine: no skeleton data " + file);
                return null;
            }
            using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var data = Read(name, doc.RootElement);
            _cache[name] = data;
            return data;
        }

        static SkeletonData Read(string name, JsonElement root)
        {
            var data = new SkeletonData(name);
            var bones = new Dictionary<string, BoneData>();
            if (root.TryGetProperty("bones", out var bs))
                foreach (var b in bs.EnumerateArray())
                {
                    var boneName = b.GetProperty("name").GetString();
                    BoneData parent = null;
                    if (b.TryGetProperty("parent", out var p) && !bones.TryGetValue(p.GetString(), out parent))
                        throw new InvalidDataException($"Spine {name}: bone {boneName} names parent {p.GetString()} before it is defined");
                    var bone = new BoneData(data.Bones.Count, boneName, parent, Number(b, "x"), Number(b, "y"));
                    data.Bones.Add(bone);
                    bones[boneName] = bone;
                }
            if (root.TryGetProperty("slots", out var ss))
                foreach (var s in ss.EnumerateArray())
                {
                    var slotName = s.GetProperty("name").GetString();
                    var boneName = s.GetProperty("bone").GetString();
                    if (!bones.TryGetValue(boneName, out var bone))
                        throw new InvalidDataException($"Spine {name}: slot {slotName} names unknown bone {boneName}");
                    Attachment attachment = null;
                    if (s.TryGetProperty("attachment", out var an) && an.ValueKind == JsonValueKind.String)
                    {
                        if (s.TryGetProperty("mesh", out var mesh))
                        {
                            var indices = new List<int>();
                            foreach (var m in mesh.EnumerateArray())
                                indices.Add(bones.TryGetValue(m.GetString(), out var mb) ? mb.Index
                                    : throw new InvalidDataException($"Spine {name}: mesh of slot {slotName} names unknown bone {m.GetString()}"));
                            attachment = new MeshAttachment(an.GetString(), indices.ToArray());
                        }
                        else attachment = new Attachment(an.GetString());
                    }
                    data.Slots.Add(new SlotData(slotName, bone, attachment));
                }
            var eventData = new Dictionary<string, EventData>();
            if (root.TryGetProperty("animations", out var anims))
                foreach (var a in anims.EnumerateArray())
                {
                    // The duration is read from a "duration" property, or is 0 when there is none;
                    // Spine's JSON loader works it out from the animation's timelines instead.
                    var animation = new Animation(a.GetProperty("name").GetString(), Number(a, "duration"));
                    if (a.TryGetProperty("events", out var evs))
                        foreach (var e in evs.EnumerateArray())
                        {
                            var eventName = e.GetProperty("name").GetString();
                            if (!eventData.TryGetValue(eventName, out var ed)) eventData[eventName] = ed = new EventData(eventName);
                            animation.Events.Add(new Event(Number(e, "time"), ed));
                        }
                    animation.Events = animation.Events.OrderBy(x => x.Time).ToList();
                    data._animations[animation.Name] = animation;
                }
            return data;
        }

        static float Number(JsonElement e, string property) => e.TryGetProperty(property, out var v) ? v.GetSingle() : 0f;
    }
}
