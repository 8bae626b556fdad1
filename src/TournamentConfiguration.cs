/*
 * Holds a tournament's settings and tracks progress through Opponents with an index that
 * ResetTournament sets to zero and Advance increments. Save writes the tournament name, the index
 * and the player character's name to CustomPlayerPrefs. Load restores the index and character only
 * when the stored name matches Name. Ended becomes true once the index reaches the opponent count,
 * so CurrentOpponent should only be read while Ended is false.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class TournamentConfiguration : ScriptableObject
{
	public bool Ended { get { return _opponentIndex >= Opponents.Count; } }
    public int CurrentOpponentIndex { get { return _opponentIndex; } }

    public bool Enabled;
    public string Name;
    public string Title;
    public string Reward;
    public string LockedMessage;
    public int TournamentLevel;
    public List<TournamentOpponent> Opponents;
    public ItemType RewardType;
    public ChestConfiguration Chest;
    public string RewardCharacter;
    public int RewardGold;

	public CharacterData PlayerCharacter { get { return _playerCharacter; } set { _playerCharacter = value; } }
	public TournamentOpponent CurrentOpponent { get { return Opponents[_opponentIndex]; } }

	private int _opponentIndex;
	private CharacterData _playerCharacter;

	public void ResetTournament()
	{
		_opponentIndex = 0;
	}
	
	public void ClearSave()
	{
		Debug.Log("Clearing Tournament");
		CustomPlayerPrefs.DeleteKey("SavedTournament");
		CustomPlayerPrefs.DeleteKey("SavedTournamentOpponent");
		CustomPlayerPrefs.DeleteKey("SavedTournamentCharacter");
	}
	
	public void Load()
	{
		Debug.Log("Loading Tournament");
		string savedTournament = CustomPlayerPrefs.GetString("SavedTournament", string.Empty);
		// A save written by another tournament leaves this tournament's index and character
		// unchanged.
		if (savedTournament == Name)
		{
			_opponentIndex = CustomPlayerPrefs.GetInt("SavedTournamentOpponent", 0);
			_playerCharacter = GameManager.Instance.Config.GameSettings.GetCharacter(CustomPlayerPrefs.GetString("SavedTournamentCharacter", string.Empty));
		}
	}
	
	public void Save()
	{
		Debug.Log("Saving Tournament");
		CustomPlayerPrefs.SetString("SavedTournament", Name, true);
		CustomPlayerPrefs.SetInt("SavedTournamentOpponent", _opponentIndex, true);
		// PlayerCharacter must be set before saving.
		CustomPlayerPrefs.SetString("SavedTournamentCharacter", _playerCharacter.Name, true);
	}
	
	public void Advance()
	{
		Debug.Log("Advancing Tournament");
		_opponentIndex++;
	}
}
