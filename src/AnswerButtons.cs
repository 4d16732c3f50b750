using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One answer layout of the quiz (true/false, two to four answers, multi-select). answers holds the
/// answer buttons in screen order; their index is the answer number QuizQuestionsGame works with.
/// Results are shown by colouring the buttons' images.
/// </summary>
public class AnswerButtons : MonoBehaviour
{
    public Button[] answers = new Button[0];
    public GameObject wrongDialogPosition;

    public Color normalColour = Color.white;
    public Color selectedColour = new Color(0.6f, 0.8f, 1f);
    public Color correctColour = Color.green;
    public Color wrongColour = Color.red;
    public Color partialColour = new Color(1f, 0.8f, 0.2f);
    public Color missedColour = new Color(0.6f, 1f, 0.6f);
    public float resultTime = 1.0f;

    bool[] selected = new bool[0];

    public void SetQuestion(QD_Question question)
    {
        int count = question.GetNumberOfAnswers();
        selected = new bool[answers.Length];
        for (int i = 0; i < answers.Length; i++)
        {
            answers[i].gameObject.SetActive(i < count);
            if (i >= count)
                continue;
            TextMeshProUGUI text = answers[i].GetComponentInChildren<TextMeshProUGUI>(true);
            if (text)
                text.text = QuizQuestionsData.Instance.GetAnswerText(i, question);
            SetColour(i, normalColour);
        }
        // The previous question may have left the buttons disabled; answers can be given while
        // the layout moves in.
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            button.enabled = true;
            button.interactable = true;
        }
    }

    public void Open()
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        foreach (EMOpenCloseMotion motion in GetComponentsInChildren<EMOpenCloseMotion>(true))
            motion.Open(false);
    }

    public void Interactable(bool interactable)
    {
        foreach (Button button in GetComponentsInChildren<Button>(true))
            button.interactable = interactable;
    }

    /// <summary>
    /// Turns every button of the layout (don't know and submit too) off until the next question.
    /// </summary>
    public void DisableAnswers()
    {
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            button.interactable = false;
            button.enabled = false;
        }
    }

    public void MultiSelect(int index)
    {
        if (index < 0 || index >= selected.Length)
            return;
        selected[index] = !selected[index];
        SetColour(index, selected[index] ? selectedColour : normalColour);
    }

    public bool MultiSelected(int index)
    {
        return index >= 0 && index < selected.Length && selected[index];
    }

    public void ShowCorrect(QD_Question question)
    {
        int count = question.GetNumberOfAnswers();
        for (int i = 0; i < answers.Length && i < count; i++)
        {
            if (QuizQuestionsData.Instance.IsCorrectAnswer(i, question))
                SetColour(i, correctColour);
        }
    }

    /// <summary>
    /// Shows the result on one answer, then calls finished (if given) once it has been shown.
    /// </summary>
    public void DoSuccess(int index, QuizQuestionsGame.AnswerResultType result, FunctionFinished finished)
    {
        switch (result)
        {
            case QuizQuestionsGame.AnswerResultType.CORRECT: SetColour(index, correctColour); break;
            case QuizQuestionsGame.AnswerResultType.WRONG: SetColour(index, wrongColour); break;
            case QuizQuestionsGame.AnswerResultType.PARTIAL: SetColour(index, partialColour); break;
            case QuizQuestionsGame.AnswerResultType.DONTKNOW: SetColour(index, missedColour); break;
        }
        if (finished != null)
            StartCoroutine(ResultShown(finished));
    }

    IEnumerator ResultShown(FunctionFinished finished)
    {
        yield return new WaitForSeconds(resultTime);
        finished();
    }

    void SetColour(int index, Color colour)
    {
        if (index < 0 || index >= answers.Length)
            return;
        Image image = answers[index].GetComponent<Image>();
        if (image)
            image.color = colour;
        ColourPingPongImage pingPong = answers[index].GetComponentInChildren<ColourPingPongImage>(true);
        if (pingPong)
            pingPong.ResampleColour();
    }
}
