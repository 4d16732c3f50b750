using UnityEngine;

/// <summary>
/// Looks sprites up by name, so saved data and server data can refer to art by its name.
/// </summary>
public class SpriteNameMapping : MonoBehaviour
{
    public Sprite[] sprites;

    /// <summary>
    /// Returns null for an empty or unknown name.
    /// </summary>
    public Sprite FindSpriteFromName(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName) || sprites == null)
        {
            return null;
        }
        foreach (Sprite sprite in sprites)
        {
            if (sprite != null && sprite.name == spriteName)
            {
                return sprite;
            }
        }
        return null;
    }
}
