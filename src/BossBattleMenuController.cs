/*
 * Sets up the boss battle menu on start. It uses the stored boss unless none is stored or that
 * boss is defeated, in which case BossBattleSettings picks a new one. It then passes the games
 * needed, the old win count and the current win count to BossBattleMenuUI. The UI first shows the
 * saved old progress instantly, then animates toward the current count only when the two differ.
 * All counters come from BossBattleStatisticsManager.
 */
using UnityEngine;

public class BossBattleMenuController : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private BossBattleMenuUI _bossBattleUI;

    private BossData _currentBossData;

    private int _oldWinsCountForBoss;
    private int _currentWinsCountForBoss;
    private int _gamesForSummonBoss;

    private void Start()
    {
        // Must run first, because the display calls below use the fields it fills.
        LoadBossBattleData();

        _bossBattleUI.DisplayOldProgress(_gamesForSummonBoss, _oldWinsCountForBoss);

        // The animation runs only when new wins arrived, and the old count is synced, so the bar
        // does not fill again from the same count.
        if (_oldWinsCountForBoss != _currentWinsCountForBoss)
        {
            _bossBattleUI.DisplayCurrentProgress(_gamesForSummonBoss, _currentWinsCountForBoss);
            BossBattleStatisticsManager.OldWinsCountForBossBattle = _currentWinsCountForBoss;
        }
    }

    private void LoadBossBattleData()
    {
        _currentBossData = GetCurrentBoss();
        // Read after the boss is chosen, because a new boss sets a new difficulty tier.
        _gamesForSummonBoss = Singleton<GameManager>.Instance.Config.BossBattleSettings.GetBossDifficultyData().GamesForSummonBoss;
        _oldWinsCountForBoss = BossBattleStatisticsManager.OldWinsCountForBossBattle;
        _currentWinsCountForBoss = BossBattleStatisticsManager.WinsCountForBossBattle;
        _bossBattleUI.SetupBossControlPoints(_gamesForSummonBoss);
        _bossBattleUI.DisplayCurrentBoss(_currentBossData);
    }

    private BossData GetCurrentBoss()
    {
        var currentBossID = BossBattleStatisticsManager.CurrentBossCharacterID;
        // CurrentBossCharacterID reads -1 by default, which means no boss has been picked yet.
        var bossIDExists = currentBossID >= 0;
        BossData bossData = null;

        if (bossIDExists)
        {
            bossData = LoadCurrentBossData(currentBossID);
        }

        // The || short-circuits, so bossData.IsDefeated is never read while bossData is still
        // null.
        if (!bossIDExists || bossData.IsDefeated)
        {
            bossData = GetNewBoss();
        }

        return bossData;
    }

    private BossData LoadCurrentBossData(int bossCharacterID)
    {
        // The stored ID is an index into the game's character list, as written by
        // BossBattleSettings.
        var bossCharacter = Singleton<GameManager>.Instance.Config.GameSettings.Characters[bossCharacterID];

        return new BossData
        {
            BossName = bossCharacter.Name,
            BossIcon = bossCharacter.OpenedPreviewIcon,
            IsDefeated = BossBattleStatisticsManager.IsBossDefeated
        };
    }

    private BossData GetNewBoss()
    {
        // GetBossCharacter also clears the defeated flag and stores the new difficulty tier and
        // boss index. Because of that, the next Start finds this boss through LoadCurrentBossData.
        var bossCharacter = Singleton<GameManager>.Instance.Config.BossBattleSettings.GetBossCharacter();

        return new BossData
        {
            BossName = bossCharacter.Name,
            BossIcon = bossCharacter.OpenedPreviewIcon,
            IsDefeated = false
        };
    }
}
