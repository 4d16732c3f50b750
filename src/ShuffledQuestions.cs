using System.Collections.Generic;

/// <summary>
/// The player's shuffled order of the question groups of every topic round, and how far each
/// round has got through it. Saved, so replays go on through the pool instead of repeating.
/// </summary>
[System.Serializable]
public class ShuffledQuestions
{
    [System.Serializable]
    public class RoundOrder
    {
        public List<int> order = new List<int>();
        public int current;
    }

    [System.Serializable]
    public class TopicOrder
    {
        public uint topicID;
        public List<RoundOrder> rounds = new List<RoundOrder>();
    }

    public List<TopicOrder> topics = new List<TopicOrder>();

    public ShuffledQuestions()
    {
    }

    public ShuffledQuestions(GameDataJSON_Data data)
    {
        if (data == null || data.quiz == null)
            return;
        foreach (QD_Topic topic in data.quiz.topic)
        {
            TopicOrder topicOrder = new TopicOrder { topicID = topic.topicID };
            foreach (Round round in topic.round)
            {
                RoundOrder roundOrder = new RoundOrder();
                int count = (round == null) ? 0 : round.questionGroup.Count;
                for (int n = 0; n < count; n++)
                    roundOrder.order.Add(n);
                roundOrder.order = new List<int>(QuizQuestionsData.ShuffleArray2(roundOrder.order.ToArray()));
                topicOrder.rounds.Add(roundOrder);
            }
            topics.Add(topicOrder);
        }
    }

    /// <summary>
    /// True when this order was made for the same topics, rounds and group counts as data.
    /// </summary>
    public bool ValidateDataStructure(GameDataJSON_Data data)
    {
        if (data == null || data.quiz == null || topics == null || topics.Count != data.quiz.topic.Count)
            return false;
        for (int t = 0; t < topics.Count; t++)
        {
            QD_Topic topic = data.quiz.topic[t];
            if (topics[t].topicID != topic.topicID || topics[t].rounds.Count != topic.round.Length)
                return false;
            for (int r = 0; r < topic.round.Length; r++)
            {
                int count = (topic.round[r] == null) ? 0 : topic.round[r].questionGroup.Count;
                if (topics[t].rounds[r].order.Count != count)
                    return false;
            }
        }
        return true;
    }

    public int GetCurrentQuestionIndex(int topicIndex, int round)
    {
        // Nudge rounds come from the nudge sets, not the course's topics: no order kept for them.
        if (topicIndex >= topics.Count)
            return 0;
        RoundOrder roundOrder = topics[topicIndex].rounds[round];
        if (roundOrder.order.Count == 0)
            return 0;
        return roundOrder.order[roundOrder.current % roundOrder.order.Count];
    }

    public void IncrementCurrentQuestionIndex(int topicIndex, int round)
    {
        RoundOrder roundOrder = topics[topicIndex].rounds[round];
        roundOrder.current++;
        if (roundOrder.current >= roundOrder.order.Count)
            roundOrder.current = 0;
    }

    /// <summary>
    /// Before a round of the topic is played: the groups not asked yet move ahead of the ones
    /// already asked, required groups go before all of them, and the round starts at the top.
    /// </summary>
    public void MoveRequiredQuestionsToTop(GameDataJSON_Data data, int topicIndex)
    {
        QD_Topic topic = data.quiz.topic[topicIndex];
        TopicOrder topicOrder = topics[topicIndex];
        for (int r = 0; r < topicOrder.rounds.Count && r < topic.round.Length; r++)
        {
            RoundOrder roundOrder = topicOrder.rounds[r];
            List<QuestionGroup> groups = topic.round[r].questionGroup;
            int start = (roundOrder.order.Count == 0) ? 0 : roundOrder.current % roundOrder.order.Count;
            List<int> rotated = roundOrder.order.GetRange(start, roundOrder.order.Count - start);
            rotated.AddRange(roundOrder.order.GetRange(0, start));
            roundOrder.order = rotated.FindAll(g => groups[g].required);
            roundOrder.order.AddRange(rotated.FindAll(g => !groups[g].required));
            roundOrder.current = 0;
        }
    }
}
