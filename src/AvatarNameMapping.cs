using UnityEngine;

/// <summary>
/// The avatar sprites by name. Saved data and leaderboards keep only an avatar's name.
/// </summary>
public class AvatarNameMapping : SpriteNameMapping
{
    static AvatarNameMapping instance;

    public static AvatarNameMapping Instance => instance ? instance : (instance = FindObjectOfType<AvatarNameMapping>());

    void Awake()
    {
        instance = this;
    }
}
