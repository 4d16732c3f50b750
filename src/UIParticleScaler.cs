using UnityEngine;

/// <summary>
/// Marks a particle effect shown inside the UI; the game switches the object on and off. The
/// engine stand-in draws no particles, so there is nothing to scale.
/// </summary>
public class UIParticleScaler : MonoBehaviour
{
}
