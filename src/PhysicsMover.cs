/*
 * Makes a Rigidbody2D dynamic in StartPhysics and kinematic again once it settles. After a MinTime
 * grace period, Update stops physics on the first frame that moved less than MovementThreshold
 * since the previous frame.
 */
using UnityEngine;

public class PhysicsMover : MonoBehaviour
{
	public float MinTime = 0.2f;
	public float MovementThreshold = 0.002f;
	public bool PhysicsEnabled = false;
	public Vector3 PreviousPosition;
	private float _timer = 0f;
	private Rigidbody2D _rigidBody;
	
	private void Start()
	{
		_rigidBody = GetComponent<Rigidbody2D>();
		PreviousPosition = transform.position;
	}
	
	public void StartPhysics()
	{
		_timer = MinTime;
		PhysicsEnabled = true;
		_rigidBody.isKinematic = false;
	}
	
	public void StopPhysics()
	{
		PhysicsEnabled = false;
		_rigidBody.isKinematic = true;
	}
	
	private void Update()
	{
		if (!PhysicsEnabled)
			return;
		
		_timer -= Time.deltaTime;
		
		if (_timer <= 0f)
		{
			float movement_mag = (transform.position - PreviousPosition).magnitude;
			
			if (movement_mag < MovementThreshold)
			{
				StopPhysics();
			}
		}
		
		// This runs on every active frame, including the grace period, so the check always
		// compares consecutive frames.
		PreviousPosition = transform.position;
	}
}
