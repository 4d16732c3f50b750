/*
 * Serializable data shapes for a multi-part conversation quiz. Each conversation holds a question,
 * one correct Answer_Explain and a list of wrong ones, and each question groups conversations as
 * ordered parts. The data class counts its question array and returns one question through the
 * inherited index list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MinigameQuestionFCACConversation
{
    public uint uniqueID;
    public string question;
    public Answer_Explain correct;
    public List<Answer_Explain> wrong = new List<Answer_Explain>();
}

[System.Serializable]
public class MinigameQuestionFCAC
{
    public List<MinigameQuestionFCACConversation> part = new List<MinigameQuestionFCACConversation>();
}

[System.Serializable]
public class Minigame_FCAC_Data : Minigame_data_base
{
    public MinigameQuestionFCAC[] questions = new MinigameQuestionFCAC[0];

    public Minigame_FCAC_Data()
    {
    }

    public override uint NumberOfQuestions()
    {
        return (uint)questions.Length;
    }

    public MinigameQuestionFCAC GetQuestion()
    {
        if(questions.Length > 0)
        {
            // QuestionIndexes at position QuestionIndex chooses which array entry is returned. An
            // empty array returns null instead of indexing.
            return questions[QuestionIndexes[QuestionIndex]];
        }

        return null;
    }
}
