using UnityEngine;

/// <summary>
/// PlayerPrefs helpers for values PlayerPrefs has no type for. A bool is kept as the int 1 or 0.
/// </summary>
public static class PlayerPrefsX
{
    public static string GetString(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static bool GetBool(string key, bool defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }
        return PlayerPrefs.GetInt(key) == 1;
    }

    /// <summary>
    /// Returns false when the value could not be stored.
    /// </summary>
    public static bool SetBool(string key, bool value)
    {
        try
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
            return true;
        }
        catch (System.Exception ex)
        {
            Debug.LogError("PlayerPrefsX.SetBool " + key + " - " + ex.Message);
            return false;
        }
    }
}
