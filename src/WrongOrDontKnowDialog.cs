using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The explanation popup shown after a wrong answer, a "don't know", a partial answer or a time-out.
/// Its OK button calls the callback set with it; onClose runs once when the dialog is next hidden.
/// </summary>
public class WrongOrDontKnowDialog : QG_PopupDialog
{
    public enum DialogueType
    {
        OutOfTime,
        DontKnow,
        Wrong,
        partial
    }

    public GameObject wrongIcon;
    public GameObject correctIcon;
    public TextMeshProUGUI correctAnswersText;

    PopupOkButtonCallback onClose;

    void OnDisable()
    {
        PopupOkButtonCallback callback = onClose;
        onClose = null;
        if (callback != null)
            callback();
    }

    public void SetOnClose(PopupOkButtonCallback onClose)
    {
        this.onClose = onClose;
    }

    /// <summary>
    /// Neither flag set is the neutral look (don't know).
    /// </summary>
    public void SetDialogueAsWrongDialog(bool wrong, bool correct)
    {
        wrongIcon.SetActive(wrong);
        correctIcon.SetActive(correct);
    }

    /// <summary>
    /// correctAnswers lists every correct answer (questions with more than two answers), or is null.
    /// </summary>
    public void SetDialogueTypeAndCallbackAndText(DialogueType type, PopupOkButtonCallback callback, string heading, string explanation, List<string> correctAnswers)
    {
        SetButtonCallback(callback);
        SetDialogueAsWrongDialog(type == DialogueType.Wrong || type == DialogueType.OutOfTime, false);
        SetText(heading, explanation);
        bool showAnswers = correctAnswers != null && correctAnswers.Count > 0;
        correctAnswersText.text = showAnswers ? string.Join("\n", correctAnswers) : string.Empty;
        correctAnswersText.gameObject.SetActive(showAnswers);
    }
}
