/*
 * Runs a callback after a delay using a coroutine on the Timer singleton.
 */
using System;
using System.Collections;
using UnityEngine;


public class Timer : Singleton<Timer>
{
	public void Invoke(float time, Action callback)
	{
		// A delay of zero or less skips the coroutine and invokes the callback synchronously.
		if (time > 0) {
			StartCoroutine (DoByTime (time, callback));
		} else {
			callback.Invoke ();
		}
	}

	public IEnumerator DoByTime(float time, Action callback)
	{
		yield return new WaitForSeconds (time);
		callback.Invoke ();
	}
}
