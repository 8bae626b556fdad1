/*
 * Falling weight that waits Delay seconds held in place, then drops at 5 units per second. The
 * first character touching its trigger is removed 0.1 seconds later with a splat effect, and the
 * weight then becomes a solid collider.
 */
using UnityEngine;

public class Weight : MonoBehaviour
{
    public GameObject SplatEffectPrefab;
    /// <summary>
    /// Set on the first character hit so later contacts are ignored.
    /// </summary>
    private bool _destroyed = false;
    private GameObject _character;
    public float Delay = 2f;

    // Use this for initialization
    void Start()
    {
        GetComponent<Rigidbody2D>().isKinematic = true;
        // With the default Delay of 2 the weight hangs for two seconds before falling.
        Invoke("EnableEffect", Delay);
    }

    void EnableEffect()
    {
        GetComponent<Rigidbody2D>().isKinematic = false;
        GetComponent<Rigidbody2D>().velocity = new Vector2(0, -5);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        var character = other.gameObject.GetComponentInParent<SpineController>();
        if (character != null && !_destroyed)
        {
            _destroyed = true;
            _character = character.gameObject;
            Invoke("DestroyCharacter", 0.1f);
        }
    }

    void DestroyCharacter()
    {
        var effect = Effect.CreateEffect(SplatEffectPrefab, _character.transform.position);
        Destroy(_character);
        // Turning the trigger off lets the weight land on surfaces instead of passing through
        // them.
        GetComponent<BoxCollider2D>().isTrigger = false;
    }
}
