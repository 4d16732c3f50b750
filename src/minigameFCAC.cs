/*
 * Runs a conversation quiz over a 3D scene. SetQuestionData fetches the current FCAC question,
 * places the next scene and shows the first part's question in speech bubble 0. A timer-driven
 * state machine in Update reveals shuffled answer buttons after a delay, lowers the offered score
 * while the player waits, and after a correct part brings up the next part's question.
 * AnswerButton compares the pressed slot with the correct answer's slot. The last part answered
 * correctly, or any wrong answer, opens an explanation panel. NextQuestion either advances the
 * shared question index or sends the result and leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class minigameFCAC : Minigame
{
    public EMOpenCloseMotion wrongPanel;
    public EMOpenCloseMotion rightPanel;
    public Text wrongPanelText;
    public Text rightPanelText;

    public GameObject sceneObject;
    public Camera thisCamera;

    /// <summary>
    /// Scenes are used in rotation. When testScene is set it replaces them, but the rotation index
    /// still advances.
    /// </summary>
    public Minigame_DAPR_Scene[] scenes;
    Minigame_DAPR_Scene scene;
    public EMOpenCloseMotion sceneOverlay;
    public Minigame_DAPR_Scene testScene;
    int sceneIndex;
    MinigameQuestionFCAC currentQuestion;
    public EMOpenCloseMotion[] answers;
    /// <summary>
    /// Maps answer roles to button slots: entry 0 is the correct answer and entries 1 and 2 are the
    /// wrong ones. After a shuffle to {2,0,1}, the correct text goes on button 2, wrong[0] on
    /// button 0 and wrong[1] on button 1.
    /// </summary>
    int[] answerIndex = new int[] {0,1,2};
    MinigameQuestionFCACConversation part;
    int partIndex;
    /// <summary>
    /// Both counters reset in OnEnable, and NextQuestion compares questionsAsked with
    /// QuestionsToAsk.
    /// </summary>
    int questionsAsked = 0;
    int correctAnswers = 0;

    [Serializable]
    public class MinigameFCACSpeechBubble
    {
        public Text speechText;
        public EMOpenCloseMotion bubble;
    }
    public MinigameFCACSpeechBubble[] speechBubble;

    public EMOpenCloseMotion scoreObject;
    public Text scoreText;
    int score;
    float showQuestionTime = 2.0f;
    float showCorrectTime = 2.0f;
    float showNextTime = 2.0f;
    /// <summary>
    /// Flow runs showAnswer to waitAnswer when the answers appear. After a correct part that is not
    /// the last, it runs showCorrect, then showNext, then back to showAnswer.
    /// </summary>
    enum State
    {
        waitAnswer,
        showCorrect,
        showNext,
        showAnswer
    }

    State state;
    float timer;
    public Color scoreColorFrom = Color.green;
    public Color scoreColorTo = Color.red;
    float scoreMax = 100.0f;
    float scoreMin = 10.0f;
    /// <summary>
    /// The offered score falls from scoreMax to scoreMin over scoreTime seconds of waiting.
    /// </summary>
    float scoreTime = 10.0f;

    void Awake ()
    {
        base.Awake();
    }

    void Start()
    {
        Debug.Log("Number of Questions " + MinigameQuestionsData.Instance.GetQuestionCount());

        // Start loads only the first question; later ones come through GotoNextQuestion.
        SetQuestionData();

        wrongPanel.gameObject.SetActive(true);
        rightPanel.gameObject.SetActive(true);
        scoreObject.gameObject.SetActive(true);
    }

    void OnEnable()
    {
        base.OnEnable();
        questionsAsked = 0;
        correctAnswers = 0;
        sceneObject.SetActive(true);
    }

    void OnDisable()
    {
        sceneObject.SetActive(false);
    }

    void Update ()
    {
        switch (state) {
            case State.showAnswer:
                timer += Time.deltaTime;
                // Once showQuestionTime passes, the answers appear and timing restarts from 0 for
                // the score decay.
                if(timer > showQuestionTime)
                {
                    ShowAnswers();
                    state = State.waitAnswer;
                    timer = 0.0f;
                }
                break;
            // Reopens the question bubble after showNextTime, and the answers follow after
            // showQuestionTime.
            case State.showNext:
                timer += Time.deltaTime;
                if(timer > showNextTime)
                {
                    timer = 0.0f;
                    speechBubble[0].bubble.OpenClose(true);
                    state = State.showAnswer;
                }
                break;
            case State.waitAnswer:
                timer += Time.deltaTime;
                // Example: 5 seconds into a 10-second scoreTime gives t = 0.5, a score of
                // (int)Lerp(100, 10, 0.5) = 55, and a color halfway from green to red. From 10
                // seconds on, the score stays at 10.
                float t = Mathf.Clamp(timer, 0, scoreTime) / scoreTime;
                score = (int)Mathf.Lerp(scoreMax, scoreMin, t);
                scoreObject.GetComponentInChildren<Image>().color = Color.Lerp(scoreColorFrom, scoreColorTo, t);
                scoreText.text = "+" + score;
                break;
            // ShowCorrect resets the timer, which showNext then measures.
            case State.showCorrect:
                timer += Time.deltaTime;
                if(timer > showCorrectTime)
                {
                    ShowCorrect();
                    state = State.showNext;
                }
                break;
        }
    }

    public void SetQuestionData()
    {
        // Without a questions-data instance, currentQuestion keeps its earlier value, or stays
        // null so nothing happens.
        if (MinigameQuestionsData.Instance != null) {
            currentQuestion = GameDataJSON_Data.data.minigame_FCAC.GetQuestion();
        }

        if (currentQuestion != null) {
            questionsAsked++;
            wrongPanel.OpenClose (false);
            rightPanel.OpenClose (false);
            scoreObject.OpenClose (false);
            partIndex = 0;
            // Every question starts at its first part, so the part list must not be empty.
            part = currentQuestion.part[partIndex];

            if(testScene)
            {
                scene = testScene;
            }
            else
            {
                scene = scenes[sceneIndex];
            }

            scene.Begin();
            ++sceneIndex;
            // With 3 scenes the index runs 0, 1, 2, 0.
            sceneIndex %= scenes.Length;

            DisableAnswers();
            // Shuffles the answer slots and puts the first part's question into bubble 0.
            ShowCorrect();
            state = State.showAnswer;
            sceneOverlay.OpenClose(false);
        }
    }

    /// <summary>
    /// Wrong answer i goes to slot answerIndex[i + 1], so a part can hold at most two wrong
    /// answers.
    /// </summary>
    void ShowAnswers()
    {
        timer = 0.0f;
        scoreObject.OpenClose(true);
        answers[answerIndex[0]].GetComponentInChildren<Text>().text = part.correct.answer;
        answers[answerIndex[0]].OpenClose(true);

        for(int i = 0; i < part.wrong.Count; ++i)
        {
            Answer_Explain wrong = part.wrong[i];
            answers[answerIndex[i + 1]].GetComponentInChildren<Text>().text = wrong.answer;
            answers[answerIndex[i + 1]].OpenClose(true);
        }
    }

    void ShowCorrect()
    {
        timer = 0.0f;
        // Called each time a part's question is shown, so every part gets a fresh layout of answer
        // slots.
        answerIndex = QuizQuestionsData.ShuffleArray2(answerIndex);
        speechBubble[0].bubble.OpenClose(true);
        speechBubble[1].bubble.OpenClose(false);
        speechBubble[0].speechText.text = part.question;
    }

    void DisableAnswers()
    {
        for(int k = 0; k < answers.Length; ++k)
        {
            answers[k].OpenClose(false);
        }

        scoreObject.OpenClose(false);
    }

    public void AnswerButton(int answer)
    {
        scoreObject.OpenClose(false);
        // The answer is right exactly when the pressed button is the slot that ShowAnswers gave
        // the correct answer.
        if(answer == answerIndex[0])
        {
            ++partIndex;
            // Awards the score last computed in waitAnswer, the value shown when the button was
            // pressed.
            ScoreSystem.Score(score, null, 1.5f, false);

            // While parts remain, the chosen answer is echoed in bubble 1, and after
            // showCorrectTime the next part's question follows.
            if (partIndex < currentQuestion.part.Count) {
                part = currentQuestion.part [partIndex];
                // A null part entry skips the rest of this question.
                if (part != null) {
                    DisableAnswers();
                    speechBubble[1].speechText.text = answers[answer].GetComponentInChildren<Text>().text;
                    speechBubble[0].bubble.OpenClose(false);
                    speechBubble[1].bubble.OpenClose(true);
                    state = State.showCorrect;
                    timer = 0.0f;
                } else {
                    NextQuestion ();
                }
            }
            else
            {
                // The last part answered correctly shows its explanation and counts one correct
                // answer for the whole question.
                DisableAnswers();

                speechBubble[0].bubble.OpenClose(false);
                speechBubble[1].bubble.OpenClose(false);
                rightPanelText.text = part.correct.explain;
                rightPanel.OpenClose(true);
                correctAnswers++;
            }
        }
        else
        {
            DisableAnswers();
            speechBubble[0].bubble.OpenClose(false);
            speechBubble[1].bubble.OpenClose(false);

            // The pressed slot is traced back to its wrong-answer role to pick that answer's
            // explanation.
            if(answer == answerIndex[1])
            {
                wrongPanelText.text = part.wrong[0].explain;
            }
            else if(answer == answerIndex[2])
            {
                wrongPanelText.text = part.wrong[1].explain;
            }
            wrongPanel.OpenClose(true);
        }
    }

    /// <summary>
    /// Defers loading the next question until the end of the frame.
    /// </summary>
    IEnumerator WaitNextQuestion()
    {
        yield return new WaitForEndOfFrame();
        SetQuestionData();
        yield return null;
    }

    public void GotoNextQuestion()
    {
        StartCoroutine (WaitNextQuestion ());
    }

    /// <summary>
    /// While fewer than QuestionsToAsk have been asked, the shared index advances and the overlay
    /// opens, and SetQuestionData closes it again. Otherwise the result is sent: 5 asked with 3
    /// correct sends (3, 2).
    /// </summary>
    public void NextQuestion()
    {
        if(questionsAsked < GameDataJSON_Data.data.minigame.QuestionsToAsk)
        {
            GameDataJSON_Data.data.minigame.AdvanceToNextQuestion();
            sceneOverlay.OpenClose(true);
        }
        else
        {
            MinigameSummary.SendResult(correctAnswers, questionsAsked - correctAnswers);
            PanelButtonPressed();
        }
    }
}
