using System.Collections.Generic;

/// <summary>
/// One question. The correct answer is slot 0 and wrong answer k is slot k+1. A multi-answer
/// question has numberCorrect above 0: its first numberCorrect slots are all correct (the correct
/// answer, then wrong[0]...). answers, when given, holds the partial-credit flag per slot.
/// </summary>
[System.Serializable]
public class QD_Question
{
    public enum Type
    {
        TrueFalse,
        MultiAnswer1,
        MultiAnswer2,
        MultiAnswer3,
        MultiAnswer4,
        SingleAnswer,
        Undefined
    }

    [System.Serializable]
    public class Answer
    {
        public bool partial;
    }

    public uint uniqueID;
    public string question;
    public Type type = Type.Undefined;
    public Answer_Explain correct = new Answer_Explain();
    public List<Answer_Explain> wrong = new List<Answer_Explain>();
    public List<Answer> answers;
    public int numberCorrect;
    public bool problemQuestion;

    public int GetNumberOfAnswers()
    {
        return 1 + (wrong == null ? 0 : wrong.Count);
    }

    public Answer_Explain GetCorrectAnswer()
    {
        return correct;
    }

    /// <summary>
    /// A slot the question does not have reads as a blank answer.
    /// </summary>
    public Answer_Explain GetWrongAnswer(int index)
    {
        if (wrong == null || index < 0 || index >= wrong.Count)
            return new Answer_Explain();
        return wrong[index];
    }

    /// <summary>
    /// Puts the customer's name in place of %CUSTOMER%. A null name leaves the text as it is.
    /// </summary>
    public void CustomerName(string name)
    {
        if (name != null)
            Replace("%CUSTOMER%", name);
    }

    public void DomainName()
    {
        if (GameDataJSON_Data.data.customer_domain_name != null)
            Replace("%DOMAIN%", GameDataJSON_Data.data.customer_domain_name);
    }

    /// <summary>
    /// Typographic ligatures (as pasted from documents) become plain letters, which every font has.
    /// </summary>
    public void ReplaceLigatures()
    {
        Replace("\uFB00", "ff");
        Replace("\uFB01", "fi");
        Replace("\uFB02", "fl");
        Replace("\uFB03", "ffi");
        Replace("\uFB04", "ffl");
    }

    void Replace(string from, string to)
    {
        question = question?.Replace(from, to);
        Replace(correct, from, to);
        if (wrong != null)
            foreach (Answer_Explain answer in wrong)
                Replace(answer, from, to);
    }

    static void Replace(Answer_Explain answer, string from, string to)
    {
        if (answer == null)
            return;
        answer.answer = answer.answer?.Replace(from, to);
        answer.explain = answer.explain?.Replace(from, to);
    }
}
