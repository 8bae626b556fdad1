// Stand-in for Input: touches and the mouse, fed by the host's `drag` (and by tests), one frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int fingerId { get; set; }
    }

    public static class Input
    {
        static readonly Queue<Touch?> _feed = new Queue<Touch?>();
        static Touch? _current;
        static bool _down, _up, _held;

        internal static void Reset() { _feed.Clear(); _current = null; _down = _up = _held = false; mousePosition = Vector3.zero; }

        /// <summary>Queues a touch from one screen point to another: Began, Moved over several frames, Ended.</summary>
        public static void FeedDrag(Vector2 from, Vector2 to, int frames = 20)
        {
            _feed.Enqueue(new Touch { position = from, phase = TouchPhase.Began });
            for (int i = 1; i <= frames; i++)
            {
                var p = Vector2.Lerp(from, to, (float)i / frames);
                _feed.Enqueue(new Touch { position = p, phase = TouchPhase.Moved });
            }
            _feed.Enqueue(new Touch { position = to, phase = TouchPhase.Ended });
            _feed.Enqueue(null);
        }

        public static bool IsFeeding => _feed.Count > 0;

        internal static void BeginFrame()
        {
            _current = _feed.Count > 0 ? _feed.Dequeue() : null;
            _down = _current?.phase == TouchPhase.Began;
            _up = _current?.phase == TouchPhase.Ended;
            _held = _current != null && !_up;
            if (_current != null) mousePosition = _current.Value.position;
        }

        public static int touchCount => _current == null ? 0 : 1;
        public static Touch GetTouch(int index) => _current.Value;
        public static Touch[] touches => _current == null ? new Touch[0] : new[] { _current.Value };
        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => button == 0 && _down;
        public static bool GetMouseButtonUp(int button) => button == 0 && _up;
        public static bool GetMouseButton(int button) => button == 0 && (_held || _down);
        /// <summary>
        /// Always false in this stub, unlike Unity, which reports a key pressed this frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => false;
        public static Gyroscope gyro { get; } = new Gyroscope();
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        /// <summary>
        /// Always identity here, unlike Unity, which reports the device's orientation while the
        /// gyro is enabled.
        /// </summary>
        public Quaternion attitude => Quaternion.identity;
    }
}
