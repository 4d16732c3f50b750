/*
 * Runs a minigame in which each question is answered with a Spam or a Reply button. InitialSetup
 * runs from Start and on every later enable: it sets the round length (3 in sales versions, else
 * 10), resets the counters and the shared question index, and loads a question. QuestionReady
 * destroys the previous markers and lets input through by hiding InputGobbler. An answer spawns a
 * correct or wrong marker from a prefab and blocks input; a wrong answer also opens the
 * explanation box. FinishedMoveOutMinigame counts down the remaining questions and, once the
 * markers' disappear animations end, loads the next question or shows the summary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class Minigame_ClientAssets : MonoBehaviour, IPointerDownHandler
{
    public EMOpenCloseMotion animateTabs;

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

    [Header("Other")]
    public GameObject InputGobbler;
    public GameObject Leaderboard;

    public float countDownTime = 10f;
    /// <summary>
    /// Stays -1 until InitialSetup sets the round length.
    /// </summary>
    private int questionCount = -1;

    public GameObject explanationBox;
    public TextMeshProUGUI explanationTitle;
    public TextMeshProUGUI explanationText;

    public GameObject summaryBox;
    public TextMeshProUGUI summaryText;


    public List<EMOpenCloseMotion> animationObjects = new List<EMOpenCloseMotion>();

    public GameObject correctPrefab;
    public GameObject wrongPrefab;


    private GameObject correct;
    private GameObject wrong;
    private MinigameQuestionClientAssets currentQuestion;
    private int totalScoreThisQuestion;
    private MinigameIcons iconMapping;


    private int correctAnswers;
    private int questionsAsked;

    private bool started;

    // Use this for initialization
    void Awake()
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
        currentQuestion = GameDataJSON_Data.data.minigame_CLIENT_ASSETS.GetQuestion();
        if (currentQuestion == null)
        {
            // With no question available, input stays blocked by the earlier PreventUserInput
            // call.
            return;
        }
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
        // Unity calls OnEnable before Start on first activation, so started makes setup run once
        // from Start and again on each later re-enable.
        started = true;
        InitialSetup();
    }
    void InitialSetup()
    {
        if (started)
        {
            questionCount = 10;
            if (GeneralData.SalesVersion || GeneralData.SalesVersion_Login)
            {
                questionCount = 3;
            }
            correctAnswers = 0;
            questionsAsked = 0;
            GameDataJSON_Data.data.minigame.QuestionIndex = 0;
            PreventUserInput();
            QuestionReady();
            // The prefab objects are deactivated here, so every copy made from them is activated
            // explicitly.
            if (correctPrefab) { correctPrefab.SetActive(false); }
            if (wrongPrefab) { wrongPrefab.SetActive(false); }
        }
    }
    void OnEnable()
    {
        InitialSetup();
    }

    public void Update()
    {
    }

    public void FinishedMoveOutMinigame()
    {
        // For a round of 10, the tenth call brings this to 0 and leads to the summary instead of
        // another question.
        questionCount--;
        if (correct)
        {
            // The coroutines below poll once per frame until both markers are inactive or
            // destroyed.
            correct.GetComponentInChildren<Animator>().SetTrigger("disappear");
        }

        if (wrong)
        {
            wrong.GetComponentInChildren<Animator>().SetTrigger("disappear");
        }
        if (questionCount > 0)
        {
            MinigameQuestionsData.Instance.AdvanceToNextQuestion();
            StartCoroutine(WaitAnimationsQuestionReady());
        }
        else
        {
            StartCoroutine(WaitAnimationsSummary());
        }
    }

    /// <summary>
    /// Ends the round straight away, whatever the number of questions left.
    /// </summary>
    public void RansomWareDone()
    {
        if (wrong)
        {
            wrong.GetComponentInChildren<Animator>().SetTrigger("disappear");
        }
        StartCoroutine(WaitAnimationsSummary());
    }

    System.Collections.IEnumerator WaitAnimationsQuestionReady()
    {
        while ((correct && correct.gameObject.activeSelf) || (wrong && wrong.gameObject.activeSelf))
        {
            yield return new WaitForEndOfFrame();
        }
        QuestionReady();
        yield return null;
    }
    EMOpenCloseMotion link;
    System.Collections.IEnumerator WaitAnimationsSummary()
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

        // Reads, for example, "You got 7 right out of 10". The "Well done." line is added only
        // when every question asked was answered right.
        summaryText.text = "You got " + correctAnswers.ToString() + " right out of " + questionsAsked.ToString();
        // The wrong count is the number asked minus the number right.
        MinigameSummary.SendResult(correctAnswers, questionsAsked - correctAnswers);
        if (correctAnswers == questionsAsked)
        {
            summaryText.text += "\nWell done.";
        }

        yield return null;
    }

    void AllowUserInput()
    {
        // The activeSelf check avoids calling SetActive when the state already matches.
        if (InputGobbler.activeSelf) { InputGobbler.SetActive(false); }
    }

    void PreventUserInput()
    {
        if (!InputGobbler.activeSelf) { InputGobbler.SetActive(true); }
    }

    /// <summary>
    /// A new wrong marker is created on every call and only the latest one is tracked.
    /// </summary>
    void ShowIncorrect(string title)
    {
        ButtonAudio.instance.Wrong();
        // Parented under this object, with its text taken from the current question's wrong field.
        wrong = Instantiate(wrongPrefab, transform);
        wrong.SetActive(true);
        wrong.GetComponentInChildren<TMP_Text>().text = currentQuestion.wrong;
        explanationTitle.text = title;
        explanationText.text = currentQuestion.explanation;
        // Input stays blocked until QuestionReady runs for the next question.
        PreventUserInput();

        explanationBox.SetActive(true);

        explanationBox.GetComponent<EMOpenCloseMotion>().Open(false);
    }

    public void GotIt(Transform place)
    {
        explanationBox.GetComponent<EMOpenCloseMotion>().Close(false);
    }

    void ShowCorrect()
    {
        ButtonAudio.instance.Correct();
        // correctAnswers grows only here, which feeds both the summary text and the sent result.
        correctAnswers++;
        PreventUserInput();

        // A correct answer scores the minigame's correct value, as MinigameSummary.SendResult
        // counts it.
        totalScoreThisQuestion = ScoreSystem.scoreValues.round[3].correct;
        // The same fixed value is scored for every correct answer.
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
        // The comparison is exact and case-sensitive; ReplyClick uses the opposite test, so
        // exactly one of the two buttons is right for each question.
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
        // The marker is spawned before scoring, so it is in place when ShowCorrect blocks input.
        correct = Instantiate(correctPrefab, transform);
        correct.SetActive(true);
        correct.GetComponentInChildren<TMP_Text>().text = currentQuestion.right;
        ShowCorrect();
    }
    public void OnPointerDown(PointerEventData eventData)
    {
    }
}
