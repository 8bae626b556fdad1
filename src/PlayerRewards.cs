/*
 * Asset holding the reward list, the announcer and popup prefabs, and text widths for rows with
 * and without a counter.
 */
using System.Collections.Generic;
using UnityEngine;
using SubjectNerd.Utilities;

[CreateAssetMenu(menuName = "Player Rewards")]
public class PlayerRewards : ScriptableObject
{
    public GameObject AnnouncerPrefab;
    [Reorderable]
    public PlayerReward[] List;
    public GameObject GotAchivePopupTemplate;

    public float TextWidthWithoutCounter = 819.2f;
    public float TextWidthWithCounter = 675.8f;
    /// <summary>
    /// Counts rewards whose IsReachable is true, reading the list owned by GameManager rather than
    /// this asset's own List.
    /// </summary>
    public int ActivatedNumber()
    {
        int n = 0;
        foreach (var reward in Singleton<GameManager>.Instance.PlayerRewards.List)
        {
            if (reward.IsReachable())
                n++;
        }

        return n;
    }
}
