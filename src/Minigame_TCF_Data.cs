/*
 * Holds the serialized TCF question list, and GetQuestion turns an offset from the current
 * position into a list index through GetQuestionIndex.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Minigame_TCF_Data : Minigame_data_base
{
    public List<Minigame_TCF_Question> questions = new List<Minigame_TCF_Question>();

    public override uint NumberOfQuestions()
    {
        return (uint)questions.Count;
    }
    public Minigame_TCF_Question GetQuestion(int nForwards = 0)
    {
        return questions[GetQuestionIndex(nForwards)];
    }
}
