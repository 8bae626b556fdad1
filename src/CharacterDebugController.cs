/*
 * Editor context-menu actions for testing a battle through BattleManager.Instance. They either set
 * one side's health to zero and call UpdateMove so CheckForEndGame runs, or make the aim
 * controller find and fire its best shot.
 */
using UnityEngine;

public class CharacterDebugController : MonoBehaviour
{
    public Character character;

    void Awake()
    {
        character = GetComponent<Character>();
    }

    [ContextMenu("Set Enemy Health to Zero")]
    public void SetEnemyHealthToZero()
    {
        BattleManager.Instance.PlayerB.Health = 0;
        BattleManager.Instance.UpdateMove();
    }

    [ContextMenu("Set My Health to Zero")]
    public void SetMyHealthToZero()
    {
        BattleManager.Instance.PlayerA.Health = 0;
        BattleManager.Instance.UpdateMove();
    }

    [ContextMenu("Fire Best Shot")]
    public void FireBestShot()
    {
        // FindBestShotInit is called before FireBestShot.
        BattleManager.Instance.AimController.FindBestShotInit();
        BattleManager.Instance.AimController.FireBestShot();
    }
}
