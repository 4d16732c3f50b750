using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// One star-rating row of the pulse survey: its sub-question and one SurveyButton per star.
/// Clicking a star rates the row with that star's position (1 for the first).
/// </summary>
public class ButtonList : MonoBehaviour
{
    public TextMeshProUGUI subQuestion;
    public TextMeshProUGUI unanswered;
    public GameObject buttonParent;
    public List<SurveyButton> buttons = new List<SurveyButton>();

    int stars = 0;

    /// <summary>
    /// The rating given, 0 while unrated.
    /// </summary>
    public int Stars()
    {
        return stars;
    }

    public void Select(SurveyButton button)
    {
        stars = buttons.IndexOf(button) + 1;
        for (int i = 0; i < buttons.Count; i++)
            buttons[i].starOn.SetActive(i < stars);
        unanswered.enabled = false;
    }
}
