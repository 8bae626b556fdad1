using System;

/// <summary>
/// Marks a Vector2 field as a range (x = min, y = max) edited between the given limits.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MinMaxSliderAttribute : Attribute
{
    public readonly float Min;
    public readonly float Max;

    public MinMaxSliderAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
