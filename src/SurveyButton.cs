using UnityEngine;

/// <summary>
/// One star of a ButtonList. starOn is the filled star, shown up to the chosen rating.
/// </summary>
public class SurveyButton : MonoBehaviour
{
    public ButtonList buttonList;
    public GameObject starOn;

    public void OnButtonClick()
    {
        buttonList.Select(this);
    }
}
