/*
 * On left-mouse release, pushes this body toward the cursor with an impulse of fixed size 100,
 * however far away the cursor is.
 */
using UnityEngine;

public class TestWeapon : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            Vector2 aim = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            GetComponent<Rigidbody2D>().AddForce(100*(aim - (Vector2)transform.position).normalized, ForceMode2D.Impulse);
        }    
    }
}
