using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// One dropdown of the survey's selector page. Survey builds the cascade: child holds the
/// dropdown revealed by each of this one's options, in option order (null for none); selection
/// is the chosen text.
/// </summary>
public class SurveyDropDown : MonoBehaviour
{
    public string selector;
    public TMP_Dropdown dropdown;
    public TextMeshProUGUI unanswered;

    public bool firstRemoved = false;
    public string selection = string.Empty;
    public List<SurveyDropDown> child = new List<SurveyDropDown>();
}
