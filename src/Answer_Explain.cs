/// <summary>
/// One answer text with the explanation shown for it.
/// </summary>
[System.Serializable]
public class Answer_Explain
{
    public string answer = string.Empty;
    public string explain = string.Empty;
}
