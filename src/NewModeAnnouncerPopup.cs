/*
 * Announcer for the boss battle mode. Its scene holds Projectile objects that carry a
 * CustomBoneFollower. ThrowFlower releases the first such object as a physics body. Both buttons
 * destroy every Projectile in the scene before the base class closes the popup, and play also
 * selects a boss battle and opens character selection.
 */
using UnityEngine;

public class NewModeAnnouncerPopup : AnnouncerPopup
{
    [Header("Throw Options")]
    [SerializeField] Vector3 _throwDirection;
    [SerializeField] float _throwForce;
    [SerializeField] float _projectileLifeTime;

    public override void OnPlayButtonClick()
    {
        Singleton<GameManager>.Instance.SelectedGameType = BattleTypeEnum.BossBattle;
        CharacterSelectionScreen.Show();
        DestroyFlowers();
        base.OnPlayButtonClick();
    }

    public override void OnCloseButtonClick()
    {
        DestroyFlowers();
        base.OnCloseButtonClick();
    }

    public void ThrowFlower()
    {
        var flower = GetFlowerObject();

        if (flower == null)
        {
            return;
        }

        // The Rigidbody2D has to exist on the flower, because it is used without a null check.
        var rigidbody = flower.GetComponent<Rigidbody2D>();

        // Removing the follower detaches the object before physics takes over.
        Destroy(flower.GetComponent<Spine.Unity.CustomBoneFollower>());
        // Switching off kinematic lets the impulse and gravity move the body.
        rigidbody.isKinematic = false;
        rigidbody.AddForce(_throwDirection * _throwForce, ForceMode2D.Impulse);
        // The thrown object is destroyed once _projectileLifeTime seconds have passed.
        Destroy(flower, _projectileLifeTime);
    }

    private GameObject GetFlowerObject()
    {
        var projectiles = FindObjectsOfType<Projectile>();

        for (int i = 0; i < projectiles.Length; i++)
        {
            // Only a Projectile that still has its follower counts, so projectiles that were
            // already thrown are skipped.
            if (projectiles[i].gameObject.GetComponent<Spine.Unity.CustomBoneFollower>() != null)
            {
                return projectiles[i].gameObject;
            }
        }

        return null;
    }

    private void DestroyFlowers()
    {
        // Every Projectile in the scene is removed, whether or not it has been thrown.
        var projectiles = FindObjectsOfType<Projectile>();

        for (int i = 0; i < projectiles.Length; i++)
        {
            if (projectiles[i].gameObject != null)
            {
                Destroy(projectiles[i].gameObject);
            }
        }
    }
}
