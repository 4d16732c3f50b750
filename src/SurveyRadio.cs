using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One answer of a survey radio or scale question; questions is the list of its sibling answers.
/// </summary>
public class SurveyRadio : MonoBehaviour
{
    public Toggle toggle;
    public TextMeshProUGUI text;
    public List<SurveyRadio> questions = new List<SurveyRadio>();
}
