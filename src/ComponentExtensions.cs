using UnityEngine;

/// <summary>
/// A Utility class of extension methods for Component.
/// </summary>
public static class ComponentExtensions
{
    public static RectTransform rectTransform(this Component component)
    {
        // Returns null when the transform is not a RectTransform, because of the as cast.
        return component.transform as RectTransform;
    }
}
