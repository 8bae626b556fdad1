/*
 * Runs a timed duck-shooting round. Start calls InitGame, which waits for GameManager, builds the
 * level and player, and 1.8 seconds later calls StartActivity to begin the first wave. Update
 * counts down the clock and spawns ducks on a timer until a wave reaches MaxPrefabs. It then waits
 * for EnemiesVisible to reach zero, raises the speed and schedules the next wave. Ducks report
 * back through AddKill and RemoveEnemy. When the clock runs out, EndGame offers one second chance
 * before ending the round.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DucksManager : MonoBehaviour
{
    public Text TimerText;
    public Text ScoreText;
    public int Score;

    /// <summary>
    /// Being static, it stays readable after this component is gone; InitGame zeroes it every
    /// round.
    /// </summary>
    public static int GoldCollected = 0;

    BattleConfiguration _battleConfiguration;
    public Level Level;
    public GameObject CharacterPrefab;
    public BattleEndScreen EndScreen;
    public Transform LevelContainer;

    public Character PlayerObject;
    public AimController AimController;

    private Queue<Projectile> _projectiles;

    public int WaveNumber = 0;
    public float SpawnTimer = 0;
    public float LoopTimer = 0;
    public int EnemiesSpawned = 0;
    /// <summary>
    /// Raised by SpawnEnemy and lowered by each duck's RemoveEnemy; the next wave waits until it
    /// reaches zero.
    /// </summary>
    public int EnemiesVisible = 0;
    public bool SpawnEnabled = false;
    public bool WaitingForEnd = false;

    public bool SecondChanceGiven = false;
    public bool GamePaused = false;

    public int BonusesLeft = 0;

    public float SecondsLeft = 60;

    public float ProjectileWaitDelay = 0.4f;

    public float SpeedMultiplier = 1;

    // Use this for initialization
    void Start()
    {
        _projectiles = new Queue<Projectile>();

        Application.targetFrameRate = 60;

        // Keeps Update from counting down or spawning until InitGame finishes.
        GamePaused = true;

        InitGame();

        if (Singleton<GameManager>.Instance.CanShowAds())
        {
            GameAdManager.PreloadInterstitial();
        }

        GameAdManager.PreloadReward();
    }

    private void InitGame()
    {
        GoldCollected = 0;
        
        // Reading Instance creates the manager, and InitGame tries again 0.1 seconds later.
        if (Singleton<GameManager>.InstanceCreated == false)
        {
            var manager = Singleton<GameManager>.Instance; //hack to init all other managers
            Invoke("InitGame", 0.1f);
            return;
        }

        CreateLevel();
        ResetPlayer();

        Invoke("StartActivity", 1.8f);

        SecondsLeft = Mathf.RoundToInt(_battleConfiguration.Ducks.StartTime);
        Score = 0;
        SpeedMultiplier = _battleConfiguration.Ducks.StartSpeed;
        SecondChanceGiven = false;

        GamePaused = false;

        if (Singleton<GameManager>.Instance.CanShowBanner())
        {
            GameAdManager.ShowBanner("battle");
            Singleton<AnalyticsManager>.Instance.AdShowEvent("banner", "battle");
        }
    }

    public void StartWave()
    {
        SpawnTimer = Random.Range(_battleConfiguration.Ducks.LoopEnemiesDelay.x, _battleConfiguration.Ducks.LoopEnemiesDelay.y);
        LoopTimer = _battleConfiguration.Ducks.LoopTime;
        EnemiesSpawned = 0;
        EnemiesVisible = 0;
        SpawnEnabled = true;
        WaitingForEnd = false;

        BonusesLeft = Mathf.RoundToInt(Random.Range(_battleConfiguration.Ducks.BonusesPerLoop.x, _battleConfiguration.Ducks.BonusesPerLoop.y));

        WaveNumber++;
    }

    public void SpawnEnemy()
    {
        EnemiesVisible++;
        EnemiesSpawned++;

        DuckEnemyConfiguration enemyConfig = null;

        // Bonus ducks can appear only from the fourth spawn of a wave, with about a 20% chance
        // each time, while BonusesLeft lasts.
        if (BonusesLeft > 0 && EnemiesSpawned > 3 && UnityEngine.Random.Range(0f, 1f) > 0.8f)
        {
            BonusesLeft--;
            enemyConfig = _battleConfiguration.Ducks.Bonuses[Random.Range(0, _battleConfiguration.Ducks.Bonuses.Count)];
        }
        else
        {
            // Weighted pick. Example: probabilities 1 and 3 give a total of 4; a pick below 1
            // chooses the first enemy, and a pick from 1 up to 4 chooses the second.
            float prob = 0;
            foreach (var enemy in _battleConfiguration.Ducks.Enemies)
            {
                prob += enemy.Probability;
            }
            float pick = UnityEngine.Random.Range(0f, prob);
            prob = 0;
            foreach (var enemy in _battleConfiguration.Ducks.Enemies)
            {
                prob += enemy.Probability;
                if (pick < prob)
                {
                    enemyConfig = enemy;
                    break;
                }
            }
        }

        GameObject enemy_object = Instantiate<GameObject>(enemyConfig.Prefab);
        var duck = enemy_object.GetComponent<DuckEnemy>();
        duck.Config = enemyConfig;
        duck.Init(this, SpeedMultiplier);

        // Once MaxPrefabs ducks have spawned, this wave stops spawning and Update waits for the
        // screen to clear.
        if (EnemiesSpawned >= _battleConfiguration.Ducks.MaxPrefabs)
        {
            SpawnEnabled = false;
            WaitingForEnd = true;
        }

        SpawnTimer = Random.Range(_battleConfiguration.Ducks.LoopEnemiesDelay.x, _battleConfiguration.Ducks.LoopEnemiesDelay.y);
    }

    public void AddKill(DuckEnemyConfiguration enemy, Vector3 position)
    {
        // The sound plays only on the round's first kill.
        if (Score == 0)
        {
            Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.WowSexySound, 1f, 0);
        }

        Score++;
        _battleConfiguration.Hits++;

        if (enemy.Gold > 0)
        {
            GoldCollected += enemy.Gold;
        }

        // Each kill changes the remaining time by the enemy's Time value.
        SecondsLeft += enemy.Time;

        Singleton<PlayerRewardManager>.Instance.IncKilledDucksNumber();
    }

    public void RemoveEnemy()
    {
        EnemiesVisible--;
    }

    private void StartActivity()
    {
        // OnDisable removes this handler again.
        AimController.OnFire += OnFire;

        AimController.SetAttacker(PlayerObject);
        AimController.CurrentCharacter = PlayerObject;
        AimController.AbleToAttack = true;

        StartWave();
    }

    private void OnDisable()
    {
        AimController.OnFire -= OnFire;
    }

    public void EndGame()
    {
        // Repeated calls after the round has ended do nothing.
        if (_battleConfiguration.GameEnded)
            return;

        SpawnEnabled = false;

        // The first timeout pauses and shows the second-chance screen; the next timeout ends the
        // round as a win and loads the menu.
        if (SecondChanceGiven)
        {
            _battleConfiguration.GameEnded = true;
            _battleConfiguration.PlayerWon = true;
            _battleConfiguration.BattleEndDateTime = System.DateTime.Now;
            ReturnToMenu();
        }
        else
        {
            _battleConfiguration.SecondChance = true;
            SecondChanceGiven = true;
            GamePaused = true;
            PauseGame();
            EndScreen.ShowSecondChance();
        }
    }

    private void OnApplicationQuit()
    {
        _battleConfiguration.BattleEndDateTime = System.DateTime.Now;
        _battleConfiguration.SendGameExitAnalytics();
    }

    public void GiveSecondChance()
    {
        Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.SpendSound, 1f, 0);
        // Adds the configured bonus seconds before play resumes.
        SecondsLeft += _battleConfiguration.Ducks.BonusSecondsForAd;

        ResumeGame();
    }

    public void PauseGame()
    {
        AimController.AbleToAttack = false;
        SpawnEnabled = false;
        GamePaused = true;
    }

    public void ResumeGame()
    {
        AimController.AbleToAttack = true;
        // A wave that has spawned all its ducks keeps waiting for them to go.
        SpawnEnabled = EnemiesSpawned < _battleConfiguration.Ducks.MaxPrefabs;
        GamePaused = false;
    }

    public void ExitBattle()
    {
        Singleton<BattleConfiguration>.Instance.GameLeft = true;
        GameAdManager.RemoveBanner();

        ReturnToMenu();
    }

    public void ReturnToMenu()
    {
        SceneManager.LoadSceneAsync("MainMenu");
    }

    public void CreateLevel()
    {
        _battleConfiguration = Singleton<BattleConfiguration>.Instance;
        _battleConfiguration.InitBattleConfiguration();

        // With no level configured, a debug ducks configuration is created first.
        if (_battleConfiguration.Level == null)
        {
            BattleConfiguration.CreateDebugDucksConfiguration();
        }

        GameObject level_object = Instantiate(
            _battleConfiguration.Level.Prefab, Vector3.zero, Quaternion.identity,
            LevelContainer
        );
        level_object.transform.localPosition = Vector3.zero;

        Level = level_object.GetComponent<Level>();

        // Seeds Unity's Random from the clock; in the default unchecked context the cast keeps
        // only the low 32 bits of the tick count.
        Random.InitState((int)System.DateTime.Now.Ticks);
        Level.RandomSeed = Mathf.FloorToInt(Random.value * int.MaxValue);

        Level.GenerateLevel(true);

        var pos = Level.GetPointOnLevel(Vector3.zero);
        GameObject player = Instantiate(CharacterPrefab, pos, Quaternion.identity);

        player.name = "Player A";
        PlayerObject = player.GetComponent<Character>();
        PlayerObject.InitCharacter(_battleConfiguration.PlayerA, false, false);
        PlayerObject.SpineController.DoNotUpdateFlip = true;
    }

    public void AddProjectile(Projectile proj)
    {
        Debug.Log("Add Projectile");
        // A projectile already in the queue is not added twice.
        if (!_projectiles.Contains(proj))
            _projectiles.Enqueue(proj);
    }

    public void RemoveProjectile()
    {
        if (_projectiles.Count > 0)
        {
            _projectiles.Dequeue();
            // When the queue empties, CheckForProjectiles runs after ProjectileWaitDelay and
            // checks again that it is still empty.
            if (_projectiles.Count == 0)
            {
                Invoke("CheckForProjectiles", ProjectileWaitDelay);
            }
        }
    }

    void ResetPlayer()
    {
        // Each reset gives the player a random weapon from the ducks configuration.
        PlayerObject.OverrideWeapon(_battleConfiguration.Ducks.Weapons[UnityEngine.Random.Range(0, _battleConfiguration.Ducks.Weapons.Count)]);
        AimController.SetAttacker(PlayerObject);
    }

    void OnFire(Character player)
    {
        // After each shot the weapon is swapped after ReloadTime seconds.
        Invoke("ResetPlayer", _battleConfiguration.Ducks.ReloadTime);
    }

    void CheckForProjectiles()
    {
        if (_projectiles.Count == 0)
        {
            Invoke("MoveToPlayer", 2.2f);
        }
    }

    void Update()
    {
        // Example: 75.4 seconds rounds to 75, so min is 1 and the text reads "1:15". The texts
        // keep updating while the game is paused.
        int sec = Mathf.RoundToInt(SecondsLeft);
        int min = sec / 60;
        TimerText.text = string.Format("{0}:{1:00}", min, sec - 60 * min);

        ScoreText.text = string.Format("Count: {0}", Score);

        if (GamePaused)
            return;

        SecondsLeft -= Time.deltaTime;
        // EndGame either pauses the game or ends the round, so this check runs once per timeout.
        if (SecondsLeft < 0)
        {
            EndGame();
        }

        if (SpawnEnabled)
        {
            // When the delay drops below zero, one duck spawns and SpawnEnemy sets a new random
            // delay.
            if (SpawnTimer >= 0)
            {
                SpawnTimer -= Time.deltaTime;
            }
            else
            {
                SpawnEnemy();
            }
        }
        else if (WaitingForEnd && EnemiesVisible <= 0)
        {
            // Clearing the flag first means the next wave is scheduled only once.
            WaitingForEnd = false;
            SpeedMultiplier += _battleConfiguration.Ducks.SpeedIncrease;
            Invoke("StartWave", _battleConfiguration.Ducks.LoopPauseTime);
        }
    }
}
