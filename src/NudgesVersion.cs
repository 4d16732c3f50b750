/// <summary>
/// The server's entry for one nudge question set (matched to NudgesQuestionSet.id).
/// </summary>
[System.Serializable]
public class NudgesVersion
{
    public string id;
}
