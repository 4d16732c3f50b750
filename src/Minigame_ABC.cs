/*
 * Runs the ABC quiz minigame as a timed conversation. SetQuestionData loads a question, starts the
 * next scene in rotation and asks the question's first part. Update drives a small state machine:
 * showAnswer waits, then reveals the shuffled answer buttons; waitAnswer counts the score down;
 * showCorrect and showNext pace the follow-up parts. AnswerButton, called with a button index,
 * steps through the parts on correct answers and opens the right or wrong panel once a question
 * ends. NextQuestion either advances the shared question index or sends the summary and closes the
 * parent panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class Minigame_ABC : MonoBehaviour
{
    public PlaceholderPanel parentPanel;
    public EMOpenCloseMotion wrongPanel;
    public EMOpenCloseMotion rightPanel;
    public Text wrongPanelText;
    public Text rightPanelText;

    public GameObject sceneObject;
    public Camera thisCamera;
    public Minigame_DAPR_Scene[] scenes;
    private Minigame_DAPR_Scene scene;
    public EMOpenCloseMotion sceneOverlay;
    public Minigame_DAPR_Scene testScene;
    private int sceneIndex = 0;
    private MinigameQuestionABC currentQuestion;
    public EMOpenCloseMotion[] answers;
    /// <summary>
    /// Slot 0 always holds the correct answer and slot i+1 holds wrong answer i. Three entries show
    /// up to the two wrong answers that AnswerButton explains.
    /// </summary>
    private int[] answerIndex = new[] { 0, 1, 2 };
    private MinigameQuestionABCConversation part;
    private int partIndex = 0;
    private int questionsAsked = 0;
    private int correctAnswers = 0;

    [System.Serializable]
    public class MinigameABCSpeechBubble
    {
        public Text speechText;
        public EMOpenCloseMotion bubble;
    }
    public MinigameABCSpeechBubble[] speechBubble;
    public EMOpenCloseMotion scoreObject;
    public Text scoreText;
    public Color scoreColorFrom = Color.green;
    public Color scoreColorTo = Color.red;
    /// <summary>
    /// The points this answer would earn now, recomputed every frame while in waitAnswer.
    /// </summary>
    private int score;
    private float scoreMax = 100;
    private float scoreMin = 10f;
    private State state = State.waitAnswer;
    private float showQuestionTime = 2f;
    private float showCorrectTime = 2f;
    private float showNextTime = 2f;
    private float timer = 0f;
    private float scoreTime = 10f;

    private enum State
    {
        waitAnswer,
        showCorrect,
        showNext,
        showAnswer
    }

    void Awake()
    {

    }
    // Use this for initialization
    void Start()
    {
        Debug.Log("Number of Questions " + MinigameQuestionsData.Instance.GetQuestionCount());
        // Start loads only the first question; later questions load through GotoNextQuestion.
        SetQuestionData();
        wrongPanel.gameObject.SetActive(true);
        rightPanel.gameObject.SetActive(true);
        scoreObject.gameObject.SetActive(true);
    }
    void OnEnable()
    {
        // These counters feed the result that NextQuestion sends once enough questions are asked.
        questionsAsked = 0;
        correctAnswers = 0;
        sceneObject.SetActive(true);
    }
    void OnDisable()
    {
        sceneObject.SetActive(false);
    }
    // Update is called once per frame
    void Update()
    {
        // Wait a second and then show the choices.
        switch (state)
        {
            case State.showAnswer:
                timer += Time.deltaTime;
                if (timer > showQuestionTime)
                {
                    // ShowAnswers resets timer, so the score countdown in waitAnswer starts when
                    // the buttons appear.
                    ShowAnswers();
                    state = State.waitAnswer;
                    timer = 0;
                }
                break;
            case State.showNext:
                timer += Time.deltaTime;
                if (timer > showNextTime)
                {
                    timer = 0;
                    // Reopens the question bubble with the next part's text, which ShowCorrect has
                    // already written, before the answers are revealed.
                    speechBubble[0].bubble.OpenClose(true);
                    state = State.showAnswer;
                }
                break;
            case State.waitAnswer:
                timer += Time.deltaTime;
                // lerp rises from 0 to 1 over scoreTime seconds and then holds. For example, 5 s
                // into a 10 s window gives lerp 0.5, so the score is (int)Lerp(100, 10, 0.5) = 55
                // and the badge colour is halfway between the two colours.
                float lerp = Mathf.Clamp(timer, 0, scoreTime) / scoreTime;
                score = (int)Mathf.Lerp(scoreMax, scoreMin, lerp);
                scoreObject.GetComponentInChildren<Image>().color = Color.Lerp(scoreColorFrom, scoreColorTo, lerp);
                scoreText.text = "+" + score.ToString();
                break;
            // Entered after a correct answer on a part that is not the last. After showCorrectTime
            // the next part's question is shown, and then showNext and showAnswer add further
            // delays before its buttons appear.
            case State.showCorrect:
                timer += Time.deltaTime;
                if (timer > showCorrectTime)
                {
                    ShowCorrect();
                    state = State.showNext;
                }
                break;
        }
    }
    public void SetQuestionData()
    {
        // GetQuestion returns null when no questions exist; in that case nothing below runs and
        // the state is left as it was.
        currentQuestion = GameDataJSON_Data.data.minigame_ABC.GetQuestion();
        if (currentQuestion != null)
        {
            questionsAsked++;
            wrongPanel.OpenClose(false);
            rightPanel.OpenClose(false);
            scoreObject.OpenClose(false);
            partIndex = 0;
            // Every question restarts at its first part.
            part = currentQuestion.part[partIndex];

            if (testScene)
            {
                scene = testScene;
            } else
            {
                // Scenes rotate. With three scenes, sceneIndex runs 0, 1, 2, 0. The index still
                // advances while testScene overrides the choice.
                scene = scenes[sceneIndex];
            }
            scene.Begin();
            sceneIndex++;
            sceneIndex %= scenes.Length;

            DisableAnswers();
            // ShowCorrect shuffles the answer slots and writes the first part's question. Setting
            // showAnswer then delays the buttons by showQuestionTime.
            ShowCorrect();
            state = State.showAnswer;
            sceneOverlay.OpenClose(false);
        }
    }
    private void ShowAnswers()
    {
        timer = 0;
        scoreObject.OpenClose(true);
        // After the shuffle, answerIndex[0] is the button that holds the correct answer. For
        // example, with {2,0,1} the correct answer goes on button 2, wrong[0] on button 0 and
        // wrong[1] on button 1.
        answers[answerIndex[0]].GetComponentInChildren<Text>().text = part.correct.answer;
        answers[answerIndex[0]].OpenClose(true);

        // wrong answers
        for (int i = 0; i < part.wrong.Count; i++)
        {
            Answer_Explain wrong = part.wrong[i];
            answers[answerIndex[i + 1]].GetComponentInChildren<Text>().text = wrong.answer;
            answers[answerIndex[i + 1]].OpenClose(true);
        }
    }
    private void ShowCorrect()
    {
        timer = 0;
        // Shuffling once per part, before its buttons are filled, gives each part its own layout.
        answerIndex = QuizQuestionsData.ShuffleArray2(answerIndex);
        speechBubble[0].bubble.OpenClose(true);
        speechBubble[1].bubble.OpenClose(false);
        speechBubble[0].speechText.text = part.question;
    }
    private void DisableAnswers()
    {
        for (int i = 0; i < answers.Length; i++)
        {
            answers[i].OpenClose(false);
        }
        scoreObject.OpenClose(false);
    }
    public void AnswerButton(int answer)
    {
        scoreObject.OpenClose(false);
        // answer is a button index, so it is correct only when it equals the slot the shuffle gave
        // to the correct answer.
        if (answer == answerIndex[0])
        {
            partIndex++;
            // Awards whatever the countdown has reached at the moment of the click.
            ScoreSystem.Score(score, null, 1.5f, false);
            if (partIndex < currentQuestion.part.Count)
            {
                part = currentQuestion.part[partIndex];
                if (part != null)
                {
                    DisableAnswers();
                    // The clicked answer's text is echoed in the reply bubble while the
                    // conversation moves to the next part.
                    speechBubble[1].speechText.text = answers[answer].GetComponentInChildren<Text>().text;
                    // answer bubble
                    speechBubble[0].bubble.OpenClose(false);
                    speechBubble[1].bubble.OpenClose(true);
                    state = State.showCorrect;
                    timer = 0;
                } else
                {
                    // A null part ends the question at once, without the right panel and without
                    // counting it as correct.
                    NextQuestion();
                }
            } else
            {
                // Last part answered correctly: the final part's explanation is shown.
                // correctAnswers grows only here, once per question.
                DisableAnswers();
                speechBubble[0].bubble.OpenClose(false);
                speechBubble[1].bubble.OpenClose(false);
                rightPanelText.text = part.correct.explain;
                rightPanel.OpenClose(true);
                correctAnswers++;
            }
        } else
        {
            DisableAnswers();
            speechBubble[0].bubble.OpenClose(false);
            speechBubble[1].bubble.OpenClose(false);

            // Maps the clicked button back to a wrong answer. For example, with answerIndex
            // {1,2,0}, button 2 equals answerIndex[1] and shows wrong[0]'s explanation. partIndex
            // is not advanced on a wrong answer.
            if (answer == answerIndex[1])
            {
                wrongPanelText.text = part.wrong[0].explain;
            } else if (answer == answerIndex[2])
            {
                wrongPanelText.text = part.wrong[1].explain;
            }
            wrongPanel.OpenClose(true);
        }
    }
    System.Collections.IEnumerator WaitNextQuestion()
    {
        // SetQuestionData runs only after the current frame has finished rendering.
        yield return new WaitForEndOfFrame();
        SetQuestionData();
        yield return null;
    }
    public void GotoNextQuestion()
    {
        StartCoroutine(WaitNextQuestion());
    }
    public void NextQuestion()
    {
        // This branch only advances the shared index and opens the overlay; the question itself
        // loads through GotoNextQuestion.
        if (questionsAsked < GameDataJSON_Data.data.minigame.QuestionsToAsk)
        {
            GameDataJSON_Data.data.minigame.AdvanceToNextQuestion();
            sceneOverlay.OpenClose(true);
        } else
        {
            // The wrong count is derived: 5 asked with 3 right sends 3 and 2.
            MinigameSummary.SendResult(correctAnswers, questionsAsked - correctAnswers);
            parentPanel.PanelButtonPressed();
        }
    }
}
