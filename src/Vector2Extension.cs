using UnityEngine;

public static class Vector2Extension
{
    /// <summary>
    /// The vector turned by this many degrees, counter-clockwise for a positive angle.
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float sin = Mathf.Sin(rad);
        float cos = Mathf.Cos(rad);
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }
}
