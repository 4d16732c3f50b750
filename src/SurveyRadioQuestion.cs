using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One survey radio question; its answers are placed under questionParent, which also groups
/// their toggles so only one can be on.
/// </summary>
public class SurveyRadioQuestion : MonoBehaviour
{
    public ToggleGroup questionParent;
}
