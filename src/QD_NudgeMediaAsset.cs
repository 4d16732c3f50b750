/// <summary>
/// A help document (pdf_url) or video of a nudge question set, listed under its topic.
/// </summary>
[System.Serializable]
public class QD_NudgeMediaAsset
{
    public string topic;
    public string pdf_url;
    public string video_normal_url;
    public string subtitles_url;
}
