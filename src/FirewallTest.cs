/// <summary>
/// The result of the last sign-in connection attempt, read by the firewall help panel.
/// </summary>
[System.Serializable]
public class FirewallTest
{
    public string errorText = string.Empty;
}
