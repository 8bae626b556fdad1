/*
 * Makes a mask grow from nothing to a target scale. Start hides it at zero scale. Each Enable call
 * makes it visible, restarts the growth from zero and raises the target. Update then grows the
 * scale until it reaches the target, but never past 1.
 */
using UnityEngine;

public class DamageMask : MonoBehaviour 
{
	void Start () 
	{
		transform.localScale = new Vector3(0, 0, 0);
		gameObject.SetActive(false);
		_reveal = 0;
		_revealSet = 0;
	}

	[ContextMenu("Enable Mask")]
	public void EnableMask()
	{
		Enable();
	}

	public void Enable(float amount = 1f)
	{
		Debug.LogFormat("Enabling mask for {0}", transform.parent.name);
		gameObject.SetActive(true);

		_revealing = true;
		_reveal = 0;
		// The target adds up over calls. Example: two Enable(0.4) calls give a target of 0.8.
		_revealSet += Mathf.Clamp01(amount);
	}
	
	void Update () 
	{
		if (_reveal < _revealSet && _reveal < 1f)
		{
			// At 6 per second, growing to 0.5 takes about 0.083 seconds. The last step can pass
			// the target slightly.
			_reveal += _revealSpeed * Time.deltaTime;
		} 
		else if (_reveal >= 1f)
		{
			_reveal = 1f;
		}
		transform.localScale = new Vector3(_reveal, _reveal, _reveal);
	}

	bool _revealing;
	float _reveal;
	float _revealSet;

	float _revealSpeed = 6f;
}
