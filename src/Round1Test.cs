/*
 * Lets a user step through the quiz held in GameDataJSON_Data.data.quiz and view or edit one
 * question at a time. A cursor of three indices (topic, question group, question) is kept
 * separately for each round, all indexed by infobox.round. SetupQuestion reads the question under
 * the cursor and pushes its heading, text, correct answer, wrong answers and explanations into
 * whichever UI objects are assigned, then SetupInfoText fills the position labels. The input
 * callbacks write edited text back into the shared quiz data and then call SetupQuestion so every
 * view shows the new value. Next and previous move the cursor with odometer-style wrap-around.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;

public class Round1Test : MonoBehaviour
{
    public QG_PopupDialog outOfTime;
    public WrongOrDontKnowDialog dontKnowDialog;
    public Text questionID;
    public Text groupID;
    public Text topicID;
    public Toggle problemQuestion;
    public Image backgroundPanel;

    /// <summary>
    /// Each slot is optional and null entries are skipped; an assigned entry shows the text of a
    /// wrong answer, counted over assigned entries only.
    /// </summary>
    public GameObject[] answerText = new GameObject[3];
    public GameObject[] topicText = new GameObject[4];
    public GameObject[] questionText = new GameObject[4];

    /// <summary>
    /// Each assigned dialog gets the correct answer as its heading and one wrong answer's
    /// explanation as its body.
    /// </summary>
    public WrongOrDontKnowDialog[] wrongDontKnow = new WrongOrDontKnowDialog[2];

    /// <summary>
    /// Slot 0 shows the correct answer and slot i (from 1) shows wrong answer i-1; a slot may hold
    /// an InputField for editing or a plain Text for display.
    /// </summary>
    public GameObject[] buttons = new GameObject[2];

    /// <summary>
    /// One entry per round, so infobox.round must be 0 or 1; the topic, group and question entries
    /// for a round together pick the current question and all start at 0.
    /// </summary>
    int[] nTopicIndex = new int[2];
    int[] nQuestionGroup = new int[2];
    int[] nQuestion = new int[2];

    private void Start()
    {
        SetupQuestion();
    }
    /// <summary>
    /// On first activation OnEnable runs before Start, so the view is built twice; later re-enables
    /// rebuild it once, picking up any data changed meanwhile.
    /// </summary>
    void OnEnable()
    {
        SetupQuestion();
    }

    /// <summary>
    /// Labels read "id (position of count)" with 1-based positions, e.g. question index 1 in a
    /// group of 3 questions shows "(2 of 3)".
    /// </summary>
    void SetupInfoText()
    {
        QD_Topic topic = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]];

        int nQuestionParts = topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].question.Count;
        int nQuestionGroups = topic.round[infobox.round].questionGroup.Count;
        string question = "" + topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].question[nQuestion[infobox.round]].uniqueID + " (" + (nQuestion[infobox.round] + 1) + " of " + nQuestionParts + ")";
        string group = "" + topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].questionID + " (" + (nQuestionGroup[infobox.round] + 1) + " of " + nQuestionGroups + ")";
        string topics = "" + topic.topicID + " (" + (nTopicIndex[infobox.round] + 1) + " of " + GameDataJSON_Data.data.quiz.topic.Count + ")";
        if (questionID != null)
            questionID.text = question;
        if (groupID != null)
            groupID.text = group;
        if (topicID != null)
            topicID.text = topics;
        // Red marks a question flagged as a problem and gray an unflagged one; SetColorFromProblem
        // applies the same rule.
        if (problemQuestion != null)
        {
            if (topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].question[nQuestion[infobox.round]].problemQuestion == true)
            {
                // Unity's Toggle raises its value-changed event when isOn is set in code, so a
                // listener wired to this toggle runs with the value just read from the data.
                problemQuestion.isOn = true;
                backgroundPanel.color = Color.red;
            }
            else
            {
                problemQuestion.isOn = false;
                backgroundPanel.color = Color.gray;
            }
        }
    }
    void SetColorFromProblem()
    {
        QD_Topic topic = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]];
        if (topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].question[nQuestion[infobox.round]].problemQuestion == true)
        {
            backgroundPanel.color = Color.red;
        }
        else
        {
            backgroundPanel.color = Color.gray;
        }
    }
    /// <summary>
    /// Copies the toggle state into the current question's problemQuestion flag and recolours the
    /// panel; the isActiveAndEnabled guard keeps a toggle event from writing to the data while this
    /// component is inactive.
    /// </summary>
    public void UpdateProblemQuestion()
    {
        if (isActiveAndEnabled == true)
        {
            QD_Topic topic = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]];
            if (problemQuestion != null)
            {
                topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].question[nQuestion[infobox.round]].problemQuestion = problemQuestion.isOn;
                SetColorFromProblem();
            }
        }
    }
    /// <summary>
    /// Advances the question; only when that wraps to 0 does the group advance, and only when the
    /// group wraps does the topic advance. Returns true only when the topic wraps back to 0.
    /// Example: with 2 topics, at topic 0, group 2 of 3 groups, question 3 of 4 questions, the
    /// question and group wrap to 0 and the topic moves to 1, returning false.
    /// </summary>
    bool IncrementQuestionGroupTopic()
    {
        if (GameDataJSON_Data.data.quiz == null)
            return false;
        if (IncrementQuestion())
            if (IncrementQuestionGroup())
                if (IncrementTopicIndex())
                    return true;
        return false;
    }
    /// <summary>
    /// Steps the cursor back, returning true only when the topic wraps round to the last topic.
    /// </summary>
    bool DecrementQuestionGroupTopic()
    {
        if (GameDataJSON_Data.data.quiz == null)
            return false;
        if (DecrementQuestion())
        {
            bool wrapped = DecrementQuestionGroup();
            // DecrementQuestion wrapped against the old group's question count, so the index is
            // recomputed as the last question of the group now selected.
            nQuestion[infobox.round] = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]].round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].question.Count - 1;
            if (wrapped)
            {
                // When the group also wrapped, the topic steps back and the group and question are
                // reset to the last ones of the new topic, because DecrementQuestionGroup used the
                // old topic's group count. Example: from topic 1, group 0, question 0 the cursor
                // lands on the last question of the last group of topic 0.
                wrapped = DecrementTopicIndex();
                nQuestionGroup[infobox.round] = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]].round[infobox.round].questionGroup.Count - 1;
                nQuestion[infobox.round] = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]].round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].question.Count - 1;
                return wrapped;
            }
        }
        return false;
    }
    /// <summary>
    /// Moving the topic does not reset the group or question; the increment chain only calls this
    /// after both have already wrapped to 0.
    /// </summary>
    bool IncrementTopicIndex()
    {
        nTopicIndex[infobox.round]++;
        if (nTopicIndex[infobox.round] >= GameDataJSON_Data.data.quiz.topic.Count)
        {
            nTopicIndex[infobox.round] = 0;
            return true;
        }
        return false;
    }
    bool DecrementTopicIndex()
    {
        nTopicIndex[infobox.round]--;
        if (nTopicIndex[infobox.round] < 0)
        {
            nTopicIndex[infobox.round] = GameDataJSON_Data.data.quiz.topic.Count - 1;
            return true;
        }
        return false;
    }
    /// <summary>
    /// The bound is the current topic's group list for this round, so the topic index must already
    /// be valid.
    /// </summary>
    bool IncrementQuestionGroup()
    {
        nQuestionGroup[infobox.round]++;
        if (nQuestionGroup[infobox.round] >= GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]].round[infobox.round].questionGroup.Count)
        {
            nQuestionGroup[infobox.round] = 0;
            return true;
        }
        return false;
    }
    bool DecrementQuestionGroup()
    {
        nQuestionGroup[infobox.round]--;
        if (nQuestionGroup[infobox.round] < 0)
        {
            nQuestionGroup[infobox.round] = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]].round[infobox.round].questionGroup.Count - 1;
            return true;
        }
        return false;
    }
    /// <summary>
    /// The bound is the current group's question list; true means the index wrapped to 0 and the
    /// caller should advance the group.
    /// </summary>
    bool IncrementQuestion()
    {
        nQuestion[infobox.round]++;
        if (nQuestion[infobox.round] >= GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]].round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].question.Count)
        {
            nQuestion[infobox.round] = 0;
            return true;
        }
        return false;
    }
    bool DecrementQuestion()
    {
        nQuestion[infobox.round]--;
        if (nQuestion[infobox.round] < 0)
        {
            nQuestion[infobox.round] = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]].round[infobox.round].questionGroup[nQuestionGroup[infobox.round]].question.Count - 1;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Writes the field's text, empty included, as the current topic's heading; the length checks
    /// only log. SetupQuestion then rewrites every topic view, including this field.
    /// </summary>
    public void UpdateHeaderFromInput(InputField input)
    {
        QD_Topic topic = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]];
        if (input.text.Length > 0)
        {
            Debug.Log("Text has been entered");
        }
        else if (input.text.Length == 0)
        {
            Debug.Log("Main Input Empty");
        }
        topic.heading = input.text;
        SetupQuestion();
    }
    /// <summary>
    /// Same as UpdateHeaderFromInput but stores the text as the current question's wording.
    /// </summary>
    public void UpdateQuestionFromInput(InputField input)
    {
        QD_Topic topic = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]];
        QuestionGroup questionGroup = topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]];
        QD_Question question = questionGroup.question[nQuestion[infobox.round]];
        if (input.text.Length > 0)
        {
            Debug.Log("Text has been entered");
        }
        else if (input.text.Length == 0)
        {
            Debug.Log("Main Input Empty");
        }
        question.question = input.text;
        SetupQuestion();
    }
    public void SetupQuestion()
    {
        // Nothing is shown until quiz data is loaded and holds at least one topic; the cursor
        // indices are assumed to lie inside the lists.
        if (GameDataJSON_Data.data.quiz == null)
            return;
        if (GameDataJSON_Data.data.quiz.topic.Count == 0)
            return;
        QD_Topic topic = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]];
        string topicHeading = topic.heading;
        QuestionGroup questionGroup = topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]];
        QD_Question question = questionGroup.question[nQuestion[infobox.round]];
        foreach (GameObject topicObject in topicText)
        {
            if (topicObject == null)
                continue;
            // An InputField marks an editable view: its text is set and the first Text found under
            // the object is hidden.
            InputField input = topicObject.GetComponentInChildren<InputField>();
            if (input)
            {
                input.text = topicHeading;
                Text actualText = topicObject.GetComponentInChildren<Text>();
                if (actualText != null)
                    actualText.enabled = false;
            }
            else
            {
                Text textBox = topicObject.GetComponentInChildren<Text>();
                if (textBox != null)
                    textBox.text = topicHeading;
            }
        }

        string questionText = question.question;

        foreach (GameObject questionObject in this.questionText)
        {
            if (questionObject == null)
                continue;
            InputField input = questionObject.GetComponentInChildren<InputField>();
            if (input != null)
            {
                input.text = questionText;
            }
            else
            {
                Text textBox = questionObject.GetComponentInChildren<Text>();
                if (textBox != null)
                    textBox.text = questionText;
            }
        }

        // The correct answer goes to slot 0 and, in the loop below, wrong answer i-1 to slot i.
        if (buttons[0] != null)
        {
            InputField input = buttons[0].GetComponentInChildren<InputField>();
            if (input != null)
            {
                input.text = question.GetCorrectAnswer().answer;
            }
            else
            {
                Text theText = buttons[0].GetComponentInChildren<Text>();
                if (theText != null)
                    theText.text = question.GetCorrectAnswer().answer;
            }
        }

        for (int i = 1; i < buttons.Length; i++)
        {
            InputField input = buttons[i] != null ? buttons[i].GetComponentInChildren<InputField>() : null;
            if (input != null)
            {
                input.text = question.GetWrongAnswer(i - 1).answer;
            }
            else if (buttons[i] != null)
            {
                Text theText = buttons[i].GetComponentInChildren<Text>();
                if (theText != null)
                    theText.text = question.GetWrongAnswer(i - 1).answer;
            }
        }
        int j = 0;
        // j counts only assigned dialogs, so with slot 0 null the dialog in slot 1 gets wrong
        // answer 0's explanation.
        foreach (WrongOrDontKnowDialog dialog in wrongDontKnow)
        {
            if (dialog == null)
                continue;
            dialog.headingText.text = question.GetCorrectAnswer().answer;
            dialog.explanationText.text = question.GetWrongAnswer(j).explain;
            if (dialog.explanationTextInput)
            {
                dialog.explanationTextInput.text = question.GetWrongAnswer(j).explain;
            }
            dialog.SetDialogueAsWrongDialog(true, false);
            j++;
        }
        j = 0;
        foreach (GameObject go in answerText)
        {
            if (go == null)
                continue;
            Text theText = go.GetComponentInChildren<Text>();
            theText.text = "Answer : " + question.GetWrongAnswer(j).answer;
            j++;
        }

        // The out-of-time and don't-know dialogs both explain the correct answer; the don't-know
        // dialog also shows it as heading.
        if (outOfTime != null)
        {
            outOfTime.explanationText.text = question.GetCorrectAnswer().explain;
        }
        if (dontKnowDialog != null)
        {
            dontKnowDialog.headingText.text = question.GetCorrectAnswer().answer;
            dontKnowDialog.explanationText.text = question.GetCorrectAnswer().explain;
            dontKnowDialog.SetDialogueAsWrongDialog(false, false);
        }

        SetupInfoText();
    }
    void Update()
    {

    }
    /// <summary>
    /// Acts only while the object is active in the hierarchy; the wrap result is ignored and the
    /// view is redrawn at the new cursor.
    /// </summary>
    public void OnClickNextQuestion()
    {
        if (gameObject.activeInHierarchy)
        {
            IncrementQuestionGroupTopic();
            SetupQuestion();
        }
    }
    public void OnClickPrevQuestion()
    {
        if (gameObject.activeInHierarchy)
        {
            DecrementQuestionGroupTopic();
            SetupQuestion();
        }
    }
    /// <summary>
    /// Fixed-index wrappers for UI events that can pass only the InputField.
    /// </summary>
    public void UpdateButtonFromInput0(InputField input)
    {
        UpdateButtonFromInput(input, 0);
    }
    public void UpdateButtonFromInput1(InputField input)
    {
        UpdateButtonFromInput(input, 1);
    }
    public void UpdateButtonFromInput2(InputField input)
    {
        UpdateButtonFromInput(input, 2);
    }
    public void UpdateButtonFromInput3(InputField input)
    {
        UpdateButtonFromInput(input, 3);
    }
    /// <summary>
    /// Index 0 edits the correct answer's text; any other index n edits wrong answer n-1, so
    /// UpdateButtonFromInput2 edits wrong answer 1.
    /// </summary>
    public void UpdateButtonFromInput(InputField input, int button)
    {
        QD_Topic topic = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]];
        QuestionGroup questionGroup = topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]];
        QD_Question question = questionGroup.question[nQuestion[infobox.round]];
        if (button == 0)
        {
            question.GetCorrectAnswer().answer = input.text;
        }
        else
        {
            question.GetWrongAnswer(button - 1).answer = input.text;
        }
        SetupQuestion();
    }
    /// <summary>
    /// The explanation is read from the dialog's own explanationTextInput rather than from input,
    /// and stored as wrong answer answerExplain's explanation; when that field is unassigned
    /// nothing is stored but the view is still redrawn.
    /// </summary>
    public void UpdateExplanationFromInput(InputField input, int answerExplain)
    {
        WrongOrDontKnowDialog dialog = wrongDontKnow[answerExplain];
        if (dialog == null)
            return;
        QD_Topic topic = GameDataJSON_Data.data.quiz.topic[nTopicIndex[infobox.round]];
        QuestionGroup questionGroup = topic.round[infobox.round].questionGroup[nQuestionGroup[infobox.round]];
        QD_Question question = questionGroup.question[nQuestion[infobox.round]];
        if (dialog.explanationTextInput != null)
        {
            question.GetWrongAnswer(answerExplain).explain = dialog.explanationTextInput.text;
        }
        SetupQuestion();
    }
    public void UpdateExplanationFromInput0(InputField input)
    {
        UpdateExplanationFromInput(input, 0);
    }
}
