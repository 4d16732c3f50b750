/*
 * Holds the loaded fraud questions and returns the current one, or null when there are none.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class MinigameQuestionFraud
{
    public string answer;
    public string wrong;
    public string right;
    public string explanation;
    
}

[Serializable]
public class Minigame_Fraud_Data : Minigame_data_base
{
    public List<MinigameQuestionFraud> questions = new List<MinigameQuestionFraud>();

    public override uint NumberOfQuestions()
    {
        return (uint)questions.Count;
    }

    // Get question at current index
    public MinigameQuestionFraud GetQuestion()
    {
        if (questions.Count == 0)
            return null;

        // The current index is mapped through QuestionIndexes before the list is read.
        return questions[QuestionIndexes[QuestionIndex]];
    }
}
