// Stand-in for Unity audio: clips, sources and the mixer keep state; nothing is heard.
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] float m_Length = 1;
        public float length => m_Length;
    }

    /// <summary>Plays a clip for its length (or until stopped when it loops); one-shots play beside it.</summary>
    public class AudioSource : Behaviour, IEngineTick
    {
        [SerializeField] AudioClip m_audioClip;
        [SerializeField] AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_Volume = 1;
        [SerializeField] float m_Pitch = 1;
        bool _playing;
        float _time;
        readonly List<(AudioClip clip, float left)> _oneShots = new List<(AudioClip, float)>();
        /// <summary>Stand-in only: the one-shot clips still sounding.</summary>
        public AudioClip[] OneShots => _oneShots.Select(o => o.clip).ToArray();

        public AudioClip clip { get => m_audioClip; set => m_audioClip = value; }
        public AudioMixerGroup outputAudioMixerGroup { get => m_OutputAudioMixerGroup; set => m_OutputAudioMixerGroup = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool isPlaying => _playing || _oneShots.Count > 0;

        public void Play()
        {
            if (!isActiveAndEnabled || clip == null) return;
            _playing = true;
            _time = 0;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!isActiveAndEnabled || clip == null) return;
            _oneShots.Add((clip, clip.length));
        }

        public void Stop()
        {
            _playing = false;
            _time = 0;
            _oneShots.Clear();
        }

        // A source that is disabled, or whose object goes inactive, stops.
        void OnDisable() => Stop();

        void IEngineTick.Tick(float deltaTime)
        {
            if (AudioListener.pause) return;
            float dt = Time.unscaledDeltaTime;   // audio runs in real time, whatever Time.timeScale says
            _oneShots.RemoveAll(o => o.left <= dt);
            for (int i = 0; i < _oneShots.Count; i++) _oneShots[i] = (_oneShots[i].clip, _oneShots[i].left - dt);
            if (!_playing) return;
            if (clip == null) { _playing = false; return; }
            _time += dt;
            if (_time < clip.length) return;
            if (loop) _time %= Mathf.Max(clip.length, 1e-3f);
            else Stop();
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset: data names it and the loader makes a blank one. Groups and snapshots exist for any name.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, AudioMixerGroup> _groups = new Dictionary<string, AudioMixerGroup>();
        readonly Dictionary<string, AudioMixerSnapshot> _snapshots = new Dictionary<string, AudioMixerSnapshot>();

        /// <summary>Stand-in only: the snapshot of the last TransitionTo (null until one), for tests to read.</summary>
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!_groups.TryGetValue(subPath, out var g))
                _groups[subPath] = g = new AudioMixerGroup { name = subPath, audioMixer = this };
            return new[] { g };
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!_snapshots.TryGetValue(name, out var s))
                _snapshots[name] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
            return s;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.currentSnapshot = this; }
    }
}
