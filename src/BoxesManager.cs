/*
 * Sets up and runs the boxes mode scene and holds the battle settings it reads. BoxesManager waits
 * for GameManager, builds the level from BattleConfiguration, places the player and the boxes,
 * then later gives aiming and the camera to the player. Projectiles report through AddProjectile
 * and RemoveProjectile, and an empty queue starts timed steps back to the player.
 * BattleConfiguration is a singleton reset per battle and read back for end or exit analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BoxesManager : MonoBehaviour
{
	public Level			Level;
	public GameObject		BoxesObject;

	public GameObject		CharacterPrefab;

	public Transform		LevelContainer;

	public Character		Player;
	public CameraController	CamControl;
	public AimController 	AimController;

	/// <summary>
	/// Projectiles in flight, oldest first; the camera follows each newly added one.
	/// </summary>
	Queue<Projectile> 		_projectiles;
	public float ProjectileWaitDelay = 0.4f;


	void Start()
	{
		_projectiles = new Queue<Projectile>();
		Application.targetFrameRate = 60;
		InitGame ();
	}


	/// <summary>
	/// Retries itself every 0.1 s, reading GameManager.Instance each time, until InstanceCreated is
	/// true; only then are the level and camera set up.
	/// </summary>
	void InitGame()
	{
		if(!GameManager.InstanceCreated)
		{
			GameManager instance = GameManager.Instance;
			Invoke("InitGame", 0.1f);
			return;
		}

		CreateLevel ();

		CamControl.SetRect (Level.CameraRect);
		CamControl.SetTarget (BoxesObject.transform);

		Invoke("StartActivity", 1.8f);
	}


	void StartActivity()
	{
		AimController.SetAttacker (Player);
		AimController.CurrentCharacter = Player;
		AimController.AbleToAttack = true;
		CamControl.SetTarget (Player);
	}


	public void ReturnToMenu()
	{
		SceneManager.LoadSceneAsync("MainMenu");
	}


	/// <summary>
	/// Resets the battle stats, falls back to the debug boxes setup when no level is configured,
	/// and needs the level to give at least two positions: index 0 for the player, index 1 for the
	/// boxes.
	/// </summary>
	public void CreateLevel()
	{
		BattleConfiguration config = BattleConfiguration.Instance;
		config.InitBattleConfiguration();


		if (config.Level == null)
			BattleConfiguration.CreateDebugBoxesConfiguration();

		GameObject levelObject = Instantiate (config.Level.Prefab, Vector3.zero, Quaternion.identity, LevelContainer.transform);
		levelObject.transform.localPosition = Vector3.zero;

		Level = levelObject.GetComponent<Level>();

		// Seeds Unity's random state from the clock, then scales one random value in [0, 1] up to
		// the int range as the level seed, so each run builds a different layout.
		UnityEngine.Random.InitState ((int)System.DateTime.Now.Ticks);
		Level.RandomSeed = Mathf.FloorToInt(UnityEngine.Random.value * int.MaxValue);
		Level.GenerateLevel (BattleConfiguration.Instance.IsTutorial);


		GameObject playerObject = Instantiate (CharacterPrefab, Level.PlayersPositions[0], Quaternion.identity);
		playerObject.name = "Player A";
		Player = playerObject.GetComponent<Character> ();
		Player.InitCharacter (config.PlayerA, false);

		BoxesObject.transform.position = Level.PlayersPositions[1];
	}
	public void AddProjectile(Projectile proj)
	{
		Debug.Log( "Add Projectile");
		if (!_projectiles.Contains(proj))
		{
			_projectiles.Enqueue(proj);
			CamControl.SetTarget(proj);
		}
	}

	/// <summary>
	/// Takes the oldest queued projectile whichever one ended; when that empties the queue,
	/// CheckForProjectiles runs after ProjectileWaitDelay.
	/// </summary>
	public void RemoveProjectile()
	{
		if (_projectiles.Count > 0)
		{
			Projectile p = _projectiles.Dequeue();
			if (_projectiles.Count == 0) 
			{
				Invoke("CheckForProjectiles", ProjectileWaitDelay);
			}
		}
	}

	void MoveToPlayer()
	{
		CamControl.SetTarget (Player);
		AimController.SetAttacker (Player);
	}

	/// <summary>
	/// Rechecks because a projectile may have been added during the delay; if still empty, the
	/// player regains camera and attack 2.2 s later, 2.6 s after the last removal with the 0.4 s
	/// default.
	/// </summary>
	void CheckForProjectiles()
	{
		if(_projectiles.Count == 0)
		{
			Invoke ("MoveToPlayer", 2.2f);
		}
	}


	void Update()
	{

	}

}

public class BattleConfiguration: Singleton<BattleConfiguration>
{
	public LevelConfiguration		Level;
	public CharacterData			PlayerA;
	public CharacterData			PlayerB;
	public TournamentConfiguration 	Tournament;
	public DucksConfiguration		Ducks;
	public BattleTypeEnum 				BattleType = BattleTypeEnum.Battle;
	public bool						GameLeft = false;
	public bool						GameEnded = false;
	public bool 					SecondChance = false;
	public bool						IsTutorial = false;
	public bool 					Fatality = false;
	public bool 					PlayerWon = false;
	public bool 					IsWasMiss = false;
	public int						Hits = 0;
	public int						Headshots = 0;
	public int						Misses = 0;
	public bool						FirstHit = false;


	public int 						BattleInSession = 0;
	public DateTime 				BattleStartDateTime;
	public DateTime 				BattleEndDateTime;

	/// <summary>
	/// Clears per-battle flags and counters, counts one more battle this session, and sets start
	/// and end to now, so the duration stays zero until the end time is set again.
	/// </summary>
	public void InitBattleConfiguration()
	{
		IsWasMiss 		= false;
		PlayerWon 		= false;
		GameLeft 		= false;
		GameEnded 		= false;
		SecondChance 	= false;
		Hits = Headshots = Misses = 0;
		FirstHit 		= false;
		Fatality 		= false;
		BattleInSession++;

		BattleStartDateTime	= DateTime.Now;
		BattleEndDateTime	= DateTime.Now;
	}



	/// <summary>
	/// Accuracy is hits over shots, e.g. 3 hits and 1 miss give 0.75, and 0 with no shots; duration
	/// is whole seconds. Tutorials report through TutorialFinishedEvent with step.
	/// </summary>
	public void SendGameEndAnalytics( int step = 1 )
	{
		var eventParams = new GameEndEventParams
		{
			Win = PlayerWon,
			GameType = BattleType,
			Character = PlayerA.Name,
			Duration = (int)(BattleEndDateTime - BattleStartDateTime).TotalSeconds,
			NumberOfShots = Hits + Misses,
			Accuracy = ( Hits + Misses ) > 0 ? (float)Hits / ( Hits + Misses ): 0,
			TotalGames = StatisticsManager.Instance.MatchesCount,
			Fatality = Fatality,
			IsExit = false
		};

		if(IsTutorial)
			AnalyticsManager.Instance.TutorialFinishedEvent( eventParams , step);
		else
			AnalyticsManager.Instance.GameEndEvent(eventParams);
	}



	/// <summary>
	/// Same payload marked IsExit, always sent through GameEndEvent; the bool cast on PlayerA gives
	/// an empty name when no character is set.
	/// </summary>
	public void SendGameExitAnalytics()
	{
		var eventParams = new GameEndEventParams
		{
			Win = PlayerWon,
			GameType = BattleType,
			Character = ( bool )PlayerA ? PlayerA.Name : string.Empty,
			Duration = (int)(BattleEndDateTime - BattleStartDateTime).TotalSeconds,
			NumberOfShots = Hits + Misses,
			Accuracy = ( Hits + Misses ) > 0 ? (float)Hits / ( Hits + Misses ): 0,
			TotalGames = StatisticsManager.Instance.MatchesCount,
			Fatality = Fatality,
			IsExit = true
		};

		AnalyticsManager.Instance.GameEndEvent(eventParams);
	}

	/// <summary>
	/// Debug builders load the Levels and GameSettings assets from Resources and fill the singleton
	/// directly; this one uses the second level.
	/// </summary>
	public static void CreateDebugConfiguration()
	{
		Debug.Log("Creating Debug Configuration");
		LevelsSettings levelSettings = Resources.Load("Levels") as LevelsSettings;
		GameSettings   gameSettings = Resources.Load("GameSettings") as GameSettings;

		Instance.Level 	= levelSettings.Levels[1];
		Instance.IsTutorial = false;

		Instance.PlayerA 	= gameSettings.GetCharacter("z_rastaman");
		Instance.PlayerB	= gameSettings.GetCharacter("z_drunkie");
	}


	public static BattleConfiguration CreateDebugTournamentConfiguration()
	{
		Debug.Log("Creating Debug Tournament Configuration");
		
		LevelsSettings 	  levelSettings  = Resources.Load("Levels") 	 as LevelsSettings;
		GameSettings      gameSettings   = Resources.Load("GameSettings") as GameSettings;
		TournamentConfiguration tournament = gameSettings.Tournaments[0];

		Instance.Level 		= levelSettings.Levels[0];
		Instance.IsTutorial = false;

		Instance.PlayerA 	= gameSettings.GetCharacter("z_basketballer");

		Instance.BattleType = BattleTypeEnum.Tournament;
		Instance.Tournament = tournament;

		Instance.PlayerB	= Instance.Tournament.CurrentOpponent.Character;
		return Instance;
	}



	/// <summary>
	/// Used by CreateLevel when no level is set: first level, boxes mode, a fixed character and no
	/// opponent.
	/// </summary>
	public static void CreateDebugBoxesConfiguration()
	{
		LevelsSettings 	levelSettings = Resources.Load("Levels") 	   as LevelsSettings;
		GameSettings    gameSettings  = Resources.Load("GameSettings") as GameSettings;

		Instance.Level 		= levelSettings.Levels[0];

		Instance.BattleType = BattleTypeEnum.Boxes;
		Instance.PlayerA 	= gameSettings.GetCharacter("z_punk");
		Instance.IsTutorial = false;

		Instance.PlayerB    = null;
	}

	//FOR DUCKS
	public static void CreateDebugDucksConfiguration()
	{
		LevelsSettings 	levelSettings = Resources.Load("Levels") 	   as LevelsSettings;
		GameSettings    gameSettings  = Resources.Load("GameSettings") as GameSettings;

		Instance.BattleType = BattleTypeEnum.Ducks;
		Instance.Ducks 		= Resources.Load<DucksConfiguration>("Ducks/DucksGame");
		// The level is looked up by the name in the loaded DucksConfiguration, so that asset must
		// load first.
		Instance.Level 		= levelSettings.GetLevel(Instance.Ducks.LevelName);
		Instance.PlayerA 	= gameSettings.GetCharacter("z_punk");
		Instance.IsTutorial = false;

		Instance.PlayerB    = null;
	}
}
