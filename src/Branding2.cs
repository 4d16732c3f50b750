/// <summary>
/// Customer and reseller logos sent with the question data. Either logo may be missing.
/// </summary>
[System.Serializable]
public class Branding2
{
    [System.Serializable]
    public class Logo
    {
        public string small;
        public string large;
    }

    [System.Serializable]
    public class Owner
    {
        public Logo logo;
    }

    public Owner customer = new Owner();
    public Owner reseller = new Owner();
}
