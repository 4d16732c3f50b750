using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Preferences a student keeps across the hub and the courses it launches on this machine: the
/// avatar, by e-mail address. They live in one file beside every app's own data folder.
/// </summary>
public static class StudentPreferences
{
    static string FilePath => Path.Combine(Path.GetDirectoryName(Application.persistentDataPath.TrimEnd('/', '\\')) ?? Application.persistentDataPath, "StudentPreferences.json");

    static string Student => (GeneralData.UserEmailAddress ?? string.Empty).Trim().ToLowerInvariant();

    static Dictionary<string, string> Read()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("StudentPreferences read failed - " + ex.Message);
        }
        return new Dictionary<string, string>();
    }

    /// <summary>
    /// Applies the student's stored avatar: it becomes the launch avatar (which overrides the saved
    /// one on load) and, when the sprite is known, the current avatar. Returns its name, or null.
    /// </summary>
    public static string GetAvatar()
    {
        if (Student == string.Empty || !Read().TryGetValue(Student, out string avatarName) || string.IsNullOrEmpty(avatarName))
        {
            return null;
        }
        GeneralData.AvatarParameter = avatarName;
        if (AvatarNameMapping.Instance)
        {
            Sprite sprite = AvatarNameMapping.Instance.FindSpriteFromName(avatarName);
            if (sprite != null)
            {
                GeneralData.AvatarSprite_global = sprite;
            }
        }
        return avatarName;
    }

    /// <summary>
    /// Stores the current avatar for the signed-in student. Nothing is stored without both.
    /// </summary>
    public static void PutAvatar()
    {
        if (Student == string.Empty || GeneralData.AvatarSprite_global == null)
        {
            return;
        }
        Dictionary<string, string> prefs = Read();
        prefs[Student] = GeneralData.AvatarSprite_global.name;
        try
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs, Formatting.Indented));
        }
        catch (System.Exception ex)
        {
            Debug.LogError("StudentPreferences write failed - " + ex.Message);
        }
    }
}
