using System.Collections.Generic;

[System.Serializable]
public class Round
{
    public List<QuestionGroup> questionGroup = new List<QuestionGroup>();

    /// <summary>
    /// Every alternative of every group, as the all-alternatives debug mode plays them.
    /// </summary>
    public int CountQuestionsIncludingAlts()
    {
        int count = 0;
        foreach (QuestionGroup group in questionGroup)
        {
            count += group.question.Count;
        }
        return count;
    }
}
