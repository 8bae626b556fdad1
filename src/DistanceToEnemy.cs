/*
 * Shows a panel with the distance from the camera to the enemy's weapon origin when the enemy is
 * far off to the right, and slides it vertically to follow the enemy's height. FixedUpdate caches
 * the enemy's weapon origin and icon once PlayerB exists. Update recomputes clickability and the
 * panel every frame. ShowEnemy, when allowed, blocks attacks and pans the camera to PlayerB, and
 * Return pans back to PlayerA 2.5 seconds later.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistanceToEnemy : MonoBehaviour {
    public Image EnemyIcon;
    public Text DistanceText;
    public RectTransform DistancePanel;

    private Camera _camera;
    private Transform _enemyWeaponOrigin;

    public float MaxPosition;
    public float MinPosition;

    private bool _can_be_clicked;
    private string _format;

    private void Start() {
        _camera = Camera.main;
        _format = "{0:0} m".Localized();

        _can_be_clicked = false;

        DistancePanel.gameObject.SetActive(false);
    }

    private void FixedUpdate() {
        // Once a non-null origin is cached this branch stops, so the icon is set once; a null icon
        // hides its image.
        if (_enemyWeaponOrigin == null && BattleManager.Instance.PlayerB != null) {
            _enemyWeaponOrigin = BattleManager.Instance.PlayerB.SpineController.WeaponOrigin;
            EnemyIcon.sprite = BattleManager.Instance.PlayerB._settings.Icon;
            if (EnemyIcon.sprite == null) EnemyIcon.gameObject.SetActive(false);
        }
    }

    public void ShowEnemy() {
        // Update refreshes this flag every frame, so the call only works while the camera follows
        // a character and the current player is not a bot.
        if (!_can_be_clicked) return;

        BattleManager.Instance.AimController.AbleToAttack = false;
        BattleManager.Instance.PlayerA.SetAim(false, -999f);
        Singleton<AnalyticsManager>.Instance.ButtonPressed("distance_to_player");
        _camera.GetComponent<CameraController>().SetTarget(BattleManager.Instance.PlayerB);
        Invoke("Return", 2.5f);
    }

    private void Return() {
        BattleManager.Instance.AimController.AbleToAttack = true;
        _camera.GetComponent<CameraController>().SetTarget(BattleManager.Instance.PlayerA);
    }

    void CheckForVisibility() {
        if (BattleManager.Instance.CamControl.State != CameraController.CameraState.TargetCharacter ||
            (BattleManager.Instance.CurrentPlayer != null && BattleManager.Instance.CurrentPlayer.IsBot)) {
            _can_be_clicked = false;
        }
        else {
            _can_be_clicked = true;
        }
    }

    private void Update() {
        CheckForVisibility();

        if (_enemyWeaponOrigin != null) {
            float distance = (new Vector2(_camera.transform.position.x, _camera.transform.position.y) - new Vector2(_enemyWeaponOrigin.transform.position.x, _enemyWeaponOrigin.transform.position.y)).magnitude;
            float delta = _enemyWeaponOrigin.transform.position.y - _camera.transform.position.y;
            // Scales the vertical offset by 360 over the camera's visible height (twice
            // orthographicSize). E.g. an offset of 5 with size 10 gives 360*5/20 = 90, then it is
            // clamped to MinPosition..MaxPosition.
            delta = 360 * delta / (2f * _camera.orthographicSize);
            DistancePanel.anchoredPosition = new Vector2(0, Mathf.Clamp(delta, MinPosition, MaxPosition));

            // aspect times orthographicSize is half the visible width, so with aspect 1.5 and size
            // 10 the enemy must be over 16 units away before the panel can show.
            if (BattleManager.Instance.ShowDistanceToEnemy && distance > _camera.aspect * _camera.orthographicSize + 1f) {
                if (_camera.transform.position.x < _enemyWeaponOrigin.transform.position.x - 2f) {
                    DistanceText.text = string.Format(_format, distance);
                    DistancePanel.gameObject.SetActive(true);
                } else {
                    DistanceText.text = "--";
                    DistancePanel.gameObject.SetActive(false);
                }
            } else {
                DistanceText.text = "--";
                DistancePanel.gameObject.SetActive(false);
            }

        }
    }
}
