using UnityEngine;

/// <summary>
/// Marks a text that shows the app's variant name (GeneralData.SetVariantNames).
/// </summary>
public class VariantName : MonoBehaviour
{
}
