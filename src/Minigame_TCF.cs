/*
 * Runs an accept-or-ignore quiz round in which each question appears on the panel picked by its
 * SocialMediaType while a countdown runs. The player's button choice is checked against the
 * question's CorrectResult: 0 means ignore is right and 1 means accept is right. A right answer
 * spawns a feedback object and moves on once that object deactivates. A wrong answer opens an
 * explanation, and ExplanationDone closes it and moves on. After QuestionsToAsk answers, a summary
 * shows the accumulated round time; all state is reset by StartOrEnable on the first Start and on
 * every later enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class Minigame_TCF : Minigame 
{
    public Minigame_TCF_MediaPanel[] questionPanels;
    Minigame_TCF_MediaPanel questionPanel; //The panel for the currently displayed question

    /// <summary>
    /// Countdown length handed to countDown for every question.
    /// </summary>
    public float countdownTime;
    public CountdownBar countDown;
    public GameObject countdownObject;

    public static Minigame_TCF instance;

    public EMOpenCloseMotion tutorialPanel;
    public EMOpenCloseMotion tutorialPanelBox;
    public TextMeshProUGUI tutorialPanelText;

    /// <summary>
    /// Together with wrongAnswers this counts answered questions, which is compared against
    /// QuestionsToAsk to end the round.
    /// </summary>
    int correctAnswers;
    int wrongAnswers;
    /// <summary>
    /// Grows only while the countdown is running and the game is not over, so time spent on
    /// explanations and feedback is left out.
    /// </summary>
    float roundTime;
    bool gameover;
    public MinigameSummary summary;

    public int scorePerQuestion;

    public EMOpenCloseMotion explanation;
    public TextMeshProUGUI explanationText;

    public GameObject correctPrefab;
    public GameObject correctParent;

    /// <summary>
    /// Index of the next intro line to display; each shown line advances it by one.
    /// </summary>
    int introLine;
    public string[] introLines;
    /// <summary>
    /// False until the first Start, so the OnEnable that runs before Start skips the reset and
    /// Start does it once instead.
    /// </summary>
    bool started;

    /// <summary>
    /// The live feedback clone; while it is non-null, NextQuestion refuses to advance.
    /// </summary>
    GameObject correct;

    #region Awake and Start
    void Awake()
    {
        base.Awake();
        summary.SetCallbacks(SummaryDone, SummaryDone, RetryCallback);
    }

    private void OnEnable()
    {
        base.OnEnable();
        if (started)
        {
            StartOrEnable();
        }
    }

    void Start()
    {
        StartOrEnable();
        started = true;
    }

    void StartOrEnable()
    {
        // The template stays inactive, so each clone is created inactive and HandleCorrectAnswer
        // activates it explicitly.
        if (correctPrefab)
            correctPrefab.SetActive(false);
        // Clears any old feedback reference so that the NextQuestion guard does not block the new
        // round.
        correct = null;
        explanation.Close(true);
        summary.Hide(true);

        introLine = 0;

        correctAnswers = 0;
        wrongAnswers = 0;
        roundTime = 0.0f;

        countdownObject.SetActive(false);

        gameover = false;

        tutorialPanel.gameObject.SetActive(false);
        // Shows the first intro line if there is one, leaving introLine at 1.
        NextTutorial();

        // All panels start hidden, and SetQuestion activates only the one the question needs.
        foreach(Minigame_TCF_MediaPanel mp in questionPanels)
        {
            mp.gameObject.SetActive(false);
        }
    }
    #endregion

    public void SetQuestion()
    {
        explanation.Close(false);

        Minigame_TCF_Question question = GameDataJSON_Data.data.minigame_TCF.GetQuestion();
        // SocialMediaType is used directly as an array index, so it must lie between 0 and
        // questionPanels.Length - 1.
        questionPanel = questionPanels[question.SocialMediaType];

        questionPanel.SetQuestion(question);
        // Re-enables the answer buttons that the previous answer switched off.
        questionPanel.Buttons(true);

        countdownObject.SetActive(true);
        countDown.SetCountDownAmount(countdownTime);
        countDown.StartCountDown();
        questionPanel.Show();
    }

    void Update()
    {
        if(!gameover && !countDown.IsStopped)
        {
            roundTime += Time.deltaTime;
        }
    }

    private void Summary()
    {
        gameover = true;
        StartCoroutine(StartSummary());
    }

    IEnumerator StartSummary()
    {
        summary.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();

        summary.Show(roundTime, 0);
        yield return null;
    }

    public void HandleCorrectAnswer()
    {
        questionPanel.Hide();
        // This is called before correctAnswers++, so the first argument is this question's
        // zero-based position; for example, with two questions already answered it is 2.
        summary.SetCountDownTime(wrongAnswers + correctAnswers, countDown.GetCountDownRatio());
        correctAnswers++;
        summary.AddScore(MinigameSummary.MinigameScore.ScoreType.correct, countDown);
        
        // The clone is created under this object and then reparented with worldPositionStays
        // false, so it keeps its prefab-local layout under correctParent.
        correct = Instantiate(correctPrefab, transform);
        if(correctParent)
        {
            
            correct.transform.SetParent(correctParent.transform, false);
        }
        correct.SetActive(true);
        StartCoroutine(WaitCorrect());
    }

    IEnumerator WaitCorrect()
    {
        // Polls once per frame until the feedback object deactivates itself or is destroyed.
        while(correct && correct.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }
        Destroy(correct);
        // The reference must be cleared before NextQuestion, because NextQuestion returns early
        // while correct is non-null.
        correct = null;
        NextQuestion();
        yield return new WaitForEndOfFrame();

        yield return null;
    }

    public void NextQuestion()
    {
        if(correct != null)
            return;
        // While an explanation is open, advancing is left to ExplanationDone.
        if(explanation.gameObject.activeSelf)
            return;

        // With QuestionsToAsk at 10, the tenth answer brings the sum to 10 and the summary is
        // shown instead of another question.
        if(wrongAnswers + correctAnswers >= GameDataJSON_Data.data.minigame.QuestionsToAsk)
        {
            Summary();
        }
        else
        {
            GameDataJSON_Data.data.minigame.AdvanceToNextQuestion();
            SetQuestion();
        }
    }

    public void ExplanationDone()
    {
        if(explanation)
            explanation.Close();
        // Repeats the end-of-round test from NextQuestion but without its guards.
        if (wrongAnswers + correctAnswers >= GameDataJSON_Data.data.minigame.QuestionsToAsk)
        {
            Summary();
        }
        else
        {
            GameDataJSON_Data.data.minigame.AdvanceToNextQuestion();
            SetQuestion();
        }
    }

    #region Intro
    /// <summary>
    /// Opens or closes the whole tutorial panel with OpenClose, whereas NextTutorialLine only opens
    /// the inner box; both close the panel once every line has been shown.
    /// </summary>
    public void NextTutorial()
    {
        if(introLine < introLines.Length)
        {
            tutorialPanel.gameObject.SetActive(true);
            tutorialPanelText.text = translate.instance.ConvertString(introLines[introLine]);
            tutorialPanel.OpenClose();
            introLine++;
        }
        else
        {
            tutorialPanel.OpenClose(false);
        }
    }

    public void NextTutorialLine()
    {
        if (introLine < introLines.Length)
        {
            tutorialPanel.gameObject.SetActive(true);
            tutorialPanelText.text = translate.instance.ConvertString(introLines[introLine]);
            tutorialPanelBox.Open();
            introLine++;
        }
        else
        {
            tutorialPanel.OpenClose(false);
        }
    }

    #endregion
    #region Button
    /// <summary>
    /// Ignore is right only when CorrectResult is 0; the debug Correct() switch counts any answer
    /// as right.
    /// </summary>
    public void IgnoreButton()
    {
        questionPanel.Buttons(false);
        countDown.StopCountDown();
        if (GeneralData.debugInfo.Correct())
        {
            GeneralData.Instance.buttonAudio.Correct();
            HandleCorrectAnswer();
        }
        else if (questionPanel.GetCorrectResult() != 0)
        {
            //Include correct answer 0 - Ignore and show details.
            GeneralData.Instance.buttonAudio.Wrong();
            Explain();
        }
        else
        {
            GeneralData.Instance.buttonAudio.Correct();
            //Otherwise continue.
            HandleCorrectAnswer();
        }
    }
    /// <summary>
    /// Accept is right only when CorrectResult is 1, and any other value, 0 included, is treated as
    /// wrong.
    /// </summary>
    public void AcceptButton()
    {
        questionPanel.Buttons(false);
        countDown.StopCountDown();
        if (GeneralData.debugInfo.Correct())
        {
            GeneralData.Instance.buttonAudio.Correct();
            HandleCorrectAnswer();
        }
        else if (questionPanel.GetCorrectResult() != 1)
        {
            GeneralData.Instance.buttonAudio.Wrong();
            Explain();
        }
        else
        {
            GeneralData.Instance.buttonAudio.Correct();
            //Otherwise continue.
            HandleCorrectAnswer();
        }
    }
    #endregion

    #region Game Over Popup
    public void OnClick_GameOverOK()
    {
        PanelButtonPressed();
    }
    #endregion

    /// <summary>
    /// Reached after a button handler has stopped the countdown, so roundTime stays paused while
    /// the explanation is shown.
    /// </summary>
    public void Explain()
    {
        wrongAnswers++;
        summary.AddScore(MinigameSummary.MinigameScore.ScoreType.wrong);


        questionPanel.Hide();
        explanation.gameObject.SetActive(true);
        explanation.Open();
        // The explanation text is read from the question stored on the active panel by
        // SetQuestion.
        explanationText.text = questionPanel.mgq.Explanation;
    }

    public void SummaryDone()
    {
        summary.Hide();
        PanelButtonPressed();
    }

    public void RetryCallback()
    {
        summary.Retry(GeneralData.Instance.panelMinigameIntro);
    }
}
