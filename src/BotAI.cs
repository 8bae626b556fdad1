/*
 * Runs a computer opponent's turn as a small state machine. StartTurn resets the search and
 * adjusts difficulty, then Think, called each physics step by the owning Character while it is the
 * current player, moves through PreThink, Aiming and Finished. PreThink sweeps launch angles and
 * simulates parabolic throws at nine power levels until one reaches the enemy's target part.
 * Difficulty then adds random angle error before the force vector is fixed. Aiming animates the
 * visible aim over AimTime, and Finished fires that force once and returns to Idle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start reads this Character and its BattleManager, so the component must sit beside a Character.
/// </summary>
[RequireComponent(typeof(Character))]
public class BotAI : MonoBehaviour
{
    /// <summary>
    /// Idle waits for StartTurn, PreThink searches and then waits out PreThinkTime, Aiming
    /// animates, and Finished fires on a single Think call.
    /// </summary>
    public enum BotState
    {
        Idle,
        PreThink,
        Aiming,
        Finished = 5
    }

    #region Members

    Character _character;
    BattleManager _battleManager;
    AimController _aimController;
    
    BotState State = BotState.Idle;

    /// <summary>
    /// Sweep bounds in degrees. Directions use sin for x and cos for y, so 0 points up and 90
    /// points along +x. The range from 220 to 340 runs from below-left, through straight left at
    /// 270, to above-left.
    /// </summary>
    public float StartAngle = 220f;
    public float EndAngle = 340f;
    /// <summary>
    /// Degrees added per Think call while searching. From 220 to 340 that is at most 172 calls.
    /// </summary>
    public float AngleStep = 0.7f;

    // Bot difficulty is from 0 to 1, where 1 - is impossible to 
    // beat, and 0 - is an idiot that could loose.

    public float BotDifficulty;
    public float BotDifficultyRamp = 0.1f;
    /// <summary>
    /// Angle error bounds in degrees, scaled by (1 - BotDifficulty). At difficulty 0.5 the error
    /// lies in -7.5..7.5, and at 1 it is zero.
    /// </summary>
    public float DifficultyMinAngle = -15;
    public float DifficultyMaxAngle = 15;

    public float CurrentAngle = 0;
    public float PreThinkTime = 1.5f;
    public float AimTime = 1.5f;
    /// <summary>
    /// Power fraction of the last tested throw; the PreThink search overwrites it with 0.1 to 0.9.
    /// </summary>
    public float BotPower = 0.7f;

    public float Timer = 0;

    public Vector3 Aim;

    /// <summary>
    /// A 0..1 value from the final aim. Aiming multiplies it by Rad2Deg, so the shown aim moves
    /// through at most about 57.3 degrees before the -90 offset.
    /// </summary>
    public float TargetAngle;
    bool _aimFound;

    /// <summary>
    /// When set, think time, aim time, the aim curve and difficulty are drawn from GameSettings
    /// ranges instead of the fixed fields.
    /// </summary>
    public bool RealBot;
    public Vector3 EnemyPosition;

    #endregion

    /// <summary>
    /// SmartBot forces difficulty 1 and skips the rest. Otherwise a non-tournament match draws a
    /// start difficulty from the match config, and RealBot then overrides it with its own range. In
    /// a tournament without RealBot the Inspector value stands.
    /// </summary>
    private void Start()
    {
        _character = GetComponent<Character>();
        _battleManager = _character.BattleManager;
        _aimController = _battleManager.AimController;

        if (Singleton<GameManager>.Instance.SmartBot)
        {
            BotDifficulty = 1;
            return;
        }
        
        var matchConfig = Singleton<GameManager>.Instance.MatchConfig;
        if (Singleton<BattleConfiguration>.Instance.BattleType != BattleTypeEnum.Tournament)
            BotDifficulty = Random.Range(matchConfig.Bot.StartDifficultyMin, matchConfig.Bot.StartDifficultyMax);
        if (RealBot)
        {
            BotDifficulty = Random.Range(Singleton<GameManager>.Instance.Config.GameSettings.RealBotDifficulty.x,
                Singleton<GameManager>.Instance.Config.GameSettings.RealBotDifficulty.y);
        }
    }

    /// <summary>
    /// Replaces the difficulty outright with the configured value, except that SmartBot keeps it at
    /// 1.
    /// </summary>
    public void SecondChanceGiven()
    {
        if (Singleton<GameManager>.Instance.SmartBot)
        {
            BotDifficulty = 1;
            return;
        }
            
        BotDifficulty = Singleton<GameManager>.Instance.MatchConfig.Bot.DifficultyAfterSecondChance;
    }

    /// <summary>
    /// Maps aim progress to shown progress. Only RealBot turns use it, and a random curve is picked
    /// each turn.
    /// </summary>
    public AnimationCurve _currentAimMotion;
    
    
    /// <summary>
    /// Stores a point 1.2 units above the other player and restarts the sweep at StartAngle. The
    /// tutorial sets a fixed difficulty. Otherwise each turn adds the battle ramp and clamps to
    /// 0..1, e.g. 0.9 plus a ramp of 0.2 gives 1.
    /// </summary>
    public void StartTurn()
    {
        EnemyPosition = _battleManager.OtherPlayer.transform.position + new Vector3(0, 1.2f, 0);
        State = BotState.PreThink;
        CurrentAngle = StartAngle;
        
        Timer = 0;

        if (RealBot)
        {
            PreThinkTime = Random.Range(Singleton<GameManager>.Instance.Config.GameSettings.RealBotThinkTime.x,
                Singleton<GameManager>.Instance.Config.GameSettings.RealBotThinkTime.y);
            AimTime = Random.Range(Singleton<GameManager>.Instance.Config.GameSettings.RealBotAimTime.x,
                Singleton<GameManager>.Instance.Config.GameSettings.RealBotAimTime.y);
            // The int Random.Range excludes its upper bound, so any index from 0 to Length - 1 can
            // be picked.
            _currentAimMotion = Singleton<GameManager>.Instance.Config.GameSettings.AimMotions[Random.Range(0, Singleton<GameManager>.Instance.Config.GameSettings.AimMotions.Length)];
        }

        _aimFound = false;

        if (Singleton<BattleConfiguration>.Instance.IsTutorial)
        {
            BotDifficulty = Singleton<GameManager>.Instance.Config.GameSettings.BotTutorialDifficulty;
        }
        else
        {
            BotDifficulty += Singleton<GameManager>.Instance.Config.GameSettings.BotDifficultyBattleRamp;
            BotDifficulty = Mathf.Clamp01(BotDifficulty);
        }
    }

    /// <summary>
    /// Ballistic position under gravity alone: x = x0 + vx·t and y = y0 + vy·t + ½·g·t². With vy =
    /// 10 and g = -9.81, at t = 1 the point is 5.095 above the start.
    /// </summary>
    Vector3 get_arc_pos(float t, Vector3 start_pos, Vector3 target)
    {
        float x = start_pos.x + target.x * t;
        float y = start_pos.y + target.y * t + 0.5f * Physics2D.gravity.y * t * t;
        return new Vector3(x, y, start_pos.z);
    }

    private List<Vector3> _aimPoints;
    private Collider2D _lastCollider;

    /// <summary>
    /// Draws the last simulated arc in the editor, moved to z - 1 so it shows in front of the
    /// scene.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (_aimPoints == null)
            return;
        Gizmos.color = Color.yellow;
        for (int i = 0; i < _aimPoints.Count - 1; i++)
            Gizmos.DrawLine(_aimPoints[i] + new Vector3(0, 0, -1),
                _aimPoints[i + 1] + new Vector3(0, 0, -1));
    }

    /// <summary>
    /// Steps one throw forward in 0.01 s increments for up to 5 s, recording the path. It stops at
    /// the first point within 0.3 of a Level or Characters collider. _lastCollider keeps that hit,
    /// or null if nothing is hit in time, and the return value is the last tested point.
    /// </summary>
    Vector3 TestShot(float angle, float power)
    {
        Vector3 current = new Vector3();
        Vector3 start_position = _character.SpineController.WeaponOrigin.position;
        // Same force formula as the final Aim, so the test matches the real throw. Lerp clamps
        // power·MaxDistance to 0..1, so any product above 1 gives MaxPower.
        Vector3 start_force = _aimController.ForceMult * Mathf.Lerp(_aimController.MinPower, _aimController.MaxPower, power * _aimController.MaxDistance)
                              * new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0);

        float max_time = 5;
        float dt = 0.01f;

        float t = 0;
        bool hit = false;
        _aimPoints = new List<Vector3>();
        while (t < max_time && !hit)
        {
            current = get_arc_pos(t, start_position, start_force);
            _aimPoints.Add(current);

            _lastCollider = Physics2D.OverlapCircle(current, 0.3f, 1 << LayerMask.NameToLayer("Level") | 1 << LayerMask.NameToLayer("Characters"));
            if (_lastCollider != null)
                break;

            t += dt;
        }
        return current;
    }

    /// <summary>
    /// Does nothing after the game has ended; otherwise advances the current state by dt.
    /// </summary>
    public void Think(float dt)
    {
        if (BattleManager.Instance.GameEnded)
            return;

        switch (State)
        {
            case BotState.Idle:
                break;
            
            case BotState.PreThink:
                Timer += dt;
                if (!_aimFound)
                {
                    // Each call tests a single new angle, which spreads the search over many
                    // physics steps.
                    CurrentAngle += AngleStep;
                    Vector3 pos = Vector3.zero;

                    // Tries powers 0.1 to 0.9 and stops at the first throw that hits the struck
                    // character's scored part: its body if the head is detached, otherwise its
                    // head. If none does, the state of the 0.9 throw remains.
                    for (int i = 1; i < 10; i++)
                    {
                        BotPower = i / 10.0f;
                        pos = TestShot(Mathf.Deg2Rad * CurrentAngle, BotPower);
                        if (_lastCollider != null && _lastCollider.gameObject.layer ==
                            LayerMask.NameToLayer("Characters"))
                            if (_lastCollider.transform.parent.gameObject.name ==
                                (_lastCollider.transform.root
                                    .GetComponentInChildren<SpineController>().IsHeadDetached
                                    ? "body"
                                    : "head"))
                                break;
                    }

                    // Aim is accepted on a target-part hit; at EndAngle the sweep ends and the
                    // last tested angle and power are thrown anyway.
                    if (CurrentAngle >= EndAngle ||
                        _lastCollider != null && _lastCollider.gameObject.layer ==
                        LayerMask.NameToLayer("Characters"))
                    {
                        if (CurrentAngle >= EndAngle || _lastCollider.transform.parent.gameObject.name ==
                            (_lastCollider.transform.root.GetComponentInChildren<SpineController>().IsHeadDetached ? "body" : "head"))
                        {
                            // Adds 0.5 degrees plus the difficulty error. For example, at 300
                            // degrees with difficulty 0.8 the error lies in -3..3, so the throw
                            // goes at 297.5 to 303.5.
                            CurrentAngle = CurrentAngle + 0.5f +
                                           Random.Range(DifficultyMinAngle * (1 - BotDifficulty),
                                               DifficultyMaxAngle * (1 - BotDifficulty));
                            Aim = _aimController.ForceMult * Mathf.Lerp(_aimController.MinPower, _aimController.MaxPower, BotPower * _aimController.MaxDistance)
                                  * new Vector3(Mathf.Sin(Mathf.Deg2Rad * CurrentAngle),
                                      Mathf.Cos(Mathf.Deg2Rad * CurrentAngle), 0);
                            // Folds the force direction into -90..90 by mirroring angles past
                            // vertical. For a throw straight along -x, Atan2 gives 180, which
                            // folds to 0, so TargetAngle = 1 - (0/90 + 0.5) = 0.5. A fold to 45
                            // gives 0.
                            float angle = Mathf.Rad2Deg * Mathf.Atan2(Aim.y, Aim.x);
                            if (angle > 90f)
                                angle = 180 - angle;
                            if (angle <= -90)
                                angle = -angle - 180;

                            TargetAngle = 1 - Mathf.Clamp01(angle / 90f + 0.5f);
                            _aimFound = true;
                        }
                    }
                }
                else if (Timer >= PreThinkTime)
                {
                    Timer = 0;
                    State = BotState.Aiming;
                }

                break;

            case BotState.Aiming:
                Timer += dt;
                // t passes 1 on the final frame. CurrentAngle is reused here for the shown angle,
                // and StartTurn resets it.
                float t = Timer / AimTime;
                if (RealBot)
                {
                    t = _currentAimMotion.Evaluate(t);
                }
                CurrentAngle = Mathf.Rad2Deg * TargetAngle * t;
                _character.SetAim(true, CurrentAngle - 90);
                
                if (Timer > AimTime)
                {
                    Timer = 0;
                    State = BotState.Finished;
                }

                break;

            case BotState.Finished:
                // Snaps to the final aim before firing the stored force vector, then stays Idle
                // until the next StartTurn.
                _character.SetAim(true, Mathf.Rad2Deg * TargetAngle - 90);
                _character.Fire(Aim);
                State = BotState.Idle;
                break;
        }
    }
}
