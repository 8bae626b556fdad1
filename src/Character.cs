/*
 * Represents one fighter in a battle. InitCharacter spawns its Spine visual, picks the weapon,
 * sets health and facing, and adds a hitbox, plus a BotAI for bots. Fire stores aim values and
 * asks the SpineController to fire, and FinishFire sets up the thrown projectile and hands it to
 * the BattleManager or a BoxesManager. The two Hit overloads apply splash or contact damage, using
 * configured rates in place of damage from bot throws, and record stats and rewards for player
 * throws. FixedUpdate plays idle animations during the human's turn and runs the bot's Think
 * during the bot's turn.
 */
using System;
using Spine.Unity;
using UnityEngine;

public class Character : MonoBehaviour
{
    public BattleManager BattleManager;
    public bool PlayerControlled;
    public bool IsBot = false;
    /// <summary>
    /// When set, FixedUpdate plays no idle animations and skips bot thinking.
    /// </summary>
    public bool InactivityDisabled;

    /// <summary>
    /// Set by InitCharacter to the opposite of IsBot, so only the bot's skeleton is flipped.
    /// </summary>
    public bool IsLeft;
    public bool InFatality;

    public bool IsPlayingFatality;

    public int MaxHealth;
    public int Health;

    [HideInInspector]
    public CharacterData _settings;
    /// <summary>
    /// Used in place of the character's own weapon; during a fatality, FinishFire prefers the
    /// fatality weapon.
    /// </summary>
    private WeaponData _weaponDataOverride;
    private Vector3 _currentAim;
    private BotAI _bot_ai;
    
    private float _initial_power;
    private float _inactivity_timer;
    private float _initial_angle;
    private bool _is_aim;
    
    /// <summary>
    /// Range in seconds for the random idle delay.
    /// </summary>
    private Vector2 _inactivity_delay = new Vector2(5, 10);

    [HideInInspector]
    public SpineController SpineController;
    /// <summary>
    /// Cleared after this character's first throw. A player hit on a character still flagged counts
    /// as a bullseye.
    /// </summary>
    public bool IsFirstShot = true;

    public void OverrideWeapon(WeaponData weapon)
    {
        _weaponDataOverride = weapon;
        // Before InitCharacter there is no SpineController yet; InitCharacter applies the override.
        if (_weaponDataOverride != null && SpineController != null)
        {
            SpineController.WeaponPrefab = _weaponDataOverride.WeaponPrefab;
            SpineController.RefreshCachedWeapon();
        }
    }

    /// <summary>
    /// Must run before SetAim, Fire or Hit, which all use SpineController. A positive bot health in
    /// the match config replaces the character's health for bots. Ends by arming the idle timer.
    /// </summary>
    public void InitCharacter(CharacterData settings, bool isBot, bool handicapped = false)
    {
        _is_aim = false;

        _settings = settings;

        GameObject spine = GameObject.Instantiate<GameObject>(settings.CharacterPrefab, transform.position,
            Quaternion.identity, transform);
        SpineController = spine.GetComponent<SpineController>();
        SpineController.Character = this;
        
        if (_weaponDataOverride != null)
        {
            SpineController.WeaponPrefab = _weaponDataOverride.WeaponPrefab;
        }
        else
        {
            SpineController.WeaponPrefab = _settings.WeaponData.WeaponPrefab;
        }

        if (isBot)
        {
            IsBot = true;
            _bot_ai = gameObject.AddComponent<BotAI>();
        }

        IsLeft = !IsBot;
        SpineController.DefaultFlip = !IsLeft;
        SpineController.UpdateFlip();
        MaxHealth = Health = _settings.Health;
        if (isBot)
        {
            var cfg = Singleton<GameManager>.Instance.MatchConfig;
            if (cfg.Bot.Health > 0)
                MaxHealth = Health = (int)(cfg.Bot.Health);
        }
        
        CharacterHitbox hitbox = gameObject.AddComponent<CharacterHitbox>();
        hitbox.Init(this, BattleManager);
        
        ResetInactivity();
    }

    /// <summary>
    /// With no fatality weapon, the current prefab stays, but the cached weapon is still refreshed
    /// and random idle interactions are switched off.
    /// </summary>
    public void StartFatality()
    {
        if(_settings.FatalityWeaponData != null)
            SpineController.WeaponPrefab = _settings.FatalityWeaponData.WeaponPrefab;
        SpineController.RefreshCachedWeapon();
        SpineController.DisableRandomInteraction = true;
    }

    /// <summary>
    /// Spawns the stick or hit effect at the first contact point, parented to the object that was
    /// hit so it moves with it. Does nothing if that effect is unset.
    /// </summary>
    public void AddEffect(Collision2D collision, bool sticked = false)
    {
        var effect = (sticked? _settings.StickEffect : _settings.HitEffect);
        if (effect == null) return;
        
        var contact = collision.contacts[0];

        var obj = GameObject.Instantiate(effect, contact.point, Quaternion.identity, collision.gameObject.transform);
        obj.GetComponent<Effect>().Fire();
    }
    
    public void FinishGreeting()
    {
        if(!BattleManager.GameEnded)
            BattleManager.StartBattle();
    }

    /// <summary>
    /// Any call counts as activity. An angle of -999 leaves the angle unchanged. The angle is
    /// applied before StartAim, so the call that starts aiming does not pass its angle on.
    /// </summary>
    public void SetAim(bool is_aiming, float angle = -999)
    {
        ResetInactivity();
        _is_aim = is_aiming;
        if (SpineController.IsAiming && angle > -999)
            SpineController.SetAim(angle);
        if (is_aiming && !SpineController.IsAiming)
        {
            SpineController.StartAim();
        }

        if (!is_aiming && SpineController.IsAiming)
        {
            SpineController.StopAim();
        }
    }

    /// <summary>
    /// Stores aim, power and angle; FinishFire later reads them to launch the projectile.
    /// </summary>
    public void Fire(Vector3 aim, float power = 0, float angle = 0)
    {
        _currentAim = aim;
        _initial_power = power;
        _initial_angle = angle;
        
        SpineController.Fire();
    }

    /// <summary>
    /// Debug throw with a force of length 24 at 45 degrees, about (16.97, 16.97), after resetting
    /// both players to 100 health.
    /// </summary>
    public void TestFire()
    {
        _initial_power = 1.0f;
        _initial_angle = 45;
        _currentAim = new Vector3(1, 1);
        _currentAim.Normalize();
        _currentAim = 24 * _currentAim;

        BattleManager.PlayerA.Health = 100;
        BattleManager.PlayerB.Health = 100;
        Fire(_currentAim, _initial_power, _initial_angle);
    }

    /// <summary>
    /// Makes the weapon body dynamic and picks its data in order: character weapon, then override,
    /// then fatality weapon while the battle is in a fatality; the last one that applies wins.
    /// Without a BattleManager, the first BoxesManager found in the scene gets the projectile, if
    /// there is one.
    /// </summary>
    public void FinishFire(GameObject weapon)
    {
        var projectile = weapon.GetComponent<Projectile>();
        
        var weapon_body = weapon.GetComponent<Rigidbody2D>();
        weapon_body.isKinematic = false;

        projectile.Attacker = _settings;
        projectile.WeaponData = _settings.WeaponData;
        if (_weaponDataOverride != null)
        {
            projectile.WeaponData = _weaponDataOverride;
        }

        if (BattleManager != null && BattleManager.InFatality)
        {
            if (_settings.FatalityWeaponData != null)
            {
                projectile.WeaponData = _settings.FatalityWeaponData;
            }
        }

        projectile.AttackerIsBot = IsBot;
        projectile.BattleManager = BattleManager;

        Debug.DrawRay(weapon.transform.position, _currentAim, Color.red, 2);
        projectile.Fire(_currentAim, _initial_power, _initial_angle);

        if (BattleManager != null)
        {
            BattleManager.StartWaiting();
            BattleManager.ProjectileFired(projectile, true);
        }
        else if (FindObjectOfType<BoxesManager>() != null)
        {
            FindObjectOfType<BoxesManager>().AddProjectile(projectile);
        }
        IsFirstShot = false;
    }

    /// <summary>
    /// Splash damage depends on the distance from this character to the impact. For a bot throw, a
    /// positive SplashDamageRate replaces it. Damage rounds up and health clamps to 0..MaxHealth,
    /// so 12.2 damage removes 13. Reaching 0 ragdolls the character; otherwise it plays fear.
    /// </summary>
    public void Hit(Vector3 hitPosition, CharacterData attacker, WeaponData weapon, bool from_bot = true)
    {
        float damage = weapon.GetSplashDamage((transform.position - hitPosition).magnitude);
        if (from_bot)
        {
            var match = Singleton<GameManager>.Instance.Config.BattleMatchesSettings.GetCurrentMatch();
            if (match.Bot.SplashDamageRate > 0.0f)
            {
                damage = match.Bot.SplashDamageRate;
            }
        }
        
        Debug.Log("Hit Target with splash damage");

        Health = Mathf.Clamp(Health - Mathf.CeilToInt(damage), 0, MaxHealth);

        if (Health <= 0)
        {
            SpineController.Ragdoll(true, true);
        }
        else
        {
            SpineController.Fear();
        }
        if(!from_bot)
        {
            Singleton<StatisticsManager>.Instance.SplashDamageCount++;
            Singleton<StatisticsManager>.Instance.TotalDamageApplied += damage;
            BattleManager.RegisterHit(damage, false, hitPosition);
        }
    }

    /// <summary>
    /// The int Random.Range returns 0..99, so a chance of 30 detaches on 31 of the 100 outcomes.
    /// </summary>
    public void TryDetachHead()
    {
        if (UnityEngine.Random.RandomRange(0, 100) <= Singleton<GameManager>.Instance.Config.GameSettings.ChanceHeadDetach)
        {
            SpineController.GameDetachHead();
        }
    }

    /// <summary>
    /// Contact damage depends on impact speed and bounce count, and a headshot replaces it with
    /// speed-based headshot damage. For bot throws, positive DamageRate and HeadshotDamageRate
    /// replace those values, and in the tutorial a bot throw deals a random 1 to 5. Here health
    /// clamps to -1..MaxHealth.
    /// </summary>
    public void Hit(Collision2D collision, Vector3 hit_pos, CharacterData attacker, WeaponData weapon, int bounces = 0, string bone = "body", bool from_bot = true)
    {
        bool is_headshot = bone == "head";
        
        var velocity = collision.relativeVelocity;


        float damage = weapon.GetContactDamage(velocity.magnitude, bounces);
        var match = Singleton<GameManager>.Instance.MatchConfig;
        if (from_bot && match.Bot.DamageRate > 0)
            damage =  match.Bot.DamageRate;
        if (is_headshot)
        {
            Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.HeadshotSound);
            SpineController.AddDamageMask(hit_pos, Mathf.Clamp01(velocity.magnitude / 30) / 3);
            damage = weapon.GetHeadshotDamage(velocity.magnitude);
            if (from_bot && match.Bot.HeadshotDamageRate > 0)
                damage = match.Bot.HeadshotDamageRate;
            Debug.LogFormat("Hit Target Headshot. Velocity: {0}. Damage: {1}", velocity.magnitude, damage);
            if (!from_bot)
            {
                Singleton<PlayerRewardManager>.Instance.IncHeadshotNumber();
                Singleton<StatisticsManager>.Instance.HeadshotsCount++;
            }
        }
        else
        {
            Debug.LogFormat("Hit Target. Velocity: {0}. Damage: {1}", velocity.magnitude, damage);
            SpineController.AddDamageMask(hit_pos, Mathf.Clamp01(velocity.magnitude / 50) / 3);
            if (!from_bot)
                Singleton<StatisticsManager>.Instance.BodyshotsCount++;
        }

        if ((from_bot && Singleton<BattleConfiguration>.Instance.IsTutorial))
        {
            damage = UnityEngine.Random.Range(1f, 5f);
        }

        Health = Mathf.Clamp(Health -  Mathf.CeilToInt(damage), -1, MaxHealth);
        // Health above 0 plays the hurt sound; otherwise the death sound.
        Singleton<SoundManager>.Instance.PlayEffect(Health > 0 ? _settings.HurtSound : _settings.DeathSound);
        
        if (!from_bot)
        {
            Singleton<StatisticsManager>.Instance.TotalDamageApplied += damage;
        }

        if (!from_bot)
        {
            BattleManager.RegisterHit(damage, is_headshot, hit_pos);
            if (IsFirstShot)
            {
                Singleton<PlayerRewardManager>.Instance.IncBullseyeNumber();
            }
        }

        BattleManager.CamControl.SetTarget(SpineController.Pelvis.transform);
        if (is_headshot && !from_bot)
        {
            TryDetachHead();
        }
        SpineController.Ragdoll(bone, hit_pos, velocity);

        // Once a headshot has detached the head, every projectile stuck in this character,
        // including inactive ones, is destroyed.
        if (is_headshot && SpineController.IsHeadDetached)
        {
            foreach (var projectile in GetComponentsInChildren<Projectile>(true))
            {
                Destroy(projectile.gameObject);
            }
        }
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
    }

    public void StartTurn()
    {
        if (IsBot)
        {
            _bot_ai.StartTurn();
        }
    }

    /// <summary>
    /// Next idle action fires after a random 5 to 10 seconds.
    /// </summary>
    public void ResetInactivity()
    {
        _inactivity_timer = UnityEngine.Random.Range(_inactivity_delay.x, _inactivity_delay.y);
    }

    /// <summary>
    /// The human's idle timer counts down only on their turn or when there is no BattleManager. The
    /// int Random.Range(0, 2) picks one of the two idle actions with equal odds.
    /// </summary>
    private void FixedUpdate()
    {
        if (!IsBot)
        {
            if (BattleManager == null || BattleManager.CurrentPlayer == this)
            {
                _inactivity_timer -= Time.deltaTime;
                if (_inactivity_timer <= 0 && !InactivityDisabled)
                {
                    switch (UnityEngine.Random.Range(0, 2))
                    {
                        case 0:
                            SpineController.RandomInteraction(false);
                            break;
                        case 1:
                            SpineController.FakeAim();
                            break;
                    }

                    ResetInactivity();
                }
            }
        }
        if (BattleManager != null && !InactivityDisabled)
        {
            if (IsBot && BattleManager.CurrentPlayer == this)
            {
                // The bot thinks only inside a battle, when not disabled, and on its own turn.
                _bot_ai.Think(Time.fixedDeltaTime);
            }
        }
    }
}
