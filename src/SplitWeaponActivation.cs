/*
 * Splits an activated projectile into SplitCount sub-projectiles fanned across the MinMaxAngle
 * range. Each one is created at the captured position, can be given a random speed, and is then
 * fired and reported to the battle manager.
 */
using UnityEngine;
using System;

[CreateAssetMenu(menuName = "Weapon/Activations/SplitWeaponActivation")]
public class SplitWeaponActivation : WeaponActivation
{
    public int SplitCount;
    public WeaponData SubWeapon;

    public Vector2 MinMaxAngle;
    public float RandomizeAngle;

    public bool IgnoreRotation;
    public bool NewVelocity;
    public Vector2 NewVelocityRange;

    public override void DoActivation()
    {
        float spawnAngle = MinMaxAngle.x;
        // The range is divided by the count itself, so for x = -30, y = 30 and count 3 the spawn
        // angles are -30, -10 and 10; with SplitCount 0 the loop never runs.
        float delta = (MinMaxAngle.y - MinMaxAngle.x) / SplitCount;
        for(int i = 0; i < SplitCount; ++i)
        {
            // The offset from the range start is passed, not the spawn angle, so the example above
            // gives Rotate the values 0, 20 and 40.
            Vector2 newVelocity = _activationVelocity.Rotate(-MinMaxAngle.x + spawnAngle);

            if (NewVelocity)
                newVelocity = UnityEngine.Random.Range(NewVelocityRange.x, NewVelocityRange.y) * newVelocity.normalized;

            // Adds the same offset and a random jitter within plus or minus RandomizeAngle to the
            // captured z; with IgnoreRotation the captured angles are dropped, leaving only the
            // offset and jitter.
            Vector3 newRotation = new Vector3(_activationRotation.x, _activationRotation.y, _activationRotation.z - MinMaxAngle.x + spawnAngle + UnityEngine.Random.Range(-RandomizeAngle, RandomizeAngle));
            if (IgnoreRotation)
                newRotation = new Vector3(0, 0, -MinMaxAngle.x + spawnAngle + UnityEngine.Random.Range(-RandomizeAngle, RandomizeAngle));
            Projectile newProjectile = Projectile.CreateProjectile(SubWeapon, _activationPosition, newRotation, _originalWeapon);
            Destroy(newProjectile.GetComponent<Spine.Unity.BoneFollower>());
            newProjectile.Attacker = _activationAttacker;
            newProjectile.AttackerIsBot = _activationIsBot;

            if (BattleManager.Instantiated == true)
                newProjectile.BattleManager = BattleManager.Instance;

            newProjectile.Fire(newVelocity, 0, 0);

            if (BattleManager.Instantiated == true  && BattleManager.Instance != null)
                BattleManager.Instance.ProjectileFired(newProjectile, false);

            spawnAngle += delta;
        }
    }
}
