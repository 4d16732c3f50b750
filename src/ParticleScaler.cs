using UnityEngine;

/// <summary>
/// Marks a particle effect object (scaled with its parent); the game switches the object on and
/// off. The engine stand-in draws no particles, so there is nothing to scale.
/// </summary>
public class ParticleScaler : MonoBehaviour
{
}
