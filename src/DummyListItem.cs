using UnityEngine;

/// <summary>
/// Marks a placeholder row in a scroll list: LeaderboardList hides these rows and measures them.
/// </summary>
public class DummyListItem : MonoBehaviour
{
}
