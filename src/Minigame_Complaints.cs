/*
 * Runs a customer-complaint quiz in which each question is a customer line in a speech bubble and
 * the player picks a reply from two to four shuffled answer buttons. First resets the counters and
 * starts the tutorial, NextTutorialLine steps through introLines and then hands over to
 * SetQuestionData, and Update moves each question through a timed state machine until the answers
 * appear and the countdown starts. AnswerButton scores the pick as correct, neutral or wrong; only
 * a correct pick chains itself to NextQuestion, which loads the next question or opens the summary
 * once QuestionsToAsk is reached. The fields questionsAsked, sceneIndex, part and answerIndex are
 * shared by all these steps.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Newtonsoft.Json;

public class Minigame_Complaints : Minigame
{
    public EMOpenCloseMotion neutralPanel;
    public TextMeshProUGUI neutralPanelText;

    public EMOpenCloseMotion wrongPanel;
    public TextMeshProUGUI wrongPanelText;

    public EMOpenCloseMotion tutorialPanel;
    public EMOpenCloseMotion tutorialPanelBox;
    public TextMeshProUGUI tutorialPanelText;

    public GameObject sceneObject;
    public Camera thisCamera;

    /// <summary>
    /// Background scenes used in rotation; sceneIndex is not reset by First, so a replay continues
    /// the rotation where the last round stopped.
    /// </summary>
    public Minigame_DAPR_Scene[] scenes;
    private Minigame_DAPR_Scene scene;
    private int sceneIndex;
    /// <summary>
    /// Shown during the tutorial and while the next question loads, and hidden when the showAnswer
    /// state runs.
    /// </summary>
    public GameObject sceneOverlay;

    public MinigameSummary summary;

    public GameObject correctPrefab;
    public GameObject correctParent;
    public Minigame_DAPR_Scene testScene;

    public EMOpenCloseMotion[] answers;

    [System.Serializable]
    public class MinigameDAPRSpeechBubble
    {
        public TextMeshProUGUI speechText;
        public EMOpenCloseMotion bubble;
    }
    public MinigameDAPRSpeechBubble speechBubble;

    public CountdownBar countDown;
    public GameObject countDownBar;

    public Selectable answerDummy;

    MinigameQuestionDAPRConversation part;

    private MinigameQuestionDAPR currentQuestion;
    private GameObject correct;
    /// <summary>
    /// Answer texts queued by ShowAnswers, handed to FontMinimize in the next Update and then
    /// cleared.
    /// </summary>
    private List<TextMeshProUGUI> fontMinimizeList = new List<TextMeshProUGUI>();

    /// <summary>
    /// Button orders for two, three and four answers; after shuffling, answerIndex[0] is the button
    /// of the correct answer and answerIndex[i + 1] the button of part.wrong[i].
    /// </summary>
    private int[] answerIndex2 = { 0, 1 };
    private int[] answerIndex3 = { 0, 1, 2 };
    private int[] answerIndex4 = { 0, 1, 2, 3 };
    private int[] answerIndex;

    int questionsAsked;
    int correctAnswers;
    int neutralAnswers;
    int wrongAnswers;

    /// <summary>
    /// Accumulates only in the waitAnswer state, so it measures time spent deciding, and is passed
    /// to the summary.
    /// </summary>
    float roundTime;

    bool started;

    public string[] introLines;
    int introLine;

    public Image customerResponse;
    public Sprite customerResponseStart;
    public Sprite customerResponseAngry;
    public Sprite customerResponseNeutral;
    public Sprite customerResponseHappy;

    /// <summary>
    /// Driven by Update; SetQuestionData enters showAnswer, which after showQuestionTime seconds
    /// shows the answers and enters waitAnswer.
    /// </summary>
    private enum State
    {
        waitAnswer,
        showCorrect,
        showNext,
        showAnswer,
        showSummary
    }

    State state;

    /// <summary>
    /// Seconds spent in the current state; reset whenever a state hands over to the next.
    /// </summary>
    float timer;
    float showQuestionTime = 2;
    float showCorrectTime = 2;
    float showNextTime = 2;

    public GameObject cameraObject;

    public Color colorAngry;
    public Color colorNeutral;
    public Color colorHappy;

    public override void LoadAssets()
    {
        // The bundle name is this GameObject's name with its panel prefix removed.
        GeneralDataAssetBundle.instance.LoadMinigame(gameObject.name.Replace("Panel - Minigame - ", string.Empty), LoadAssetsCallback, true);
    }

    private void LoadAssetsCallback(GameObject go)
    {
        // Parks the scene under the persistent GeneralData object; First detaches it to the scene
        // root again when a round starts.
        sceneObject.transform.SetParent(GeneralData.Instance.transform);
    }

    void Awake()
    {
        base.Awake();
        // Continue and close both go to SummaryDone; only the third callback retries.
        summary.SetCallbacks(SummaryDone, SummaryDone, RetryCallback);
    }

    void Start()
    {
        started = true;
        First();
    }

    void OnEnable()
    {
        base.OnEnable();
        // Unity calls OnEnable before Start on the first enable, so First is skipped here and run
        // once by Start; each later re-enable restarts the round.
        if (!started)
        {
            return;
        }
        First();
    }

    private void First()
    {
        correct = null;

        cameraObject.SetActive(true);

        introLine = 0;

        questionsAsked = 0;
        correctAnswers = 0;
        neutralAnswers = 0;
        wrongAnswers = 0;

        roundTime = 0;

        speechBubble.bubble.Close(false);

        sceneObject.SetActive(true);
        sceneObject.transform.SetParent(null);
        summary.Hide(true);
        neutralPanel.gameObject.SetActive(false);
        tutorialPanel.gameObject.SetActive(false);
        wrongPanel.gameObject.SetActive(false);
        // correctPrefab is a template kept inactive; AnswerButton clones it and activates the
        // clone.
        if (correctPrefab)
        {
            correctPrefab.SetActive(false);
        }

        StartTutorial();
    }

    private void StartTutorial()
    {
        // A set testScene replaces the rotation for every question.
        if (testScene)
        {
            scene = testScene;
        }
        else
        {
            scene = scenes[sceneIndex];
        }
        // sceneIndex advances and wraps after the scene starts: with three scenes, index 2 becomes
        // 3 and then 0.
        scene.Begin();
        sceneIndex++;
        sceneIndex %= scenes.Length;

        sceneOverlay.SetActive(true);
        tutorialPanel.gameObject.SetActive(true);
        // Shows the first intro line, since First has just reset introLine to 0.
        tutorialPanelText.text = translate.instance.ConvertString(introLines[introLine]);
        tutorialPanel.OpenClose(true);
    }

    private void OnDisable()
    {
        // After First unparents it, the scene no longer follows this panel's active state, so it
        // is hidden here by hand.
        if (sceneObject)
        {
            sceneObject.SetActive(false);
        }
    }

    void Update()
    {
        // Texts queued by ShowAnswers are resized one frame later, after their new text is set,
        // and the queue is emptied so each batch is processed once.
        if (fontMinimizeList.Count != 0)
        {
            FontMinimize.Minimimize(fontMinimizeList);
            fontMinimizeList.Clear();
        }

        switch (state)
        {
            case State.showSummary:
                break;

            case State.showAnswer:
                // The overlay goes away while the question is read; the answers appear once timer
                // passes showQuestionTime, about 2 seconds after SetQuestionData.
                sceneOverlay.SetActive(false);
                timer += Time.deltaTime;
                if (timer > showQuestionTime)
                {
                    ShowAnswers();
                    countDown.StartCountDown();
                    state = State.waitAnswer;
                    timer = 0;
                }
                break;

            case State.showNext:
                timer += Time.deltaTime;
                if (timer > showNextTime)
                {
                    timer = 0;
                    speechBubble.bubble.OpenClose(true);
                    state = State.showAnswer;
                }
                break;

            case State.waitAnswer:
                timer += Time.deltaTime;
                roundTime += Time.deltaTime;
                break;

            case State.showCorrect:
                timer += Time.deltaTime;
                // After showCorrectTime the question text is shown again and the state moves to
                // showNext, which reopens the bubble showNextTime seconds later and returns to
                // showAnswer.
                if (timer > showCorrectTime)
                {
                    ShowCorrect();
                    state = State.showNext;
                }
                break;
        }
    }

    public void SetAudiocClip()
    {
        
    }

    public void SetQuestionData()
    {
        // Resets the customer portrait and bubble tint left by the previous answer.
        customerResponse.sprite = customerResponseStart;
        speechBubble.bubble.GetComponent<Image>().color = Color.white;

        // The countdown is set to 10 seconds but held until the showAnswer state shows the answers
        // and starts it.
        countDown.SetCountDownAmount(10f);
        countDown.StopCountDown();
        // No question is fetched when MinigameQuestionsData.Instance is null; the block below then
        // works on whatever currentQuestion already holds, or is skipped if that is null.
        if (MinigameQuestionsData.Instance != null)
        {
            currentQuestion = GameDataJSON_Data.data.minigame_COMPLAINTS.GetQuestion();
        }
        if (currentQuestion != null)
        {
            if (neutralPanel.motionState != EMOpenCloseMotion.MotionState.Closed)
            {
                neutralPanel.Close(true);
            }
            if (wrongPanel.motionState != EMOpenCloseMotion.MotionState.Closed)
            {
                wrongPanel.Close(true);
            }

            // Only the first conversation part of a question is used.
            part = currentQuestion.part[0];

            // The first question skips this because StartTutorial already began a scene.
            if (questionsAsked != 0)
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
                sceneIndex++;
                sceneIndex %= scenes.Length;
            }
            
            DisableAnswers();
            // ShowCorrect here only opens the speech bubble with the question text.
            ShowCorrect();
            state = State.showAnswer;

            // Counted when the question is shown, so while it is answered the count is one past
            // its zero-based number.
            questionsAsked++;
        }
    }

    private void ShowAnswers()
    {
        timer = 0;

        // The wrong-answer count picks the button set: one wrong answer gives {0,1}, two give
        // {0,1,2}, three give {0,1,2,3}.
        switch (part.wrong.Count)
        {
            case 1:
                answerIndex = answerIndex2;
                break;

            case 2:
                answerIndex = answerIndex3;
                break;

            case 3:
                answerIndex = answerIndex4;
                break;
        }
        // Example: a shuffled {2,0,1} puts the correct answer on button 2, wrong[0] on button 0
        // and wrong[1] on button 1.
        answerIndex = QuizQuestionsData.ShuffleArray2(answerIndex);

        for (int i = 0; i < answers.Length; i++)
        {
            // Every button is briefly activated to fetch its text, switch on auto-sizing and queue
            // it for FontMinimize, then hidden; only the buttons filled below are shown again.
            answers[i].gameObject.SetActive(true);
            TextMeshProUGUI text = answers[i].GetComponentInChildren<TextMeshProUGUI>();
            text.enableAutoSizing = true;
            fontMinimizeList.Add(text);
            answers[i].gameObject.SetActive(false);
        }

        answers[answerIndex[0]].gameObject.SetActive(true);
        answers[answerIndex[0]].GetComponentInChildren<TextMeshProUGUI>().text = part.correct.answer;
        answers[answerIndex[0]].OpenClose(true);

        for (int i = 0; i < part.wrong.Count; i++)
        {
            Answer_Explain explain = part.wrong[i];
            answers[answerIndex[i + 1]].gameObject.SetActive(true);
            TextMeshProUGUI text = answers[answerIndex[i + 1]].GetComponentInChildren<TextMeshProUGUI>();
            text.text = explain.answer;
            answers[answerIndex[i + 1]].OpenClose(true);
        }

        // Selection is switched back on for all buttons, including hidden ones, after
        // DisableAnswers turned it off.
        for (int i = 0; i < answers.Length; i++)
        {
            answers[i].GetComponent<Selectable>().enabled = true;
        }
        answerDummy.enabled = true;
    }

    private void ShowCorrect()
    {
        timer = 0;
        speechBubble.bubble.Open(true);
        speechBubble.speechText.text = part.question;
    }

    private void DisableAnswers()
    {
        for (int i = 0; i < answers.Length; i++)
        {
            answers[i].OpenClose(false);
            answers[i].GetComponentInChildren<Selectable>().enabled = false;
        }
        answerDummy.enabled = false;
    }

    public void AnswerButton(int answer)
    {
        // The countdown stops first so the ratio read below is the time left at the click.
        countDown.StopCountDown();

        customerResponse.enabled = true;
        // answer is a button index; it matches answerIndex[0] for the correct reply, and the debug
        // Correct switch also forces this branch.
        if (answer == answerIndex[0] || GeneralData.debugInfo.Correct())
        {
            // questionsAsked was already incremented for this question, so the first question's
            // time goes in slot 0.
            summary.SetCountDownTime(questionsAsked - 1, countDown.GetCountDownRatio());
            summary.AddScore(MinigameSummary.MinigameScore.ScoreType.correct, countDown);
            DisableAnswers();
            // The clone is made under this object, then moved to correctParent keeping its local
            // layout; WaitCorrect waits for it to deactivate.
            correct = Instantiate<GameObject>(correctPrefab, transform);
            correct.SetActive(true);
            correct.transform.SetParent(correctParent.transform, false);
            correctAnswers++;
            GeneralData.Instance.buttonAudio.Correct();
            customerResponse.sprite = customerResponseHappy;
            speechBubble.bubble.GetComponent<Image>().color = colorHappy;

            StartCoroutine(WaitCorrect());
        }
        else if (answer == answerIndex[1])
        {
            // The button holding wrong[0] counts as neutral and shows that answer's explanation;
            // with the shuffled {2,0,1} above, pressing button 0 lands here.
            summary.AddScore(MinigameSummary.MinigameScore.ScoreType.neutral);
            DisableAnswers();
            neutralPanelText.text = part.wrong[0].explain;
            neutralPanel.gameObject.SetActive(true);
            neutralAnswers++;
            GeneralData.Instance.buttonAudio.Neutral();
            customerResponse.sprite = customerResponseNeutral;
            speechBubble.bubble.GetComponent<Image>().color = colorNeutral;
        }
        else
        {
            // Every remaining button lands here and shows the explanation of wrong[1]; neither
            // this nor the neutral branch starts a coroutine, so the question stays until another
            // call advances it.
            summary.AddScore(MinigameSummary.MinigameScore.ScoreType.wrong);
            DisableAnswers();
            wrongPanelText.text = part.wrong[1].explain;
            wrongPanel.gameObject.SetActive(true);
            wrongAnswers++;
            GeneralData.Instance.buttonAudio.Wrong();
            customerResponse.sprite = customerResponseAngry;
            speechBubble.bubble.GetComponent<Image>().color = colorAngry;
        }
    }

    IEnumerator WaitCorrect()
    {
        // Polls once per frame until the correct clone is destroyed or deactivates itself, then
        // removes it and moves on.
        while (correct && correct.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }
        Destroy(correct);
        correct = null;
        NextQuestion();
        yield return new WaitForEndOfFrame();
    }

    IEnumerator WaitNextQuestion()
    {
        NextQuestion();
        yield return new WaitForEndOfFrame();
    }

    public void GotoNextQuestion()
    {
        // While introLine is at most introLines.Length a question is set directly; past that the
        // call goes through NextQuestion, which also checks the question limit and advances the
        // question index.
        if (introLine <= introLines.Length)
        {
            SetQuestionData();
        }
        else
        {
            StartCoroutine(WaitNextQuestion());
        }
    }

    public void NextTutorialLine()
    {
        // With three intro lines, two calls move introLine from 0 to 1 and 2 and show those lines;
        // the third makes it 3, closes the tutorial and sets the first question; a fourth makes it
        // 4, so GotoNextQuestion goes through NextQuestion.
        if (introLine <= introLines.Length)
        {
            introLine++;
            if (introLine < introLines.Length)
            {
                tutorialPanelText.text = translate.instance.ConvertString(introLines[introLine]);
                tutorialPanelBox.Open(false);
                return;
            }
            else
            {
                tutorialPanel.Close(false);
            }
        }

        GotoNextQuestion();
    }

    public void NextQuestion()
    {
        speechBubble.bubble.Close(true);
        // questionsAsked counts questions already shown: with QuestionsToAsk at 5, the call after
        // the fifth question opens the summary.
        if (questionsAsked < GameDataJSON_Data.data.minigame.QuestionsToAsk)
        {

            StartCoroutine(PauseNextQuestion());
        }
        else
        {
            StartCoroutine(StartSummary());
        }
    }

    IEnumerator PauseNextQuestion()
    {
        sceneOverlay.SetActive(true);

        // The shared question index advances before the half-second pause so SetQuestionData then
        // fetches the next question.
        GameDataJSON_Data.data.minigame.AdvanceToNextQuestion();

        yield return new WaitForSeconds(0.5f);

        SetQuestionData();

        yield return null;
    }

    IEnumerator StartSummary()
    {
        speechBubble.bubble.Close(false);
        summary.gameObject.SetActive(true);
        // The summary is activated first and shown a frame later, with the time collected in
        // waitAnswer.
        yield return new WaitForEndOfFrame();
        summary.Show(roundTime);
        yield return null;
    }

    public void SummaryContinue()
    {
        // Turns off the camera and the current scene before leaving, which SummaryDone alone does
        // not do.
        cameraObject.SetActive(false);
        if (scene)
        {
            scene.gameObject.SetActive(false);
        }
        SummaryDone();
    }

    public void SummaryDone()
    {
        summary.Hide(false);
        PanelButtonPressed();
    }

    public void RetryCallback()
    {
        // Retry returns to the shared minigame intro panel.
        summary.Retry(GeneralData.Instance.panelMinigameIntro);
    }
}

[System.Serializable]
public class MinigameQuestionComplaints
{
    public string answer;
    public string wrong;
    public string right;
    public string explanation;
}

/// <summary>
/// Reuses Minigame_DAPR_Data without adding members.
/// </summary>
[System.Serializable]
public class Minigame_Complaints_Data : Minigame_DAPR_Data
{
}
