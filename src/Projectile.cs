/*
 * Drives one thrown weapon from spawn to removal. CreateProjectile instantiates the weapon prefab
 * and attaches its data. Fire makes the body dynamic, enables colliders, effects and the fly
 * animation, and applies an impulse plus spin. During flight, Update handles tap activation,
 * velocity-facing rotation and leaving the level rect, while FixedUpdate sets sound pitch from the
 * averaged spin. OnCollisionEnter2D counts bounces and applies splash damage. On a character hit
 * or at the bounce limit it calls StickOrDestroy, which either destroys the projectile or parents
 * it to what it hit. A stuck projectile counts BattleManager moves in OnMove until StickTurns is
 * reached.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class Projectile : MonoBehaviour
{
	public bool PlaySoundInHand = true;
	public bool UseParticlesInHand;
	public bool UseParticlesInThrow = true;

	public bool ChangePitchInThrow = true;
	public Vector2 PitchRange = Vector2.zero;
    public string PlayAnimationOnHit = string.Empty;

	public bool UseParticlesAfterHit = true;
	public bool RemoveParticlesAndTrails = true;

	public float SoundVolume = 0.8f;
	
	[HideInInspector]
	public BattleManager BattleManager;
	[HideInInspector]
	public CharacterData Attacker;
	[HideInInspector]
	public WeaponData ParentWeaponData;
	[HideInInspector]
	public WeaponData WeaponData;
	[HideInInspector]
	public bool AttackerIsBot;
	
	private Rigidbody2D _rigidbody;
	private AudioSource _audioSource;

	public Transform Handle;
	
	public bool PlaySpineAnimationInHand;
	[SpineAnimation]
	public string SpineIdleAnimation;
	[SpineAnimation]
	public string SpineFlyAnimation;
	
	public int Bounces;
	public bool FollowTrajectory;
	
	public Collider2D WeaponCollider;
	public Collider2D WeaponStickCollider;
	
	/// <summary>
	/// Set only when StickOrDestroy lodges the projectile; OnMove ignores moves until then.
	/// </summary>
	private bool _sticked;
	
	private bool _fired;
	public bool Fired
	{
		get
		{
			return _fired;
		}
	}

	private bool _resolved;
	public bool Resolved
	{
		get
		{
			return _resolved;
		}
	}

	private int _turns_sticked;
	private Vector2 _lastVelocity;
	/// <summary>
	/// Number of physics-step samples averaged for the pitch calculation.
	/// </summary>
	private const int ANGULAR_VEL_BUFFER = 3;
	private float[] _angularBuffer = new float[ANGULAR_VEL_BUFFER];

    public int ActivationsCount;

	/// <summary>
	/// Rotation is given in Euler degrees and the new object has no parent. data drives physics and
	/// effects, and originalWeapon, when given, is kept as ParentWeaponData.
	/// </summary>
	public static Projectile CreateProjectile(WeaponData data, Vector3 position, Vector3 rotation, WeaponData originalWeapon = null)
	{
		GameObject projectileObject = Instantiate(data.WeaponPrefab, position, Quaternion.Euler(rotation), null);
		Projectile projectile = projectileObject.GetComponent<Projectile>();

		projectile.WeaponData = data;
		projectile.ParentWeaponData = originalWeapon;

		return projectile;
	}

	private void Awake()
	{
		_rigidbody = GetComponent<Rigidbody2D>();
		_audioSource = GetComponent<AudioSource>();
		
		// Colliders stay off until Fire enables them, so the weapon held in hand collides with
		// nothing.
		if (WeaponCollider != null)
			WeaponCollider.enabled = false;

		if (WeaponStickCollider != null)
			WeaponStickCollider.enabled = false;

		SetAnimatorBool("InThrow", false);
	}
	
	private void SetAnimatorBool(string state, bool value)
	{
		// Sets the flag on every active Animator in this object's hierarchy.
		Animator[] anims = GetComponentsInChildren<Animator>();

		foreach (Animator anim in anims)
			anim.SetBool(state, value);
	}
	
	/// <summary>
	/// Returns the projectile to its in-hand look. It clears particles and stops them unless
	/// UseParticlesInHand is set, clears and hides trails, makes the body kinematic, and puts the
	/// Spine skeleton on its idle animation, frozen unless PlaySpineAnimationInHand is set.
	/// StickOrDestroy also calls it by name through Invoke.
	/// </summary>
	public void Clear()
	{
		ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();

		foreach (ParticleSystem ps in particleSystems)
		{
			ps.Clear();
			
			if (!UseParticlesInHand)
				ps.Stop();
		}

		TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();

		foreach (TrailRenderer trail in trails)
		{
			trail.Clear();
			trail.enabled = false;
		}
		
		_rigidbody.isKinematic = true;
		
		SkeletonAnimation skeleton_anim = GetComponentInChildren<SkeletonAnimation>();
		
		if (skeleton_anim != null)
		{
			skeleton_anim.timeScale = PlaySpineAnimationInHand ? 1f : 0f;
			skeleton_anim.AnimationName = SpineIdleAnimation;
		}
	}
	
	private void ClearTrails()
	{
		TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();
		
		foreach (TrailRenderer trail in trails)
			trail.Clear();
	}
	
	public void SetParticlesAndEffects(bool on)
	{
		if (on)
		{
			ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();

			foreach (ParticleSystem ps in particleSystems)
				ps.Play();

			TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();

			foreach (TrailRenderer trail in trails)
            {
				// Each trail is cleared before it is re-enabled, so no streak joins an old
				// position to the new one.
				trail.Clear();
				trail.enabled = true;
			}
		}
		else
		{
			ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();

			foreach (ParticleSystem ps in particleSystems)
				ps.Stop();

			TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();

			foreach (TrailRenderer trail in trails)
				trail.enabled = false;
		}
	}

	private void DisableSounds()
	{
		AudioSource[] sources = GetComponentsInChildren<AudioSource>();

		foreach (AudioSource source in sources)
			source.enabled = false;
	}
	
	public float GetSpeed()
	{
		return _rigidbody.velocity.magnitude;
	}

	/// <summary>
	/// Target of the delayed Invoke calls in Update and OnCollisionEnter2D, which name it as a
	/// string.
	/// </summary>
	private void DestroyOutOfBounds()
	{
        _fired = false;
        Destroy (gameObject);
	}

	/// <summary>
	/// Moves every sprite to the BeforeLevel sorting layer once the projectile lodges.
	/// </summary>
	private void MoveToBack()
	{
		SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();

		foreach (SpriteRenderer sprite in sprites)
			sprite.sortingLayerName = "BeforeLevel";
	}
	
	/// <summary>
	/// Makes each character within 5 units that is neither ragdolled nor in a fatality play its
	/// fear reaction. It runs after every hit that is not on a character.
	/// </summary>
	private void ScareCharacters()
	{
		float radius = 5f;
		Collider2D[] charactersAround = Physics2D.OverlapCircleAll(transform.position, radius, 1 << LayerMask.NameToLayer("Characters"));

		foreach (Collider2D collider in charactersAround)
		{
			Character character = collider.GetComponentInParent<Character>();
			
			if (character != null && !character.SpineController.InRagdoll && !character.InFatality)
				character.SpineController.Fear();
		}
	}

	private void OnEnable()
	{
		// The subscription lasts only while the projectile is enabled, so a disabled or destroyed
		// one stops counting moves.
		BattleManager.OnMoveUpdated += OnMove;
	}
	
	private void OnDisable()
	{
		BattleManager.OnMoveUpdated -= OnMove;
	}

	public void Fire(Vector3 velocity, float power = 0f, float angle = 0f)
	{
		SkeletonAnimation skeleton_anim = GetComponentInChildren<SkeletonAnimation>();
		
		if (skeleton_anim != null)
		{
			skeleton_anim.timeScale = 1f;
			skeleton_anim.AnimationName = SpineFlyAnimation;
		}	
		
		SetParticlesAndEffects(UseParticlesInThrow);

		_rigidbody.isKinematic = false;
		_rigidbody.gravityScale = WeaponData.GravityScale;
		
		if (WeaponCollider != null)
			WeaponCollider.enabled = true;
		
		if (WeaponStickCollider != null)
			WeaponStickCollider.enabled = true;
		
		// Velocity and rotation are zeroed first, so the launch does not add to any leftover
		// motion.
		_rigidbody.velocity = Vector2.zero;
		_rigidbody.rotation = 0f;

		_rigidbody = GetComponent<Rigidbody2D>();
		// An impulse of velocity times mass changes the velocity by exactly velocity, whatever the
		// mass.
		_rigidbody.AddForce(velocity * _rigidbody.mass, ForceMode2D.Impulse);

		// Spin is scaled by mass as well, then negated for rightward throws. With a positive
		// StartRotation, rightward throws spin clockwise, and leftward or purely vertical throws
		// spin counterclockwise.
		float initialRotation = WeaponData.StartRotation * _rigidbody.mass;

		float xFlip = 1;

		if (velocity.x < 0)
			xFlip = -1;

		// xFlip multiplies the current x scale, which mirrors the sprite for leftward throws,
		// while y is forced positive.
		transform.localScale = new Vector3(xFlip * transform.localScale.x, Mathf.Abs(transform.localScale.y), transform.localScale.z);

		if (velocity.x > 0)
			initialRotation *= -1;

	    // Trajectory-following weapons get no spin, because Update points them along their
	    // velocity instead.
	    if (!FollowTrajectory) _rigidbody.AddTorque(initialRotation);

		_fired = true;
		ClearTrails();
		SetAnimatorBool("InThrow", true);
	}

	private float GetAngularVelocity()
	{
		// Example: with the buffer at [30, 20, 10] and a new sample of 60, the buffer becomes [60,
		// 30, 20] and the method returns 36.67.
		float sum = 0;

		// Shifts the buffer one slot up, from the last slot down, so the average is over the
		// latest samples.
		for (int i = ANGULAR_VEL_BUFFER - 1; i > 0; i--)
		{
			_angularBuffer[i] = _angularBuffer[i - 1];
			sum += _angularBuffer[i];
		}

		_angularBuffer[0] = _rigidbody.angularVelocity;
		sum += _angularBuffer[0];

		return sum / ANGULAR_VEL_BUFFER;
	}

    private void FixedUpdate()
    {
        // Saved every step until resolved, so StickOrDestroy can still orient the weapon by its
        // pre-impact velocity after the body has been stopped.
        if (!_resolved)
            _lastVelocity = _rigidbody.velocity;

        if (Fired || PlaySoundInHand)
        {
            _audioSource.volume = SoundVolume;

			if (Fired && ChangePitchInThrow)
				_audioSource.pitch = PitchRange.x + PitchRange.y * Mathf.Abs(GetAngularVelocity()) / 550f;
            else
				_audioSource.pitch = 1f;
        }
        else if (!PlaySoundInHand)
        {
            _audioSource.volume = 0f;
        }
    }

    public void DoActivate()
    {
        WeaponData.Activation.Activate(WeaponData, this);
    }

    private void CheckWeaponActivation()
    {
        // Only a human attacker's press triggers tap activation; bot attackers never do through
        // this path.
        if (Input.GetMouseButtonDown(0) && !AttackerIsBot)
        {
            if (WeaponData.Activation != null && WeaponData.Activation.ActivationType == WeaponActivationType.Tap)    
               DoActivate();
        }
    }
	
	private void SetRotationByVelocity(Vector2 v)
	{
		// 57.29578 converts radians to degrees. Adding 180 for leftward motion matches the x flip
		// applied in Fire; for example, v = (-1, 1) gives 135 + 180 = 315.
		float ang = Mathf.Atan2(v.y, v.x) * 57.29578f;
		
		if (v.x < 0f)
			ang += 180f;
		
		transform.rotation = Quaternion.AngleAxis(ang, Vector3.forward);
	}

	private void Update()
	{
		if (_fired && !_resolved)
			CheckWeaponActivation();

		if (FollowTrajectory && _fired && !_resolved)
			SetRotationByVelocity(_rigidbody.velocity);

		if (BattleManager != null) 
		{
			// Clearing _fired at once makes this branch run only once, and the object is destroyed
			// half a second later.
			if (_fired && !BattleManager.Level.LevelRect.Contains(transform.position))
			{
				_fired = false;
				Invoke("DestroyOutOfBounds", 0.5f);
				BattleManager.RemoveProjectile();
			}
		}
	}

	public void OnMove(bool is_bot)
	{
		if (!_sticked) return;

		_turns_sticked++;

		// Damage while stuck applies only on the bot's moves, and it uses the attacker's own
		// weapon splash radius. Each character in the radius is damaged once.
		if (is_bot && WeaponData.DamageAsSticked)
        {
            Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, Attacker.WeaponData.SplashDamageRadius, 1 << LayerMask.NameToLayer("Characters"));
            var damaged = new HashSet<CharacterHitbox>();
            foreach (Collider2D hit in hits)
            {
                CharacterHitbox charHitbox = hit.gameObject.GetComponentInParent<CharacterHitbox>();

                if (charHitbox != null && damaged.Add(charHitbox))
                {
                    charHitbox.StickDamage(transform.position, Attacker, WeaponData);
                }
            }
        }

		// Example: with StickTurns at 2, the projectile is destroyed on the second move after it
		// stuck.
		if (_turns_sticked >= WeaponData.StickTurns)
		{
			if (gameObject != null)
			{
				Debug.LogError("Destroyed");
			}
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// pos_and_normal packs the contact point in x,y and the normal in z,w, as built by
	/// GetHitPosAndNormal.
	/// </summary>
	void StickOrDestroy(Collision2D collision, Vector2 velocity, Vector4 pos_and_normal, Transform target)
	{
		GameObject other = collision.collider.gameObject;
		Vector2 contactPoint = new Vector2(pos_and_normal.x, pos_and_normal.y);
		Vector2 contactNormal = new Vector2(pos_and_normal.z, pos_and_normal.w);

		_fired = false;
		// The body is taken out of the simulation, so it no longer moves or collides on its own.
		_rigidbody.isKinematic = true;
		_rigidbody.simulated = false;

		SetAnimatorBool("InThrow", false);

		Character character = collision.collider.GetComponentInParent<Character>();

		Level level = collision.collider.GetComponentInParent<Level>();

		SetParticlesAndEffects(UseParticlesAfterHit);

		// Tells whichever manager is present that this projectile is finished.
		if (BattleManager != null) 
			BattleManager.RemoveProjectile();
		else if (FindObjectOfType<BoxesManager>() != null)
			FindObjectOfType<BoxesManager>().RemoveProjectile();

		if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Level"))
		{
			Singleton<SoundManager>.Instance.PlayEffect(collision.collider.GetComponent<Level>().HitSound);
		}

		
		
		// The projectile is destroyed when it has no stick collider or when the contact was on the
		// weapon collider itself. Otherwise the contact came from the stick collider, and the
		// projectile lodges.
		if (WeaponCollider != null && (WeaponStickCollider == null || collision.otherCollider == WeaponCollider))
		{
			WeaponCollider.isTrigger = true;

			if (character != null)
				Effect.CreateCollisionEffect(character._settings.HitEffect, velocity, contactNormal, contactPoint, target);

			if (level != null)
				Effect.CreateCollisionEffect(level.HitEffect, velocity, contactNormal, contactPoint, target);

			Destroy(gameObject);
		}
		else
		{
			DisableSounds();
			MoveToBack();

			_sticked = true;
			
			if (FollowTrajectory)
				SetRotationByVelocity(_lastVelocity);

			_rigidbody.velocity = Vector2.zero;
			_rigidbody.rotation = 0;
			
			if (WeaponCollider != null)
				WeaponCollider.isTrigger = true;
			
			if (WeaponStickCollider != null)
				WeaponStickCollider.isTrigger = true;
			
			// Keeping the world position holds the current placement while the projectile now
			// moves with whatever it hit.
			transform.SetParent(other.transform, true);

			if (character != null)
				Effect.CreateCollisionEffect(character._settings.StickEffect, velocity, contactNormal, contactPoint, target);

			if (level != null)
				Effect.CreateCollisionEffect(level.StickEffect, velocity, contactNormal, contactPoint, target);

			
			// Effects stop now, and Clear runs 0.2 seconds later to wipe leftover particles and
			// trails.
			if (RemoveParticlesAndTrails)
			{
				SetParticlesAndEffects(false);

				Invoke("Clear", 0.2f);
			}
		}
	}

	/// <summary>
	/// Packs the first contact's point and normal into a Vector4. The fallback is the midpoint of
	/// the two transforms with an upward normal.
	/// </summary>
	private Vector4 GetHitPosAndNormal(Collision2D collision)
	{
		ContactPoint2D[] contact = new ContactPoint2D[5];
		collision.GetContacts(contact);

		int numContacts = contact.Length;

		Vector3 collPos = (collision.collider.transform.position + collision.otherCollider.transform.position) / 2;
		Vector2 collPosNormal = new Vector2(0, 1);

		if (numContacts > 0)
		{
			collPos = contact[0].point;
			collPosNormal = contact[0].normal;
		}
		else
		{
			Debug.LogError("No contacts in collision");
		}
		
		return new Vector4(collPos.x, collPos.y, collPosNormal.x, collPosNormal.y);
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		var layer = collision.gameObject.layer;

		var target = collision.collider.gameObject.transform;

		bool hittingCharacter = layer == LayerMask.NameToLayer("Characters");

		Vector4 collision_pos_and_normal = GetHitPosAndNormal(collision);

		// Every collision counts as a bounce, including character hits.
		Bounces++;

		// ProjectileDestroy surfaces remove the projectile after 0.1 seconds and skip all
		// activation, damage and effects.
		if (layer == LayerMask.NameToLayer("ProjectileDestroy"))
		{
            Invoke("DestroyOutOfBounds", 0.1f);
            if (BattleManager.Instantiated && BattleManager.Instance != null)
			    BattleManager.RemoveProjectile();
            else if (FindObjectOfType<BoxesManager>() != null)
                FindObjectOfType<BoxesManager>().RemoveProjectile();
			return;
		}

        // Hit-activated weapons trigger on every collision that reaches this point, before any
        // sticking.
        if (WeaponData.Activation != null && WeaponData.Activation.ActivationType == WeaponActivationType.Hit)
        {
            DoActivate();
        }

        // Example: with MaxBounces 3 and Bounces starting at 0, the third collision sticks or
        // destroys the projectile; a character hit does so at once.
        if (Bounces >= WeaponData.MaxBounces || hittingCharacter)
        {
            StickOrDestroy(collision, collision.relativeVelocity, collision_pos_and_normal, target);
        }

        // Destroy is deferred to the end of the frame, so these steps still run after
        // StickOrDestroy has destroyed the object.
        if (hittingCharacter)
        {
            Effect.CreateEffect(WeaponData.EffectPrefab, new Vector2(collision_pos_and_normal.x, collision_pos_and_normal.y));
        }
        else
        {
            Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, WeaponData.SplashDamageRadius, 1 << LayerMask.NameToLayer("Characters"));

            // Splash damage reaches each character in the radius once, whichever of its colliders
            // the overlap returns.
            var damaged = new HashSet<CharacterHitbox>();
            foreach (Collider2D hit in hits)
            {
                CharacterHitbox charHitbox = hit.gameObject.GetComponentInParent<CharacterHitbox>();

                if (charHitbox == null)
                    Debug.Log("!!!!" + collision.collider.gameObject.name, collision.collider.gameObject);
                else if (damaged.Add(charHitbox))
                    charHitbox.SplashDamage(transform.position, Attacker, WeaponData);
            }

            ScareCharacters();
        }

        if (layer == LayerMask.NameToLayer("Level"))
        {
            // The stick variant is chosen when this collision lodged the projectile.
            var effect = _sticked ? WeaponData.StickGroundEffectPrefab : WeaponData.GroundEffectPrefab;

            Effect.CreateEffect(effect, new Vector2(collision_pos_and_normal.x, collision_pos_and_normal.y));
        }
	}
}
