/*
 * Holds the serialized picture questions; GetQuestion looks up the current one through
 * QuestionIndexes[QuestionIndex] and returns null when the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Minigame_WBFCA_Data : Minigame_data_base
{
    public List<Minigame_WBFCA_Question> questions = new List<Minigame_WBFCA_Question>();
    public override uint NumberOfQuestions()
    {
        return (uint)questions.Count;
    }

    public Minigame_WBFCA_Question GetQuestion()
    {
        if (this.questions.Count > 0)
            return this.questions[QuestionIndexes[QuestionIndex]];
        return null;
    }
}
