/*
 * Destroys its GameObject Delay seconds after Start runs.
 */
using UnityEngine;

public class DestroyAfter : MonoBehaviour 
{
	public float Delay = 3;

	void Start () 
	{
		Destroy(gameObject, Delay);
	}
}
