/*
 * Runs a cyber-security quiz built from page objects under this panel: on start it collects the
 * page lists among its children, picks one list at random and resets the counters, and Update
 * shows the first tutorial line. NextTutorialLine steps through introLines and then opens the
 * first page with its countdown through QuestionReady. The answer handlers spawn a correct or
 * wrong feedback object, switch on InputGobbler and record the score; FinishedMoveOutMinigame then
 * counts down questionsToAsk and, once the feedback is gone, opens the next page or the summary.
 * The static instance lets other objects reach whichever component ran Awake last.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class Minigame_CyberSecurity : Minigame
{
    /// <summary>
    /// Set in Awake; with several instances the last one to wake is the one reached.
    /// </summary>
    public static Minigame_CyberSecurity instance;

    [Header("Other")]
    public List<Minigame_CyberSecurity_PageList> pages;

    /// <summary>
    /// Switched on by PreventUserInput while feedback is shown and off by AllowUserInput when a
    /// page opens; both only change it when its state differs.
    /// </summary>
    public GameObject InputGobbler;

    public Transform correctParent;

    public GameObject explanationBox;
    public TextMeshProUGUI explanationTitle;
    public TextMeshProUGUI explanationText;

    public MinigameSummary summary;

    public GameObject correctPrefab;
    public GameObject wrongPrefab;
    GameObject correct;
    GameObject wrong;

    float roundTime;

    public GameObject countDownBar;
    public CountdownBar countDown;
    public float countDownTime = 10;

    Minigame_CyberSecurity_Page currentQuestion;

    /// <summary>
    /// Questions left in this round; -1 until InitialSetup sets it, and decremented by
    /// FinishedMoveOutMinigame.
    /// </summary>
    private int questionsToAsk = -1;
    private int correctAnswers;
    private int questionsAsked;

    /// <summary>
    /// Every page list found under this panel at Start; questionPages is the list picked for the
    /// current round.
    /// </summary>
    List<Minigame_CyberSecurity_PageList> questionPagesList;
    List<Minigame_CyberSecurity_Page> questionPages;

    /// <summary>
    /// Closed when the summary opens, if set.
    /// </summary>
    public Minigame_CyberSecurity_Page ransomWare;

    bool started;

    int wrongAnswers;

    public EMOpenCloseMotion tutorialPanel;
    public EMOpenCloseMotion tutorialPanelBox;
    public TextMeshProUGUI tutorialPanelText;
    public string[] introLines;
    int introLine;

    public Minigame_CyberSecurity_Page testPage;

    public ScrollRect scrollRect;
    public RectTransform scrollRectLayout;

    public Transform wrongParent;
    /// <summary>
    /// Closed and cleared by WaitAnimationsSummary when set.
    /// </summary>
    EMOpenCloseMotion link;

    public GameObject introPanel;

    void Awake()
    {
        instance = this;
        base.Awake();
        summary.SetCallbacks(SummaryDone, SummaryDone, RetryCallback);
    }

    private void OnDisable()
    {
        // Destroys the feedback clones so none remain when the panel is shown again.
        if (wrong)
        {
            Destroy(wrong);
            wrong = null;
        }
        if (correct)
        {
            Destroy(correct);
            correct = null;
        }
    }

    public void QuestionReady()
    {
        // Does nothing when the chosen list has no pages.
        if (questionPages.Count > 0)
        {
            if (wrong)
            {
                Destroy(wrong);
                wrong = null;
            }
            if (correct)
            {
                Destroy(correct);
                correct = null;
            }

            // questionsAsked doubles as the page index, so the first call opens page 0.
            currentQuestion = questionPages[questionsAsked];
            // A set testPage replaces every page, while the counters still advance.
            if (testPage != null)
            {
                currentQuestion = testPage;
            }

            countDown.SetCountDownAmount(countDownTime);
            countDown.StartCountDown();

            // Cleared again after the destroy checks; the answer handlers create fresh clones.
            correct = null;
            wrong = null;

            currentQuestion.gameObject.SetActive(true);
            currentQuestion.Open(countDownTime);

            // Turns on the colour animations of every image on this page.
            List<ColourPingPongImage> images = currentQuestion.gameObject.GetComponentsInChildren<ColourPingPongImage>().ToList();
            foreach (ColourPingPongImage image in images)
            {
                image.enabled = true;
            }

            AllowUserInput();

            // Incremented after the page opens, so ShowCorrect records the page's time in slot
            // questionsAsked - 1.
            questionsAsked++;
        }
    }

    void Start()
    {
        started = true;
        // Collected after started is set so InitialSetup below can run; the earlier OnEnable call
        // skipped it because started was still false.
        questionPagesList = gameObject.GetComponentsInChildren<Minigame_CyberSecurity_PageList>().ToList();

        InitialSetup();
    }

    private void OnEnable()
    {
        base.OnEnable();
        // Every re-enable after Start begins a new round with a freshly chosen page list.
        InitialSetup();
    }
 

    private void StartTutorial()
    {
        tutorialPanel.gameObject.SetActive(true);
        tutorialPanelText.text = translate.instance.ConvertString(introLines[introLine++]);
        tutorialPanel.Open(true);
    }

    public void NextTutorialLine()
    {
        if (introLine < introLines.Length)
        {
            tutorialPanelText.text = translate.instance.ConvertString(introLines[introLine]);
            tutorialPanelBox.Open(false);
            introLine++;
            return;
        }
        else
        {
            countDownBar.SetActive(true);
            QuestionReady();
            tutorialPanel.Close(false);
            AllowUserInput();
        }
    }

    private void InitialSetup()
    {
        // Skipped until Start has collected the page lists.
        if (started)
        {
            explanationBox.SetActive(false);
            tutorialPanel.gameObject.SetActive(false);
            summary.Hide(true);

            // Every page of every list is closed and hidden so only the page QuestionReady opens
            // is visible.
            foreach (Minigame_CyberSecurity_PageList list in questionPagesList)
            {
                foreach (Minigame_CyberSecurity_Page page in list.pages)
                {
                    page.Close();
                    page.gameObject.SetActive(false);
                }
            }
            // The integer Random.Range excludes its upper bound, so index runs from 0 to Count -
            // 1.
            int index = UnityEngine.Random.Range(0, questionPagesList.Count);

            // set the question set
            questionPages = questionPagesList[index].pages;

            countDownBar.SetActive(false);
            correctAnswers = 0;
            wrongAnswers = 0;
            introLine = 0;
            questionsAsked = 0;
            roundTime = 0;
            // The shared question index restarts with each round.
            GameDataJSON_Data.data.minigame.QuestionIndex = 0;

            countDown.StopCountDown();
            PreventUserInput();

            if (correctPrefab)
            {
                correctPrefab.SetActive(false);
            }
            if (wrongPrefab)
            {
                wrongPrefab.SetActive(false);
            }

            // Other debug modes leave questionsToAsk at its previous value.
            switch (GeneralData.debugInfo.debugQuestionMode)
            {
                case DebugQuestionMode.OneQuestion:
                    questionsToAsk = 1;
                    break;
                case DebugQuestionMode.Normal:
                    questionsToAsk = questionPages.Count;
                    break;
            }
            // Sales builds cap the round at three questions whatever the debug mode.
            if (GeneralData.SalesVersion || GeneralData.SalesVersion_Login)
            {
                questionsToAsk = 3;
            }

        }
    }

    private void ScrollUpdate()
    {
        // Clamped every frame so the scroll view cannot rest past either end.
        scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0f, 1f);
    }

    public void Update()
    {
        // introLine is 0 only until StartTutorial has run for this round, since StartTutorial
        // increments it.
        if (introLine == 0)
        {
            StartTutorial();
        }
        ScrollUpdate();
        if (currentQuestion)
        {
            // The countdown is stopped once it runs out, and roundTime grows only while it is
            // running, so feedback and explanation time is left out.
            if (countDown.GetCountDownTime() <= 0)
            {
                countDown.StopCountDown();
            }
            else if (!countDown.IsStopped)
            {
                roundTime += Time.deltaTime;
            }
        }
    }

    public void FinishedMoveOutMinigame()
    {
        // With questionsToAsk at 3 this leaves 2 after the first page and 0 after the third, which
        // sends the round to the summary.
        questionsToAsk--;
        if (correct)
        {
            // Both feedback clones get the disappear trigger; the coroutines below wait for the
            // correct clone to deactivate.
            correct.GetComponentInChildren<Animator>().SetTrigger("disappear");
        }
        if (wrong)
        {
            wrong.GetComponentInChildren<Animator>().SetTrigger("disappear");
        }

        // A page list with no pages also ends the round.
        if (questionsToAsk > 0 && questionPages.Count != 0)
        {
            // next question
            MinigameQuestionsData.Instance.AdvanceToNextQuestion();
            StartCoroutine(WaitAnimationsQuestionReady());
        }
        else
        {
            StartCoroutine(WaitAnimationsSummary());
        }
    }

    /// <summary>
    /// Ends the round at once, whatever questionsToAsk still holds.
    /// </summary>
    public void RansomWareDone()
    {
        if (wrong)
        {
            wrong.GetComponentInChildren<Animator>().SetTrigger("disappear");
        }
        StartCoroutine(WaitAnimationsSummary());
    }

    IEnumerator WaitAnimationsQuestionReady()
    {
        // Polls each frame until the correct clone and the explanation box are both gone or
        // inactive; the wrong clone is not waited on.
        while ((correct && correct.gameObject.activeSelf) || (explanationBox && explanationBox.gameObject.activeSelf))
        {
            yield return new WaitForEndOfFrame();
        }
        QuestionReady();
        yield return null;
    }

    IEnumerator WaitAnimationsSummary()
    {
        while ((correct && correct.gameObject.activeSelf) || (explanationBox && explanationBox.gameObject.activeSelf))
        {
            yield return new WaitForEndOfFrame();
        }
        // Closes the ransomware page and any open link, then shows the summary a frame after
        // activating it.
        if (ransomWare)
        {
            ransomWare.Close();
        }
        if (link != null)
        {
            link.Close(false);
            link = null;
        }
        summary.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        summary.Show(roundTime);
        yield return null;
    }

    private void AllowUserInput()
    {
        if (InputGobbler.activeSelf)
        {
            InputGobbler.SetActive(false);
        }
    }

    private void PreventUserInput()
    {
        if (!InputGobbler.activeSelf)
        {
            InputGobbler.SetActive(true);
        }
    }

    private void ButtonsOff()
    {
        // Disables every selectable on the current page so it takes no further answers.
        Selectable[] buttons = currentQuestion.GetComponentsInChildren<Selectable>();
        foreach (Selectable button in buttons)
        {
            button.enabled = false;
        }
    }

    /// <summary>
    /// Reads the wrong text and explanation from currentQuestion, which is why Wrong and OutOfTime
    /// swap in their page before calling it; title becomes the explanation box heading.
    /// </summary>
    private void ShowIncorrect(string title)
    {
        ButtonsOff();
        ButtonAudio.instance.Wrong();
        countDown.StopCountDown();
        wrong = Instantiate<GameObject>(wrongPrefab, transform);
        wrong.transform.SetParent(wrongParent, false);
        wrong.SetActive(true);
        wrong.GetComponentInChildren<TMP_Text>().text = currentQuestion.wrong;
        PreventUserInput();
        explanationBox.SetActive(true);
        explanationBox.GetComponentInChildren<EMOpenCloseMotion>().Open(false);
        explanationTitle.text = title;
        explanationText.text = currentQuestion.explanation;
        // Keeps the shared header visible while the explanation is shown.
        if (!GeneralData.Instance.header.gameObject.activeSelf)
        {
            GeneralData.Instance.header.gameObject.SetActive(true);
        }
        summary.AddScore(MinigameSummary.MinigameScore.ScoreType.wrong);
    }

    /// <summary>
    /// Closes the explanation box and then the current page.
    /// </summary>
    public void GotIt(Transform place)
    {
        explanationBox.GetComponentInChildren<EMOpenCloseMotion>().Close(false);
        currentQuestion.Close();
    }

    /// <summary>
    /// The caller must already have created the correct clone, which is moved under correctParent
    /// keeping its local layout.
    /// </summary>
    private void ShowCorrect()
    {
        ButtonsOff();
        ButtonAudio.instance.Correct();
        countDown.StopCountDown();
        correct.transform.SetParent(correctParent, false);
        correctAnswers++;
        PreventUserInput();

        // Tutorial pages count as correct but add no score or time.
        if (currentQuestion.tutorial == false )
        {
            summary.SetCountDownTime(questionsAsked - 1, countDown.GetCountDownRatio());
            summary.AddScore(MinigameSummary.MinigameScore.ScoreType.correct, countDown);
        }

        currentQuestion.Close();
    }

    public void NextQuestion()
    {
        FinishedMoveOutMinigame();
    }

    public void SpamClick()
    {
        // The page's answer string decides: "Spam" makes SpamClick correct and ReplyClick wrong,
        // and any other value does the reverse; the debug Correct switch makes either correct.
        if (currentQuestion.answer == "Spam" || GeneralData.debugInfo.Correct())
        {
            correct = Instantiate<GameObject>(correctPrefab, transform);
            correct.SetActive(true);
            correct.GetComponentInChildren<TMP_Text>().text = currentQuestion.right;
            ShowCorrect();
        }
        else
        {
            ShowIncorrect("Wrong");
        }
    }

    public void ReplyClick()
    {
        if (currentQuestion.answer != "Spam" || GeneralData.debugInfo.Correct())
        {
            correct = Instantiate<GameObject>(correctPrefab, transform);
            correct.SetActive(true);
            correct.GetComponentInChildren<TMP_Text>().text = currentQuestion.right;
            ShowCorrect();
        }
        else
        {
            wrongAnswers++;
            ShowIncorrect("Wrong");
        }
    }

    public void Wrong(Minigame_CyberSecurity_Page question)
    {
        // Swaps the given page in so ShowIncorrect reads its texts and disables its buttons, then
        // restores the current page.
        Minigame_CyberSecurity_Page old = currentQuestion;
        currentQuestion = question;
        wrongAnswers++;
        ShowIncorrect("Wrong");
        currentQuestion = old;
    }

    public void OutOfTime(Minigame_CyberSecurity_Page question)
    {
        // Same swap as Wrong, with the out-of-time heading.
        Minigame_CyberSecurity_Page old = currentQuestion;
        currentQuestion = question;
        wrongAnswers++;
        ShowIncorrect("Out Of Time!");
        currentQuestion = old;
    }

    public void Correct()
    {
        // Marks the current page correct without checking its answer string.
        correct = Instantiate<GameObject>(correctPrefab, transform);
        correct.SetActive(true);
        correct.GetComponentInChildren<TMP_Text>().text = currentQuestion.right;
        ShowCorrect();
    }

    /// <summary>
    /// Serializable set of UI references for one email's header, body and attachment.
    /// </summary>
    [System.Serializable]
    public class EMail
    {
        public GameObject header;
        public GameObject headerExpand;
        public TextMeshProUGUI from;
        public TextMeshProUGUI to;
        public TextMeshProUGUI[] subject;
        public TextMeshProUGUI detailsText;
        public TextMeshProUGUI body;
        public GameObject attach;
        public TextMeshProUGUI attachText;
    }

    public void SummaryDone()
    {
        summary.Hide(false);
        PanelButtonPressed();
    }

    public void RetryCallback()
    {
        // Retry returns to this minigame's own intro panel.
        summary.Retry(introPanel);
    }
}

[System.Serializable]
public class MinigameQuestionCyberHeader
{
    public string from;
    public string subject;
    public string details;
}

[System.Serializable]
public class MinigameQuestionFaceherd
{
    public string avatar;
    public string title;
    public string text;
}

/// <summary>
/// Colour channels stored as separate floats.
/// </summary>
[System.Serializable]
public class MinigameQuestionCyberColor
{
    public float r;
    public float g;
    public float b;
    public float a;
}

[System.Serializable]
public class MinigameQuestionCyberBody
{
    public string text;
    public string linkIcon;
    public string link;
    public string attach;
    public string text2;
    public string imageTop;
    public MinigameQuestionCyberColor imageTopColor;
    public string imageMiddle;
    public MinigameQuestionCyberColor imageMiddleColor;
    public string imageBottom;
    public MinigameQuestionCyberColor imageBottomColor;
    public MinigameQuestionFaceherd[] faceherd;
}

[System.Serializable]
public class MinigameQuestionCyber_Security
{
    /// <summary>
    /// Creates header and body so a new question does not start with them null.
    /// </summary>
    public MinigameQuestionCyber_Security()
    {
        header = new MinigameQuestionCyberHeader();
        body = new MinigameQuestionCyberBody();
    }

    public MinigameQuestionCyberHeader header;
    public MinigameQuestionCyberBody body;
    public string answer;
    public string wrong;
    public string right;
    public string explanation;
}

[System.Serializable]
public class Minigame_CyberSecurity_Data : Minigame_data_base
{
    public List<MinigameQuestionCyber_Security> questions = new List<MinigameQuestionCyber_Security>();

    /// <summary>
    /// Casts the list count to an unsigned 32-bit count.
    /// </summary>
    public override UInt32 NumberOfQuestions()
    {
        return (UInt32)questions.Count;
    }

    public MinigameQuestionCyber_Security GetQuestion()
    {
        // An empty list gives null before any index is read.
        if (questions.Count == 0)
        {
            return null;
        }

        // QuestionIndex points into QuestionIndexes, which gives the list position: with
        // QuestionIndexes {4,1,3} and QuestionIndex 1, questions[1] is returned.
        int index = QuestionIndexes[QuestionIndex];
        return questions[index];
    }

    public MinigameQuestionCyber_Security GetQuestion(int index)
    {
        if (questions.Count == 0)
        {
            return null;
        }

        // Takes a direct list position, bypassing QuestionIndexes.
        return questions[index];
    }
}
