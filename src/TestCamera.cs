/*
 * Moves the camera smoothly toward a target's Rigidbody2D on each physics step while keeping the
 * camera's own depth.
 */
using UnityEngine;

public class TestCamera : MonoBehaviour
{
    public GameObject Target;

    // Use this for initialization
    void Start()
    {

    }

    void FixedUpdate()
    {
        Vector2 pos = Target.GetComponent<Rigidbody2D>().position;
        // In FixedUpdate, deltaTime is the fixed step. At 0.02 this closes 10% of the remaining
        // distance per step.
        Vector3 smoothed = Vector3.Lerp(transform.position, pos, 5f * Time.deltaTime);
        transform.position = new Vector3(smoothed.x, smoothed.y, transform.position.z);
    }
}
