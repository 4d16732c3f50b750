using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A minigame question shown with a picture. texture is made from the image name when the data
/// is post-processed.
/// </summary>
[System.Serializable]
public class MultiQuestion
{
    public string image;

    [System.NonSerialized, JsonIgnore]
    public Texture2D texture;
}
