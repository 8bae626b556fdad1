using UnityEngine;

/// <summary>
/// Compatible with Smartphones.
/// Just select all of the parralax laying on the background, 
/// and position them lay in order of front to back. 
/// Puts them all in an array.
/// Then moves them off their original position according to a scalar constant and the Gyroscope information.
/// </summary>
public class GyroParallax : MonoBehaviour
{
    public Transform[] Layers;
    private Vector3[] OriginalPositions;
    public Vector3 _originalAttitude;
    public Vector3 CurrentGyro;

    public float LayerDistance = 10.0f;

    public float MaxOffsetX = 10.0f; // maximum offset that layers can be from their original;
    public float MaxOffsetY = 10.0f; // maximum offset that layers can be from their original;

    private void Start()
    {
        Input.gyro.enabled = true;
        // The starting attitude becomes the baseline, and every frame's tilt is measured against
        // it.
        _originalAttitude = GyroToUnity(Input.gyro.attitude).eulerAngles;

        // OriginalPositions runs parallel to Layers, so Layers must not change length after Start.
        OriginalPositions = new Vector3[Layers.Length];
        for (int i = 0; i < Layers.Length; i++)
        {
            OriginalPositions[i] = Layers[i].position;
        }
    }

    // This is not a typo! EulerAngles DO use a left-handed system!
    static Quaternion GyroToUnity(Quaternion q)
    {
        return new Quaternion(q.x, q.y, -q.z, -q.w);
    }

    private void Update()
    {
        Quaternion q = GyroToUnity(Input.gyro.attitude);
        // DeltaAngle gives baseline minus current, wrapped to -180..180, so crossing 0/360 causes
        // no jump; current 350 against baseline 10 gives 20, not -340.
        CurrentGyro = new Vector3(Mathf.DeltaAngle(q.eulerAngles.x, _originalAttitude.x), Mathf.DeltaAngle(q.eulerAngles.y, _originalAttitude.y), Mathf.DeltaAngle(q.eulerAngles.z, _originalAttitude.z));
        // Pulls the baseline toward the current attitude at twice the difference per second, so a
        // held tilt eases back to centre.
        _originalAttitude -= CurrentGyro * Time.deltaTime * 2;

        for (int i = 0; i < Layers.Length; i++)
        {
            var offset = CurrentGyro / 360.0f;
            // The offset scales with the layer index, so layer 0 never moves; a 36 degree tilt
            // gives 0.1, moving layer 2 by 2 units when MaxOffsetX is 10.
            Layers[i].position = OriginalPositions[i] + (i * new Vector3(MaxOffsetX * offset.x, MaxOffsetY * offset.y, 0));
        }
    }

}
