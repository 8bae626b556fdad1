/*
 * Eases an orthographic camera each frame toward the target chosen by the last SetTarget call: a
 * character, projectile, game object, transform or fixed point. The zoom depends on which kind of
 * target it is. The SetTarget overloads only store State and the target, and Update does all the
 * movement. After the state step, the position is clamped so the view stays inside the rect given
 * to SetRect, and the zoom is clamped to ZoomBounds.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// None matches no case in Update, so the camera holds still apart from the clamping.
    /// </summary>
    public enum CameraState { None = -1, Default, TargetPoint, TargetCharacter, TargetProjectile, TargetObject, TargetTransform }       /// Состояние камеры

    public bool SideCam;

    private Camera _camera;                                     /// Ссылка на компонент Camera

    public CameraState State;                                   /// Состояние камеры

    public Character TargetCharacter;                           /// Персонаж на котором фокусируется камера
    public Projectile TargetProjectile;                         /// Снаряд на котором фокусируется камера
    public AimController AimController;                         /// Ссылка на контроллер прицела

    public Vector3 DefaultPosition;                             /// Позиция камеры по умолчанию

    public float DefaultZoom;                                   /// Приближение по умолчанию
    public float CharacterZoom;                                 /// Приближение к персонажу
    public float ProjectileZoom;                                /// Приближение к снаряду

    public Vector2 ZoomBounds;                                  /// Границы приближения

    public float TargetZoom;                                    /// Текущее значение приближения
    public Vector3 TargetPosition;                              /// Итоговая позиция камеры

    public GameObject TargetObject;                             /// Объект на котором фокусируется камера
    public Transform TargetTransform;                           /// Трансформ на котором фокусируется камера

    public float AimZoomCoef = 2f;
    public float AimZoomSpeed = 5f;
    public float ProjectileZoomCoef = 10f;
    public float ProjectileZoomSpeed = 5f;

    public float ZoomSpeed;                                     /// Скорость приближения
    public float MoveSpeed;                                     /// Скорость перемещения

    private Rect _camera_rect;

    // Use this for initialization
    void Start()
    {
        _camera = GetComponent<Camera>();
        // Default position and zoom come from the camera's placement when the scene starts.
        DefaultPosition = transform.position;
        DefaultZoom = _camera.orthographicSize;
    }

    public void SetRect(Rect rect) {
        _camera_rect = rect;
    }

    public void ResetTarget() {
        State = CameraState.None;
    }

    public void SetTarget(Character character)
    {
        State = CameraState.TargetCharacter;
        TargetCharacter = character;
    }

    public void SetTarget(Projectile projectile)
    {
        State = CameraState.TargetProjectile;
        TargetProjectile = projectile;
    }

    public void SetTarget(GameObject obj)
    {
        State = CameraState.TargetObject;
        TargetObject = obj;
    }

    public void SetTarget(Transform transform)
    {
        State = CameraState.TargetTransform;
        TargetTransform = transform;
    }

    public void SetTarget(Vector3 position)
    {
        State = CameraState.TargetPoint;
        TargetPosition = position;
    }

    // Update is called once per frame
    void Update()
    {
        // A transform target that is gone drops the camera to None before the switch reads it.
        if (State == CameraState.TargetTransform && TargetTransform == null) {
            State = CameraState.None;
        }

        switch (State)
        {
            case CameraState.Default:
                // Default snaps at once, with no easing.
                transform.position = DefaultPosition;
                _camera.orthographicSize = DefaultZoom;
                break;

            case CameraState.TargetPoint:
                // MoveTowards moves at most MoveSpeed × deltaTime per frame: with a MoveSpeed of
                // 10 at 60 fps, that is about 0.17 units per frame.
                transform.position = Vector3.MoveTowards(transform.position, TargetPosition, MoveSpeed * Time.deltaTime);
                _camera.orthographicSize = Mathf.MoveTowards(_camera.orthographicSize, TargetZoom, ZoomSpeed * Time.deltaTime);
                break;

            case CameraState.TargetObject:
                transform.position = Vector3.MoveTowards(transform.position, TargetObject.transform.position, MoveSpeed * Time.deltaTime);
                _camera.orthographicSize = Mathf.MoveTowards(_camera.orthographicSize, CharacterZoom, ZoomSpeed * Time.deltaTime);
                break;

            case CameraState.TargetTransform:
                // The camera aims 1 unit above the target transform.
                transform.position = Vector3.MoveTowards(transform.position, TargetTransform.position + new Vector3(0f, 1f, 0f), MoveSpeed * Time.deltaTime);
                _camera.orthographicSize = Mathf.MoveTowards(_camera.orthographicSize, CharacterZoom, ZoomSpeed * Time.deltaTime);
                break;

            case CameraState.TargetCharacter:
                // SideCam shifts the camera right by a quarter of the visible width, which leaves
                // the character left of centre. With a size of 5 at 1920×1080 the offset is about
                // 4.44.
                float sidecam = SideCam ? 0.5f * _camera.orthographicSize * Screen.width / Screen.height : 0.0f;
                transform.position = Vector3.MoveTowards(transform.position, TargetCharacter.transform.position + new Vector3(sidecam, 1.8f, 0f), MoveSpeed * Time.deltaTime);
                // While aiming, the zoom widens with the length of the aim vector beyond 1: a
                // length of 3 gives a factor of 2, and with AimZoomCoef 2 the target becomes
                // CharacterZoom + 1.
                var factor = AimController.AimPosition.magnitude - 1.0f;
                if (AimController.SettingAngle && factor > 0) {
                    _camera.orthographicSize = Mathf.MoveTowards(_camera.orthographicSize, CharacterZoom + factor / AimZoomCoef, AimZoomSpeed * Time.deltaTime);
                }
                else {
                    _camera.orthographicSize = Mathf.MoveTowards(_camera.orthographicSize, CharacterZoom, ZoomSpeed * Time.deltaTime);
                }
                
                break;

            case CameraState.TargetProjectile:
                // Once the projectile is gone, the camera holds its current spot and eases back to
                // CharacterZoom.
                if (TargetProjectile == null) {
                    State = CameraState.TargetPoint;
                    TargetPosition = transform.position;
                    TargetZoom = CharacterZoom;
                }
                else {
                    transform.position = TargetProjectile.transform.position;
                    // The camera snaps to the projectile, and faster projectiles widen the view: a
                    // speed of 20 with a coefficient of 10 adds 2 to ProjectileZoom.
                    _camera.orthographicSize = Mathf.MoveTowards(_camera.orthographicSize, ProjectileZoom + TargetProjectile.GetSpeed() / ProjectileZoomCoef, ProjectileZoomSpeed * Time.deltaTime);
                }
                break;
        }

        // The clamp keeps the view inside the rect: with xMin 0, size 5 and aspect 1.6, x cannot
        // go below 8.
        transform.position = new Vector3(
            Mathf.Clamp(transform.position.x, _camera_rect.xMin + _camera.orthographicSize * _camera.aspect, _camera_rect.xMax - _camera.orthographicSize * _camera.aspect),
            Mathf.Clamp(transform.position.y, _camera_rect.yMin + _camera.orthographicSize, _camera_rect.yMax - _camera.orthographicSize),
            DefaultPosition.z);

        // The zoom is clamped after the position, so this frame's position clamp used the size
        // before clamping.
        _camera.orthographicSize = Mathf.Clamp(_camera.orthographicSize, ZoomBounds.x, ZoomBounds.y);
    }
}
