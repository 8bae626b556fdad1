/*
 * Pre-battle popup that shows both players' names and icons and survives the scene load. Update
 * counts Timeout down, and once it has run out and a scene has loaded it sets the animator's "End"
 * trigger. Close hands off to BattleManager's pre-game step and destroys the popup.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class PregamePopup : MonoBehaviour {
    Animator _animator;
    public float Timeout = 1.2f;
    public Text PlayerName;
    public Image PlayerIcon;
    public Text OpponentName;
    public Image OpponentIcon;

    float _timer;
    bool _sceneLoaded;
	
    void Start() {
        _animator = GetComponent<Animator>();
        // Kept across scene loads so it stays visible while the next scene loads.
        DontDestroyOnLoad(gameObject);
        // With no level set, a debug configuration is created so the player fields below can be
        // read.
        if (Singleton<BattleConfiguration>.Instance.Level == null) {
            BattleConfiguration.CreateDebugConfiguration();
        }

        _timer = Timeout;

        // A non-empty Title is shown localized; otherwise the raw Name is used.
        PlayerName.text = Singleton<BattleConfiguration>.Instance.PlayerA.Title != string.Empty ? Singleton<BattleConfiguration>.Instance.PlayerA.Title.Localized() : Singleton<BattleConfiguration>.Instance.PlayerA.Name;
        PlayerIcon.sprite = Singleton<BattleConfiguration>.Instance.PlayerA.OpenedPreviewIcon;
        OpponentName.text = Singleton<BattleConfiguration>.Instance.PlayerB.Title != string.Empty ? Singleton<BattleConfiguration>.Instance.PlayerB.Title.Localized() : Singleton<BattleConfiguration>.Instance.PlayerB.Name;
        OpponentIcon.sprite = Singleton<BattleConfiguration>.Instance.PlayerB.OpenedPreviewIcon;

        // Subscribed in Start, so only loads after Start count.
        SceneManager.sceneLoaded += SceneLoaded;
    }

    void SceneLoaded(Scene scene, LoadSceneMode loadmode) {
        _sceneLoaded = true;

        // Unsubscribes after the first load, so one load is enough.
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    void Update() {
        if (_timer > 0) {
            _timer -= Time.deltaTime;
        }
        else if (_sceneLoaded) {
            StartClosing();
        }
    }

    void StartClosing() {
        _animator.SetTrigger("End");
    }

    public void Close() {
        BattleManager.Instance.PreGame();
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
}
