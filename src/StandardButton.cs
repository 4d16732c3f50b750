using UnityEngine;

/// <summary>
/// Standard button colouring.
/// </summary>
public class StandardButton : MonoBehaviour
{
    /// <summary>
    /// Changes the HSV value of colour by v (e.g. -0.2 darker, 0.2 lighter), keeping hue,
    /// saturation and alpha.
    /// </summary>
    public static Color ColorModV(Color colour, float v)
    {
        float value = System.Math.Max(colour.r, System.Math.Max(colour.g, colour.b));
        float newValue = Mathf.Clamp(value + v, 0, 1);
        if (value <= 0)
            return new Color(newValue, newValue, newValue, colour.a);
        float scale = newValue / value;
        return new Color(colour.r * scale, colour.g * scale, colour.b * scale, colour.a);
    }
}
