/*
 * Plays a scripted kill sequence on a character's Spine skeleton. A prefab carrying Fatality is
 * instantiated under the character. Activate then subscribes HandleEvent to the skeleton's
 * animation events, prepares an AudioSource on the mixer's first "Sound" group, and can explode
 * the character at once. Each Spine event whose name matches a FatalityTrigger runs that trigger's
 * action once: spawning effects, detaching parts, exploding, enabling ragdoll or playing a sound.
 * The Character overload also aims the camera, plays the fatality animation and schedules
 * EndFatality to record the result and start the battle's end sequence; the SpineController
 * overload does none of these.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Spine;
using UnityEngine.Audio;


/// <summary>
/// One reaction to a named Spine animation event: the action to take, plus the bone, prefab, clip
/// or force that action uses.
/// </summary>
[Serializable]
public class FatalityTrigger
{
    public string EventName;
    public FatailityAction Action;
    public string BoneName;
    public GameObject EffectPrefab;
    public AudioClip SoundClip;
    public Vector2 AppliedForce;
    /// <summary>
    /// Set by ApplyTrigger the first time the trigger fires, so each trigger runs at most once per
    /// Fatality instance.
    /// </summary>
    [HideInInspector]
    public bool Triggered;
}

public class Fatality : MonoBehaviour
{
    /// <summary>
    /// Spine animation name. When empty, no animation plays and its length counts as 0 in the
    /// EndFatality delay.
    /// </summary>
    public string Animation;
    public bool LoopedAnimation;
    public bool ExplodeAtStart;
    [HideInInspector]
    public Character Player;
    public List<FatalityTrigger> Triggers;
    public float AdditionalDelay;
    BattleManager _battleManager;
    SpineController _spineController;
    Spine.Unity.SkeletonAnimation _skeletonAnimation;
    AudioSource _audioSource;

    /// <summary>
    /// Static flag that EndFatality sets to true when the victim is a bot; this class never clears
    /// it.
    /// </summary>
    public static bool WasFatalityForPlayer;

    public static void ApplyFatality(GameObject prefab, Character player)
    {
        IsApplyFatality = true;
        Debug.Log("Applying Fatality");

        // Cleared first, so later projectile hits in CharacterHitbox take the ordinary hit path
        // instead of starting another fatality.
        player.InFatality = false;
        var fatalityObject = GameObject.Instantiate(prefab, player.transform.position, Quaternion.identity, player.transform);
        fatalityObject.GetComponent<Fatality>().Player = player;
        fatalityObject.GetComponent<Fatality>().Activate();
        // The statistics count only fatalities done to bots.
        if (player.IsBot)
        {
            Singleton<StatisticsManager>.Instance.FatalitiesCount++;
        }
    }

    /// <summary>
    /// Variant with no Character: no camera, animation, end-of-game scheduling or statistics, only
    /// event triggers and the optional explosion.
    /// </summary>
    public static void ApplyFatality(GameObject prefab, SpineController spineController)
    {
        var fatalityObject = GameObject.Instantiate(prefab, spineController.transform.position, Quaternion.identity, spineController.transform);
        fatalityObject.GetComponent<Fatality>().Activate(spineController);
    }

    public void Activate()
    {
        _battleManager = BattleManager.Instance;
        _battleManager.CamControl.SetTarget(Player);
        float animationLength = 0;
        if (Animation != string.Empty)
        {
            animationLength = Player.SpineController.FatalityAnimation(Animation, LoopedAnimation);
        }

        _spineController = Player.SpineController;
        _skeletonAnimation = _spineController.GetComponent<Spine.Unity.SkeletonAnimation>();
        // From here on, each Spine event on this skeleton is passed to HandleEvent.
        _skeletonAnimation.state.Event += HandleEvent;

        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
            // A prefab without its own AudioSource gets one, routed to the first mixer group that
            // matches "Sound".
            _audioSource.outputAudioMixerGroup = Singleton<GameManager>.Instance.Config.GameSettings.AudioMixer.FindMatchingGroups("Sound")[0];
        }

        if (ExplodeAtStart)
        {
            _spineController.ExplodeCharacter();
            // After an explosion, the camera follows the pelvis position instead of the character.
            BattleManager.Instance.CamControl.SetTarget(_spineController.Pelvis.position);
        }

        // Invoke finds the method by its name string, so this string must match EndFatality. For
        // example, a 2 s animation with AdditionalDelay 0.5 ends after 2 + 1.5 + 0.5 = 4 s.
        Invoke("EndFatality", animationLength + 1.5f + AdditionalDelay);
    }

    public void Activate(SpineController spineController)
    {
        _spineController = spineController;
        _skeletonAnimation = _spineController.GetComponent<Spine.Unity.SkeletonAnimation>();
        _skeletonAnimation.state.Event += HandleEvent;

        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.outputAudioMixerGroup = Singleton<GameManager>.Instance.Config.GameSettings.AudioMixer.FindMatchingGroups("Sound")[0];
        }

        if (ExplodeAtStart)
        {
            _spineController.ExplodeCharacter();
        }
    }

    void EndFatality()
    {
        // A bot victim counts as the player's fatality: it raises the Fatality game event and a
        // reward. A human victim only hears the fatality sound. Either way, the battle's end
        // sequence starts.
        if (Player.IsBot)
        {
            WasFatalityForPlayer = true;
            Singleton<GameEvents>.Instance.RegisterEvent(Singleton<GameManager>.Instance.Config.GameSettings.GetGameEventByType(GameEventType.Fatality));
            Singleton<PlayerRewardManager>.Instance.IncFatalityNumber();
        }
        else
        {
            Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.FatalitySound);
        }
        _battleManager.StartEndGame();
    }

    void ApplyTrigger(FatalityTrigger trigger)
    {
        // Keeps a trigger from firing again if its event repeats, for example in a looped
        // animation.
        if (trigger.Triggered) return;
        trigger.Triggered = true;
        switch (trigger.Action)
        {
            case FatailityAction.SpawnEffectAtCharacter:
                Effect.CreateEffect(trigger.EffectPrefab, _spineController.transform.position);
                break;
            case FatailityAction.Burn:
                // Burn and Fire need a prefab that carries the matching BurnEffect or FireEffect
                // component.
                var effectBurn = Effect.CreateEffect(trigger.EffectPrefab, _spineController.transform.position);
                effectBurn.GetComponent<BurnEffect>().Activate(_spineController);
                break;
            case FatailityAction.Fire:
                var effect = Effect.CreateEffect(trigger.EffectPrefab, _spineController.transform.position);
                effect.GetComponent<FireEffect>().Activate(_spineController);
                break;
            case FatailityAction.SpawnEffectAtBone:
                // SpawnEffectAtBone places the effect at the bone's current world position and
                // leaves it there. StickEffectToBone parents the effect to the bone's transform,
                // so it follows the bone.
                Effect.CreateEffect(trigger.EffectPrefab, _skeletonAnimation.Skeleton.FindBone(trigger.BoneName).GetWorldPosition(_spineController.transform));
                break;
            case FatailityAction.StickEffectToBone:
                var bone = _spineController.FindBoneTransform(trigger.BoneName);
                Effect.CreateEffect(trigger.EffectPrefab, bone);
                break;
            case FatailityAction.DetachHead:
                _spineController.DetachHead(trigger.AppliedForce);
                break;
            case FatailityAction.DetachBodyPart:
                _spineController.DetachBodyPart(trigger.BoneName, trigger.AppliedForce);
                break;
            case FatailityAction.Explode:
                _spineController.ExplodeCharacter(trigger.AppliedForce);
                break;
            case FatailityAction.EnableRagdoll:
                _spineController.Ragdoll(false);
                break;
            case FatailityAction.PlaySound:
                Debug.Log("Play Sound");
                if (_audioSource != null && trigger.SoundClip != null)
                {
                    Debug.Log("Clip " + trigger.SoundClip.name);
                    _audioSource.PlayOneShot(trigger.SoundClip);
                }
                break;
            default:
                break;
        }
    }

    private void HandleEvent(TrackEntry entry, Spine.Event e)
    {
        // Every trigger whose EventName equals the event's name is applied, so one event can fire
        // several triggers.
        foreach (var trigger in Triggers)
        {
            if(trigger.EventName == e.Data.Name)
            {
                ApplyTrigger(trigger);
            }
        }
    }

    public static bool IsApplyFatality = false;
}
