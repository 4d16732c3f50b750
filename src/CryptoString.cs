/// <summary>
/// Decoder of the app's encrypted resources (the .enc subtitles). No decoder is provided here:
/// Decrypt decodes nothing and returns null, which the caller treats as no subtitles.
/// </summary>
public static class CryptoString
{
    public static string Decrypt(string encrypted)
    {
        return null;
    }
}
