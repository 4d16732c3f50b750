/// <summary>
/// How many questions the staff debug options make a round ask.
/// </summary>
public enum DebugQuestionMode
{
    Normal,
    None,
    OneQuestion,
    AllQuestions,
    AllQuestionsPlusAlternatives
}
