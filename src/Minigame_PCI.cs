/*
 * Runs a timed picture quiz. Each question supplies four picture names, which are shown in
 * shuffled slots, and the player must pick the slot holding picture1 before the countdown ends.
 * QuestionReady loads and shuffles the pictures and starts the timer, and PictureSelect or the
 * timeout in Update grades the answer. NextQuestion then either loads the next question or shows
 * the summary. The score for a correct pick comes from the countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[System.Serializable]
public class Minigame_PCI_Question
{
    public string picture1;
    public string picture2;
    public string picture3;
    public string picture4;

    public string explanation;   
}



[System.Serializable]
public class Minigame_PCI_Data : Minigame_data_base
{
    public List<Minigame_PCI_Question> questions = new List<Minigame_PCI_Question>();

    public override uint NumberOfQuestions()
    {
        return (uint)questions.Count;
    }

    /// <summary>
    /// Returns null with no questions; otherwise it reads through QuestionIndexes at QuestionIndex.
    /// </summary>
    public Minigame_PCI_Question GetQuestion()
    {
        if (questions.Count > 0)
            return questions[QuestionIndexes[QuestionIndex]];
        return null;
    }
}

public class Minigame_PCI : MonoBehaviour
{
    public EMOpenCloseMotion animateTabs;

    public List<Image> pictures;
    public float countDownTime = 10;

   

    [Header("Other")]
    public GameObject InputGobbler;
    public GameObject Leaderboard;
    public MinigameTutorial minigameTutorial;

    int totalScoreThisQuestion;

    public GameObject explanationBox;
    public TextMeshProUGUI explanationTitle;
    public TextMeshProUGUI explanationText;
    public GameObject summaryBox;
    public TextMeshProUGUI summaryText;
    public EMOpenCloseMotion pictureHolder;
    public CountdownNumberTimer countDown;

    private int questionCount = -1;


    private List<EMOpenCloseMotion> animationObjects = new List<EMOpenCloseMotion>();


    private MinigameIcons iconMapping;

    private Minigame_PCI_Question currentQuestion;
    
    int correctAnswers;
    int questionsAsked;

    private SpriteNameMapping defaultImages;

    /// <summary>
    /// Keeps the OnEnable call from running setup on first activation, since Unity calls OnEnable
    /// before Start; later re-enables restart the round at once.
    /// </summary>
    private bool started = false;

    /// <summary>
    /// answerIndex[k] is the slot showing picture k+1, so answerIndex[0] is the correct slot.
    /// </summary>
    private int[] answerIndex = { 0, 1, 2, 3 };

    private void Awake()
    {

        EMOpenCloseMotion[] eoc = GetComponentsInChildren<EMOpenCloseMotion>();
       foreach (EMOpenCloseMotion child in eoc)
        {
            if (child.tag != "exclude")
            {
                animationObjects.Add(child);
            }
        }


        defaultImages = this.gameObject.GetComponent<SpriteNameMapping>();
        explanationBox.SetActive(false);
        summaryBox.SetActive(false);

        countDown.SetCountDownAmount(countDownTime);
    }

    void Start()
    {
        started = true;
        InitialSetup();
    }

    /// <summary>
    /// Five questions per round; the second assignment is the one in effect.
    /// </summary>
    void InitialSetup()
    {
        if (started)
        {
            questionCount = 10;
            questionCount = 5;
            correctAnswers = 0;
            questionsAsked = 0;
            GameDataJSON_Data.data.minigame.QuestionIndex = 0;

            PreventUserInput();
            QuestionReady();
        }
    }

    void OnEnable()
    {
        if (minigameTutorial)
            minigameTutorial.gameObject.SetActive(true);

        InitialSetup();
    }

    /// <summary>
    /// Fires once per timeout: ShowIncorrect stops the countdown, and IsStopped then blocks
    /// repeats.
    /// </summary>
    public void Update()
    {
        if (countDown.GetCountDownTime() <= 0 && !countDown.IsStopped)
        {
            ShowIncorrect("Out Of Time!", currentQuestion.explanation);
        }

    }

    /// <summary>
    /// Shows the summary when no questions remain; otherwise it advances the question order and
    /// loads the next question.
    /// </summary>
    public void FinishedMoveOutMinigame()
    {
        if (questionCount <= 0)
        {


            summaryBox.SetActive(true);
            summaryBox.GetComponent<EMOpenCloseMotion>().Open();

         
            summaryText.text = "You got " + correctAnswers.ToString() + " right out of " + questionsAsked.ToString();
            MinigameSummary.SendResult(correctAnswers, questionsAsked - correctAnswers);

            if (correctAnswers == questionsAsked)
                summaryText.text += "\nWell done.";
   }
        else
        {
            MinigameQuestionsData.Instance.AdvanceToNextQuestion();

            QuestionReady();
        }
    }

    void AllowUserInput()
    {
        if (InputGobbler.activeSelf)
            InputGobbler.SetActive(false);
    }

    void PreventUserInput()
    {
        if (!InputGobbler.activeSelf)
            InputGobbler.SetActive(true);
    }

    public IEnumerator WaitThenNextQuestion(float waitTime)
    {

        yield return new WaitForSeconds(waitTime);

        AdvanceQuestions();
    }

    /// <summary>
    /// Only decrements the count; nothing here loads a question.
    /// </summary>
    public void AdvanceQuestions()
    {
        questionCount--;
        
      
    }


    public void QuestionReady()
    {

        currentQuestion = GameDataJSON_Data.data.minigame_PCI.GetQuestion();

        if (currentQuestion == null)
            return;
        // ShuffleArray2 must return 0 to 3 each once. For example, [2,0,3,1] puts picture1 in slot
        // 2 and picture2 in slot 0.
        answerIndex = QuizQuestionsData.ShuffleArray2(answerIndex);
        pictures[answerIndex[0]].sprite = defaultImages.FindSpriteFromName(currentQuestion.picture1);
        pictures[answerIndex[1]].sprite = defaultImages.FindSpriteFromName(currentQuestion.picture2);
        pictures[answerIndex[2]].sprite = defaultImages.FindSpriteFromName(currentQuestion.picture3);
        pictures[answerIndex[3]].sprite = defaultImages.FindSpriteFromName(currentQuestion.picture4);

        AllowUserInput();

        pictureHolder.OpenClose(true);

        // The timer restarts at countDownTime for each question.
        countDown.SetCountDownAmount(countDownTime);
        countDown.StartCountDown();

        questionsAsked++;
    }


    void ShowIncorrect(string title, string explanation)
    {
        PreventUserInput();



        explanationBox.SetActive(true);
        explanationBox.GetComponent<EMOpenCloseMotion>().Open();

        explanationTitle.text = title;

        explanationText.text = explanation;

        countDown.StopCountDown();
    }

    /// <summary>
    /// Closes the explanation and the picture panel without advancing the question.
    /// </summary>
    public void GotIt()
    {
        explanationBox.GetComponent<EMOpenCloseMotion>().Close();
        pictureHolder.OpenClose(false);

    }

    void ShowCorrect()
    {
        correctAnswers++;

        PreventUserInput();


        // The score reflects the countdown at the moment of selection, because PictureSelect stops
        // the timer first.
        totalScoreThisQuestion = countDown.GetCountDownScore();


        ScoreSystem.Score(totalScoreThisQuestion, null,1.5f,false);

        pictureHolder.OpenClose(false);
    }

    public void NextQuestion()
    {
     

        questionCount--;

        FinishedMoveOutMinigame();

     
    }

   
    /// <summary>
    /// answer is the clicked slot index, and only the slot holding picture1 is correct; with
    /// answerIndex [2,0,3,1], only 2 is correct.
    /// </summary>
    public void PictureSelect(int answer)
    {
        countDown.StopCountDown();
        if (answer == answerIndex[0])
        {
            ShowCorrect();
        }
        else
        {
            ShowIncorrect("Wrong",currentQuestion.explanation);
        }
    }
}
