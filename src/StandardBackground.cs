using UnityEngine;

/// <summary>
/// The shade of a background: v is added to the value (brightness) of the colour it is given,
/// through StandardButton.ColorModV.
/// </summary>
public class StandardBackground : MonoBehaviour
{
    public float v = 0f;
}
