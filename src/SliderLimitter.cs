using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>
/// Holds no behaviour; both callbacks are empty.
/// </summary>
public class SliderLimitter : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
    }

    // Update is called once per frame
    void Update ()
    {
    }
}
