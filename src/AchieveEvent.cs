/*
 * On start, applies the reward described by Data. A Gold reward with a positive count shows
 * "+count" and adds the count to the battle's gold total, and the clip plays for any type if one
 * is set. A separate context-menu action shows the gold spawn object and plays its Spine animation
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class AchieveEvent : MonoBehaviour
{
	public GameEvent GameEvent;
	public AchieveEventData Data;

	public Text EventText;
	public Image EventIcon;

	public Text AchieveText;
	public Image AchieveIcon;

	public AudioClip AudioClip;
	public GameObject GoldSpawnPlace;

	private void Start()
	{
		Achieve();
	}

	private void Achieve()
	{
		switch (Data.Type)
		{
			// A count of zero or less leaves the text unchanged and adds no gold.
			case AchieveEventDataType.Gold:
				var goldGained = Data.Count;
				if (goldGained > 0)
				{
					AchieveText.text = "+" + goldGained;
					// Added to the battle's gold tally, which the end screen pays.
					BattleManager.GoldCollected += goldGained;
				}

				break;

			default:
				break;
		}

		if (AudioClip != null)
			Singleton<SoundManager>.Instance.PlayEffect(AudioClip);
	}

	[ContextMenu("Play Gold Animation")]
	void ShowGold()
	{
		if (GoldSpawnPlace != null)
		{
			GoldSpawnPlace.SetActive(true);
			var skel = GoldSpawnPlace.GetComponent<SkeletonAnimation>();

			if (skel != null)
			{
				skel.Initialize(false);
				// Track 0 and loop false, so the clip plays a single time and holds its last
				// frame.
				skel.AnimationState.SetAnimation(0, "animation", false);
			}
		}
	}
}

/// <summary>
/// Describes one achievement reward for the Inspector. AchieveEvent reads Type and Count here.
/// </summary>
[System.Serializable]
public class AchieveEventData
{
	public string Name;

	public string EventText;
	public Sprite EventIcon;

	public string AchieveText;
	public Sprite AchieveIcon;

	public AudioClip AudioClip;
	/// <summary>
	/// Gold granted when Type is Gold; the default 0 grants nothing.
	/// </summary>
	public int Count = 0;
	public float PlayingSeconds = 3f;

	public AchieveEventDataType Type;
}
