/*
 * Switches a body between animation and physics. EnableRagdoll turns off the Animator and lets
 * every child Rigidbody2D simulate with the configured mass. DisableRagdoll hands control back to
 * the Animator and clears the bodies' motion. GetPosition projects the Pivot onto the level.
 */
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    public GameObject Pivot;

    [System.NonSerialized]
    public Animator Animator;

    [System.NonSerialized]
    public Rigidbody2D[] Rigidbodies;
    
	// Use this for initialization
	void Start () 
    {
        // Both are cached in Start, so the toggle methods rely on Start having run.
        Animator = GetComponent<Animator>();
        Rigidbodies = GetComponentsInChildren<Rigidbody2D>();
	}
	
	public void EnableRagdoll()
    {
        Animator.enabled = false;
        foreach (var body in Rigidbodies)
        {
            body.isKinematic = false;
            body.simulated = true;
            body.mass = Singleton<GameManager>.Instance.Config.GameSettings.RagdollBodyWeight;
        }
    }

    public Vector3 GetPosition()
    {
        return FindObjectOfType<Level>().GetPointOnLevel(Pivot.transform.position);
    }

    public void DisableRagdoll()
    {
        Animator.enabled = true;
        foreach (var body in Rigidbodies)
        {
            body.isKinematic = true;
            body.simulated = true;
            // Clearing motion keeps old momentum from carrying over into the next physics run.
            body.velocity = Vector2.zero;
            body.angularVelocity = 0;
        }
    }
}
