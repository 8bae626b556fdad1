using UnityEngine;

namespace DigitalRuby.RainMaker
{
    /// <summary>
    /// Adds a looping AudioSource to the script's object and eases its volume toward TargetVolume;
    /// Update must be called every frame for this to happen.
    /// </summary>
    public class LoopingAudioSource
    {
        public LoopingAudioSource(MonoBehaviour script, AudioClip clip)
        {
            AudioSource = script.gameObject.AddComponent<AudioSource>();
            AudioSource.loop = true;
            AudioSource.clip = clip;
            AudioSource.playOnAwake = false;
            AudioSource.volume = 0.0f;
            AudioSource.Stop();
            TargetVolume = 1.0f;
        }
        public AudioSource AudioSource { get; private set; }
        public float TargetVolume { get; private set; }

        /// <summary>
        /// Play the sound
        /// </summary>
        /// <param name="targetVolume">Target volume to ramp up to</param>
        public void Play(float targetVolume)
        {
            // Only a stopped source restarts from silence; a playing one keeps its volume and just
            // gets a new target.
            if (!AudioSource.isPlaying)
            {
                AudioSource.volume = 0.0f;
                AudioSource.Play();
            }
            TargetVolume = targetVolume;
        }

        /// <summary>
        /// Used to fade the sound out and stop the audio source
        /// </summary>
        public void Stop()
        {
            TargetVolume = 0.0f;
        }

        /// <summary>
        /// Must call this method every frame to fade the sound and update things
        /// </summary>
        public void Update()
        {
            if (AudioSource.isPlaying)
            {
                // Each frame closes a deltaTime fraction of the gap: at 60 fps, volume 0 toward 1
                // becomes about 0.0167.
                float volume = Mathf.Lerp(AudioSource.volume, TargetVolume, Time.deltaTime);
                AudioSource.volume = volume;
                // Stop() only sets the target; the source stops once the volume is exactly 0.
                if (volume == 0.0f)
                {
                    AudioSource.Stop();
                }
            }
        }
    }
}
