using UnityEngine;
using TMPro;

/// <summary>
/// A countdown shown as the whole seconds left.
/// </summary>
public class CountdownNumberTimer : CountdownBar
{
    public TextMeshProUGUI text;

    protected override void Show()
    {
        if (text)
            text.text = Mathf.CeilToInt(timeLeft).ToString();
    }
}
