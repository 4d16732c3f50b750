/*
 * Runs a ten-question market abuse round in which the player marks each loaded question as spam to
 * report or as a message to reply to. Start, and any later OnEnable, reset the counters and show
 * the first question through QuestionReady. Answering through SpamClick or ReplyClick spawns a
 * correct or wrong feedback instance and blocks input, and NextQuestion counts the round down.
 * Coroutines hold off the next question, or the summary once the count hits zero, until the
 * feedback instances are gone or inactive. The shared correctAnswers and questionsAsked counters
 * feed the summary text and the reported result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class Minigame_MarketAbuse : MonoBehaviour, IPointerDownHandler
{
    public EMOpenCloseMotion animateTabs;

    /// <summary>
    /// The points for the most recent correct answer; only ShowCorrect assigns it.
    /// </summary>
    private int totalScoreThisQuestion;

    [Header("Other")]
    public GameObject InputGobbler;
    public GameObject Leaderboard;

    public GameObject explanationBox;
    public TextMeshProUGUI explanationTitle;
    public TextMeshProUGUI explanationText;

    public GameObject summaryBox;
    public TextMeshProUGUI summaryText;
    /// <summary>
    /// questionsAsked rises only when QuestionReady actually finds a question, and the summary
    /// compares correctAnswers with it.
    /// </summary>
    private int correctAnswers = 0;
    private int questionsAsked = 0;

    public GameObject correctPrefab;
    public GameObject wrongPrefab;

    /// <summary>
    /// Clones of the feedback prefabs for the current answer, destroyed and reset to null by
    /// QuestionReady.
    /// </summary>
    private GameObject correct;
    private GameObject wrong;
    private MinigameQuestionMarketAbuse currentQuestion;
    public float countDownTime = 10f;

    private bool started;
    /// <summary>
    /// Remaining questions, -1 until InitialSetup sets it to 10.
    /// </summary>
    private int questionCount = -1;
    private EMOpenCloseMotion link;

    public List<EMOpenCloseMotion> animationObjects = new List<EMOpenCloseMotion>();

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

    private void Awake()
    {
        foreach (EMOpenCloseMotion animObj in animationObjects)
        {
            animObj.Close(true);
        }

        explanationBox.SetActive(false);
        summaryBox.SetActive(false);
    }

    public void QuestionReady()
    {
        // A null result means an empty list: old feedback stays, input stays blocked and the
        // question is not counted.
        currentQuestion = GameDataJSON_Data.data.minigame_MARKET_ABUSE.GetQuestion();
        if (currentQuestion == null)
        {
            return;
        }
        // Removes the last answer's feedback before input opens for the new question.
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
        AllowUserInput();
        questionsAsked++;
    }

    void Start()
    {
        started = true;
        InitialSetup();
    }

    void InitialSetup()
    {
        if (started)
        {
            // With the first question shown here, FinishedMoveOutMinigame shows nine more while
            // the count runs from 9 down to 1, and its tenth call reaches 0 and opens the summary.
            questionCount = 10;
            correctAnswers = 0;
            questionsAsked = 0;
            GameDataJSON_Data.data.minigame.QuestionIndex = 0;
            // Stays blocked unless QuestionReady finds a question and calls AllowUserInput.
            PreventUserInput();
            QuestionReady();
            // The templates are deactivated, so clones start inactive, and Correct and
            // ShowIncorrect switch each clone on.
            if (correctPrefab)
            {
                correctPrefab.SetActive(false);
            }
            if (wrongPrefab)
            {
                wrongPrefab.SetActive(false);
            }
        }
    }

    /// <summary>
    /// On first activation Unity runs OnEnable before Start, while started is still false, so setup
    /// happens once; a later re-enable starts a fresh round.
    /// </summary>
    private void OnEnable()
    {
        InitialSetup();
    }

    public void FinishedMoveOutMinigame()
    {
        // Starts the disappear animation on any feedback present; the coroutines below wait on
        // those same objects.
        questionCount--;
        if (correct)
        {
            correct.GetComponentInChildren<Animator>().SetTrigger("disappear");
        }
        if (wrong)
        {
            wrong.GetComponentInChildren<Animator>().SetTrigger("disappear");
        }
        if (questionCount > 0)
        {
            // Runs before the wait begins, so it is complete when QuestionReady fetches a
            // question.
            MinigameQuestionsData.Instance.AdvanceToNextQuestion();
            StartCoroutine(WaitAnimationsQuestionReady());
        }
        else
        {
            StartCoroutine(WaitAnimationsSummary());
        }
    }

    /// <summary>
    /// Ends the round at once: fades a wrong feedback if present and opens the summary, leaving
    /// questionCount as it is.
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
        // Destroyed or unset instances test false in Unity, so waiting stops once each is gone or
        // inactive; the test repeats at every frame end.
        while ((correct && correct.gameObject.activeSelf) || (wrong && wrong.gameObject.activeSelf))
        {
            yield return new WaitForEndOfFrame();
        }
        QuestionReady();
        yield return null;
    }

    IEnumerator WaitAnimationsSummary()
    {
        while ((correct && correct.gameObject.activeSelf) || (wrong && wrong.gameObject.activeSelf))
        {
            yield return new WaitForEndOfFrame();
        }


        if (link)
        {
            link.Close(false);
            link = null;
        }

        summaryBox.SetActive(true);
        summaryBox.GetComponent<EMOpenCloseMotion>().Open(false);
        // For 4 right out of 10 this shows "You got 4 right out of 10" and sends 4 right and 6
        // wrong; only a perfect score appends "Well done.".
        summaryText.text = "You got " + correctAnswers.ToString() + " right out of " + questionsAsked.ToString();
        MinigameSummary.SendResult(correctAnswers, questionsAsked - correctAnswers);
        if (correctAnswers == questionsAsked)
        {
            summaryText.text = summaryText.text + "\nWell done.";
        }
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

    /// <summary>
    /// correctAnswers is untouched here, so a miss shows up only through questionsAsked.
    /// </summary>
    private void ShowIncorrect(string title)
    {
        ButtonAudio.instance.Wrong();
        wrong = Instantiate(wrongPrefab, transform);
        wrong.SetActive(true);
        wrong.GetComponentInChildren<TMP_Text>().text = currentQuestion.wrong;
        explanationTitle.text = title;
        explanationText.text = currentQuestion.explanation;

        PreventUserInput();

        explanationBox.SetActive(true);
        explanationBox.GetComponent<EMOpenCloseMotion>().Open(false);
    }

    /// <summary>
    /// Just closes the explanation box; advancing happens through NextQuestion.
    /// </summary>
    public void GotIt(Transform place)
    {
        explanationBox.GetComponent<EMOpenCloseMotion>().Close(false);
    }

    void ShowCorrect()
    {
        ButtonAudio.instance.Correct();
        correctAnswers++;
        PreventUserInput();
        // Every correct answer scores the value of round entry 3 in the shared score values.
        totalScoreThisQuestion = ScoreSystem.scoreValues.round[3].correct;
        ScoreSystem.Score(totalScoreThisQuestion, null, 1.5f, false);
    }

    public void NextQuestion()
    {
        FinishedMoveOutMinigame();
    }

    /// <summary>
    /// As in the cyber security minigame: "Spam" is the answer of a question to report, any other
    /// answer is one to reply to.
    /// </summary>
    public void SpamClick()
    {
        // Exact, case-sensitive comparison: any other answer, empty included, is treated as one to
        // reply to.
        if (currentQuestion.answer == "Spam")
        {
            Correct();
        }
        else
        {
            ShowIncorrect("Wrong");
        }
    }

    public void ReplyClick()
    {
        // This is the opposite test to SpamClick, so exactly one of the two buttons is right for
        // each question.
        if (currentQuestion.answer != "Spam")
        {
            Correct();
        }
        else
        {
            ShowIncorrect("Wrong");
        }
    }

    void Correct()
    {
        // Shows the question's right text; ShowCorrect then counts the answer, scores it and
        // blocks input.
        correct = Instantiate(correctPrefab, transform);
        correct.SetActive(true);
        correct.GetComponentInChildren<TMP_Text>().text = currentQuestion.right;
        ShowCorrect();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }
}
