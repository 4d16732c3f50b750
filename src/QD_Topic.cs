/// <summary>
/// A course topic: its video parts and its rounds (index 0 is round one, 1 is round two).
/// </summary>
[System.Serializable]
public class QD_Topic
{
    public uint topicID;
    public string heading;
    public int round1PassPercent;
    public int round2PassPercent;
    public Round[] round = new Round[0];
    public QD_MediaAsset[] mediaAssets = new QD_MediaAsset[0];
}
