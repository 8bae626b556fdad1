/*
 * Turns collisions from objects on the Projectiles layer into hits on one Character, and forwards
 * stick and splash damage calls straight to that character. Init must run before any collision,
 * since it supplies the character and battle manager and adds the kinematic Rigidbody2D that
 * collision callbacks need. Each projectile object is handled once, keyed by its hash code, until
 * Clear empties that record. While the character is in fatality state, a hit ends the game and
 * plays the weapon's fatality, or the launching weapon's, instead of an ordinary hit.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterHitbox : MonoBehaviour
{
    private int _projectilesLayer;
    private BattleManager _battleManager;
    private Character _character;

    /// <summary>
    /// Hash codes of projectile objects already handled. A listed code is ignored, so one
    /// projectile deals damage at most once until Clear runs.
    /// </summary>
    private List<int> _checkedProjectiles;

    void Awake()
    {
        _projectilesLayer = LayerMask.NameToLayer("Projectiles");
        _checkedProjectiles = new List<int>();
    }

    public void Init(Character character, BattleManager battle_manager)
    {
        _character = character;
        _battleManager = battle_manager;

        Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>();
        // Kinematic, so forces do not push the body: it follows its transform and still takes part
        // in collision callbacks.
        rb.isKinematic = true;
    }

    public void Clear()
    {
        _checkedProjectiles.Clear();
    }
    
    public void StickDamage(Vector3 position, CharacterData attacker, WeaponData weapon)
    {
        _character.Hit(position, attacker, weapon, !_character.IsBot);
    }
    
    public void SplashDamage(Vector3 position, CharacterData attacker, WeaponData weapon)
    {
        _character.Hit(position, attacker, weapon, !_character.IsBot);
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        // Contacts from any other layer are ignored.
        if (other.gameObject.layer != _projectilesLayer) return;
        int projectileHashCode = other.gameObject.GetHashCode();
        //Check double hit. A projectile hits only once.
        if(_checkedProjectiles.Contains(projectileHashCode)) return;
        _checkedProjectiles.Add(projectileHashCode);
        // otherCollider is this hitbox's own collider that was touched. Its parent's name is
        // passed to Hit as the body part.
        var bodyPart = other.otherCollider.transform.parent;
        var projectile = other.gameObject.GetComponent<Projectile>();
        WeaponData weaponData = projectile.WeaponData;
        var position = other.otherCollider.transform.position;
        //Apply damage
        if (_character.InFatality)
        {
            // Only a human current player sets the configuration's fatality flag, but the game is
            // marked ended either way.
            if (_battleManager.CurrentPlayer.IsBot == false)
            {
                Singleton<BattleConfiguration>.Instance.Fatality = true;
            }
            _battleManager.GameEnded = true;
            if (weaponData.Fatality != null)
            {
                Fatality.ApplyFatality(weaponData.Fatality, _character);
            }
            else
            {
                if (projectile.ParentWeaponData != null && projectile.ParentWeaponData.Fatality != null)
                {
                    Fatality.ApplyFatality(projectile.ParentWeaponData.Fatality, _character);
                }
                else
                {
                    // Bounces - 1 is passed, so a projectile with 1 bounce left reports 0.
                    _character.Hit(other, position, projectile.Attacker, weaponData, projectile.Bounces - 1, bodyPart.name, projectile.AttackerIsBot);
                    //After hit we have to disable stopping ragdoll
                    _character.SpineController.DisableStoppingRagdoll();
                    _battleManager.EnemyHitInFatality();
                }
            }
            // Runs after whichever branch above ran, so the head can detach even when no fatality
            // prefab was found.
            if (weaponData.FatalityDetachesHead) _character.SpineController.DetachHead();
        }
        else
        {
            // An empty PlayAnimationOnHit means the hit plays no reaction animation.
            if (projectile.PlayAnimationOnHit != string.Empty)
            {
                _character.SpineController.SetAnimationAndIdle(projectile.PlayAnimationOnHit);
            }
            _character.Hit(other, position, projectile.Attacker, weaponData, projectile.Bounces - 1, bodyPart.name, projectile.AttackerIsBot);
        }
    }
}
