using System.Collections.Generic;

/// <summary>
/// Alternatives of one question; a round asks one of them at random. Required groups are asked
/// first in their round (see ShuffledQuestions.MoveRequiredQuestionsToTop).
/// </summary>
[System.Serializable]
public class QuestionGroup
{
    public uint questionID;
    public bool required;
    public List<QD_Question> question = new List<QD_Question>();
}
