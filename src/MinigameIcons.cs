using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StringImagePair
{
    public string key;  // The string identifier
    public Sprite image; // The associated image
}

public class MinigameIcons : MonoBehaviour
{
    // List of string-image pairs
    public List<StringImagePair> iconMapping = new List<StringImagePair>();

    // Dictionary to store pairs for quick lookup
    private Dictionary<string, Sprite> mappingTable = new Dictionary<string, Sprite>();

    private void Awake()
    {
        // Convert the list into a dictionary at runtime
        foreach (var pair in iconMapping)
        {
            // Dictionary.Add throws on a duplicate or null key, so each key must appear once in
            // iconMapping.
            mappingTable.Add(pair.key, pair.image);
        }
    }

    public Sprite FindSpriteFromIconName(string iconName)
    {
        // An empty or null name falls back to the first entry, as do unknown keys. iconMapping
        // therefore needs at least one pair, or the fallback throws.
        if ((iconName == null) || (iconName == string.Empty))
        {
            Debug.LogError("Icon name passed was null in FindSpriteFromIconName");
            return iconMapping[0].image;
        }

        // Try to find the value associated with the given key
        if (mappingTable.TryGetValue(iconName, out Sprite value))
        {
            return value;
        }

        // Return a default value if the key doesn't exist
        return iconMapping[0].image;
    }

}
