using UnityEngine;

public class SetMainCamera : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
        // Binds the canvas to whatever camera is tagged main when this object starts.
        GetComponent<Canvas>().worldCamera = Camera.main;
    }
}
