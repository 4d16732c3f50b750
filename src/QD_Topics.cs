using System.Collections.Generic;

/// <summary>
/// A quiz: the topics of a course, or of a nudge question set (which lists its help media in
/// mediaAssets).
/// </summary>
[System.Serializable]
public class QD_Topics
{
    [System.Serializable]
    public class ExtraSettings
    {
        public bool noRoundOne;
        public string courseName;
    }

    public List<QD_Topic> topic = new List<QD_Topic>();
    public ExtraSettings extraSettings;
    public Branding branding;
    public List<QD_NudgeMediaAsset> mediaAssets;

    public bool IsTopicValid(uint topicID)
    {
        return topic != null && topic.Exists(t => t.topicID == topicID);
    }
}
