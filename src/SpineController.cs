/*
 * Drives one Spine-animated character in Unity: it plays one-shot clips that fall back to a
 * looping idle, runs a two-track aiming pose and weapon throw, switches between the animated
 * skeleton and a physics ragdoll, and hides or detaches body parts as they take damage. Awake
 * caches components and Start caches clip durations and subscribes to Spine events. From then on,
 * HandleEvent reacts to animation events by reapplying damage hiding, showing or releasing the
 * cached weapon and playing matching sounds. The flags IsAiming, IsFiring and IsFired are shared
 * by the aim, fire and weapon-destroy methods and by FixedUpdate, which sets the skeleton's
 * horizontal flip from them each physics step. Entering the ragdoll deactivates the skeleton
 * utility and can start a coroutine that waits for the body to settle before Restore brings the
 * animated skeleton back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules;
using UnityEngine;
using UnityEngine.Assertions;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;
using Slot = Spine.Slot;

public class SpineController : MonoBehaviour
{
    /// <summary>
    /// Names of Spine events handled in HandleEvent; each incoming event is compared against these
    /// by name.
    /// </summary>
    [Header("Events")]
    [SpineEvent]
    public string StartAnimationEvent;

    [SpineEvent]
    public string ShowWeaponEvent;

    [SpineEvent]
    public string ThrowWeaponEvent;

    /// <summary>
    /// Clips picked in TryPlaySound by matching both the current animation name and the event name;
    /// the first matching entry wins.
    /// </summary>
    [Header("Sounds")]
    public List<SpineAudioEffect> Sounds;

    /// <summary>
    /// Bone the cached weapon is attached to through its CustomBoneFollower while it is drawn and
    /// aimed.
    /// </summary>
    [Header("Bones")]
    [SpineBone]
    public string WeaponBone;

    [SpineSlot]
    public string TestSlot;

    [Header("Animations")]
    [SpineAnimation]
    public string RiseAnimation;

    /// <summary>
    /// Clip durations like this one are read from the skeleton data in Start and passed as the
    /// delay before idle is queued again.
    /// </summary>
    private float _riseDuration;

    [SpineAnimation]
    public string IdleAnimation;

    [SpineAnimation]
    public string FinishHimAnimation;

    [SpineAnimation]
    public string ShopAnimation;

    private float _shopDuration;

    [SpineAnimation]
    public string WinAnimation;

    private float _winDuration;

    [SpineAnimation]
    public string LoseAnimation;

    private float _loseDuration;

    [SpineAnimation]
    public string FearAnimation;

    private float _fearDuration;

    [SpineAnimation]
    public string FunAnimation;

    private float _funDuration;

    [SpineAnimation]
    public string AngryAnimation;

    private float _angryDuration;

    [SpineAnimation]
    public string IdleTapAnimation;

    private float _idleTapDuration;


    [SpineAnimation]
    public string AimAnimation;


    [SpineAnimation]
    public string DrawAnimation;

    [SpineAnimation]
    public string ThrowAnimation;

    private float _throwDuration;

    /// <summary>
    /// Aim angle in degrees; its sign decides the flip in FixedUpdate while aiming, and its
    /// absolute value, divided by 180 and clamped to 0..1, picks the frame of the frozen aim clip.
    /// </summary>
    public float AimAngle;

    [HideInInspector]
    public bool IsIdle;

    [HideInInspector]
    public bool IsAiming;

    /// <summary>
    /// Set by Fire and never cleared by the throw event, so DestroyWeapon leaves a thrown weapon
    /// alone until StartAim resets it.
    /// </summary>
    [HideInInspector]
    public bool IsFired;

    /// <summary>
    /// True from Fire until the throw event releases the weapon; FixedUpdate uses it to keep the
    /// aim flip during the throw.
    /// </summary>
    [HideInInspector]
    public bool IsFiring;

    /// <summary>
    /// When set, FixedUpdate stops forcing the default flip while the character is neither aiming
    /// nor firing.
    /// </summary>
    public bool DoNotUpdateFlip;

    /// <summary>
    /// The resting flip is the inverse of this value: true here means FlipX is false outside
    /// aiming.
    /// </summary>
    public bool DefaultFlip = true;

    [HideInInspector]
    public Character Character;

    private SkeletonAnimation _skeletonAnimation;

    private SkeletonRagdoll2D _ragdoll;

    /// <summary>
    /// Track 1 entry holding the frozen aim clip; null whenever the character is not aiming.
    /// </summary>
    private Spine.TrackEntry aimTrack;

    /// <summary>
    /// Bit mask with only the "Level" layer set, used by Restore to find ground between the ragdoll
    /// pelvis and the estimated skeleton position.
    /// </summary>
    private LayerMask _groundMask;

    /// <summary>
    /// Guards both Ragdoll overloads so the ragdoll is applied only once until Restore clears it.
    /// </summary>
    public bool InRagdoll;

    public bool DisableRandomInteraction;

    [HideInInspector]
    public bool SoundMuted;

    /// <summary>
    /// Once set by DisableStoppingRagdoll, nothing shown clears it, so WaitUntilStopped will skip
    /// Restore from then on.
    /// </summary>
    private bool _ragdollDontStop;

    public GameObject WeaponPrefab;

    /// <summary>
    /// Weapon instance reused across aims; it is set to null once thrown so later cleanup does not
    /// destroy the flying weapon.
    /// </summary>
    private GameObject _cachedWeapon;

    private AudioSource _audioSource;

    public Transform Pelvis;

    public Transform WeaponOrigin;

    public PhysicsMaterial2D PhysicsMaterial;

    private GameObject _skeletonUtility;

    private DamageMask[] _masks;

    public Vector3 _startPosition;

    public GameObject TestFatalityPrefab;

    /// <summary>
    /// Accumulated damage per slot path of the form "zombie/&lt;bone&gt;", each value capped at 1;
    /// UpdateDamages hides every slot whose name appears as a key.
    /// </summary>
    private Dictionary<string, float> _damages;

    /// <summary>
    /// Makes later Ragdoll and Restore calls hide the head again, because both rebuild the visible
    /// skeleton.
    /// </summary>
    public bool IsHeadDetached;

    private void Awake()
    {
        // The start position is captured before anything moves, so ResetPosition can return here.
        _startPosition = transform.position;
        _damages = new Dictionary<string, float>();
        _skeletonAnimation = GetComponent<SkeletonAnimation>();
        _audioSource = GetComponent<AudioSource>();
        _ragdoll = GetComponent<SkeletonRagdoll2D>();
        // Shifting 1 by the layer index builds a mask that hits only the "Level" layer.
        _groundMask = 1 << LayerMask.NameToLayer("Level");
        _masks = GetComponentsInChildren<DamageMask>(true);
        // A child named "SkeletonUtility-Root" must exist, because the result of Find is
        // dereferenced at once.
        _skeletonUtility = transform.Find("SkeletonUtility-Root").gameObject;
        // The child transform found here replaces any WeaponOrigin assigned in the inspector.
        WeaponOrigin = transform.Find("WeaponOrigin");
    }

    // Use this for initialization
    void Start ()
	{
	    // Each animation name used below must exist in the skeleton data, because Duration is read
	    // directly from the lookup result.
	    _shopDuration = _skeletonAnimation.Skeleton.Data.FindAnimation(ShopAnimation).Duration;
        _riseDuration = _skeletonAnimation.Skeleton.Data.FindAnimation(RiseAnimation).Duration;
        _winDuration = _skeletonAnimation.Skeleton.Data.FindAnimation(WinAnimation).Duration;
        _loseDuration = _skeletonAnimation.Skeleton.Data.FindAnimation(LoseAnimation).Duration;
        _fearDuration = _skeletonAnimation.Skeleton.Data.FindAnimation(FearAnimation).Duration;
        _funDuration = _skeletonAnimation.Skeleton.Data.FindAnimation(FunAnimation).Duration;
        _angryDuration = _skeletonAnimation.Skeleton.Data.FindAnimation(AngryAnimation).Duration;
	    _idleTapDuration = _skeletonAnimation.Skeleton.Data.FindAnimation(IdleTapAnimation).Duration;
        _throwDuration = _skeletonAnimation.Skeleton.Data.FindAnimation(ThrowAnimation).Duration;
        // HandleEvent is subscribed only after the durations and the components from Awake are
        // ready.
        _skeletonAnimation.state.Event += HandleEvent;
	}

    /// <summary>
    /// Logs the bone and object name for trigger contacts with anything outside the "Level" layer;
    /// ground contacts are ignored.
    /// </summary>
    public void TriggerCollision(string bone, Collider2D other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("Level"))
        {
            Debug.Log(bone + " CE2d " +other.gameObject.name);   
        }
    }


    /// <summary>
    /// Sets the flip directly, but FixedUpdate overwrites FlipX on the next physics step unless its
    /// flags leave it alone.
    /// </summary>
    public void Flip(bool do_flip)
    {
        _skeletonAnimation.Skeleton.FlipX = do_flip;
    }

    /// <summary>
    /// Plays the clip on track 0 without queueing idle and returns its length, so the caller can
    /// time what follows.
    /// </summary>
    public float FatalityAnimation(string animation, bool looped = false)
    {
        Debug.LogFormat("Applying animation {0}", animation);
        _skeletonAnimation.AnimationState.SetAnimation(0, animation, looped);

        return _skeletonAnimation.Skeleton.Data.FindAnimation(animation).Duration;
    }

    /// <summary>
    /// An unknown animation name falls back to a looping idle; a known one either loops, or plays
    /// once and then returns to idle.
    /// </summary>
    public void StartAnimation(string animation, bool loop = false)
    {
        var an = _skeletonAnimation.Skeleton.Data.FindAnimation(animation);
        if (an != null)
        {
            if (loop)
            {
                _skeletonAnimation.AnimationState.SetAnimation(0, animation, true);
            }
            else
            {
                SetAnimationAndIdle(animation, _skeletonAnimation.Skeleton.Data.FindAnimation(animation).Duration);
            }
        }
        else
        {
            _skeletonAnimation.AnimationState.SetAnimation(0, IdleAnimation, true);
            
        }
    }

    /// <summary>
    /// Track 0 gets the one-shot clip, then a looping idle is queued to start after the given
    /// delay; passing the clip's own duration makes idle follow right as the clip ends.
    /// </summary>
    public void SetAnimationAndIdle(string animation, float duration)
    {
        _skeletonAnimation.AnimationState.SetAnimation(0, animation, false);
        _skeletonAnimation.AnimationState.AddAnimation(0, IdleAnimation, true, duration);
    }

    public void SetAnimationAndIdle(string animation)
    {
        SetAnimationAndIdle(animation, _skeletonAnimation.Skeleton.Data.FindAnimation(animation).Duration);
    }

    /// <summary>
    /// Event names are checked one after another rather than as exclusive cases, and the sound
    /// lookup runs for every event, including ones that match none of the configured names.
    /// </summary>
    private void HandleEvent(TrackEntry entry, Event e)
    {
        if (e.Data.Name == StartAnimationEvent)
        {
            // Animations can set attachments back on slots, so damage hiding is applied again when
            // the start event fires.
            UpdateDamages();
        }

        if (e.Data.Name == ShowWeaponEvent)
        {
            if (_cachedWeapon != null)
            {
                _cachedWeapon.SetActive(true);
            }

            Debug.Log("Show!");
        }


        if (e.Data.Name == ThrowWeaponEvent)
        {
            if (_cachedWeapon != null)
            {

                // Removing the follower releases the weapon from the bone so it can move on its
                // own after being placed at WeaponOrigin.
                Destroy(_cachedWeapon.GetComponent<CustomBoneFollower>());
                _cachedWeapon.transform.position = WeaponOrigin.position;
                IsFiring = false;
                Character.FinishFire(_cachedWeapon);
                // Clearing the reference hands ownership to Character, so DestroyWeapon and
                // RefreshCachedWeapon no longer touch this instance.
                _cachedWeapon = null;
            }
        }

        TryPlaySound(_skeletonAnimation.AnimationName, e.Data.Name);
    }

    /// <summary>
    /// Does nothing when muted; otherwise it stops at the first entry matching both names, even
    /// when that sound is skipped because the source is already playing.
    /// </summary>
    private void TryPlaySound(string animationName, string eventName)
    {
        if (SoundMuted)
        {
            return;
        }

        foreach (var sound in Sounds)
        {
            if (sound.AnimationName == animationName && sound.EventName == eventName)
            {
                if (!_audioSource.isPlaying)
                {
                    _audioSource.clip = sound.Clip;
                    _audioSource.Play();
                }
                return;
            }
        }
    }

    [ContextMenu("Reset Position")]
    public void ResetPosition()
    {
        transform.position = _startPosition;
    }
    /// <summary>
    /// Destroys the current cached weapon, if any, so the next CreateCachedWeapon call has a fresh
    /// instance to use.
    /// </summary>
    public void RefreshCachedWeapon()
    {
        if (_cachedWeapon != null)
        {
            Destroy(_cachedWeapon.gameObject);
        }
    }

    /// <summary>
    /// Without a WeaponPrefab nothing is created; otherwise the existing instance is reused or a
    /// new one is made, reset, bound to WeaponBone on this skeleton and shown.
    /// </summary>
    private void CreateCachedWeapon()
    {
        if (WeaponPrefab == null)
        {
            return;
        }
        if (_cachedWeapon == null)
        {
            _cachedWeapon = Instantiate(WeaponPrefab);       
        }

        // The prefab must carry both a Projectile and a CustomBoneFollower, since their results
        // are used without null checks.
        _cachedWeapon.GetComponent<Projectile>().Clear();

        var boneFollower = _cachedWeapon.GetComponent<CustomBoneFollower>();
        boneFollower.SkeletonRenderer = _skeletonAnimation;

        // The follower's rotation starts from the prefab's, so a cached weapon reused by a later
        // call is not negated twice, and is negated whenever the skeleton is not flipped.
        boneFollower.rotation = WeaponPrefab.GetComponent<CustomBoneFollower>().rotation;
        if (!_skeletonAnimation.Skeleton.FlipX) {
            boneFollower.rotation = -boneFollower.rotation;
        }
        boneFollower.SetBone(WeaponBone);
        // Running the follower once by hand puts the weapon on the bone in this same frame, before
        // it becomes visible.
        boneFollower.LateUpdate();

        _cachedWeapon.SetActive(true);
    }

    private void DestroyCachedWeapon()
    {
    }

    /// <summary>
    /// Leaves aiming at once, hides the aim track, loops idle, and destroys the weapon right away
    /// unless it was fired.
    /// </summary>
    public void ForceIdle()
    {
        if (IsAiming)
        {
            IsAiming = false;
            if (aimTrack != null)
            {
                aimTrack.Alpha = 0;             
            }
            aimTrack = null;
        }
        _skeletonAnimation.AnimationState.SetAnimation(0, IdleAnimation, true);
        DestroyWeapon();
    }

    /// <summary>
    /// Resets the fire state, prepares the weapon, plays the draw clip on track 0 and freezes the
    /// aim clip on track 1 at a frame chosen from AimAngle.
    /// </summary>
    [ContextMenu("Start Aim")]
    public void StartAim()
    {
        // A pending StopAim, for example one scheduled by FakeAim, would otherwise end this new
        // aim.
        CancelInvoke("StopAim");
        IsFired = false;
        CreateCachedWeapon();
        // Clearing the tracks and returning to the setup pose keeps the previous clip's pose from
        // leaking into the draw.
        _skeletonAnimation.AnimationState.ClearTracks();
        _skeletonAnimation.skeleton.SetBonesToSetupPose();

        _skeletonAnimation.AnimationState.SetAnimation(0, DrawAnimation, false);

        // Time scale 0 freezes the aim clip, so SetAim picks its pose by moving TrackTime; alpha 1
        // mixes it fully over track 0.
        aimTrack = _skeletonAnimation.AnimationState.SetAnimation(1, AimAnimation, false);
        aimTrack.TimeScale = 0;
        aimTrack.Alpha = 1;
        IsAiming = true;

        // These starting angles match the flip rule in FixedUpdate, where a positive angle means
        // FlipX is true, so aiming keeps the current facing.
        if (_skeletonAnimation.skeleton.FlipX)
        {
            AimAngle = 45;
        }
        else
        {
            AimAngle = -45;
        }

        if (aimTrack != null && aimTrack.Animation != null)
        {
            // Example: with AimAngle 45, 1 - 45/180 = 0.75, so the pose is taken at three quarters
            // of the clip; angles of 180 or more in magnitude clamp to frame 0.
            aimTrack.TrackTime = aimTrack.Animation.Duration*(1 - Mathf.Clamp01((Mathf.Abs(AimAngle/180f))));
        }
    }

    /// <summary>
    /// Updates the angle and moves the frozen aim clip to the matching frame; it also cancels a
    /// scheduled StopAim.
    /// </summary>
    public void SetAim(float angle)
    {
        CancelInvoke("StopAim");
        AimAngle = angle;
        if (aimTrack != null && aimTrack.Animation != null)
        {
            aimTrack.TrackTime = aimTrack.Animation.Duration*(1 - Mathf.Clamp01((Mathf.Abs(AimAngle/180f))));
        }
    }

    [ContextMenu("Stop Aim")]
    public void StopAim()
    {
        IsAiming = false;
        if (aimTrack != null)
        {
            aimTrack.Alpha = 0;
        }
        aimTrack = null;

        // Track 0 returns to a looping idle after the aim track's alpha has been set to 0.
        _skeletonAnimation.AnimationState.SetAnimation(0, IdleAnimation, true);

        // The weapon is checked again after 0.1 s, so a StartAim or Fire in between, which sets
        // IsAiming or IsFired, keeps it.
        Invoke("DestroyWeapon", 0.1f);
    }

    /// <summary>
    /// Runs directly from ForceIdle and delayed from StopAim; the weapon survives while aiming or
    /// once fired.
    /// </summary>
    private void DestroyWeapon()
    {
        // We need to destroy weapon unless we throw it. Not to have too NICE shurikens.
        if (_cachedWeapon != null && !IsFired && !IsAiming)
        {
            Destroy(_cachedWeapon);
        }     
    }

    /// <summary>
    /// The flags are set before the throw plays, so FixedUpdate keeps the aim flip and
    /// DestroyWeapon spares the weapon until the throw event hands it off.
    /// </summary>
    public void Fire()
    {
        IsFired = true;
        IsFiring = true;
        IsAiming = false;

        if (aimTrack != null)
        {
            aimTrack.Alpha = 0;
            aimTrack = null;
        }

        SetAnimationAndIdle(ThrowAnimation, _throwDuration);    
    }

    /// <summary>
    /// Picks one of four reactions, plays it and then idle, and returns its length for the caller
    /// to wait on.
    /// </summary>
    [ContextMenu("Greetings")]
    public float Greetings()
    {
        // The integer overload excludes the upper bound, so the result is 0 to 3.
        var randoms = UnityEngine.Random.Range(0, 4);
        float duration = 0f;
        switch (randoms)
        {
            case 0:
                duration = _winDuration;
                SetAnimationAndIdle(WinAnimation, _winDuration);
                break;
            case 1:
                duration = _angryDuration;
                SetAnimationAndIdle(AngryAnimation, _angryDuration);
                break;
            case 2:
                duration = _fearDuration;
                SetAnimationAndIdle(FearAnimation, _fearDuration);
                break;
            case 3:
                duration = _funDuration;
                SetAnimationAndIdle(FunAnimation, _funDuration);
                break;
        }

        return duration;
    }

    /// <summary>
    /// Plays a random reaction only while the current animation is idle and random interactions are
    /// enabled.
    /// </summary>
    [ContextMenu("Random Interaction")]
    public void RandomInteraction(bool allow_special = false)
    {
        if (_skeletonAnimation.AnimationName != IdleAnimation)
        {
            return;
        }

        if (DisableRandomInteraction)
        {
            return;
        }

        // With allow_special the range becomes 0 to 4, adding the shop clip as a fifth choice.
        var randoms = UnityEngine.Random.Range(0, allow_special ? 5 : 4);
        switch (randoms)
        {
            case 0:
                SetAnimationAndIdle(WinAnimation, _winDuration);
                break;
            case 1:
                SetAnimationAndIdle(AngryAnimation, _angryDuration);
                break;
            case 2:
                SetAnimationAndIdle(FearAnimation, _fearDuration);
                break;
            case 3:
                SetAnimationAndIdle(FunAnimation, _funDuration);
                break;
            case 4:
                SetAnimationAndIdle(ShopAnimation, _shopDuration);
                break;
        }
    }

    [ContextMenu("Idle Tap")]
    public void IdleTap()
    {
        SetAnimationAndIdle(IdleTapAnimation, _idleTapDuration);
    }

    [ContextMenu("Special Tap")]
    public void ShopReveal()
    {
        SetAnimationAndIdle(ShopAnimation, _shopDuration);
    }

    /// <summary>
    /// StartAim draws the weapon, SetAim(30) sets the pose, and StopAim is scheduled 2 to 3 seconds
    /// later.
    /// </summary>
    [ContextMenu("Fake Aim")]
    public void FakeAim()
    {
        StartAim();
        // Example: angle 30 gives 1 - 30/180 ≈ 0.83 of the aim clip, and the positive angle makes
        // FixedUpdate set FlipX while aiming.
        SetAim(30);
        // Scheduled after SetAim, because SetAim cancels any pending StopAim.
        Invoke("StopAim", UnityEngine.Random.Range(2f, 3f));
    }

    /// <summary>
    /// Does not restart the fear clip if it is already the current animation.
    /// </summary>
    [ContextMenu("Fear")]
    public void Fear()
    {
        if (_skeletonAnimation.AnimationName != FearAnimation)
        {
            SetAnimationAndIdle(FearAnimation, _fearDuration);
        }
    }

    public void Idle()
    {
        _skeletonAnimation.AnimationState.SetAnimation(0, IdleAnimation, true);   
       
    }

    /// <summary>
    /// Stops Character's inactivity handling and loops the win clip without returning to idle.
    /// </summary>
    [ContextMenu("Win")]
    public void Win()
    {
        if (Character != null)
        {
            Character.InactivityDisabled = true;      
        }
        _skeletonAnimation.AnimationState.SetAnimation(0, WinAnimation, true);
    }

    /// <summary>
    /// Same steps as Win: turns off Character's inactivity handling and loops the win clip.
    /// </summary>
    public void BotWin()
    {
        if (Character != null)
        {
            Character.InactivityDisabled = true;      
        }
        _skeletonAnimation.AnimationState.SetAnimation(0, WinAnimation, true);
    }
    [ContextMenu("Lose")]
    public void Lose()
    {
        if (Character != null)
        {
            Character.InactivityDisabled = true;      
        }
        _skeletonAnimation.AnimationState.SetAnimation(0, LoseAnimation, true);
    }

    [ContextMenu("Finish Him")]
    public void FinishHim()
    {
        _skeletonAnimation.AnimationState.SetAnimation(0, FinishHimAnimation, true);
    }

    /// <summary>
    /// Inspector entry point for the default ragdoll: stop-and-restore enabled and upward velocity
    /// applied.
    /// </summary>
    [ContextMenu("Ragdoll")]
    public void TestRagdoll()
    {
        Ragdoll();
    }
    
    [ContextMenu("Fatality Ragdoll")]
    public void TestFatalityRagdoll()
    {
        Ragdoll(false, false);
    }

    /// <summary>
    /// Frees the head utility bone so physics drives it, then pushes it with a continuous force and
    /// a torque impulse.
    /// </summary>
    public void GameDetachHead(Vector2 force, float torque)
    {
        IsHeadDetached = true;

        Rigidbody2D body = null;
        foreach (var bone in GetComponentsInChildren<SkeletonUtilityBone>())
        {
            if (bone.gameObject.name == "head")
            {
                // The head is moved under the parent of the root bone object, and the neck is used
                // as its parent reference.
                bone.transform.parent = FindBoneTransform("root").parent;
                bone.parentReference = FindBoneTransform("neck");
                // Override mode lets the physics-driven transform set the skeleton bone instead of
                // following the animation.
                bone.mode = SkeletonUtilityBone.Mode.Override;
                // Turning the trigger off lets the head collide physically instead of only
                // reporting overlaps.
                bone.GetComponentInChildren<PolygonCollider2D>().isTrigger = false;

                body = bone.gameObject.GetComponent<Rigidbody2D>();
                if (body == null)
                {
                    body = bone.gameObject.AddComponent<Rigidbody2D>();
                }

                if (body != null)
                {
                    body.sharedMaterial = PhysicsMaterial;
                    body.AddForce(force, ForceMode2D.Force);
                    body.AddTorque(torque, ForceMode2D.Impulse);
                }
            }
        }
    }


    /// <summary>
    /// In ragdoll the head's existing rigidbody is freed by disabling its hinge; otherwise the head
    /// utility bone gets a rigidbody and projectiles stuck in the head are copied onto it.
    /// </summary>
    public void DetachHead(Vector2 force)
    {
        if (InRagdoll)
        {
            var body = _ragdoll.GetRigidbody("head");
            body.GetComponent<HingeJoint2D>().enabled = false;
            body.sharedMaterial = PhysicsMaterial;
            body.AddForce(force, ForceMode2D.Impulse);

        } else
        {

            // The skeleton utility is off during ragdoll, so it is turned back on before its bones
            // are searched.
            _skeletonUtility.SetActive(true);

            Rigidbody2D body = null;
            foreach (var bone in GetComponentsInChildren<SkeletonUtilityBone>())
            {
                if (bone.gameObject.name == "head")
                {
                    bone.transform.parent = FindBoneTransform("root").parent;
                    bone.parentReference = FindBoneTransform("neck");
                    bone.mode = SkeletonUtilityBone.Mode.Override;

                    body = bone.gameObject.GetComponent<Rigidbody2D>();
                    if (body == null)
                    {
                        body = bone.gameObject.AddComponent<Rigidbody2D>();
                    }

                    if (body != null)
                    {
                        body.sharedMaterial = PhysicsMaterial;
                        body.AddForce(force, ForceMode2D.Impulse);
                    }

                    bone.GetComponentInChildren<PolygonCollider2D>().isTrigger = false;
                }
            }

            foreach (var projectile in GetComponentsInChildren<Projectile>(true))
            {
                // A stuck projectile's grandparent object is named after the bone it hit, so only
                // projectiles under the head are copied.
                var name = projectile.transform.parent.parent.name;
                if (name != "head")
                {
                    continue;
                }

                // With no head body to attach to, copying stops entirely.
                if (body == null)
                {
                    return;
                }

                var copy = Instantiate(projectile.gameObject, projectile.transform.position, projectile.transform.rotation);
                copy.transform.SetParent(body.transform);
                copy.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Clones this whole character, keeps only the head visible and collidable on the clone,
    /// launches that head, and hides the head on the original.
    /// </summary>
    [ContextMenu("Game Detach Head")]
    public void GameDetachHead()
    {
        var clone = Instantiate(gameObject, gameObject.transform.position, gameObject.transform.rotation);
        var spine_controller = clone.GetComponent<SpineController>();
        var sign = UnityEngine.Random.RandomRange(0, 2);
        
        // The clone shows and collides only as a head; the detached layer keeps it apart from the
        // original's collisions.
        spine_controller.DisableBody();

        spine_controller.IsHeadDetached = true;
        spine_controller.transform.SetLayerRecursive(LayerMask.NameToLayer("Detached"));

        // Maps the random 0 or 1 to a horizontal direction of +1 or -1.
        sign = sign == 0 ? 1 : -1;

        spine_controller.GameDetachHead(new Vector2(UnityEngine.Random.RandomRange(sign * 100, sign * 60), 200f), 0);
        // The original keeps its body but loses the head, so together with the clone it looks like
        // one head flying off.
        DisableHead();
        IsHeadDetached = true;
    }

    [ContextMenu("Detach Head")]
    public void DetachHead()
    {
        DetachHead(new Vector2(4f, 1.5f));
    }
 
    /// <summary>
    /// Every utility bone with the given name is detached under the root bone, gets a new
    /// rigidbody, and is pushed with an impulse.
    /// </summary>
    public void DetachBodyPart(string bone, Vector2 force)
    {
        _skeletonUtility.SetActive(true);

        foreach (var skeletonUtilityBone in GetComponentsInChildren<SkeletonUtilityBone>())
        {
            if (skeletonUtilityBone.gameObject.name == bone)
            {
                // The current parent is kept as the parent reference before the bone is moved
                // under the root object.
                skeletonUtilityBone.parentReference = skeletonUtilityBone.transform.parent;
                skeletonUtilityBone.transform.parent = FindBoneTransform("root");
                skeletonUtilityBone.mode = SkeletonUtilityBone.Mode.Override;

                // A new body is added each time, so this assumes the bone does not already carry
                // one.
                var body = skeletonUtilityBone.gameObject.AddComponent<Rigidbody2D>();
                body.sharedMaterial = PhysicsMaterial;
                body.AddForce(force, ForceMode2D.Impulse);

                var polygonCollider2D = skeletonUtilityBone.GetComponentInChildren<PolygonCollider2D>();
                if (polygonCollider2D != null)
                {
                    polygonCollider2D.isTrigger = false;
                }
            }
        }
    }

    /// <summary>
    /// Enters the ragdoll without the stop-and-restore wait or the upward launch, then frees every
    /// joint whose bone no skinned mesh depends on and kicks every jointed body.
    /// </summary>
    public void ExplodeCharacter(Vector2 force)
    {
        Ragdoll(false, false);
        List<string> bones = new List<string>();

        // Collects the name of every bone that weights a mesh attachment; those bones keep their
        // joints so the meshes stay connected.
        foreach (var slot in _skeletonAnimation.Skeleton.Slots.Items)
        {
            if (slot != null && slot.Attachment != null)
            {
                // Only mesh attachments are inspected, identified by type name before casting.
                if (slot.Attachment.GetType().Name == "MeshAttachment")
                {
                    var mesh = slot.Attachment as MeshAttachment;
                    if (mesh.Bones != null)
                        foreach (var idx in mesh.Bones)
                        {
                            var bone_name = _skeletonAnimation.Skeleton.Bones.Items[idx].Data.Name;
                            if (!bones.Contains(bone_name))
                            {
                                bones.Add(bone_name);
                            }
                        }
                }
            }
        }

        // Joints on bones outside the collected list are disabled so those parts fly apart on
        // their own.
        foreach (var joint in GetComponentsInChildren<HingeJoint2D>())
        {
            if (!bones.Contains(joint.gameObject.name))
            {
                joint.enabled = false;
            }

            var body = joint.GetComponent<Rigidbody2D>();
            if (body != null)
            {
                body.sharedMaterial = PhysicsMaterial;
                // Scaling by mass makes the impulse give the same velocity change to every part: x
                // in [-force.x, force.x], y in [0, force.y].
                body.AddForce(body.mass * new Vector2(UnityEngine.Random.Range(-force.x, force.x), UnityEngine.Random.Range(0f, force.y)), ForceMode2D.Impulse);
            }
        }
    }

    [ContextMenu("Explode")]
    public void ExplodeCharacter()
    {
        // A random point in the unit circle plus up gives x in -1..1 and y in 0..2; times 5 that
        // becomes x in -5..5 and y in 0..10.
        ExplodeCharacter(5*(UnityEngine.Random.insideUnitCircle + Vector2.up) );
    }

    /// <summary>
    /// Sets the flag that makes WaitUntilStopped finish without calling Restore.
    /// </summary>
    public void DisableStoppingRagdoll()
    {
        _ragdollDontStop = true;
        StopCoroutine("WaitUntilStopped");
    }

    /// <summary>
    /// Compares the clip currently on track 0 with the finish-him clip.
    /// </summary>
    public bool IsOnFinishHim()
    {
        return _skeletonAnimation.AnimationState.GetCurrent(0).Animation.Name == FinishHimAnimation;
    }

    /// <summary>
    /// Makes the battle camera follow the ragdoll's pelvis body when a BattleManager exists.
    /// </summary>
    private void SetRagdollAsCameraTarget()
    {
        var pelvis = _ragdoll.GetRigidbody("pelvis").transform;
        if (BattleManager.Instance != null)
        {
            BattleManager.Instance.CamControl.SetTarget(pelvis);   
        }

    }
    /// <summary>
    /// Copies each stuck projectile onto the ragdoll body named after the bone it was under,
    /// keeping its world pose.
    /// </summary>
    private void TransferStickedProjectilesToRagdoll()
    {
        Debug.Log("Transferring projectiles");
        foreach (var projectile in GetComponentsInChildren<Projectile>(true))
        {    
            // The grandparent's name must match a ragdoll rigidbody, because the body found by
            // that name is used without a null check.
            var name = projectile.transform.parent.parent.name;
            var body = _ragdoll.GetRigidbody(name);
   
            var copy = Instantiate(projectile.gameObject, projectile.transform.position, projectile.transform.rotation);
            copy.transform.SetParent(body.transform, true);
            

            // Copies for non-bot characters are mirrored on both axes.
            if (Character != null && !Character.IsBot)
            {
                copy.transform.localScale = new Vector3(-1, -1, 1);
            }

            copy.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// The first call enters the ragdoll and may start the settle-and-restore wait; every call may
    /// launch the root upward and hides the head again if it was detached.
    /// </summary>
    public void Ragdoll(bool stop = true, bool apply_velocity = true)
    {
        Debug.LogFormat("Ragdoll: Stop: {0} Apply Velocity: {1}", stop, apply_velocity);
        if (!InRagdoll)
        {
            InRagdoll = true;
            // The skeleton utility is turned off while physics drives the bones; Restore turns it
            // back on.
            _skeletonUtility.SetActive(false);

            _ragdoll.Apply();
            TransferStickedProjectilesToRagdoll();
            SetRagdollAsCameraTarget();
            if (stop)
            {
                StartCoroutine(WaitUntilStopped());
            }
        }
        if (apply_velocity)
        {
            // The integer overload gives an upward speed from 15 to 29.
            _ragdoll.RootRigidbody.velocity = new Vector2(0, UnityEngine.Random.Range(15, 30));
        }

        if (IsHeadDetached)
        {
            DisableHead();
        }
    }

    /// <summary>
    /// Returns the transform of the named object under the skeleton utility root, or this
    /// component's transform as a fallback.
    /// </summary>
    public Transform FindBoneTransform(string bone)
    {
        var transform = _skeletonUtility.FindObject(bone).transform;
        if (transform != null)
        {
            return transform;
        }
        return this.transform;
    }

    /// <summary>
    /// Enters the ragdoll like the other overload but with a 45-degree rotation limit, then pushes
    /// the root, the "body" rigidbody and, for head hits, the head, using a reshaped hit velocity.
    /// </summary>
    public void Ragdoll(string bone, Vector2 pos, Vector2 velocity, bool stop = true)  {

        Debug.LogFormat("Ragdoll: Bone: {0} Stop: {1}", bone, stop);
        if (!InRagdoll)   {
            InRagdoll = true;
            _skeletonUtility.SetActive(false);
            _ragdoll.rotationLimit = 45;

            _ragdoll.Apply();

            TransferStickedProjectilesToRagdoll();
            SetRagdollAsCameraTarget();

            if (stop)
            {
                StartCoroutine(WaitUntilStopped());
            }
        }

        // Horizontal speed is boosted and vertical damped: for example (2, 40) becomes (7, 2).
        velocity = new Vector2(velocity.x*3.5f, velocity.y/20);

        Debug.LogFormat("Bone: {0}, Velocity: {1}. {2}", bone, velocity, velocity.magnitude);
        // Continuing the example, the root gets 7/8 = 0.875 horizontally and an integer upward
        // speed from 10 to 14.
        _ragdoll.RootRigidbody.velocity = new Vector2(velocity.x/8, UnityEngine.Random.Range(10, 15));

        if (bone == "head") {
            var body = _ragdoll.GetRigidbody(bone);
            // A head hit gets a small impulse at the hit point plus a spin torque.
            body.AddForceAtPosition(0.01f*velocity, pos, ForceMode2D.Impulse);
            body.AddTorque(20, ForceMode2D.Force);
        }

        _ragdoll.GetRigidbody("body").AddForce(velocity, ForceMode2D.Impulse);

        if (IsHeadDetached)
        {
            DisableHead();
        }
    }

    [ContextMenu("Test Damage")]
    public void TestDamage()
    {
        AddDamageMask("head", 0.1f, true);
    }

    [ContextMenu("Test Fatality")]
    public void TestFatality()
    {
        Fatality.ApplyFatality(TestFatalityPrefab, this);
    }

    /// <summary>
    /// Records damage for the bone's slot and, when include_children is set, half that damage for
    /// its direct children and parent, then hides every damaged slot.
    /// </summary>
    public void AddDamageMask(string bone, float damage = 1f, bool include_children = true)
    {
        var path = "zombie/" + bone;
        // Each call's damage is raised to at least 0.2 and capped at 1 before it is stored or
        // halved.
        damage = Mathf.Max(damage, 0.2f);
        damage = Mathf.Clamp01(damage);

        // Repeated hits add up, capped at 1.
        if (_damages.ContainsKey(path))
        {
            _damages[path] = Mathf.Clamp01(_damages[path] + damage);
        }
        else
        {
            _damages[path] = Mathf.Clamp01(damage);
        }

        var skeleton_bone = _skeletonAnimation.Skeleton.FindBone(bone);

        // Only the first call spreads damage; the recursive calls pass false, so damage does not
        // cascade further, and the parent is reached only when the bone has a children list.
        if (skeleton_bone != null && include_children && skeleton_bone.Children != null)
        {
            foreach (var child in skeleton_bone.Children)
            {
                // Example: a 0.1 hit is raised to 0.2, the neighbours get 0.1, and their own call
                // raises that back to 0.2.
                AddDamageMask(child.Data.Name, damage / 2f, false);
            }

            if (skeleton_bone.Parent != null)
            {
                AddDamageMask(skeleton_bone.Parent.Data.Name, damage / 2f, false);
            }
        }    
        
        UpdateDamages();
    }

    /// <summary>
    /// Ignores its argument and reapplies the damage hiding.
    /// </summary>
    private void UpdateDamages(ISkeletonAnimation animated)
    {
        UpdateDamages();
    }

    /// <summary>
    /// Hides every slot whose name equals a recorded path; only the presence of a key matters here,
    /// not the stored amount.
    /// </summary>
    private void UpdateDamages()
    {
        foreach (var kvp in _damages)
        {
            var slot = _skeletonAnimation.skeleton.FindSlot(kvp.Key);
            if (slot != null)
            {
                slot.Attachment = null;
            }
        }
    }

    /// <summary>
    /// Recursively gathers the slots attached to the bone and to all its descendant bones.
    /// </summary>
    private List<Slot> FindSlotsByBone(Bone bone)
    {
        List<Slot> result = new List<Slot>();

        foreach (var slot in _skeletonAnimation.skeleton.Slots)
        {
            if (slot.Bone == bone)
            {
                result.Add(slot);
            }
        }

        foreach (var child in bone.Children)
        {
            result.AddRange(FindSlotsByBone(child));
        }

        return result;
    }

    /// <summary>
    /// Hides every slot outside the head bone's subtree, makes the head slots fully opaque, and
    /// leaves only the head's colliders enabled.
    /// </summary>
    private void DisableBody()
    {
        var head_slots = FindSlotsByBone(_skeletonAnimation.Skeleton.FindBone("head"));
        List<String> head_slot_names = new List<string>();

        foreach (var slot in head_slots)
        {
            head_slot_names.Add(slot.Data.Name);
        }

        // Slots are compared by name with the head subtree list, and every other slot loses its
        // attachment.
        foreach (var slot in _skeletonAnimation.Skeleton.Slots)
        {
            if (!head_slot_names.Contains(slot.Data.Name))
            {
                slot.Attachment = null;
            }
        }

        foreach (var slot in FindSlotsByBone(_skeletonAnimation.Skeleton.FindBone("head")))
        {
            slot.SetColor(new Color(slot.R, slot.G, slot.B, 1));
        }


        // Every polygon collider is disabled first; the head's own collider and the colliders
        // under it are then switched back on.
        foreach (var collider2D in GetComponentsInChildren<PolygonCollider2D>())
        {
            collider2D.GetComponent<PolygonCollider2D>().enabled = false;
        }

        var head = gameObject.FindObject("head"); 
        var headCollider = head.GetComponent<PolygonCollider2D>();
        if (headCollider != null)
        {
            head.GetComponent<PolygonCollider2D>().enabled = true;
        }

        foreach (var collider2D in head.GetComponentsInChildren<PolygonCollider2D>())
        {
            collider2D.GetComponent<PolygonCollider2D>().enabled = true;
        }
    }

    /// <summary>
    /// Hides every slot in the head bone's subtree and disables the head's colliders; the ragdoll
    /// and restore paths call it again while IsHeadDetached is set.
    /// </summary>
    [ContextMenu("Disable Head")]
    public void DisableHead()
    {
        foreach (var slot in FindSlotsByBone(_skeletonAnimation.Skeleton.FindBone("head")))
        {
            slot.Attachment = null;
        }

        var head = gameObject.FindObject("head"); 
        var headCollider = head.GetComponent<PolygonCollider2D>();
        if (headCollider != null)
        {
            head.GetComponent<PolygonCollider2D>().enabled = false;
        }

        foreach (var collider2D in head.GetComponentsInChildren<PolygonCollider2D>())
        {
            collider2D.GetComponent<PolygonCollider2D>().enabled = false;
        }
    }
    
    /// <summary>
    /// Finds a character collider within 0.5 units of the point and applies damage to the bone
    /// named by that collider's parent; a miss does nothing.
    /// </summary>
    public void AddDamageMask(Vector3 point, float damage)
    {
        var radius = 0.5f;

        var collider = Physics2D.OverlapCircle(point, radius, 1 << LayerMask.NameToLayer("Characters"));
        if (collider == null)
        {
            return;
        }

        // The collider's parent object is named after the bone, and that name is used as the
        // damage key.
        var bone_game_object = collider.transform.parent;
        AddDamageMask(bone_game_object.name, damage, true);
        // if this is end effector, hide main bone
        if (bone_game_object.name == "forearm_l")
        {
            AddDamageMask("hand_l", damage + 0.1f, true);
        }

        if (bone_game_object.name == "shin_l")
        {
            AddDamageMask("foot_l", damage + 0.1f, true);
        }

        if (bone_game_object.name == "forearm_r")
        {
            AddDamageMask("hand_r", damage + 0.1f, true);
        }

        if (bone_game_object.name == "shin_r")
        {
            AddDamageMask("foot_r", damage + 0.1f, true);
        }

        // A head hit also damages the "mouth_open" slot with the same amount, not increased.
        if (bone_game_object.name == "head")
        {
            AddDamageMask("mouth_open", damage, true);
        }
    }

    /// <summary>
    /// Waits 2.5 s, then polls every 0.1 s until the root speed drops to 0.05 or less, or 15 polls
    /// pass, then restores unless stopping was disabled.
    /// </summary>
    IEnumerator WaitUntilStopped()
    {
        // The fixed delay gives the ragdoll time to fall before any speed check.
        yield return new WaitForSeconds(2.5f);
        float t = 0;
        // At most 15 polls run, so the wait ends about 4 s after it starts even if the body keeps
        // moving.
        while (t < 1.5f)
        {
            if (_ragdoll != null && _ragdoll.RootRigidbody != null) {
                var doneWithRagdoll = _ragdoll.RootRigidbody.velocity.magnitude <= 0.05f;
                // The ragdoll counts as settled as soon as the root speed drops to 0.05 or less;
                // otherwise it waits another 0.1 s poll step.
                t = doneWithRagdoll ? 1.5f : t + 0.1f;
            } else
            {
                t = 1.5f;
            }
            yield return new WaitForSeconds(0.1f);
        }

        // The flag is read after waiting, so calling DisableStoppingRagdoll during the wait still
        // skips Restore.
        if (!_ragdollDontStop)
        {
            Restore();
        }
    }

    /// <summary>
    /// Puts the animated skeleton back where the ragdoll ended, plays the rise clip then idle, and
    /// turns the skeleton utility back on.
    /// </summary>
    [ContextMenu("Restore")]
    void Restore()
    {
        Debug.Log("Restore");
        InRagdoll = false;
        // The estimated skeleton position can differ from the pelvis position; the raycast between
        // them finds ground along the way.
        var skeleton_position = _ragdoll.EstimatedSkeletonPosition;
        Vector3 pelvis_position = _ragdoll.RootRigidbody.position;

        var position = skeleton_position;
        // If ground lies between the pelvis and the estimate, the hit point is used instead.
        var raycast_hit = Physics2D.Raycast(pelvis_position, skeleton_position - pelvis_position, Vector3.Distance(skeleton_position, pelvis_position), _groundMask);

        if (raycast_hit.collider != null)
        {
            position = raycast_hit.point;
        }

        // In battle the point is snapped onto the level and the character is moved there, which
        // needs Character to be set.
        if (BattleManager.Instance != null)
        {
            position = BattleManager.Instance.Level.GetPointOnLevel(position);
            Character.transform.position = position;
        }
        // The root is made kinematic and the skeleton placed before the ragdoll is removed.
        _ragdoll.RootRigidbody.isKinematic = true;
        _ragdoll.SetSkeletonPosition(position);
        _ragdoll.Remove();

        // Resetting the pose and clearing the tracks keeps ragdoll bone poses and old clips from
        // mixing into the rise.
        _skeletonAnimation.Skeleton.SetToSetupPose();
        _skeletonAnimation.AnimationState.ClearTracks();


        SetAnimationAndIdle(RiseAnimation, _riseDuration);
        _skeletonUtility.SetActive(true);
        // Outside battle the character returns to where it started.
        if (BattleManager.Instance == null) {
            ResetPosition();
        }

        if (IsHeadDetached)
        {
            DisableHead();
        }
    }

    /// <summary>
    /// Applies the resting flip at once, ignoring DoNotUpdateFlip.
    /// </summary>
    public void UpdateFlip()
    {
        _skeletonAnimation.Skeleton.FlipX = !DefaultFlip;
    }

    /// <summary>
    /// Sets the flip every physics step, overriding Flip and UpdateFlip, then records whether idle
    /// is the current clip.
    /// </summary>
    private void FixedUpdate()
    {
        // At rest the default flip is forced unless DoNotUpdateFlip is set.
        if (!IsAiming && !IsFiring)
        {
            if (!DoNotUpdateFlip)
            {
                _skeletonAnimation.Skeleton.FlipX = !DefaultFlip;
            }
        } else if (!IsAiming && IsFiring && DefaultFlip)
        {
            // During a throw with DefaultFlip true, the character faces its default direction.
            _skeletonAnimation.Skeleton.FlipX = !DefaultFlip;
        } else
        {
            // While aiming, or throwing with DefaultFlip false, a positive aim angle means
            // flipped.
            _skeletonAnimation.Skeleton.FlipX = AimAngle > 0;
        }
        
        // IsIdle is true only while the current animation's name equals the idle clip.
        IsIdle = _skeletonAnimation.AnimationName == IdleAnimation;
    }
}
