/// <summary>
/// The body of a failed server reply.
/// </summary>
[System.Serializable]
public class FailData
{
    public string error = string.Empty;
    public string status = string.Empty;
    public string code;
    public string username;
}
