/*
 * Camera greeting at battle start: it focuses PlayerB and plays a random interaction, waits
 * GreetingTimeout seconds, then focuses PlayerA. The WaitForSeconds yield means it only takes
 * effect when run as a coroutine.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class BattleType : ScriptableObject {

    private BattleManager _battleManager;

    public float GreetingTimeout = 3;

	IEnumerator OnGameInit ()
	{
		_battleManager.CamControl.SetTarget (_battleManager.PlayerB);
        _battleManager.PlayerB.SpineController.RandomInteraction(false);
        yield return new WaitForSeconds (GreetingTimeout);
		_battleManager.CamControl.SetTarget (_battleManager.PlayerA);
	}
}
