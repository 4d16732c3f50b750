/// <summary>
/// The body of a refused sign-in (401), such as after a password change.
/// </summary>
[System.Serializable]
public class FailSessionTokenData
{
    public string error = string.Empty;
}
