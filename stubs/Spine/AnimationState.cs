// Stand-in for the Spine runtime's AnimationState and TrackEntry: per-track entries advanced by time, firing Start/Event/Complete/End.
using System.Collections.Generic;

namespace Spine
{
    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        internal int TrackIndex;
        public bool Loop;
        public float TimeScale = 1;
        public float Alpha = 1;
        /// <summary>Seconds this entry has played, scaled by its TimeScale; the callers may set it to scrub.</summary>
        public float TrackTime;
        /// <summary>Queued entries: seconds of the previous entry's TrackTime after which this one starts.</summary>
        internal float Delay;
        internal TrackEntry Next;
        internal bool Completed;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

        public event TrackEntryDelegate Start, End, Complete;
        public event TrackEntryEventDelegate Event;

        public float TimeScale = 1;

        static readonly Animation EmptyAnimation = new Animation("<empty>", 0);
        readonly SkeletonData _data;
        readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        internal AnimationState(SkeletonData data) { _data = data; }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < _tracks.Count ? _tracks[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) => Set(trackIndex, Find(animationName), loop);

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration) => Set(trackIndex, EmptyAnimation, false);

        TrackEntry Set(int trackIndex, Animation animation, bool loop)
        {
            var entry = new TrackEntry { Animation = animation, Loop = loop, TrackIndex = trackIndex };
            Replace(trackIndex, entry);
            return entry;
        }

        /// <summary>Queues after the track's last entry; a delay of zero or less counts from that entry's end.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var animation = Find(animationName);
            var last = GetCurrent(trackIndex);
            if (last == null) return Set(trackIndex, animation, loop);
            while (last.Next != null) last = last.Next;
            if (delay <= 0) delay = System.Math.Max(0, delay + last.Animation.Duration);
            var entry = new TrackEntry { Animation = animation, Loop = loop, TrackIndex = trackIndex, Delay = delay };
            last.Next = entry;
            return entry;
        }

        public void ClearTracks()
        {
            for (int i = 0; i < _tracks.Count; i++) ClearTrack(i);
        }

        public void ClearTrack(int trackIndex)
        {
            var old = GetCurrent(trackIndex);
            if (old == null) return;
            _tracks[trackIndex] = null;
            End?.Invoke(old);
        }

        /// <summary>Advances every track: events whose time is passed (per loop), Complete at each loop end, queued entries.</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < _tracks.Count; i++)
            {
                var entry = _tracks[i];
                if (entry == null) continue;
                if (!Advance(entry, delta * entry.TimeScale)) continue;
                var next = entry.Next;
                if (next != null && entry.TrackTime >= next.Delay) Replace(i, next);
            }
        }

        // Returns false once a callback has replaced or cleared the entry.
        bool Advance(TrackEntry entry, float dt)
        {
            float duration = entry.Animation.Duration, from = entry.TrackTime, to = from + dt;
            entry.TrackTime = to;
            if (dt <= 0) return true;
            if (duration <= 0)
            {
                if (entry.Completed && !entry.Loop) return true;
                entry.Completed = true;
                return Fire(entry, 0, 0, true) && Completed(entry);
            }
            if (!entry.Loop)
            {
                if (from >= duration) return true;
                bool ends = to >= duration;
                if (!Fire(entry, from, ends ? duration : to, ends)) return false;
                if (ends) { entry.Completed = true; return Completed(entry); }
                return true;
            }
            // Looping: one pass per loop crossed (loop ends computed the same way each frame, so none is passed twice).
            int loop = (int)System.Math.Floor(from / duration);
            if (from >= (loop + 1) * duration) loop++;
            for (float t = from; ; loop++)
            {
                float loopStart = loop * duration, loopEnd = (loop + 1) * duration;
                bool ends = to >= loopEnd;
                if (!Fire(entry, t - loopStart, ends ? duration : to - loopStart, ends)) return false;
                if (!ends) return true;
                if (!Completed(entry)) return false;
                t = loopEnd;
                if (t >= to) return true;
            }
        }

        // Fires the events with lo <= time < hi (or time == hi at an end); false once a callback has replaced the entry.
        bool Fire(TrackEntry entry, float lo, float hi, bool includeEnd)
        {
            foreach (var e in entry.Animation.Events)
            {
                if (e.Time < lo || e.Time > hi || e.Time == hi && !includeEnd) continue;
                Event?.Invoke(entry, e);
                if (GetCurrent(entry.TrackIndex) != entry) return false;
            }
            return true;
        }

        bool Completed(TrackEntry entry)
        {
            Complete?.Invoke(entry);
            return GetCurrent(entry.TrackIndex) == entry;
        }

        void Replace(int trackIndex, TrackEntry entry)
        {
            while (_tracks.Count <= trackIndex) _tracks.Add(null);
            var old = _tracks[trackIndex];
            _tracks[trackIndex] = entry;
            if (old != null) End?.Invoke(old);
            Start?.Invoke(entry);
        }

        Animation Find(string animationName) =>
            _data.FindAnimation(animationName) ?? throw new System.ArgumentException("Animation not found: " + animationName, nameof(animationName));
    }
}
