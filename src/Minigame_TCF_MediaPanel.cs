/*
 * A single question panel that shows a Minigame_TCF_Question's texts, keeps the question for
 * answer checking, and animates in and out through its EMOpenCloseMotion. Minigame_TCF calls
 * SetQuestion, Buttons(true) and Show on the chosen panel, then reads GetCorrectResult and
 * mgq.Explanation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Minigame_TCF_MediaPanel : MonoBehaviour
{
    public TextMeshProUGUI bodyText;
    public TextMeshProUGUI additionalText;

    public Minigame_TCF_Question mgq;
    public GameObject buttons;

    Button[] answerButtons;

    public EMOpenCloseMotion eMOpenCloseMotion;

    private void Awake()
    {
        // Forced close, so the panel starts hidden without animating.
        eMOpenCloseMotion.Close(true);
    }
    private void OnEnable()
    {
        // Buttons relies on this cached array, so the panel must have been enabled once
        // beforehand; SetQuestion activates it for this reason.
        if (answerButtons == null)
        {
            answerButtons = GetComponentsInChildren<Button>();
        }
    }

    public int GetCorrectResult()
    {
        return mgq.CorrectResult;
    }
    public string GetExplanation()
    {
        return mgq.Explanation;
    }

    public void SetQuestion(Minigame_TCF_Question mgq)
    {
        this.mgq = mgq;
        bodyText.text = mgq.mainText;
        // additionalText is optional, and panels without it show only the main text.
        if (additionalText)
            additionalText.text = mgq.additionalText;
        gameObject.SetActive(true);
    }

    public void Show()
    {
        eMOpenCloseMotion.OpenClose(true);
    }
    public void Hide(bool force = false)
    {
        eMOpenCloseMotion.Close(force);
    }
    public void Buttons(bool enable)
    {
        foreach(Button b in answerButtons)
        {
            b.interactable = enable;
        }
    }
}
