/*
 * Shows a looping hint animation during tutorial battles and hides it on any mouse press or touch.
 * Init, hooked to OnBattleStarted while the panel is enabled, shows the hint with no timeout.
 * Later, once the player's inactivity exceeds the configured timeout, the hint is shown again for
 * one animation length.
 */
using UnityEngine;
using Spine.Unity;

public class TutorialPanel : MonoBehaviour {

    private BattleManager _battleManager;
    private CanvasGroup _canvasGroup;
    private SkeletonAnimation _animation;

    private float _inactivityTimer = 0;

    void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _animation = GetComponentInChildren<SkeletonAnimation>();

        _animation.gameObject.SetActive(false);
    }

    public void Init()
    {
	    _battleManager = BattleManager.Instance;

        if (Singleton<BattleConfiguration>.Instance.IsTutorial)
        {
            ShowTutorial(false);
        }
    }

    void Start () {
        HideTutorial();
    }

    void OnEnable()
    {
        BattleManager.OnBattleStarted += Init;
    }

    void OnDisable()
    {
        BattleManager.OnBattleStarted -= Init;
    }

    public void ShowTutorial(bool with_timeout = true)
    {
        _inactivityTimer = 0;
        _canvasGroup.alpha = 1f;

        _animation.gameObject.SetActive(true);
        _animation.AnimationState.SetAnimation(0, _animation.AnimationName, true);
        
        if (with_timeout)
        {
            // Hides the hint again after one full play of the animation, using the duration stored
            // in the skeleton data.
            Invoke("HideTutorial", _animation.Skeleton.Data.FindAnimation(_animation.AnimationName).Duration);
        }
    }

    public void HideTutorial()
    {
        _animation.gameObject.SetActive(false);
        _canvasGroup.alpha = 0f;
    }

    void CheckForTouches()
    {
        if (Input.GetMouseButton(0) || Input.touchCount > 0)
        {
            _inactivityTimer = 0;
            HideTutorial();
        }
    }

    void Update()
    {
        // Does nothing until Init has stored the battle manager and a current player exists.
        if (_battleManager == null || _battleManager.CurrentPlayer == null)
        {
            return;
        }

        // The inactivity timer only grows while the hint is hidden, and bot turns, a finished game
        // or a non-tutorial battle reset it every frame. For example, with a 5 s timeout, 5 s of
        // an untouched human turn with the hint hidden shows it again.
        if (this._canvasGroup.alpha < 1)
        {
            _inactivityTimer += Time.deltaTime;
        }
        
        if (_battleManager.CurrentPlayer.IsBot)
        {
            _inactivityTimer = 0;
        }

        if (_battleManager.GameEnded)
        {
            _inactivityTimer = 0;
        }

        if (!Singleton<BattleConfiguration>.Instance.IsTutorial)
        {
            _inactivityTimer = 0;
        }

        CheckForTouches();

        if (_inactivityTimer > Singleton<GameManager>.Instance.Config.GameSettings.InactivityTutorialTimeout &&
            !BattleManager.Instance.InFatality)
        {
            _inactivityTimer = 0;
            ShowTutorial();
        }
    }
}
