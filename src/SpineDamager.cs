/*
 * On each left click, finds the 2D collider under the cursor. If that collider belongs to a
 * SpineController, it adds a damage mask at the clicked world point.
 */
using UnityEngine;


public class SpineDamager : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetMouseButtonDown(0))
        {
            // Only x and y of the world point are kept, because the raycast and the mask work in
            // 2D.
            var click_point = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
            var clickedObject = this.ClickSelect();
            if (clickedObject != null)
            {
                // The controller is searched on the hit object and its parents, so a click on any
                // child collider of a skeleton counts.
                var skel = clickedObject.GetComponentInParent<SpineController>();
                if (skel != null)
                {
                    skel.AddDamageMask(click_point, 0.2f);
                }
            }
        }
	}

    GameObject ClickSelect()
    {
        var click_point = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
        // With a zero direction and zero distance, the raycast returns only a collider that
        // overlaps the point itself.
        RaycastHit2D raycast = Physics2D.Raycast(click_point, Vector2.zero, 0);
        if (raycast)
        {
            return raycast.transform.gameObject;
        }
        return null;
    }
}
