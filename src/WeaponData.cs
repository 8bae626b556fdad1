/*
 * Weapon asset that, besides prefab and effect references, turns impact speed or splash distance
 * into damage by interpolating between each range's x and y values.
 */
using UnityEngine;

[CreateAssetMenu]
public class WeaponData : ScriptableObject
{
    public bool Enabled;
    public GameObject WeaponPrefab;
    public GameObject Fatality;
    public bool FatalityDetachesHead;
    public bool FatalityExplodesCharacter;
    public WeaponActivation Activation;

    [Space(10)]
    public Vector2 HeadshotDamage;
    public Vector2 ContactDamage;
    public Vector2 ContactDamageVelocity;
    public Vector2 SplashDamage;
    public float BounceDamageReduction = 2f;

    public float SplashDamageRadius = 1f;

    public bool DamageAsSticked = false;
    [Space(10)]
    public int MaxBounces = 0;
    public int StickTurns = 1;
    public float StartRotation = 1f;
    public float GravityScale = 1f;

    [Space(10)]
    public bool SetAsCameraTarget = true;

    public GameObject EffectPrefab;
    public GameObject GroundEffectPrefab;
    public GameObject StickGroundEffectPrefab;

    public float GetHeadshotDamage(float velocity)
    {
        // Speed is mapped over ContactDamageVelocity, and Mathf.Lerp clamps t to 0..1, so speeds
        // below x give HeadshotDamage.x and speeds above y give HeadshotDamage.y. The result is
        // then clamped to 0..y.
        return Mathf.Clamp(Mathf.Lerp(HeadshotDamage.x, HeadshotDamage.y, (velocity - ContactDamageVelocity.x) / (ContactDamageVelocity.y - ContactDamageVelocity.x)), 0, HeadshotDamage.y);
    }

    public float GetContactDamage(float velocity, int bounces = 0)
    {
        float damage = Mathf.Clamp(Mathf.Lerp(ContactDamage.x, ContactDamage.y, (velocity - ContactDamageVelocity.x) / (ContactDamageVelocity.y - ContactDamageVelocity.x)), 0, ContactDamage.y);
        // Damage is divided by bounces times the reduction: with a reduction of 2, one bounce
        // halves the damage and two bounces quarter it.
        if (bounces > 0)
            return damage / (bounces * BounceDamageReduction);
        return damage;
    }

    public float GetSplashDamage(float distance)
    {
        // Distance 0 gives SplashDamage.x, and any distance at or beyond the radius gives
        // SplashDamage.y.
        return Mathf.Clamp(Mathf.Lerp(SplashDamage.x, SplashDamage.y, distance / SplashDamageRadius), 0, SplashDamage.y);
    }
}
