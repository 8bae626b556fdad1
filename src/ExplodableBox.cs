using UnityEngine;

/// Demo Class just showing one of the possible ways to trigger an explosion.
/// Just makes the attached object explode when it's collision force reaches <MinVelocity>

public class ExplodableBox : MonoBehaviour
{
	public float MinVelocity = 10f;

	void OnCollisionEnter2D(Collision2D coll)
	{
		// Only impacts faster than MinVelocity explode, and the force scales with speed: 20 gives
		// 4.
		if (coll.relativeVelocity.magnitude > MinVelocity)
		{
			GetComponent<Explodable>().explode(coll.relativeVelocity.magnitude / 5f);
		}
	}
}
