using UnityEngine;

[CreateAssetMenu(menuName = "Weapon/Activations/Base")]
public class WeaponActivation : ScriptableObject
{
    public WeaponActivationType ActivationType;
    public GameObject ActivationEffect;
    public bool DestroyOriginal;
    public bool OneTime;

    protected Vector3 _activationPosition;
    protected Vector3 _activationRotation;
    protected Vector2 _activationVelocity;
    protected CharacterData _activationAttacker;
    protected WeaponData _originalWeapon;
    protected bool _activationIsBot;
    protected Projectile _originalProjectile;

    /// <summary>
    /// Snapshots the projectile's position, rotation, velocity and attacker before DoActivation, so
    /// subclasses can spawn from them even if the original is destroyed afterwards.
    /// </summary>
    public void Activate(WeaponData originalWeapon, Projectile projectile)
    {
        // OneTime activations are skipped once the projectile has activated at least once.
        if (OneTime && projectile.ActivationsCount > 0)
            return;

        // Activation values
        _activationPosition = projectile.transform.position;
        _activationRotation = projectile.transform.rotation.eulerAngles;
        _activationVelocity = projectile.GetComponent<Rigidbody2D>().velocity;
        _activationVelocity = projectile.GetComponent<Rigidbody2D>().velocity;
        _activationAttacker = projectile.Attacker;
        _activationIsBot = projectile.AttackerIsBot;
        _originalWeapon = originalWeapon;
        _originalProjectile = projectile;

        // Spawn effect, if any
        if (ActivationEffect != null)
            Effect.CreateEffect(ActivationEffect, projectile.transform.position);

        // Runs before the optional destroy so the subclass still sees a live original projectile.
        DoActivation();

        // Destroy original
        if (DestroyOriginal)
        {
            // Tells the battle manager one projectile is gone before destroying it, and lets the
            // projectile go, so that the hit that activated it does not tell it again.
            if (BattleManager.Instance != null && BattleManager.Instantiated)
                BattleManager.Instance.RemoveProjectile();
            projectile.BattleManager = null;
            Destroy(projectile.gameObject);
        }
    }

    public virtual void DoActivation()
    {
    }
}
