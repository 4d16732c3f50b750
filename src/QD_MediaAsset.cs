/// <summary>
/// One part of a topic's video with its subtitles. A Video_url_length of 0 or an empty md5 skips
/// that check of the downloaded file.
/// </summary>
[System.Serializable]
public class QD_MediaAsset
{
    public string video_url;
    public string video_download_url;
    public string video_download_HQ_url;
    public string subtitles_url;
    public string subtitles_url_md5;
    public string Video_md5;
    public long Video_url_length;
}
