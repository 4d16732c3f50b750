/*
 * Serializable data for the ABC minigame. Each question is a list of conversation parts, and each
 * part has one question, one correct answer and a list of wrong explained answers. GetQuestion
 * returns null when no questions are loaded.
 */
using System.Collections.Generic;

[System.Serializable]
public class MinigameQuestionABCConversation
{
    public uint uniqueID;
    public string question;
    public Answer_Explain correct;
    public List<Answer_Explain> wrong = new List<Answer_Explain>();
}
[System.Serializable]
public class MinigameQuestionABC
{
    public List<MinigameQuestionABCConversation> part = new List<MinigameQuestionABCConversation>();
}
[System.Serializable]
public class Minigame_ABC_Data : Minigame_data_base
{
    public MinigameQuestionABC[] questions = new MinigameQuestionABC[0];

    public override uint NumberOfQuestions()
    {
        return (uint)questions.Length;
    }

    public MinigameQuestionABC GetQuestion()
    {
        if (questions.Length == 0)
            return null;
        // QuestionIndex goes through the inherited QuestionIndexes order, so questions come out in
        // that order and not in array order.
        return questions[QuestionIndexes[QuestionIndex]];
    }
}
