using System.Collections.Generic;
using TMPro;

/// <summary>
/// Gives a group of texts one font size: the smallest of them, so the group looks even.
/// </summary>
public static class FontMinimize
{
    public static void Minimimize(List<TextMeshProUGUI> texts)
    {
        float smallest = float.MaxValue;
        foreach (TextMeshProUGUI text in texts)
            if (text && text.fontSize < smallest)
                smallest = text.fontSize;
        foreach (TextMeshProUGUI text in texts)
        {
            if (!text)
                continue;
            text.enableAutoSizing = false;
            text.fontSize = smallest;
        }
    }
}
