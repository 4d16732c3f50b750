/*
 * Runs a pick-the-right-picture round in which each question's four pictures are shuffled across
 * four Image slots. A pick is right only if it is the slot holding picture1. A right pick scores
 * the countdown value and closes the picture holder, while a wrong pick opens an explanation box
 * that GotIt closes. questionCount starts at 10 and is lowered by NextQuestion or
 * AdvanceQuestions; FinishedMoveOutMinigame then either loads the next question or shows a summary
 * and sends the result. An input-blocking object is switched on between questions and off when a
 * question is ready, and setup reruns on Start and on every enable after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Minigame_WBFCA : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake with every child open/close motion whose tag is not "exclude".
    /// </summary>
    private List<EMOpenCloseMotion> animationObjects = new List<EMOpenCloseMotion>();


    public EMOpenCloseMotion animateTabs;

    public List<UnityEngine.UI.Image> pictures;
    public CountdownNumberTimer countDown;

    [Header("Other")]
    public GameObject InputGobbler;
    public GameObject Leaderboard;
    public MinigameTutorial minigameTutorial;

    public GameObject explanationBox;
    public TextMeshProUGUI explanationTitle;
    public TextMeshProUGUI explanationText;

    public GameObject summaryBox;
    public TextMeshProUGUI summaryText;

    public EMOpenCloseMotion pictureHolder;

    public float countDownTime = 10;

    /// <summary>
    /// Stays -1 until InitialSetup sets it to 10.
    /// </summary>
    int questionCount = -1;
    int totalScoreThisQuestion;

    MinigameIcons iconMapping;

    private Minigame_WBFCA_Question currentQuestion;
    /// <summary>
    /// answerIndex[k] is the slot that shows picture k+1, so answerIndex[0] holds the right answer.
    /// </summary>
    private int[] answerIndex = { 0, 1, 2, 3 };
    private int correctAnswers;
    private int questionsAsked;

    bool started = false;

    void Awake()
    {
        foreach (EMOpenCloseMotion o in GetComponentsInChildren<EMOpenCloseMotion>())
        {
            if(o.tag != "exclude")
                animationObjects.Add(o);
        }

        explanationBox.SetActive(false);
        summaryBox.SetActive(false);

    countDown.SetCountDownAmount(countDownTime);
    }

    void Start()
    {
        started = true;
        InitialSetup();
    }


    void InitialSetup()
    {
        // started is false during the first OnEnable, which runs before Start, so setup runs once
        // from Start rather than twice.
        if(started)
        {
            questionCount = 10;
            correctAnswers = 0;
            questionsAsked = 0;
            // Every setup restarts from the first entry of the question order.
            GameDataJSON_Data.data.minigame.QuestionIndex = 0;
            PreventUserInput();
            // QuestionReady lifts the input block only when a question exists, so with an empty
            // list input stays blocked.
            QuestionReady();
        }
    }

    private void OnEnable()
    {
        if (minigameTutorial)
        {
            minigameTutorial.gameObject.SetActive(true);
        }

        InitialSetup();
    }

    public void FinishedMoveOutMinigame()
    {
        // For example, after ten NextQuestion calls the count reaches 0; the result sent is
        // correctAnswers right and questionsAsked - correctAnswers wrong.
        if (questionCount <= 0)
        {
            summaryBox.SetActive(true);
            summaryBox.GetComponent<EMOpenCloseMotion>().Open(false);

            summaryText.text = "You got " + correctAnswers.ToString() + " right out of " + questionsAsked.ToString();
            MinigameSummary.SendResult(correctAnswers, questionsAsked - correctAnswers);
            if (correctAnswers == questionsAsked)
            {
                summaryText.text += "\nWell done.";
            }
        }
        else
        {
            MinigameQuestionsData.Instance.AdvanceToNextQuestion();
            QuestionReady();
        }
    }

    #region Helpers
    private void AllowUserInput()
    {
        // The activeSelf checks skip SetActive when the blocker is already in the wanted state.
        if (this.InputGobbler.activeSelf)
        {
            this.InputGobbler.SetActive(false);
        }
    }

    private void PreventUserInput()
    {
        if (!this.InputGobbler.activeSelf)
        {
            this.InputGobbler.SetActive(true);
        }
    }
    #endregion

    #region Wait
    public IEnumerator WaitThenNextQuestion(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        // Only lowers questionCount; loading the next question is left to FinishedMoveOutMinigame.
        AdvanceQuestions();
    }
    #endregion

    public void AdvanceQuestions()
    {
        questionCount--;
    }

    public void QuestionReady()
    {
        currentQuestion = GameDataJSON_Data.data.minigame_WBFCA.GetQuestion();
        // GetQuestion returns null for an empty list, and this early return leaves the previous
        // pictures and the input block unchanged.
        if (currentQuestion == null)
            return;
        SpriteNameMapping images = GetComponent<SpriteNameMapping>();
        // After the shuffle, answerIndex[0] is the slot for picture1; for example, {2,0,3,1} puts
        // picture1 in slot 2 and picture2 in slot 0.
        answerIndex = QuizQuestionsData.ShuffleArray2(answerIndex);
        pictures[answerIndex[0]].sprite = images.FindSpriteFromName(currentQuestion.picture1);
        pictures[answerIndex[1]].sprite = images.FindSpriteFromName(currentQuestion.picture2);
        pictures[answerIndex[2]].sprite = images.FindSpriteFromName(currentQuestion.picture3);
        pictures[answerIndex[3]].sprite = images.FindSpriteFromName(currentQuestion.picture4);

        AllowUserInput();
        pictureHolder.OpenClose(true);
        countDown.SetCountDownAmount(countDownTime);
        countDown.StartCountDown();
        // Counts displayed questions and becomes the summary's denominator.
        questionsAsked++;
    }

    #region Wrong and right answers 
    private void ShowIncorrect(string title, string explanation)
    {
        PreventUserInput();
        explanationBox.SetActive(true);
        explanationBox.GetComponent<EMOpenCloseMotion>().Open(false);

        explanationTitle.text = title;
        explanationText.text = explanation;
        countDown.StopCountDown();
    }

    public void GotIt()
    {
        // Closes both the explanation and the picture holder.
        explanationBox.GetComponent<EMOpenCloseMotion>().Close(false);
        pictureHolder.OpenClose(false);
    }
    
    /// <summary>
    /// The answer was correct
    /// </summary>
    private void ShowCorrect()
    {
        correctAnswers++;

        PreventUserInput();

        // Read after PictureSelect has stopped the countdown, so the score is the value at the
        // moment of the pick.
        totalScoreThisQuestion = countDown.GetCountDownScore();

        ScoreSystem.Score(totalScoreThisQuestion);

        pictureHolder.OpenClose(false);
    }
    #endregion

    public void NextQuestion()
    {
        questionCount--;
        FinishedMoveOutMinigame();
    }

    /// <summary>
    /// answer is a slot index and is right only if it equals the slot that received picture1.
    /// </summary>
    public void PictureSelect(int answer)
    {
        countDown.StopCountDown();
        if (answer == answerIndex[0])
            ShowCorrect();
        else
            ShowIncorrect("Wrong", currentQuestion.explanation);
    }
}
