/*
 * Spawns self-destroying visual effects from prefabs, placing each at a position with an
 * orientation and an optional parent. Every successful factory call instantiates the prefab, reads
 * its Effect component, positions it and calls Fire. Fire arms a countdown from Timeout, and
 * Update subtracts frame time and destroys the object once the countdown is zero or below. Effects
 * marked as blood are suppressed when the stored BloodEnabled preference is off; that preference
 * defaults to on. GetRotation turns a direction into a Z-only rotation for 2D particle systems, or
 * into a LookRotation otherwise.
 */
using UnityEngine;

public class Effect : MonoBehaviour
{
    public bool Use2DParticleSystem = false;
    public float Timeout;
    private float _timer;
    public bool IsBlood;

    void Start()
    {

    }

    public void Fire()
    {
        _timer = Timeout;
    }

    void Update()
    {
        // Until Fire runs, _timer is 0, so an Effect not started through Fire is destroyed on its
        // first Update.
        if (_timer > 0)
        {
            _timer -= Time.deltaTime;
            return;
        }

        Destroy(gameObject);
    }


    private static Quaternion GetRotation(Effect effect, Vector2 normal)
    {
        // 2D particle systems rotate about Z only, by the normal's angle from the x axis: for
        // normal (0, 1) that is 90, as in the Vector3 overload.
        if (effect.Use2DParticleSystem) return Quaternion.Euler(0, 0, 90 - Mathf.Rad2Deg * Mathf.Atan2(normal.x, normal.y));
        // Uses the normal as the forward axis, with world up as the up hint.
        return Quaternion.LookRotation((Vector3)normal, Vector3.up);
    }

    private static Quaternion GetRotation(Effect effect, Vector3 normal)
    {
        // Matches the Vector2 overload, and the z component plays no part in the 2D branch. For
        // example, normal (1, 0) gives atan2 of 90, so the result is a Z angle of 0.
        if (effect.Use2DParticleSystem) return Quaternion.Euler(0, 0, 90 - Mathf.Rad2Deg * Mathf.Atan2(normal.x, normal.y));
        return Quaternion.LookRotation(normal, Vector3.up);
    }

    public static bool BloodEnabled()
    {
        // Blood shows until the preference is stored as false.
        return CustomPlayerPrefs.GetBool("BloodEnabled", true);
    }

    public static Effect CreateEffect(GameObject prefab, Transform transform)
    {
        // Only the transform's Z angle is kept, so any X or Y tilt is dropped. The same transform
        // also becomes the effect's parent.
        var rotation = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z);
        return CreateEffect(prefab, transform.position, rotation, transform);
    }

    public static Effect CreateEffect(GameObject prefab, Vector3 position)
    {
        // A zero normal makes the full overload skip setting a rotation, so the effect keeps the
        // prefab's own rotation.
        return CreateEffect(prefab, position, Vector3.zero);
    }

    public static Effect CreateEffect(GameObject prefab, Vector3 position, Vector3 normal)
    {
        return CreateEffect(prefab, position, normal, null);
    }

    public static Effect CreateEffect(GameObject prefab, Vector3 position, Vector3 normal, Transform parent)
    {
        if (prefab == null) return null;

        // Checks the prefab's component before instantiating, so suppressed blood creates no
        // object. The quaternion and collision overloads instead instantiate first and then
        // destroy.
        if (BloodEnabled() == false && prefab.GetComponent<Effect>().IsBlood)
        {
            return null;
        }

        var gameObject = GameObject.Instantiate(prefab);
        var effect = gameObject.GetComponent<Effect>();
        effect.transform.position = position;
        // Scale and position are set before parenting. Assigning transform.parent keeps the world
        // position, so the local values adjust to the parent.
        effect.transform.localScale = Vector3.one;
        if (normal.sqrMagnitude > 0)
        {
            effect.transform.rotation = GetRotation(effect, normal);
        }
        if (parent != null)
        {
            effect.transform.parent = parent;
        }
        effect.Fire();
        return effect;
    }

    public static Effect CreateEffect(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        if (prefab == null) return null;

        var gameObject = GameObject.Instantiate(prefab);
        var effect = gameObject.GetComponent<Effect>();
        if (BloodEnabled() == false && effect.IsBlood)
        {
            Destroy(gameObject);
            return null;
        }

        effect.transform.position = position;
        effect.transform.localScale = Vector3.one;
        effect.transform.rotation = rotation;
        if (parent != null)
        {
            effect.transform.parent = parent;
        }
        effect.Fire();
        return effect;
    }

    public static Effect CreateCollisionEffect(GameObject prefab, Vector2 velocity, Vector2 normal, Vector2 position, Transform target)
    {
        if (prefab == null) return null;

        var gameObject = GameObject.Instantiate(prefab);
        var effect = gameObject.GetComponent<Effect>();
        if (BloodEnabled() == false && effect.IsBlood)
        {
            Destroy(gameObject);
            return null;
        }

        // Parented first, so the scale of one set next is relative to the target rather than to
        // world space.
        effect.transform.SetParent(target);
        effect.transform.localScale = Vector3.one;
        effect.transform.position = position;
        // Unlike CreateEffect, the rotation is set even when the normal is zero.
        effect.transform.rotation = GetRotation(effect, normal);
        effect.Fire();

        return effect;
    }

    /// <summary>
    /// Spawns two copies of the prefab, one on each side of the joint. The first goes on the
    /// hinge's object and faces the connected body. The second goes on the connected body's origin
    /// and faces back along the reversed direction.
    /// </summary>
    public static void CreateHingeEffect(GameObject prefab, HingeJoint2D hinge)
    {
        if (prefab == null) return;

        var position = hinge.transform.position;
        // Points from the hinge object's origin to the connected body's origin, normalized. It is
        // zero if the two origins coincide.
        var direction = (hinge.connectedBody.transform.position - position).normalized;

        var hingeObject = GameObject.Instantiate(prefab);
        var hingeEffect = hingeObject.GetComponent<Effect>();
        if (BloodEnabled() == false && hingeEffect.IsBlood)
        {
            Destroy(hingeObject);
        }
        hingeEffect.transform.SetParent(hinge.transform);
        hingeEffect.transform.position = position;
        hingeEffect.transform.localScale = Vector3.one;
        hingeEffect.transform.rotation = GetRotation(hingeEffect, direction);
        hingeEffect.Fire();

        var connectedObject = GameObject.Instantiate(prefab);
        var connectedEffect = connectedObject.GetComponent<Effect>();
        if (BloodEnabled() == false && hingeEffect.IsBlood)
        {
            Destroy(connectedObject);
        }
        connectedEffect.transform.SetParent(hinge.connectedBody.transform);
        connectedEffect.transform.localScale = Vector3.one;
        connectedEffect.transform.position = hinge.connectedBody.transform.position;
        // Rotation uses hingeEffect's 2D flag. Both copies come from one prefab, so the flags
        // match.
        connectedEffect.transform.rotation = GetRotation(hingeEffect, -direction);
        connectedEffect.Fire();
    }
}
