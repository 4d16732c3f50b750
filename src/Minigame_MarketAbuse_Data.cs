/*
 * Holds the loaded market abuse questions and returns the current one, or null when the list is
 * empty.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class MinigameQuestionMarketAbuse
{
    public string answer;
    public string wrong;
    public string right;
    public string explanation;
    
}

[Serializable]
public class Minigame_MarketAbuse_Data : Minigame_data_base
{
    public List<MinigameQuestionMarketAbuse> questions = new List<MinigameQuestionMarketAbuse>();

    public override uint NumberOfQuestions()
    {
        return (uint)questions.Count;
    }

    // Get question at current index
    public MinigameQuestionMarketAbuse GetQuestion()
    {
        if (questions.Count == 0)
            return null;

        // The current index is first mapped through QuestionIndexes, and the result picks the
        // entry from questions.
        return questions[QuestionIndexes[QuestionIndex]];
    }
}
