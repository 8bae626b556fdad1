/*
 * Fires one sub-projectile per call, using the state that the base Activate captured. It scales
 * the captured velocity by VelocityMultiplier, reports the shot to the battle manager, and then
 * schedules the original projectile's DoActivate after Interval seconds. This repeats until the
 * projectile's ActivationsCount reaches Count.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Weapon/Activations/PeriodicWeaponActivation")]
public class PeriodicWeaponActivation : WeaponActivation
{
    public int Count;
    public float Interval;

    public bool UseProjectileAngle = false;
    public WeaponData SubWeapon;
    public float VelocityMultiplier = 1f;

    public override void DoActivation()
    {
        // Ends the chain once the original projectile is gone or resolved, including a call
        // scheduled earlier that runs after that.
        if (_originalProjectile == null || _originalProjectile.Resolved)
            return;

        Projectile newProjectile = Projectile.CreateProjectile(SubWeapon, _activationPosition, _activationRotation, _originalWeapon);
        Destroy(newProjectile.GetComponent<Spine.Unity.BoneFollower>());
        newProjectile.Attacker = _activationAttacker;
        newProjectile.AttackerIsBot = _activationIsBot;

        if (BattleManager.Instantiated == true)
            newProjectile.BattleManager = BattleManager.Instance;

        Vector2 newVelocity = VelocityMultiplier * _activationVelocity;
        if (UseProjectileAngle == true)
        {
            // Keeps the speed but points it along the captured z rotation plus 180 degrees; for
            // example z = 90 gives 270, so the velocity points straight down.
            newVelocity = newVelocity.magnitude * new Vector3(Mathf.Cos(Mathf.Deg2Rad * (_activationRotation.z + 180)), Mathf.Sin(Mathf.Deg2Rad * (_activationRotation.z + 180)));
        }

        newProjectile.Fire(newVelocity, 0, 0);

        if (BattleManager.Instantiated == true  && BattleManager.Instance != null)
            BattleManager.Instance.ProjectileFired(newProjectile, false);

        if (_originalProjectile != null)
        {
            _originalProjectile.ActivationsCount++;
            // With Count 3 and a count starting at zero, successive calls leave ActivationsCount
            // at 1, 2 and 3, and only the first two reschedule, so three sub-projectiles are
            // fired.
            if (_originalProjectile.ActivationsCount < Count)
                _originalProjectile.Invoke("DoActivate", Interval);
        }
    }
}
