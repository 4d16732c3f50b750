/// <summary>
/// Topic progression of the course: which topic is being played (kept in the saved data), which
/// comes next, the minigame and nudge topics, replays of finished topics, and the course result.
/// </summary>
public static class ComplianceGame
{
    static uint CurrentTopicID
    {
        get => (uint)GeneralData.savedData.topicID;
        set => GeneralData.savedData.topicID = (int)value;
    }

    static bool HasMinigame => GameDataJSON_Data.data != null && GameDataJSON_Data.data.minigame != null;

    /// <summary>
    /// In nudge mode every score entry is one of the nudge tables.
    /// </summary>
    public static bool IsNudge(uint topicID)
    {
        return NudgeData.IsNudgeMode() && System.Enum.IsDefined(typeof(NudgeData.TableType), (int)topicID);
    }

    public static bool IsMinigameTopic(uint topicID)
    {
        return HasMinigame && GameDataJSON_Data.data.minigame.topicID == topicID;
    }

    public static bool IsTopicValid(uint topicID)
    {
        return IsNudge(topicID) || IsMinigameTopic(topicID) || QuizQuestionsData.IsTopicValid(topicID);
    }

    /// <summary>
    /// The debug option "Always Pass" passes the course; otherwise every topic (the minigame too,
    /// when played) must be passed.
    /// </summary>
    public static bool HasPlayerPassedAllTopics()
    {
        if (GeneralData.debugInfo.bAlwaysPass)
        {
            return true;
        }
        int topics = GeneralData.ScoreEntry_CountTopics();
        return topics > 0 && GeneralData.ScoreEntry_CountTopicsPassed() == topics;
    }

    public static bool MinigamePassed()
    {
        return HasMinigame && GeneralData.ScoreEntry_IsPassed_BytopicID(GameDataJSON_Data.data.minigame.topicID);
    }

    public static uint GetCurrentTopicID()
    {
        return CurrentTopicID;
    }

    /// <summary>
    /// Quiz topics also move the quiz to that topic; the minigame has no quiz topic.
    /// </summary>
    public static void SetTopicByID(uint topicID)
    {
        CurrentTopicID = topicID;
        if (QuizQuestionsData.GetTopicIndexFromTopicID(topicID) != -1)
        {
            QuizQuestionsData.SetTopicByID(topicID);
        }
    }

    /// <summary>
    /// Called before replaying a finished topic: keeps the topic the player had got to, so the
    /// course carries on from there. A second replay keeps the first one's topic.
    /// </summary>
    public static void RememberCurrentTopicID()
    {
        if (!ReplayingTopic())
        {
            GeneralData.savedData.rememberedTopic = QuizQuestionsData.GetTopicIndex();
        }
    }

    public static bool ReplayingTopic()
    {
        return GeneralData.savedData.rememberedTopic != -1;
    }

    /// <summary>
    /// Runs after QuizQuestionsData.CalculateNextTopicIndex. Ends any replay (returning to the
    /// remembered topic when every topic is done), then makes the next topic current: the first
    /// unfinished quiz topic, else the minigame when it is played, else the quiz topic in place.
    /// Nudge mode plays no topics and stays on the total table.
    /// </summary>
    public static void RecalcualteNextTopicID()
    {
        if (NudgeData.IsNudgeMode())
        {
            CurrentTopicID = (uint)NudgeData.TableType.total;
            return;
        }
        if (ReplayingTopic())
        {
            if (QuizQuestionsData.GetNextTopicIndex() == -1)
            {
                QuizQuestionsData.SetTopicIndex(GeneralData.savedData.rememberedTopic);
            }
            GeneralData.savedData.rememberedTopic = -1;
        }
        uint next = QuizQuestionsData.GetNextTopicID();
        if (next == uint.MaxValue)
        {
            if (GeneralData.DoWePlayTheMinigame())
            {
                next = GameDataJSON_Data.data.minigame.topicID;
            }
            else
            {
                next = QuizQuestionsData.AreQuestionsLoaded() ? QuizQuestionsData.GetCurrentTopicID() : CurrentTopicID;
            }
        }
        CurrentTopicID = next;
    }

    /// <summary>
    /// Debug: marks every topic passed or not (only offline and sales builds keep it).
    /// </summary>
    public static void PassAllTopics(bool pass)
    {
        GeneralData.PassAllTopics(pass);
    }
}
