/// <summary>
/// One nudge question set sent with the question data. quiz.extraSettings.courseName names the
/// course it belongs to and quiz.mediaAssets lists its help documents and videos.
/// </summary>
[System.Serializable]
public class NudgesQuestionSet
{
    public string id;
    public string mnemonic;
    public QD_Topics quiz = new QD_Topics();
}
