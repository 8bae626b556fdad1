// Stand-in for the 2D-destruction plug-in's Explodable: no fragments are made; the object is logged and destroyed.
using UnityEngine;

public class Explodable : MonoBehaviour
{
    public void explode(float force)
    {
        Debug.Log($"Explodable: {name} explodes (force {force})");
        Destroy(gameObject);
    }
}
