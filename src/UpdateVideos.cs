/// <summary>
/// The player's choice about downloading videos without WiFi.
/// </summary>
public class UpdateVideos
{
    public static UpdateVideos instance = new UpdateVideos();

    public bool dontWantWIFI = false;

    /// <summary>
    /// Answer of the no-WiFi warning: retry keeps waiting for WiFi, the other button ("Continue
    /// Without Wifi") lets downloads go on over mobile data.
    /// </summary>
    public void RetryWIFI(bool retry)
    {
        if (!retry)
        {
            dontWantWIFI = true;
        }
    }
}
