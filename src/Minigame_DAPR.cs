/*
 * Runs a conversation quiz in which each question is a chain of parts. Each part has a question
 * line shown in a speech bubble, one correct reply and wrong replies placed on reordered answer
 * buttons, all inside scenes taken in turn. Start, or a later OnEnable, resets the counters
 * through First. The next Update begins a scene and the intro lines, and NextTutorialLine steps
 * through them and then calls NextQuestion. SetQuestionData, reached through GotoNextQuestion,
 * loads a question. Update's timed states reveal each part's answers, AnswerButton scores each
 * choice and moves to the next part, and after QuestionsToAsk questions the summary opens with the
 * total answering time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public class Minigame_DAPR : Minigame
{
    public UnityEngine.Camera thisCamera;

    public EMOpenCloseMotion wrongPanel;
    public TextMeshProUGUI wrongPanelText;
    public EMOpenCloseMotion tutorialPanel;
    public EMOpenCloseMotion tutorialPanelBox;
    public TextMeshProUGUI tutorialPanelText;
    public Selectable answerDummy;
    public GameObject sceneObject;

    public MinigameSummary summary;
    public GameObject correctPrefab;
    public GameObject correctParent; 

    /// <summary>
    /// Taken in order, one per loaded question, and wrapping round. When testScene is set, it
    /// replaces all of them.
    /// </summary>
    public Minigame_DAPR_Scene[] scenes;
    Minigame_DAPR_Scene scene;

    public EMOpenCloseMotion sceneOverlay;

    public Minigame_DAPR_Scene testScene;

    int sceneIndex = 0;

    MinigameQuestionDAPR currentQuestion;

    public EMOpenCloseMotion[] answers;
    /// <summary>
    /// Maps answer roles to button indices: entry 0 is the button with the correct reply, and
    /// entries 1 and 2 hold wrong[0] and wrong[1]. ShowCorrect reorders it through
    /// QuizQuestionsData.ShuffleArray2 for each part.
    /// </summary>
    int[] answerIndex = new int[] { 0, 1, 2 };
    MinigameQuestionDAPRConversation part;
    int partIndex = 0;

    /// <summary>
    /// Counts questions loaded by SetQuestionData. NextQuestion compares it with QuestionsToAsk,
    /// and questionsAsked - 1 is the summary slot of the current question.
    /// </summary>
    int questionsAsked;

    public MinigameDAPRSpeechBubble[] speechBubble;

    public CountdownBar countDown;
    public GameObject countDownBar;
    public float countdownTime = 10;

    int correctAnswers;
    int neutralAnswers;
    int wrongAnswers;

    float roundTime;

    public int scorePerQuestion = 100;

    /// <summary>
    /// Seconds that Update's timed states wait before moving on.
    /// </summary>
    float showCorrectTime = 2.0f;
    float showNextTime = 0.2f;
    float showQuestionTime = 2.0f;

    public float flashRange = 0.5f;

    /// <summary>
    /// showAnswer waits showQuestionTime and then reveals the buttons. waitAnswer only accumulates
    /// time. showCorrect waits showCorrectTime and then shows the next part's line. showNext waits
    /// showNextTime, calls the bubble's OpenClose and returns to showAnswer.
    /// </summary>
    private enum State
    {
        waitAnswer,
        showCorrect,
        showNext,
        showAnswer,
    }

    bool started;
    public string[] introLines;
    int introLine;

    public Image mask;

    State state;
    float timer = 0.0f;

    GameObject correct;

    private AudioSource audioSource;
    public AudioClip[] audioClips;

    /// <summary>
    /// The summary's first two callbacks both end in SummaryDone, and the third starts a retry.
    /// </summary>
    void Awake()
    {
        base.Awake();

        summary.SetCallbacks(SummaryDone, SummaryDone, RetryCallback);

    }
    /// <summary>
    /// The first enable comes before Start, so the reset is left to Start; later enables reset
    /// through First.
    /// </summary>
    void OnEnable()
    {
        base.OnEnable();

        if (!started)
        {
            return;
        }

        First();
    }

    void Start()
    { 
        audioSource = GetComponentInChildren<AudioSource>();

        started = true;
        First();
    }

    /// <summary>
    /// Resets the score counters, the round time and the panels. Setting introLine to 0 makes the
    /// next Update start the tutorial again; state and timer are left as they were.
    /// </summary>
    void First()
    {
        summary.Hide(true);
        mask.enabled = true;
        sceneOverlay.gameObject.SetActive(true);
        countDown.SetCountDownAmount(countdownTime);
        questionsAsked = 0;
        correctAnswers = 0;
        neutralAnswers = 0;
        wrongAnswers = 0;
        roundTime = 0.0f;

        introLine = 0;
        countDownBar.SetActive(false);
        sceneObject.SetActive(true);
        tutorialPanel.gameObject.SetActive(false);
        wrongPanel.gameObject.SetActive(false);
        if (correctPrefab)
        {
            correctPrefab.SetActive(false);
        }
    }

    void StartTutorial()
    {
        if (testScene)
        {
            scene = testScene;
        }
        else
        {
            scene = scenes[sceneIndex];
        }

        scene.Begin();

        sceneOverlay.OpenClose(false);

        tutorialPanel.gameObject.SetActive(true);

        tutorialPanelText.text = translate.instance.ConvertString(introLines[introLine++]);
        tutorialPanel.Open(true);
    }

    public void NextTutorialLine()
    {
        if (introLine < introLines.Length)
        {
            tutorialPanelText.text = translate.instance.ConvertString(introLines[introLine]);
            tutorialPanelBox.Open();
            introLine++;
        }
        else
        { 
            tutorialPanel.Close();
            NextQuestion();
            mask.enabled = false;
        }
    }

    public virtual MinigameQuestionDAPR GetCurrentQuestion()
    {
        return GameDataJSON_Data.data.minigame_DAPR.GetQuestion();
    }

    /// <summary>
    /// When no question is available, only the countdown bar is hidden. Otherwise this resets the
    /// countdown, counts the question, starts at part 0 (so part must not be empty), begins the
    /// next scene and shows part 0's line; showAnswer then reveals the answers after
    /// showQuestionTime.
    /// </summary>
    public void SetQuestionData()
    { 
        currentQuestion = GetCurrentQuestion();

        countDownBar.SetActive(false);

        if (currentQuestion != null)
        {
            countDown.SetCountDownAmount(countdownTime);

            questionsAsked++;

            if (wrongPanel.motionState != EMBaseMotion.MotionState.Closed)
            { 
                wrongPanel.Close(true);
            }

            partIndex = 0;
            part = currentQuestion.part[partIndex];

            if (testScene)
            {
                scene = testScene;
            }
            else
            {
                scene = scenes[sceneIndex];
            }

            scene.Begin();

            sceneIndex++;
            // With three scenes, sceneIndex runs 0, 1, 2, 0 and so on.
            sceneIndex %= scenes.Length;

            DisableAnswers();
            ShowCorrect();

            state = State.showAnswer;

            sceneOverlay.OpenClose(false);
        }
    }

    void OnDisable()
    {
        if (sceneObject)
        {
            sceneObject.SetActive(false);
        }
    }

    void Update()
    {
        // introLine is 0 only after First, so the tutorial starts once per reset.
        if (introLine == 0)
        {
            StartTutorial();
        }

        switch (state)
        {
            case State.showAnswer:
                {
                    timer += Time.deltaTime;
                    if (timer > showQuestionTime)
                    {
                        ShowAnswers();
                        state = State.waitAnswer;
                        timer = 0.0f;
                    }
                }
                break;
            case State.showNext:
                {
                    timer += Time.deltaTime;
                    if (timer > showNextTime)
                    {
                        timer = 0.0f;
                        speechBubble[0].bubble.OpenClose();
                        state = State.showAnswer;
                    }
                }
                break;
            case State.waitAnswer:
                {
                    timer += Time.deltaTime;
                    // Only time spent waiting for an answer counts toward the round time passed to
                    // the summary.
                    roundTime += Time.deltaTime;
                }
                break;
            case State.showCorrect:
                {
                    timer += Time.deltaTime;
                    if (timer > showCorrectTime)
                    {
                        ShowCorrect();
                        state = State.showNext;
                        DisableAnswers();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The correct reply goes on button answerIndex[0] and wrong reply i on answerIndex[1 + i], so
    /// part.wrong may hold at most two entries. Buttons without a reply stay closed, but their
    /// Selectable is still enabled.
    /// </summary>
    void ShowAnswers()
    { 
        timer = 0.0f;
        countDown.StartCountDown();
        countDownBar.SetActive(true);

        answers[answerIndex[0]].GetComponentInChildren<ColourPingPongImage>().ChangeReduce(0.15f);
        answers[answerIndex[0]].GetComponentInChildren<Button>().interactable = true;
        answers[answerIndex[0]].GetComponentInChildren<TextMeshProUGUI>().text = part.correct.answer;
        answers[answerIndex[0]].OpenClose();

        for (int i = 0; i < part.wrong.Count; i++)
        {
            Answer_Explain answerExplain = part.wrong[i];

            answers[answerIndex[1 + i]].GetComponentInChildren<ColourPingPongImage>().ChangeReduce(0.15f);
            answers[answerIndex[1 + i]].GetComponentInChildren<Button>().interactable = true;
            answers[answerIndex[1 + i]].GetComponentInChildren<TextMeshProUGUI>().text = answerExplain.answer;
            answers[answerIndex[1 + i]].OpenClose();
        }

        for (int i = 0; i < answers.Length; i++)
        {
            answers[i].GetComponent<Selectable>().enabled = true;
        }
        answerDummy.enabled = true;
    }

    /// <summary>
    /// Reorders answerIndex before ShowAnswers fills the buttons, and puts the current part's
    /// question into the first bubble.
    /// </summary>
    void ShowCorrect()
    { 
        timer = 0.0f;

        answerIndex = QuizQuestionsData.ShuffleArray2(answerIndex);

        speechBubble[0].bubble.OpenClose();
        speechBubble[0].speechText.text = part.question;
    }

    void DisableAnswers()
    {
        for (int i = 0; i < answers.Length; i++)
        {
            answers[i].GetComponentInChildren<ColourPingPongImage>().ChangeReduce(0.0f);
            answers[i].GetComponentInChildren<Button>().interactable = false;
            answers[i].GetComponent<Selectable>().enabled = false;
            answers[i].OpenClose(false);
        }
        answerDummy.enabled = false;
    }

    /// <summary>
    /// Locks every button, closes each one except correctAnswer, and passes flashRange to that
    /// one's ColourPingPongImage.
    /// </summary>
    void DisableWrongAnswer(int correctAnswer)
    {
        for (int i = 0; i < answers.Length; i++)
        {
            answers[i].GetComponentInChildren<Button>().interactable = false;

            if (i != correctAnswer)
            {
                answers[i].GetComponentInChildren<ColourPingPongImage>().ChangeReduce(0.0f);
                answers[i].OpenClose(false);
            }
            else
            {
                answers[i].GetComponentInChildren<ColourPingPongImage>().ChangeReduce(flashRange);
            }
        }
    }

    /// <summary>
    /// answer is the index of the pressed button. A correct choice, or the debug always-correct
    /// flag, moves on to the next part; after the last part the question is scored correct using
    /// the remaining countdown ratio. A wrong choice shows the matching explanation and scores
    /// wrong on part 0 or neutral on later parts, without advancing the question from here.
    /// </summary>
    public void AnswerButton(int answer)
    {
        countDown.StopCountDown();
        timer = 0.0f;

        if (answer == answerIndex[0] || GeneralData.debugInfo.Correct())
        {
            partIndex++;
            // A null part entry ends the question through NextQuestion without scoring it as
            // correct.
            if (partIndex < currentQuestion.part.Count)
            {
                part = currentQuestion.part[partIndex];
                if (part != null)
                {
                    DisableAnswers();
                    speechBubble[0].bubble.OpenClose(false);
                    state = State.showCorrect;
                    timer = 0.0f;
                }
                else
                { 
                    NextQuestion();
                }
            }
            else
            {
                DisableAnswers();

                speechBubble[0].bubble.OpenClose(false);

                // Created under this object and then moved under correctParent, keeping its local
                // values. WaitCorrect waits until it is destroyed or deactivated.
                correct = Instantiate(correctPrefab, transform);
                correct.SetActive(true);
                correct.transform.SetParent(correctParent.transform, false);

                GeneralData.Instance.buttonAudio.Correct();

                correctAnswers++;

                // The slot is questionsAsked - 1 because SetQuestionData has already counted this
                // question.
                summary.SetCountDownTime(questionsAsked - 1, countDown.GetCountDownRatio());
                summary.AddScore(MinigameSummary.MinigameScore.ScoreType.correct, countDown);

                StartCoroutine(WaitCorrect());
            }
        }
        else
        {
            DisableAnswers();
            speechBubble[0].bubble.OpenClose(false);

            // Button answerIndex[1] holds wrong[0] and answerIndex[2] holds wrong[1]; any other
            // index keeps the previous explanation text.
            if (answer == answerIndex[1])
            {
                wrongPanelText.text = part.wrong[0].explain;

            }
            else if (answer == answerIndex[2])
            {
                wrongPanelText.text = part.wrong[1].explain;

            }

            wrongPanel.gameObject.SetActive(true);

            // A wrong reply after at least one correct part in the same question counts as neutral
            // instead of wrong.
            if (partIndex > 0)
            {
                GeneralData.Instance.buttonAudio.Neutral();
                neutralAnswers++;
                summary.AddScore(MinigameSummary.MinigameScore.ScoreType.neutral, null);
            }
            else
            {
                GeneralData.Instance.buttonAudio.Wrong();
                wrongAnswers++;
                summary.AddScore(MinigameSummary.MinigameScore.ScoreType.wrong, null);
            }
        }
    }

    /// <summary>
    /// Loads the next question at the end of the current frame, not inside the caller.
    /// </summary>
    IEnumerator WaitNextQuestion()
    {
        yield return new WaitForEndOfFrame();
        SetQuestionData();
        yield return null;
    }

    public void GotoNextQuestion()
    {
        StartCoroutine(WaitNextQuestion());
    }

    IEnumerator WaitCorrect()
    {
        while (correct && correct.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }
        NextQuestion();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Pairs a speech bubble's text with its open and close motion; only entry 0 is used here.
    /// </summary>
    [System.Serializable]
    public class MinigameDAPRSpeechBubble
    { 
        public TextMeshProUGUI speechText;
        public EMOpenCloseMotion bubble;
    }

    public void NextQuestion()
    {
        // While fewer than QuestionsToAsk questions have been asked, this advances the data's
        // question cursor and runs the scene overlay motion; the question itself is loaded later
        // by SetQuestionData. Otherwise the summary is shown.
        if (questionsAsked < GameDataJSON_Data.data.minigame.QuestionsToAsk)
        {
            GameDataJSON_Data.data.minigame.AdvanceToNextQuestion();
            sceneOverlay.OpenClose();
        }
        else
        {
            StartCoroutine(StartSummary());
        }
    }

    /// <summary>
    /// Activates the summary, waits for the end of the frame, and then shows it with the
    /// accumulated roundTime.
    /// </summary>
    IEnumerator StartSummary()
    {
        summary.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        summary.Show(roundTime, 0);
        yield return null;
    }

    public void Done()
    {
        PanelButtonPressed();
    }

    public void SummaryDone()
    {
        summary.Hide(false);
        PanelButtonPressed();
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so any index in audioClips can be
    /// picked. The array must not be empty.
    /// </summary>
    public void SetAudiocClip()
    {
        audioSource.PlayOneShot(audioClips[Random.Range(0, audioClips.Length)]);
    }

    /// <summary>
    /// Hands the retry to the summary along with the minigame intro panel.
    /// </summary>
    public void RetryCallback()
    {
        summary.Retry(GeneralData.Instance.panelMinigameIntro);
    }
}

/// <summary>
/// One exchange: a question line, its correct reply, and wrong replies whose explain texts fill the
/// wrong panel. ShowAnswers places at most two of those wrong replies.
/// </summary>
[System.Serializable]
public class MinigameQuestionDAPRConversation
{
    public uint uniqueID;
    public string question;
    public Answer_Explain correct;
    public List<Answer_Explain> wrong = new List<Answer_Explain>();
}

/// <summary>
/// A question is an ordered list of parts, and AnswerButton walks through it by partIndex.
/// </summary>
[System.Serializable] 
public class MinigameQuestionDAPR
{ 
    public List<MinigameQuestionDAPRConversation> part = new List<MinigameQuestionDAPRConversation>();
}
