/*
 * Drives the Animator through its Done, Active and Unlock booleans; Activate and Deactivate also
 * clear Unlock, and three of the methods can be run from the inspector.
 */
using UnityEngine;

public class DailyItemOrigin : MonoBehaviour
{
    public Animator animator;
    
    void Start()
    {
        animator = GetComponent<Animator>();
    }

    [ContextMenu("Done")]
    public void Done()
    {
        animator.SetBool("Done", true);
    }
    [ContextMenu("Activate")]
    public void Activate()
    {
        animator.SetBool("Unlock", false);
        animator.SetBool("Active", true);
    }
    [ContextMenu("Deactivate")]
    public void Deactivate()
    {
        animator.SetBool("Unlock", false);
        animator.SetBool("Active", false);
    }
    public void Unlock()
    {
        animator.SetBool("Unlock", true);
    }

    public void AnimationEnd()
    {
        
    }
}
