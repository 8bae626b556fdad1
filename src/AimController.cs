/*
 * Turns a drag on the touch screen into a throw for the current character, and in the tutorial
 * searches for a shot that lands on the enemy. Update follows the first touch. A press away from
 * UI records a start point, dragging sets AimPosition opposite the drag and feeds the Trajectory
 * preview and power meter, and lifting past MinDistance calls Fire. FixedUpdate advances the
 * tutorial search one angle per step through FindBestShot, which reads _lastCollider left by the
 * arc sampler TestShot. SetAttacker must run first, since it sets CurrentCharacter, its layer and
 * whether input is accepted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AimController : MonoBehaviour
{
    public GameObject Projectile;
    public GameObject MoveCircle;

    public Character CurrentCharacter;

    public RectTransform AimPanel;
    public Text PowerText;
    public Text AngleText;

    public float PowerMeterDistance = 100;

    /// <summary>
    /// Multiplier from AimPosition, whose length is at most MaxPower, to the impulse given to the
    /// Trajectory and Character.Fire; with the defaults a full-power shot has length 2 * 5 = 10.
    /// </summary>
    public float ForceMult = 5;
   
    public bool ShowPowerMeter = true;
    public float MaxPower = 2f;
    public float MinPower = 0.2f;
    /// <summary>
    /// MinDistance and MaxDistance are drag lengths in the 8-unit grid of ConvertPosition; drags no
    /// longer than MinDistance neither show a trajectory nor fire.
    /// </summary>
    public float MaxDistance = 2f;
    public float MinDistance = 0.2f;

    // Касание началось или закончилось
    bool touch_started;
    bool touch_ended;
    /// <summary>
    /// Screen-pixel position of the first touch, refreshed by GetTouch on every frame that has a
    /// touch.
    /// </summary>
    Vector3 touch_position;


    // Цельтесь
    public bool AbleToAttack;
    // Выставляем мощность
    public bool SettingAngle;


    public Vector3 StartPosition;
    public Vector3 AimPosition;

    /// <summary>
    /// Start point minus current point in grid units, so the aim points opposite the drag; it keeps
    /// its last value after release, and that value is what CheckTouchEnded compares with
    /// MinDistance.
    /// </summary>
    private Vector3 _touch_distance;

    public bool BestShotEnabled = true;
    /// <summary>
    /// Vector3.zero means no shot has been found yet; FindBestShotInit and FireBestShot use it as
    /// that marker.
    /// </summary>
    Vector3 _best_shot;
    public Vector3 BestShot { get { return _best_shot; } }

    Trajectory _trajectory;

    /// <summary>
    /// Set once FindBestShot hits the wanted body part; it stops further searching until
    /// FindBestShotInit clears it.
    /// </summary>
    bool _tutorialTrajectoryReady;

    public bool ShowTrajectory = true;

  
    // Trajectory of best shot in tutorial
    float _tutorialPower;
    public float TutorialPower { get { return _tutorialPower; } }
    /// <summary>
    /// Measured from straight up toward +x, because shots are built as (sin, cos); the search
    /// starts at 85 and goes down one degree per call.
    /// </summary>
    float _tutorialAngle;
    public float TutorialAngle { get { return _tutorialAngle; } }

    public Trajectory TutorialTrajectory;


    /// <summary>
    /// _angle is the raw aim angle from vertical, and _power is the aim length as a fraction of
    /// MaxPower; both are passed to Character.Fire.
    /// </summary>
    float _angle;
    public float ConvertedAngle;
    float _power;

    bool _going_to_hit;

    List<Vector3> _aimPoints;

    /// <summary>
    /// First collider found by the latest TestShot, or null if the arc met nothing within its time
    /// limit; FindBestShot and Update read it right after the call.
    /// </summary>
    Collider2D _lastCollider;

    public static event Action<Character> OnFire = (a) => { };

    Camera _camera;

    void Start()
    {
        _camera = Camera.main;
        _trajectory = GetComponent<Trajectory>();
    }

    // Конвертируем расстояния в размер сетки
    Vector3 ConvertPosition(Vector3 pos)
    {
        float max = Screen.width > Screen.height ? Screen.width : Screen.height;
        float gridSize = 8;
        return new Vector3(gridSize * pos.x / max, gridSize * pos.y / max, pos.z);
    }

    /// <summary>
    /// Position under constant gravity after t seconds, with target used as the initial velocity; z
    /// is kept from the start point.
    /// </summary>
    Vector3 get_arc_pos(float t, Vector3 start_pos, Vector3 target)
    {
        float x = start_pos.x + target.x * t;
        float y = start_pos.y + target.y * t + 0.5f * Physics2D.gravity.y * t * t;
        return new Vector3(x, y, start_pos.z);
    }
   
    

    /// <summary>
    /// Samples the arc every 0.01 s for up to 5 s, at most 500 points, and stops at the first point
    /// whose 0.1-radius circle overlaps the Level or Characters layer. The active attacker sits on
    /// the CurrentCharacter layer, so the arc does not stop on itself. The impulse is clamped to
    /// MaxPower before ForceMult is applied. Returns the last sampled point and leaves
    /// _lastCollider and _aimPoints for the caller and OnDrawGizmos.
    /// </summary>
    Vector3 TestShot(Vector3 position, Vector3 aimPosition)
    {
        
        Vector3 aim_point = Vector3.zero;
        Vector3 start_point = position;
        Vector3 impulse = ForceMult * Vector3.ClampMagnitude(aimPosition, MaxPower);
        float flight_time = 5.0f; //насколько далеко в секундах просчитываем полет
        float step_time = 0.01f; //разрешение шага просчета
        float time = 0.0f;
        bool hits = false;
        _aimPoints = new List<Vector3>();

        while (time < flight_time && !hits)
        {
            aim_point = get_arc_pos(time, start_point, impulse);
            _aimPoints.Add(aim_point);

            _lastCollider = Physics2D.OverlapCircle(aim_point, 0.1f, (1 << LayerMask.NameToLayer("Level") | 1 << LayerMask.NameToLayer("Characters")));
            if(_lastCollider != null)
            {
                break;
            }
            time += step_time;
        }

        return aim_point;
    }

    /// <summary>
    /// The search runs only in a tutorial with ShowTrajectory on and, when a BattleManager exists,
    /// only on PlayerA's turn; each fixed step tests one more angle, and the tutorial arc stays
    /// hidden until a hit is found.
    /// </summary>
    void FixedUpdate()
    {
        if (TutorialTrajectory == null)
            return;

        bool isNeedTutorialTrajectory = Singleton<BattleConfiguration>.InstanceCreated && Singleton<BattleConfiguration>.Instance.IsTutorial && ShowTrajectory;
        if (BattleManager.Instance != null)
            isNeedTutorialTrajectory = isNeedTutorialTrajectory &&  BattleManager.Instance.CurrentPlayer == BattleManager.Instance.PlayerA;
        if (isNeedTutorialTrajectory)
        {
            FindBestShot();
            TutorialTrajectory.gameObject.SetActive(_tutorialTrajectoryReady) ;
        }
        else
            TutorialTrajectory.gameObject.SetActive(false);
        
    }

    /// <summary>
    /// Restarts the search from 85 degrees; SetAttacker calls it for human attackers, so each of
    /// their turns searches afresh.
    /// </summary>
    public void FindBestShotInit()
    {
        _tutorialAngle = 85;
        _tutorialTrajectoryReady = false;
        _best_shot = Vector3.zero;
    }

    /// <summary>
    /// Tests the current angle at full power and, if the arc does not end on the wanted enemy part,
    /// lowers the angle by one degree for the next call. Called from FixedUpdate, it sweeps from 85
    /// degrees downward over many steps; FireBestShot instead calls it in a loop until a hit is
    /// found or the angle reaches 0.
    /// </summary>
    public void FindBestShot()
    {
        //мы уже нашли угол с помощью функции, поэтому дальше ничего не делаем
        if (_tutorialTrajectoryReady || CurrentCharacter == null)
            return;

        float angle_step = 1;
        float power_step = 0.2f;

        


        //Ideal Shot Algorithm:
        //cannot find such angle with best power by increasing power before reach target.So, power ir found first
        //   then finding optimal angle
        //in order to increase performance, angle is reduced at the end of power iterations by angle step.
        for (float p = MinPower; p < MaxPower; p += power_step)
        {

            float sin = Mathf.Sin(Mathf.Deg2Rad * _tutorialAngle);
            float cos = Mathf.Cos(Mathf.Deg2Rad * _tutorialAngle);
            // Sine goes to x and cosine to y, so 0 degrees aims straight up and 90 aims straight
            // toward +x.
            Vector3 test_shot = new Vector3(sin, cos, 0.0f);
            test_shot = (ForceMult * MaxPower) * test_shot.normalized;
            TestShot(CurrentCharacter.SpineController.WeaponOrigin.position, test_shot);

            
            if (_lastCollider != null && _lastCollider.gameObject.layer == LayerMask.NameToLayer("Characters"))
            {
                // The wanted part is the head unless that enemy's head is already detached, in
                // which case it is the body; the hit collider's parent object must carry that
                // name.
                string neededRbForEnemy = _lastCollider.transform.root.GetComponentInChildren<SpineController>().IsHeadDetached ? "body" : "head";

                if (_lastCollider.transform.parent.gameObject.name == neededRbForEnemy)
                {
                    _best_shot = test_shot;
                    // The shot length here is always ForceMult * MaxPower, so this ratio comes to
                    // 1.
                    _tutorialPower = test_shot.magnitude / (ForceMult * MaxPower);
                    _tutorialTrajectoryReady = true;
                    return;
                }
            }
        }

        _tutorialAngle -= angle_step;

    }

    void ShowBestShot()
    {
        // Copies the move time offset of the player's own preview so both arcs animate in step.
        TutorialTrajectory.SetValues(CurrentCharacter.SpineController.WeaponOrigin.position, _best_shot);
        TutorialTrajectory.MoveTimeOffset = _trajectory.MoveTimeOffset;
    }

    void HideBestShot()
    {
        TutorialTrajectory.Clear();
    }

    public void Clear()
    {
        CurrentCharacter.SetAim(false, -999);
        TutorialTrajectory.Clear();
        _trajectory.Clear();
    }

    void OnDrawGizmos()
    {
        if(_aimPoints != null)
        {
            Gizmos.color = Color.yellow;

            for(int i = 0; i < _aimPoints.Count - 1; i++)
            {
                Gizmos.DrawLine(_aimPoints[i] + new Vector3(0,0,-1), _aimPoints[i + 1] + new Vector3(0, 0, -1));
            }
        }
    }
    /// <summary>
    /// Hides the power meter every frame; PositionPowerMeter shows it again later in the same
    /// Update while aiming is active.
    /// </summary>
    void UpdateAimPanel()
    {
        if (AimPanel != null)
            AimPanel.gameObject.SetActive(false);
    }

    void CheckBestShot()
    {
        if (!BestShotEnabled)
            return;
        // Only human attackers in a tutorial see the best-shot arc; it is pushed every frame, even
        // while BestShot is still zero.
        if (CurrentCharacter != null && !CurrentCharacter.IsBot && Singleton<BattleConfiguration>.InstanceCreated && Singleton<BattleConfiguration>.Instance.IsTutorial)
            ShowBestShot();
        else
            HideBestShot();
    }

    /// <summary>
    /// Reads only the first touch. Returns false when nothing touches the screen, which ends Update
    /// before any aiming code runs.
    /// </summary>
    bool GetTouch()
    {
        if (Input.touchCount == 0)
            return false;

        var touch = Input.GetTouch(0);

        touch_position = touch.position;
        touch_started = touch.phase == TouchPhase.Began;
        touch_ended = touch.phase == TouchPhase.Ended;

        return true;
    }

    void CheckTouchStarted()
    {
        
        // Presses that land on a UI element are ignored, so buttons do not start an aim.
        if(touch_started && !EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
        {
            StartPosition = ConvertPosition(touch_position);
            SettingAngle = true;
            CurrentCharacter.SetAim(true, -999);

        }
    }

    void CheckTouchEnded()
    {
        
        if(touch_ended)
        {
            CurrentCharacter.SetAim(false, -999);
            // A release fires only if a drag had started and its last measured length exceeded
            // MinDistance; shorter taps just cancel the aim.
            if (SettingAngle && _touch_distance.magnitude > MinDistance)
            {
                Debug.Log("Fire");
                Fire();
            }
                

            SettingAngle = false;
        }
    }

    void Update()
    {
        UpdateAimPanel();

        // Nothing is aimed while input is disabled, while no attacker is set, or while the
        // finishing sequence runs.
        if (!AbleToAttack || CurrentCharacter == null || CurrentCharacter.SpineController.IsOnFinishHim())
            return;
        // update position
        transform.position = CurrentCharacter.transform.position;

        CheckBestShot();

        if (!GetTouch())
            return;
        

        // CheckTouchEnded runs before the aim is recomputed, so a release fires with the previous
        // frame's values and then clears SettingAngle, which skips the block below.
        CheckTouchStarted();

        
        CheckTouchEnded();


        // SETTING Power AND ANGLE   
        if (AbleToAttack && SettingAngle)
        {
            
            _touch_distance = StartPosition - ConvertPosition(touch_position);
            // With the defaults (MinDistance 0.2, MaxDistance 2, MinPower 0.2, MaxPower 2), a drag
            // of 1.1 gives 1.1 / 1.8 ≈ 0.61 and a power of 0.2 + 0.61 * 1.8 ≈ 1.3; for a drag of
            // 2, 2 / 1.8 ≈ 1.11 is clamped to 1 by Lerp.
            float distance_t = Mathf.Clamp(_touch_distance.magnitude, MinDistance, MaxDistance) / (MaxDistance - MinDistance);
            float current_power = Mathf.Lerp(MinPower, MaxPower, distance_t);

            AimPosition = _touch_distance.normalized * current_power;

            // In the tutorial the preview turns green when the arc would end on any character.
            if(Singleton<BattleConfiguration>.Instance.IsTutorial)
            {
                TestShot(CurrentCharacter.SpineController.WeaponOrigin.position, AimPosition);
                _going_to_hit = _lastCollider != null && _lastCollider.gameObject.layer == LayerMask.NameToLayer("Characters");
                _trajectory.Color = _going_to_hit ? Color.green : Color.white;
            }
           

            if (_touch_distance.magnitude > MinDistance)
            {
                
                _trajectory.SetValues(CurrentCharacter.SpineController.WeaponOrigin.position, AimPosition * ForceMult);
                // Degrees from vertical toward +x, the same convention FindBestShot uses to build
                // shots.
                float angle = Mathf.Rad2Deg * Mathf.Atan2(AimPosition.x, AimPosition.y);
                _angle = angle;
                SetConvertedAngle();
                _power = AimPosition.magnitude / MaxPower;

                if (ShowPowerMeter)
                {
                    PositionPowerMeter(angle);
                    PowerText.text = $"{100 * AimPosition.magnitude / MaxPower:0}%";
                    AngleText.text = $"{ConvertedAngle:0}°";
                }
                    
                CurrentCharacter.SetAim(true, angle);
            }
            else
            {
                _trajectory.Clear();
            }

        }
    }

    /// <summary>
    /// Folds the raw angle into an elevation above the horizontal. For a left-side character,
    /// aiming straight right (90) gives 0 and straight up (0) gives 90. For a right-side one, -90
    /// gives 0, and 30 gives 120, which is folded to 60.
    /// </summary>
    void SetConvertedAngle()
    {
        if (CurrentCharacter == null)
            return;

        if (CurrentCharacter.IsLeft)
        {
            ConvertedAngle = 90 - _angle;
        }
        else
        {
            ConvertedAngle = _angle + 90;
        }

        if (ConvertedAngle > 90)
            ConvertedAngle = 180 - ConvertedAngle;
    }

    /// <summary>
    /// Converts the character's offset from the camera, raised 1.5 units, into panel coordinates by
    /// scaling it against the camera's view size. It then shifts the panel by PowerMeterDistance *
    /// sqrt(orthographicSize / 2) along a direction built from the negated aim angle.
    /// </summary>
    void PositionPowerMeter(float angle)
    {
        var viewHeight = 2 * _camera.orthographicSize;

        var screenCenter = new Vector2(640, 360);
        var characterOffset = CurrentCharacter.SpineController.transform.position - _camera.transform.position + new Vector3(0,1.5f,0);
        var worldCenter = new Vector2(screenCenter.x * characterOffset.x / (viewHeight * _camera.aspect), screenCenter.y * characterOffset.y / viewHeight);

        AimPanel.gameObject.SetActive(true);
        AimPanel.anchoredPosition = worldCenter - PowerMeterDistance * Mathf.Sqrt(_camera.orthographicSize / 2) * new Vector2(Mathf.Cos(-Mathf.Deg2Rad * angle), Mathf.Sin(-Mathf.Deg2Rad * angle));
    }

    /// <summary>
    /// Moves the previous attacker back to the Characters layer and puts the new one on
    /// CurrentCharacter, so TestShot's layer mask skips the attacker. Bots get no touch input, and
    /// for human attackers the tutorial search restarts.
    /// </summary>
    public void SetAttacker(Character attacker)
    {
        if (CurrentCharacter != null)
        {
            GameObjectExtension.SwitchLayer(CurrentCharacter.gameObject, LayerMask.NameToLayer("CurrentCharacter"), LayerMask.NameToLayer("Characters"), true);
        }
        CurrentCharacter = attacker;

        transform.position = CurrentCharacter.transform.position;

        AimPosition = Vector3.zero;

        if (attacker.IsBot)
        {
            AbleToAttack = false;
        }
        else
        {
            AbleToAttack = true;
        }

        GameObjectExtension.SwitchLayer(CurrentCharacter.gameObject, LayerMask.NameToLayer("Characters"), LayerMask.NameToLayer("CurrentCharacter"), true);
        if (!attacker.IsBot)
            FindBestShotInit();
    }

    /// <summary>
    /// Auto-fire of the best shot applies only to a human attacker during a fatality, with the
    /// player's auto-fatality aim option on.
    /// </summary>
    public bool IsNeedFireBestShot()
    {
        return !CurrentCharacter.IsBot && BattleManager.Instance != null && BattleManager.Instance.InFatality && Singleton<GameManager>.Instance.MatchConfig.Player.Aim.IsAutoFatality;
    }

    /// <summary>
    /// Clears the preview and blocks further input before firing; OnFire is raised after either
    /// firing path.
    /// </summary>
    public void Fire()
    { 
        _trajectory.Clear();

        SettingAngle = false;
        AbleToAttack = false;

        // Limits the shot length to MaxPower, the same clamp TestShot applies.
        AimPosition = Vector3.ClampMagnitude(AimPosition, MaxPower);

        if (IsNeedFireBestShot())
        {
            FireBestShot();
        }
        else
        {
            CurrentCharacter.Fire(ForceMult * AimPosition, _power, _angle);
        }


        if (OnFire != null)
            OnFire(CurrentCharacter);
    }

    /// <summary>
    /// Runs the whole angle sweep in one call when no shot is stored yet; if no angle from 85 down
    /// to 0 hits, it falls back to the current manual aim.
    /// </summary>
    public void FireBestShot()
    {
        if (CurrentCharacter.SpineController.IsOnFinishHim())
            return;

        if (BestShot == Vector3.zero)
        {
            FindBestShotInit();
        }

        while (BestShot == Vector3.zero && TutorialAngle > 0)
        {
            FindBestShot();
        }

        if (BestShot == Vector3.zero)
        {
            CurrentCharacter.Fire(ForceMult * AimPosition, _power, _angle);
            return;
        }

        var angle = Mathf.Rad2Deg * Mathf.Atan2(BestShot.x, BestShot.y);
        CurrentCharacter.SetAim(true, angle);
        CurrentCharacter.Fire(BestShot, TutorialPower, angle);
    }

}
