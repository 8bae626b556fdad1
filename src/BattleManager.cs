/*
 * Runs one two-character battle. Start builds the level and both characters from the shared
 * BattleConfiguration, then a greeting delay leads into turns that begin with PlayerA. A shot is
 * tracked by queuing its projectiles and calling StartWaiting. FixedUpdate then waits until no
 * character is in ragdoll and the queue has stayed empty for ProjectileWaitDelay, after which
 * FinishThrow records statistics and UpdateMove passes the turn. UpdateMove first runs
 * CheckForEndGame, which once a health reaches zero chooses between finish-him and fatality
 * sequences, a one-time second chance and StartEndGame. EndGame stores the result, and timed steps
 * use Invoke by method name, so renaming those methods stops them silently.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;

public class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Singleton Instance
    /// </summary>
    private static BattleManager _instance;

    /// <summary>
    /// In this class it is only ever set to true, inside the Instance getter; nothing here clears
    /// it.
    /// </summary>
    public static bool Instantiated = false;

    /// <summary>
    /// Singleton Property
    /// </summary>
	public static BattleManager Instance
    {
        get
        {
            // The first access searches the scene and caches the result; if no BattleManager
            // exists the search repeats on every access.
            if (_instance == null)
            {
                _instance = FindObjectOfType<BattleManager>();
                Instantiated = true;
            }
            return _instance;
        }
    }

    public Character OtherPlayer
    {
        get
        {
            // Returns PlayerA whenever CurrentPlayer is not PlayerA, which includes before the
            // first turn, when CurrentPlayer is still null.
            return CurrentPlayer == PlayerA ? PlayerB : PlayerA;
        }
    }

    [Header("Controllers")]
    public CameraController CamControl;					/// Ссылка на контроллер камеры
    public AimController AimController;					/// Ссылка на контроллер прицела
    public BattleUI BattleUI;                            /// Ссылка на интерфейс боя

    [Header("Params")]
    public float ProjectileWaitDelay = 0.4f;
    /// <summary>
    /// Seconds between the shot settling in FixedUpdate and FinishThrow running.
    /// </summary>
    public float MoveDelay = 0.5f;

    public bool ShowDistanceToEnemy = true;
    /// <summary>
    /// Length of a human turn in seconds; SetCurrentPlayer refills CurrentMoveTimer from it at each
    /// turn, and it only counts down when LimitMoveTime is set.
    /// </summary>
    public float MoveTime = 20f;

    [Header("---")]
    public GameObject LevelContainer;                   /// Контейнер уровня
    public GameObject CharacterPrefab;                  /// Префаб персонажа

    #region RunTime
    [Header("Runtime")]
    public Character CurrentPlayer;	       		        /// Ссылка на текущего персонажа
    public Character PlayerA;       	                /// Ссылка на первого персонажа
    public Character PlayerB;                           /// Ссылка на второго персонажа
    public Level Level;                                 /// Ссылка на созданный уровень

    /// <summary>
    /// Read by CheckForEndGame to choose between ending the fatality with a ragdoll and offering
    /// another try; it is not assigned in this class.
    /// </summary>
    public bool WasTryFinishFatality;
    public bool GameStarted;
    public bool GameEnded;
    public bool MoveTimerEnabled;
    public bool InFatality;
    /// <summary>
    /// Set by RegisterHit and cleared by UpdateMove. If a turn ends with no hit and the next player
    /// is a bot, BattleConfiguration.IsWasMiss is set, and that later blocks the shot-spree reward
    /// in ReturnWinnerToMenu.
    /// </summary>
    public bool IsWasHit = false;
    public ThrowInfo ThrowInfo;
    public bool Paused;
    public bool LimitMoveTime;
    public float CurrentMoveTimer;
    /// <summary>
    /// Static, so it outlives the scene; InitGame resets it to 0 for each new battle.
    /// </summary>
    public static int GoldCollected = 0;

    /// <summary>
    /// Once true, a lost round skips the second-chance offer and goes straight to the bot's
    /// fatality or the end. It is set when the offer is shown, when it is accepted, and from the
    /// start in online PVP.
    /// </summary>
    private bool _second_chance_given;
    private bool _target_hit;

    /// <summary>
    /// Очередь снарядов. Бой будет дожидаться остановки
    /// </summary>
    private Queue<Projectile> _projectiles;

    /// <summary>
    /// Флаг ожидания конца хода 
    /// </summary>
    private bool _waitingForShotEnd;
    /// <summary>
    /// Set by StartWaiting and cleared only by CheckForProjectiles, so every registered projectile
    /// must eventually call RemoveProjectile or the turn never ends.
    /// </summary>
    private bool _waitingForProjectiles;
    /// <summary>
    /// Recomputed every FixedUpdate while a shot is pending.
    /// </summary>
    private bool _waitingForRagdoll;

    #endregion

    private void Start() {
        // The game is unmuted before anything else runs.
        GameAdManager.UnmuteGame();
        
        Application.targetFrameRate = 60;

        // The queue must exist before InitGame, because projectiles register into it through
        // AddProjectile.
        _projectiles = new Queue<Projectile>();

        InitGame();

        if (Singleton<GameManager>.Instance.CanShowAds()) {
            // Interstitials load only when ads are allowed, but the reward video always loads,
            // because CheckForEndGame's second-chance offer depends on RewardVideoAvailable.
            GameAdManager.PreloadInterstitial();
        }
        
        GameAdManager.PreloadReward();
    }

    private void InitGame() {
        // Static flags from a previous battle are reset before this one starts.
        Fatality.IsApplyFatality = false;
        Fatality.WasFatalityForPlayer = false;
        GoldCollected = 0;
        
        // Until the GameManager singleton exists, this touches Instance and retries InitGame every
        // 0.1 s; nothing below runs before InstanceCreated is true.
        if (!Singleton<GameManager>.InstanceCreated) {
            var gameManager = Singleton<GameManager>.Instance;
            Invoke("InitGame", 0.1f);
            return;
        }

        CurrentMoveTimer = MoveTime;
        ThrowInfo = new ThrowInfo();

        // CreateLevel must come first, because the switch below and PreGame use Level and PlayerB.
        CreateLevel();

        BattleUI.Init();

        var conf = Singleton<BattleConfiguration>.Instance;
        // When a pregame popup is in the scene, PreGame is left to it; otherwise PreGame starts at
        // once. A battle type not listed here leaves PreGame uncalled.
        switch (conf.BattleType)
        {
            case BattleTypeEnum.Tutorial:
            case BattleTypeEnum.Battle:
            case BattleTypeEnum.OnlinePVP:
                {
                    if (FindObjectOfType<PregamePopup>() == null)
                    {
                        BattleManager.Instance.PreGame();
                    }
                    break;
                }
            case BattleTypeEnum.Tournament:
                {
                    if (FindObjectOfType<TournamentPregamePopup>() == null)
                    {
                        BattleManager.Instance.PreGame();
                    }
                    break;
                }
            // The boss takes the health and size of the current difficulty tier.
            case BattleTypeEnum.BossBattle:
                {
                    var boss = Singleton<GameManager>.Instance.Config.BossBattleSettings.GetBossDifficultyData();
                    // Both MaxHealth and Health are set so the boss starts full. The scale is
                    // multiplied, so a factor of 1.5 on a scale of 1 gives 1.5.
                    PlayerB.MaxHealth = PlayerB.Health = boss.Health;
                    PlayerB.transform.localScale *= boss.SizeFactor;
                    if (FindObjectOfType<PregamePopup>() == null)
                    {
                        BattleManager.Instance.PreGame();
                    }
                    break;
                }
        }
    }

    public void PauseGame() {
        Paused = true;
        AimController.AbleToAttack = false;
        // In online PVP time keeps running and only attacking is blocked.
        if (Singleton<BattleConfiguration>.Instance.BattleType != BattleTypeEnum.OnlinePVP) {
            Time.timeScale = 0;
        }
    }

    public void UnpauseGame() {
        Paused = false;
        // Attacking comes back only on PlayerA's turn, and the time scale returns to 1 for every
        // battle type.
        if (CurrentPlayer == PlayerA) {
            AimController.AbleToAttack = true;
        }
        Time.timeScale = 1;
    }

    public void CreateLevel()
    {
        var config = Singleton<BattleConfiguration>.Instance;

        config.InitBattleConfiguration();

        // The debug configuration is used when configuration set no level.
        if (config.Level == null)
        {
            BattleConfiguration.CreateDebugConfiguration();
        }

        // The level is parented to LevelContainer, and its local position is zeroed so it sits at
        // the container's origin.
        var level_obj = Instantiate(config.Level.Prefab, Vector3.zero, Quaternion.identity, LevelContainer.transform);
        level_obj.transform.localPosition = Vector3.zero;
        Level = level_obj.GetComponent<Level>();

        // The seed comes from the clock's ticks truncated to int, and Level.RandomSeed becomes a
        // number from 0 to int.MaxValue.
        UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);
        Level.RandomSeed = Mathf.FloorToInt(UnityEngine.Random.value * int.MaxValue);
        Level.GenerateLevel(Singleton<BattleConfiguration>.Instance.IsTutorial);

        // PlayersPositions needs at least two entries: index 0 for PlayerA and index 1 for
        // PlayerB.
        var playerA_obj = Instantiate(CharacterPrefab, Level.PlayersPositions[0], Quaternion.identity);
        playerA_obj.name = "Player A";
        PlayerA = playerA_obj.GetComponent<Character>();
        PlayerA.BattleManager = this;
        PlayerA.InitCharacter(config.PlayerA, false);

        var playerB_obj = Instantiate(CharacterPrefab, Level.PlayersPositions[1], Quaternion.identity);
        playerB_obj.name = "Player B";
        PlayerB = playerB_obj.GetComponent<Character>();
        PlayerB.BattleManager = this;
        PlayerB.InitCharacter(config.PlayerB, true, config.IsTutorial);

        // These overrides run after InitCharacter, so the tournament opponent's health and
        // difficulty replace whatever InitCharacter set.
        if (config.BattleType == BattleTypeEnum.Tournament) {
            PlayerB.MaxHealth = PlayerB.Health = config.Tournament.CurrentOpponent.Health;
            PlayerB.GetComponent<BotAI>().BotDifficulty = config.Tournament.CurrentOpponent.Difficulty;
        }

        if (config.BattleType == BattleTypeEnum.OnlinePVP) {
            PlayerB.GetComponent<BotAI>().RealBot = true;
            _second_chance_given = true;                //there is no second chance in online mode
        }
    }

    [ContextMenu("Pre Game")]
    public void PreGame()
    {
        Debug.Log("Pre Game");
        // During the greeting the camera frames PlayerB inside the level's camera rect.
        CamControl.TargetCharacter = PlayerB;
        CamControl.State = CameraController.CameraState.TargetCharacter;

        CamControl.SetRect(Level.CameraRect);

        CamControl.SideCam = false;

        float greetings_time = PlayerB.SpineController.Greetings();
        // StartBattle runs after the greeting duration that Greetings returns.
        Invoke("StartBattle", greetings_time);
        // GameStarted lets FixedUpdate run, but the turn timer stays off until StartBattle sets
        // MoveTimerEnabled, so CurrentPlayer is not read while it is still null.
        GameStarted = true;

        if (Singleton<GameManager>.Instance.CanShowBanner()) {
            GameAdManager.ShowBanner("battle");
        }
    }

    private string GetPlayerName()
    {
        return CurrentPlayer == PlayerA ? "Player 1".Localized() : "Player 2".Localized();
    }

    /// <summary>
    /// Выполняет необходимые действия для инициализации хода для игрока
    /// </summary>
    /// <param name="player">Игрок</param>
    private void SetCurrentPlayer(Character player)
    {
        // Hands the turn to a player: it resets inactivity, gives the player the aim controller,
        // points the camera and refills the turn timer.
        Debug.LogFormat("Current Player - {0}", player);
        CurrentPlayer = player;
        CurrentPlayer.ResetInactivity();
        AimController.SetAttacker(CurrentPlayer);
        // This check runs after SetAttacker, so whatever SetAttacker sets, a turn that begins
        // while paused leaves attacking off.
        if (Paused) {
            AimController.AbleToAttack = false;
        }
        CamControl.SetTarget(CurrentPlayer);

        CurrentPlayer.StartTurn();
        CurrentMoveTimer = MoveTime;
    }

    /// <summary>
    /// The events start with an empty delegate, so they can be raised with no null check.
    /// </summary>
    public static event Action OnBattleStarted = delegate { };

    public void StartBattle()
    {
        // The daily match count goes up when the battle starts, not when it ends.
        ++Singleton<PlayerRewardManager>.Instance.DailyMatchesCount;

        Debug.Log("Starting Battle");

        SetCurrentPlayer(PlayerA);
        MoveTimerEnabled = true;

        BattleUI.ShowPlayer(GetPlayerName(), 0.5f, 1.5f);

        OnBattleStarted();
    }

    public static event Action<bool> OnMoveUpdated = delegate { };

    public static event Action OnFired = delegate { };

    [ContextMenu("Update Move")]
    public void UpdateMove()
    {
        // While either character is in ragdoll the call does nothing. A timer-triggered call from
        // FixedUpdate is retried on the next tick, because the timer stays at or below zero.
        if (PlayerA.SpineController.InRagdoll || PlayerB.SpineController.InRagdoll) {
            return;
        }

        // Hitboxes and aim state from the previous turn are cleared.
        PlayerA.GetComponent<CharacterHitbox>().Clear();
        PlayerB.GetComponent<CharacterHitbox>().Clear();

        AimController.Clear();

        Debug.Log("Updating move");

        _target_hit = false;

        // On game over the turn does not pass; CheckForEndGame has already started the ending
        // sequence. The move timer starts again, so a timed-out turn does not repeat the check
        // every physics tick.
        if (CheckForEndGame())
        {
            CurrentMoveTimer = MoveTime;
            return;
        }

        // The turn goes to PlayerA when there is no current player or PlayerB just played;
        // otherwise it goes to PlayerB.
        Character nextPlayer = (CurrentPlayer == null || CurrentPlayer == PlayerB) ? PlayerA : PlayerB;

        // No hit on a turn that hands over to a bot means the human's shot missed.
        if (!IsWasHit && nextPlayer.IsBot) {
            Singleton<BattleConfiguration>.Instance.IsWasMiss = true;
        }
        IsWasHit = false;

        SetCurrentPlayer(nextPlayer);

        // Listeners are told whether the new turn belongs to a bot.
        OnMoveUpdated(nextPlayer.IsBot);

        BattleUI.ShowPlayer(GetPlayerName(), 0f, 1.5f);
    }

    /// <summary>
    /// Удалить все снаряды с поля
    /// </summary>
    private void RemoveAllProjectiles()
    {
        // This destroys every Projectile in the scene, whatever the queue holds.
        Projectile[] proj = FindObjectsOfType<Projectile>();
        foreach (Projectile p in proj) {
            Destroy(p.gameObject);
        }
    }

    /// <summary>
    /// Запускает фаталити сцену
    /// </summary>
    public void StartFatality()
    {
        // Reached by Invoke 2.5 s after StartFatalityAnimation. It gives PlayerA the turn to
        // perform the fatality and stops both characters' inactivity.
        InFatality = true;

        RemoveAllProjectiles();

        CamControl.SetTarget(PlayerA);
        SetCurrentPlayer(PlayerA);

        PlayerA.InactivityDisabled = true;
        PlayerA.SpineController.ForceIdle();

        PlayerB.InactivityDisabled = true;
        PlayerB.InFatality = true;

        //start fatality for real player
        PlayerA.StartFatality();

        BattleUI.Blur();
    }

    public void StartFatalityAnimation() {
        // Starts the player's finisher: the camera goes to PlayerB's pelvis and PlayerB plays
        // FinishHim.
        CamControl.SetTarget(PlayerB.SpineController.Pelvis);

        PlayerB.SpineController.FinishHim();

        BattleUI.Blur();

        Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.FinishHimSound);
        BattleUI.ShowPlayer("Finish Him!".Localized(), 0.1f, 3f);

        // InFatality is set now, so a CheckForEndGame during the 2.5 s delay takes its fatality
        // branch.
        InFatality = true;
        Invoke("StartFatality", 2.5f);
    }

    private void StartBotFatality()
    {
        // Mirror of StartFatality for the bot: PlayerA is put into FinishHim and PlayerB gets the
        // turn. It runs by Invoke 2 s after CheckForEndGame.
        InFatality = true;

        RemoveAllProjectiles();

        CamControl.SetTarget(PlayerB);
        SetCurrentPlayer(PlayerB);

        PlayerA.InactivityDisabled = true;
        PlayerA.SpineController.FinishHim();
        PlayerA.InFatality = true;

        //start fatality for bot
        PlayerB.StartFatality();

        BattleUI.Blur();
    }

    public void StartEndGame()
    {
        Debug.Log("Start End Game");
        AimController.ShowTrajectory = false;
        ShowDistanceToEnemy = false;

        // The higher health wins, and a tie counts as a loss, so 0 against 0 goes to EndGameLoser.
        if (PlayerA.Health > PlayerB.Health) {
            CamControl.SetTarget(PlayerA);
            PlayerA.InactivityDisabled = true;
            PlayerA.SpineController.Win();

            EndGameWinner();
        }
        else {
            CamControl.SetTarget(PlayerB);
            PlayerA.InactivityDisabled = true;
            PlayerB.SpineController.BotWin();

            EndGameLoser();
        }
    }

    private void EndGameWinner() {
        EndGame(true);
    }

    private void EndGameLoser() {
        EndGame(false);
    }

    public void EnemyHitInFatality()
    {
        // The end screen waits 5 s after the enemy is hit in the fatality.
        Invoke("StartEndGame", 5f);
    }

    public void ShowTryFatalityAgain()
    {
        BattleUI.ShowTryFatalityAgain();
    }

    public bool CheckForEndGame()
    {
        // Any health at or below zero ends normal play, and the method returns true whatever
        // branch runs, so UpdateMove never passes the turn. The branch is picked by comparing the
        // two healths.
        if (PlayerA.Health <= 0 || PlayerB.Health <= 0)
        {
            Debug.Log("Ending game");

            if (PlayerA.Health > PlayerB.Health)
            {
                // The player is ahead. Outside a fatality the finish-him sequence starts. Inside
                // one, a tried finish ragdolls PlayerB and ends in 2 s, while an untried one plays
                // the fail sound and offers a retry.
                if (InFatality) {
                    if (WasTryFinishFatality) {
                        CamControl.SetTarget(PlayerB.SpineController.Pelvis);
                        PlayerA.InactivityDisabled = true;
                        if (PlayerB.InFatality) {
                            PlayerB.SpineController.Ragdoll(false);
                            Invoke("StartEndGame", 2.0f);
                        }
                    }
                    else if (PlayerB.InFatality) {
                        Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.FailFatalitySound);
                        Invoke("ShowTryFatalityAgain", 2.0f);
                    }
                }
                else {
                    StartFatalityAnimation();
                }
            } 
            else
            {
                // The player is behind or tied. Inside a fatality PlayerA ragdolls and the game
                // ends, unless Fatality.IsApplyFatality is set.
                if (InFatality)
                {
                    if (!Fatality.IsApplyFatality) {
                        PlayerA.SpineController.Ragdoll(false);
                        Invoke("StartEndGame", 2.0f);
                    }
                }
                else
                {
                    var adAvailable = GameAdManager.RewardVideoAvailable;
                    // The second chance is offered once, and only when a reward video is
                    // available. Otherwise the bot's fatality starts, or, if PlayerA is already in
                    // one, PlayerA ragdolls and the game ends.
                    if (_second_chance_given || !adAvailable)
                    {
                        CamControl.SetTarget(PlayerA.SpineController.Pelvis);

                        if (!PlayerA.InFatality) {
                            PlayerA.SpineController.FinishHim();

                            BattleUI.Blur();

                            Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.FinishHimSound);
                            BattleUI.ShowPlayer("Finish Him!".Localized(), 0.1f, 3f);
                            Invoke("StartBotFatality", 2f);
                        }
                        else {
                            PlayerA.SpineController.Ragdoll(false);
                            Invoke("StartEndGame", 2.0f);
                        }
                    }
                    else
                    {
                        Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.LoseSound);
                        CamControl.SetTarget(PlayerA.SpineController.Pelvis);
                        // The flag is set when the offer is shown, so the next time this is
                        // reached the offer is not made again.
                        _second_chance_given = true;
                        BattleUI.ShowSecondChance();
                    }
                }
            }
            
            return true;
        }

        return false;
    }

    public void GiveSecondChance()
    {
        Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.SpendSound);
        Debug.Log("Giving second chance");
        _second_chance_given = true;
        InFatality = false;
        Singleton<BattleConfiguration>.Instance.PlayerWon = false;
        // Health is restored to a share of MaxHealth and rounded: with MaxHealth 100 and a share
        // of 0.3, Health becomes 30.
        PlayerA.Health = Mathf.RoundToInt(PlayerA.MaxHealth * Singleton<GameManager>.Instance.Config.GameSettings.SecondChanceHealthPercent);
        PlayerB.GetComponent<BotAI>().SecondChanceGiven();
        // With PlayerA's health above zero, CheckForEndGame inside UpdateMove returns false unless
        // PlayerB is also down, and the turn passes as usual.
        UpdateMove();
    }

    private void OnApplicationQuit() {
        // On quit the end time is stamped and exit analytics are sent.
        Singleton<BattleConfiguration>.Instance.BattleEndDateTime = DateTime.Now;
        Singleton<BattleConfiguration>.Instance.SendGameExitAnalytics();
    }

    /// <summary>
    /// Запускает ожидание окончания хода
    /// </summary>
    public void StartWaiting()
    { 
        // All three waits start together; FixedUpdate clears _waitingForShotEnd once the other two
        // are false.
        _waitingForShotEnd = true;
        _waitingForProjectiles = true;
        _waitingForRagdoll = true;
    }

    /// <summary>
    /// Зарегистрировать снаряд
    /// </summary>
    /// <param name="proj">Снаряд</param>
    /// <param name="initial">Является ли снаряд первым (выстрел, бросок)</param>
    public void ProjectileFired(Projectile proj, bool initial = false)
    {
        Debug.Log("Projectile Fired");
        AddProjectile(proj);

        // Only the first projectile of a throw resets ThrowInfo for the current player and weapon;
        // extra projectiles only join the queue.
        if (initial) {
            ThrowInfo.Init(CurrentPlayer, proj.WeaponData);
        }

        OnFired();

        // The camera follows the projectile only when its weapon data asks for it.
        if (proj != null && proj.WeaponData.SetAsCameraTarget) {
            CamControl.SetTarget(proj);
        }
    }

    /// <summary>
    /// Добавляет снаряд в список
    /// </summary>
    /// <param name="proj">Снаряд</param>
    public void AddProjectile(Projectile proj)
    {
        Debug.Log("Add Projectile");
        // A projectile already in the queue is not added twice.
        if (!_projectiles.Contains(proj))
            _projectiles.Enqueue(proj);
    }

    /// <summary>
    /// Убирает снаряд из списка
    /// </summary>
    public void RemoveProjectile()
    {
        if (_projectiles.Count > 0)
        {
            // The oldest entry is removed, not a particular projectile; only the count matters for
            // ending the wait.
            Projectile currentProjectile = _projectiles.Dequeue();
            Debug.LogFormat("Removing Projectile {0}", _projectiles.Count);

            if (_projectiles.Count == 0) {
                // If the followed projectile is gone and the camera is still in projectile mode,
                // it turns to the player who was shot at.
                if (CamControl.TargetProjectile == null && CamControl.State == CameraController.CameraState.TargetProjectile) {
                    CamControl.SetTarget(OtherPlayer);
                }
                Invoke("CheckForProjectiles", ProjectileWaitDelay);
            }
        }
    }

    private void CheckForProjectiles() {
        // If a projectile was added during the delay, the wait goes on until the queue empties
        // again.
        if (_projectiles.Count == 0) {
            _waitingForProjectiles = false;
        }
        else {
            _waitingForProjectiles = true;
        }
    }

    public void RegisterHit(float damage, bool headshot, Vector3 hit_position)
    {
        var config = Singleton<BattleConfiguration>.Instance;

        if (damage > 0) {
            // Only a hit that deals damage moves the camera to the player who was hit.
            CamControl.SetTarget(CurrentPlayer == PlayerA ? PlayerB : PlayerA);
        }

        // FirstHit marks a player hit that comes before any recorded hit or miss in this battle.
        if (CurrentPlayer == PlayerA && config.Hits == 0 && config.Misses == 0) {
            config.FirstHit = true;
        }

        if (headshot) {
            ThrowInfo.Headshots += 1;
        }

        ThrowInfo.Hits += 1;
        ThrowInfo.Miss = false;
        // Damage is rounded up here but truncated for the reward manager: a hit of 12.3 adds 13 to
        // ThrowInfo.Damage and 12 to the reward count.
        ThrowInfo.Damage += Mathf.CeilToInt(damage);

        if (CurrentPlayer == PlayerA) {
            Singleton<PlayerRewardManager>.Instance.IncDealDamageNumber((int)damage);
        }

        IsWasHit = true;
    }

    /// <summary>
    /// Выполняет действия после окончания хода
    /// </summary>
    public void FinishThrow()
    {
        // Statistics are kept only for PlayerA's throws. A throw with any hit counts once as a hit
        // however many hits it had, and once as a headshot if any hit was one.
        if (CurrentPlayer == PlayerA)
        {
            if (ThrowInfo.Miss)
            {
                ++Singleton<StatisticsManager>.Instance.MissesCount;
                ++Singleton<BattleConfiguration>.Instance.Misses;
            }
            else
            {
                if (ThrowInfo.Headshots > 0)
                {
                    ++Singleton<BattleConfiguration>.Instance.Headshots;
                }
                ++Singleton<BattleConfiguration>.Instance.Hits;
            }
        }

        UpdateMove();
    }

    public void ReturnWinnerToMenu() {
        Singleton<PlayerRewardManager>.Instance.IncWinsNumber();
        if (!Singleton<BattleConfiguration>.Instance.IsWasMiss)
        {
            Singleton<PlayerRewardManager>.Instance.IncShotSpreeNumber();
        }
        // Health is compared as a percentage: 20 of 100 gives 20, which earns the try-hard reward
        // when that is at or below PlayerRewardTryHard.HealthPercent.
        if (((float)PlayerA.Health / (float)PlayerA.MaxHealth * 100.0f) <= PlayerRewardTryHard.HealthPercent)
        {
            Singleton<PlayerRewardManager>.Instance.IncTryhardNumber();
        }
        Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.WinPlayerSound);
        // The menu loads after the win sound's length has passed.
        Singleton<Timer>.Instance.Invoke(Singleton<GameManager>.Instance.Config.GameSettings.WinPlayerSound.length, () => 
        {
            ReturnToMenu();
        });
    }
    
    public void EndGame(bool player_won) {
        Singleton<BattleConfiguration>.Instance.PlayerWon = player_won;
        Singleton<BattleConfiguration>.Instance.GameEnded = true;
        Singleton<BattleConfiguration>.Instance.BattleEndDateTime = DateTime.Now;
        if (player_won) {
            ++Singleton<StatisticsManager>.Instance.WinStreakNumber;
            if (Singleton<BattleConfiguration>.Instance.BattleType == BattleTypeEnum.OnlinePVP)
            {
                Singleton<PlayerRewardManager>.Instance.IncPVPWinNumber();
            }
            Singleton<PlayerRewardManager>.Instance.IncWinCharacterNumber(Singleton<BattleConfiguration>.Instance.PlayerA.Name);
            // After a player fatality the return waits for the fatality sound's length plus 0.2 s.
            if (Fatality.WasFatalityForPlayer) {
                Singleton<Timer>.Instance.Invoke(Singleton<GameManager>.Instance.Config.GameSettings.FatalitySound.length + 0.2f, () => {
                    ReturnWinnerToMenu();
                });
            }
            else {
                ReturnWinnerToMenu();
            }
        } else {
            Singleton<StatisticsManager>.Instance.WinStreakNumber = 0;
            // A loss outside a fatality goes back through CheckForEndGame, which leads to the
            // second-chance offer or the bot's fatality. Inside a fatality the bot-win sound plays
            // and the menu loads after its length plus 1 s.
            if (!InFatality) {
                CheckForEndGame();
            } else {
                Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.WinBotSound);
                Singleton<Timer>.Instance.Invoke(Singleton<GameManager>.Instance.Config.GameSettings.WinBotSound.length + 1f, () =>
                {
                    ReturnToMenu();
                });
            }
        }
    }

    public void ExitBattle() {
        // The time scale is restored in case the battle was left while paused.
        Time.timeScale = 1;
        Singleton<StatisticsManager>.Instance.WinStreakNumber = 0;
        GameEnded = true;
        Singleton<BattleConfiguration>.Instance.BattleEndDateTime = DateTime.Now;
        Singleton<BattleConfiguration>.Instance.GameLeft = true;
        if(Singleton<BattleConfiguration>.Instance.IsTutorial)
        {
            Singleton<AnalyticsManager>.Instance.TutorialSkippedEvent();
        }
        ReturnToMenu();
    }

    public void ReturnToMenu() {
        // BattlesSinceAd goes up on every return to the menu, whether the battle was won, lost or
        // left.
        CustomPlayerPrefs.SetInt("BattlesSinceAd", CustomPlayerPrefs.GetInt("BattlesSinceAd", 0) + 1);
        GameAdManager.RemoveBanner();
        Singleton<GameManager>.Instance.UpdateAudioMixer();
        SceneManager.LoadSceneAsync("MainMenu");
    }

    void FixedUpdate()
    {
        if (!GameStarted) {
            return;
        }

        // Only a human turn is timed. Inside FixedUpdate, Time.deltaTime is the fixed step. When
        // the timer runs out, UpdateMove is called on each tick until the timer is refilled.
        if (LimitMoveTime && MoveTimerEnabled && !CurrentPlayer.IsBot) {
            CurrentMoveTimer -= Time.deltaTime;
            if (CurrentMoveTimer <= 0) {
                UpdateMove();
            }
        }
        
        // обработка очереди снарядов. Если снарядов нет, то ждём завершения задержки и выполняем действия по завершению хода.
        // если снаряды есть, то ожидаем пока они не остановятся и после этого заново проверяем очередь снарядов.

        if (_waitingForShotEnd) {
            _waitingForRagdoll = PlayerA.SpineController.InRagdoll || PlayerB.SpineController.InRagdoll;

            if (!_waitingForRagdoll && !_waitingForProjectiles) {
                Invoke("FinishThrow", MoveDelay);
                // Clearing the flag together with scheduling means FinishThrow is scheduled once
                // per StartWaiting.
                _waitingForShotEnd = false;
            }
        }
    }
}
