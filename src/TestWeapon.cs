using UnityEngine;

/// <summary>
/// Throws this body toward the mouse with a fixed impulse of 100 when the left button is released.
/// </summary>
public class TestWeapon : MonoBehaviour
{
    private void FixedUpdate()
    {
        if (Input.GetMouseButtonUp(0))
        {
            var aim = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            GetComponent<Rigidbody2D>().AddForce(100*(aim- transform.position).normalized, ForceMode2D.Impulse);
        }    
    }
}
