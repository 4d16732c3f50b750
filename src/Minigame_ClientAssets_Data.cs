/*
 * Serializable question data: each entry holds the expected answer, the texts for the wrong and
 * right markers, and an explanation. GetQuestion returns null on an empty list; otherwise it
 * returns the entry that QuestionIndexes maps QuestionIndex to.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MinigameQuestionClientAssets
{
    public string answer;
    public string wrong;
    public string right;
    public string explanation;
}

[System.Serializable]
public class Minigame_ClientAssets_Data : Minigame_data_base
{
    public List<MinigameQuestionClientAssets> questions = new List<MinigameQuestionClientAssets>();

    public override uint NumberOfQuestions()
    {
        return (uint)questions.Count;
    }

    public MinigameQuestionClientAssets GetQuestion()
    {
        if (questions.Count == 0)
            return null;
        return questions[QuestionIndexes[QuestionIndex]];
    }
}
