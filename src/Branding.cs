/// <summary>
/// The quiz's own logo, used when the customer and reseller branding has none.
/// </summary>
[System.Serializable]
public class Branding
{
    public string logo;
}
