/*
 * Plays UI and game sound effects through two AudioSources on one persistent object. The first
 * plays one-shot clips, and the second plays a single looping clip until it is replaced or
 * StopLoopedSound is called. The Effects overload maps an enum value to a clip from the game
 * config, and the clip overloads pick one clip at random from a list. Every path ends in
 * PlaySound, either directly or through the WaitAndPlay coroutine when a delay is given.
 */
using System.Collections;
using UnityEngine;

public class SoundManager : Singleton<SoundManager>
{
    public      AudioClip       TestSound;

    /// <summary>
    /// Source for one-shot clips; PlayOneShot lets several clips overlap on it.
    /// </summary>
    private                         AudioSource     _audioSource;
    /// <summary>
    /// Source for the looping clip; assigning a new clip replaces whatever loops now.
    /// </summary>
    private                         AudioSource     _audioSourceSecond;

    private void Awake()
    {
        AudioSource[] audioSources = GetComponents<AudioSource>();
        // With no sources present, both are created and routed to the first mixer group matching
        // "Sound". An object that already has sources must carry at least two: the first is used
        // for one-shots, and the second keeps whatever loop setting it has.
        if(audioSources.Length == 0)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.outputAudioMixerGroup = Singleton<GameManager>.Instance.Config.GameSettings.AudioMixer.FindMatchingGroups("Sound")[0];
            _audioSourceSecond = gameObject.AddComponent<AudioSource>();
            _audioSourceSecond.outputAudioMixerGroup = Singleton<GameManager>.Instance.Config.GameSettings.AudioMixer.FindMatchingGroups("Sound")[0];
            _audioSourceSecond.loop = true;
        }
        else
        {
            _audioSource = audioSources[0];
            _audioSourceSecond = audioSources[1];
        }
    }

    private void Start()
    {
        //	Singleton 
        DontDestroyOnLoad(gameObject);

        if (Singleton<SoundManager>.Instance != this)
        {
            Destroy(gameObject);
        }


    }

    #region Sounds
    [ContextMenu("Test Sound")]
    public void Test()
    {
        PlayEffect(TestSound);
    }

    public void PlaySound(AudioClip sound, AudioClip looping_sound, float volume_scale = 1f, float pitch_from = 0f, float pitch_to = 0f)
    {
        // Random.Range with floats includes both ends, and the offset is added to 1. So pitch_from
        // -0.1 and pitch_to 0.1 give a pitch between 0.9 and 1.1, and the defaults give 1.
        var pitch = UnityEngine.Random.Range(pitch_from, pitch_to);
        if (sound != null)
        {
            _audioSource.PlayOneShot(sound, volume_scale);
            _audioSource.pitch = 1f + pitch;
        }

        if(looping_sound != null)
        {
            _audioSourceSecond.clip = looping_sound;
            // Volume is set on the looping source itself, while the one-shot passes its scale only
            // to that shot.
            _audioSourceSecond.volume = volume_scale;
            _audioSourceSecond.pitch = 1f + pitch;
            _audioSourceSecond.Play();
        }
    }

    public void PlayEffect(string name)
    {
        // Enum.Parse is case-sensitive here and throws for a name that is not an Effects member.
        PlayEffect((Effects)System.Enum.Parse(typeof(Effects), name));
    }

    [System.Serializable]
    public enum Effects
    {
        None,
        Click,
        Win,
        Lost,
        RewardGold,
        RewardCharacter,
        Purchase,
        RouletteGold,
        RouletteCharacter,
        OpenDaily,
        UnlockDaily,
        MoveToNextDayDaily,
        ErrorVariant1,
        ErrorVariant2,
        RewardSound,
        AchivementSound
    }

    public void PlayEffect(Effects effect_type, float volumeScale = 1f, float wait_time = 0)
    {
        AudioClip sound = null;
        AudioClip looping_sound = null;
        if (wait_time > 0)
        {
            Debug.Log("Wait " + wait_time + "s and Play Sound: " + effect_type);
        }
        else
        {
            Debug.Log("Play Sound: " + effect_type);
        }
        // Only Lost is played as a loop, and it keeps looping until StopLoopedSound. None and
        // unmatched values leave both clips null, and PlaySound skips null clips, so nothing
        // plays.
        switch (effect_type)
        {
            case Effects.Click: sound = Singleton<GameManager>.Instance.Config.GameSettings.ClickSound; break;
            case Effects.Win: sound = Singleton<GameManager>.Instance.Config.GameSettings.WinPlayerAfterBattleSound; break;
            case Effects.Lost: looping_sound = Singleton<GameManager>.Instance.Config.GameSettings.LostSound; break;
            case Effects.ErrorVariant1: sound = Singleton<GameManager>.Instance.Config.GameSettings.Error1Sound; break;
            case Effects.ErrorVariant2: sound = Singleton<GameManager>.Instance.Config.GameSettings.Error2Sound; break;
            case Effects.RewardSound: sound = Singleton<GameManager>.Instance.Config.GameSettings.RewardSound; break;
            case Effects.RewardGold: sound = Singleton<GameManager>.Instance.Config.GameSettings.RewardGoldSound; break;
            case Effects.RewardCharacter: sound = Singleton<GameManager>.Instance.Config.GameSettings.RewardCharacterSound; break;
            case Effects.Purchase: sound = Singleton<GameManager>.Instance.Config.GameSettings.PurchaseSound; break;
            case Effects.OpenDaily: sound = Singleton<GameManager>.Instance.Config.GameSettings.OpenDaily; break;
            case Effects.MoveToNextDayDaily: sound = Singleton<GameManager>.Instance.Config.GameSettings.MoveToNextDayDaily; break;
            case Effects.UnlockDaily: sound = Singleton<GameManager>.Instance.Config.GameSettings.UnlockDaily; break;
            case Effects.RouletteGold:
                Debug.Log("Playing roulette gold");
                sound = Singleton<GameManager>.Instance.Config.GameSettings.RouletteGoldSound;
                break;
            case Effects.RouletteCharacter:
                Debug.Log("Playing roulette char");
                sound = Singleton<GameManager>.Instance.Config.GameSettings.RouletteCharacterSound;
                break;
            case Effects.AchivementSound: sound = Singleton<GameManager>.Instance.Config.GameSettings.AchivementSound; break;
        }

        if (wait_time > 0)
        {
            // The delayed path starts a coroutine on this object, so the sound is dropped if the
            // object is destroyed first.
            StartCoroutine(WaitAndPlay(sound, looping_sound, volumeScale, wait_time));
        }
        else
        {
            PlaySound(sound, looping_sound, volumeScale);
        }
    }

    public IEnumerator WaitAndPlay(AudioClip sound, AudioClip looping_sound, float volume_scale = 1f, float wait_time = 0, float pitch_from = 0f, float pitch_to = 0f)
    {
        if (wait_time > 0)
        {
            yield return new WaitForSeconds(wait_time);
        }
        PlaySound(sound, looping_sound, volume_scale, pitch_from, pitch_to);

        yield return null;
    }

    public void StopLoopedSound()
    {
        _audioSourceSecond.Stop();
    }
    #endregion

    #region Effect

    /// <summary>
    /// Воспроизводит звук из списка.
    /// </summary>
    public void PlayEffect(AudioClip[] sounds, float volume_scale = 1f, float wait_time = 0, float pitchFrom = 0f, float pitchTo = 0f)
    {
        // Does nothing when the list is null or empty or the one-shot source is missing.
        if (_audioSource != null && sounds != null && sounds.Length > 0)
        {
            // The int overload of Random.Range excludes its upper bound, so with 3 clips the index
            // is 0, 1 or 2.
            AudioClip sound = sounds[UnityEngine.Random.Range(0, sounds.Length)];
            if (wait_time > 0)
            {
                StartCoroutine(WaitAndPlay(sound, null, volume_scale, wait_time, pitchFrom, pitchTo));
            }
            else
            {
                PlaySound(sound, null, volume_scale, pitchFrom, pitchTo);
            }
        }
    }

    /// <summary>
    /// Воспроизводит звуковой эффект. Если есть задержка в воспроизведении - используется метод WaitAndPlay
    /// </summary>
    public void PlayEffect(AudioClip sound, float volumeScale = 1f, float wait_time = 0, float pitchFrom = 0f, float pitchTo = 0f)
    {
        if (sound != null)
        {
            // Wraps the clip in a one-element array so the list overload handles delay and pitch.
            AudioClip[] _sounds = { sound };
            PlayEffect(_sounds, volumeScale, wait_time, pitchFrom, pitchTo);
        }
    }

    #endregion
}
