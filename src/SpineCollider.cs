/*
 * Forwards 2D trigger hits to the nearest parent SpineController, passing this object's parent
 * transform name as the bone name.
 */
using UnityEngine;
using Spine.Unity;

public class SpineCollider : MonoBehaviour 
{
    private SpineController _parent;
    private string _boneName;

	void Start()
    {
        _parent = GetComponentInParent<SpineController>();
        _boneName = transform.parent.name;
	}

    void OnTriggerEnter2D(Collider2D other)
    {
        if (_parent != null)
            _parent.TriggerCollision(_boneName, other);
    }
}
