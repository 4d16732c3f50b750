using UnityEngine;

/// <summary>
/// Marks a status/task bar object. GeneralData switches every one of them off at start-up.
/// </summary>
public class Taskbar : MonoBehaviour
{
}
