/*
 * Intro shown before a tournament battle. It fills in the player and a reversed list of opponents,
 * mutes the music, plays a start sound after half a second and loads BattleScene asynchronously
 * while staying alive across the load. Update waits until Timeout has elapsed and the scene has
 * loaded, then fires the animator's End trigger. Close starts the battle's pre-game and destroys
 * the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TournamentPregamePopup : MonoBehaviour {
    private Animator _animator;
    public VerticalItemSelector VerticalItemSelector;

    public float Timeout = 1.2f;
    public Text PlayerName;
    public Image PlayerIcon;
    public GameObject OpponentsContainer;
    public GameObject OpponentItemPrefab;

    protected float _timer;
    protected bool _sceneLoaded;
    protected List<TournamentPregameOpponentItem> _opponents;
    protected bool _showingOpponent = false;

    protected int _current_index;

    // Use this for initialization
    protected void Start () {
        this._animator = this.GetComponent<Animator>();

        // Keeps the popup from being destroyed when BattleScene loads.
        DontDestroyOnLoad(this.gameObject);

        var battleConfig = BattleConfiguration.Instance;

        // Without a level set, this method takes its player data from a debug tournament
        // configuration.
        if (battleConfig.Level == null)
        {
            battleConfig = BattleConfiguration.CreateDebugTournamentConfiguration();
        }

        this._timer = this.Timeout;

        // Shows the localized title, or the raw name when the title is empty.
        this.PlayerName.text = battleConfig.PlayerA.Title != "" ? battleConfig.PlayerA.Title.Localized() : battleConfig.PlayerA.Name;
        this.PlayerIcon.sprite = battleConfig.PlayerA.OpenedPreviewIcon;

        // Converts the opponent index to a position in the reversed list; with 5 opponents and
        // index 1, the position is 4.
        this._current_index = battleConfig.Tournament.Opponents.Count - battleConfig.Tournament.CurrentOpponentIndex;

        this.PopulateOpponents();

        // Dirty hack to avoid character overlap
        GameManager.Instance.ToggleCharacterShowcase(false);
        GameManager.Instance.MuteMusic();

        Invoke("PlayAudioPrestart", 0.5f);
        SceneManager.LoadSceneAsync("BattleScene");
        // The load completes in a later frame, so subscribing after starting it still catches the
        // event; the handler unsubscribes itself.
        SceneManager.sceneLoaded += this.SceneLoaded;
    }

    [ContextMenu("Select")]
    private void PlayAudioPrestart()
    {
        this.GetComponent<AudioSource>().Play();
    }

    protected void PopulateOpponents()
    {
        var battleConfig = BattleConfiguration.Instance;

        // Clear existing views
        foreach (Transform child in this.OpponentsContainer.transform)
        {
            Destroy(child.gameObject);
        }

        // A copy is reversed, so the stored tournament order is untouched and the last opponent
        // appears first.
        var opponents = new List<TournamentOpponent>(battleConfig.Tournament.Opponents);
        opponents.Reverse();

        // Re-populate the opponents
        for (int i = 0; i < opponents.Count; i++)
        {
            var opp = opponents[i];
            var go = Instantiate(this.OpponentItemPrefab);
            var itemScript = go.GetComponent<TournamentPregameOpponentItem>();
            // Numbers count down from the total, so with 5 opponents the rows read 5 down to 1.
            itemScript.Init(opp.Character, i < this._current_index, battleConfig.Tournament.Opponents.Count - i);
            go.transform.SetParent(this.OpponentsContainer.transform, false);
        }

        // Clamped because at index 0 the position equals the count, one past the last row; with 5
        // opponents it becomes 4.
        this.VerticalItemSelector.ChangePosImmediately(this._current_index >= battleConfig.Tournament.Opponents.Count ? battleConfig.Tournament.Opponents.Count - 1 : this._current_index);
    }

    private void SceneLoaded(Scene scene, LoadSceneMode loadmode)
    {
        this._sceneLoaded = true;
        SceneManager.sceneLoaded -= this.SceneLoaded;
    }

    private void StartOpponentRoulette()
    {
        // Steps the position back by one and moves the selector there through ChangePos, unlike
        // the immediate jump in PopulateOpponents.
        this._current_index--;
        this.VerticalItemSelector.ChangePos(this._current_index);
    }

    private void Update () {
        // The timer runs first; StartClosing is reached only once the timer has expired and the
        // scene has loaded.
        if (this._timer > 0)
        {
            this._timer -= Time.deltaTime;
        }
        else if (this._sceneLoaded)
        {
            this.StartClosing();
        }
    }

    private void StartClosing()
    {
        this._animator.SetTrigger("End");
    }

    public void Close()
    {
        BattleManager.Instance.PreGame();
        Destroy(this.gameObject);
    }
}
