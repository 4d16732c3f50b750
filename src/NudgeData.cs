using System;
using System.Collections.Generic;

/// <summary>
/// Nudge mode (the "nudges" course): a few questions a day by spaced repetition. A question answered
/// right comes back after 1, 2, 4, 8... days (up to 64), one answered wrong comes back the next
/// day. Each day's questions (those due, then new ones up to maxQuestionTotal) are played in rounds
/// of questionsPerRound. Day 0 is a Monday; the day count is kept in the saved data, follows the
/// calendar once per run, and is moved by NudgeDebug to simulate days and weeks.
/// </summary>
public static class NudgeData
{
    // Leaderboard tables, also the topic IDs of the nudge score entries.
    public enum TableType { total, lifetime, month, streak, week }

    [Serializable]
    public class Question
    {
        public uint ID;          // question group id in its topic
        public uint topicID;
        public string course;
        public string topic;
        public int repeat;       // right answers in a row
        public int day;          // day it is due
        public int answered = -1; // day it was last answered
    }

    [Serializable]
    public class QuestionList
    {
        public List<Question> available = new List<Question>(); // never asked yet
        public List<Question> asked = new List<Question>();
    }

    public class RoundGroup
    {
        public List<Question> questions = new List<Question>();
    }

    [Serializable]
    public class SaveData
    {
        public int day;
        public long startTicks;      // date of day 0
        public long lastPlayedTicks;
        public long weekDisplayTicks;
        public QuestionList questionList;
        public List<List<QuizQuestionsGame.AnswerResult>> singleTopicStats;
    }

    public static int Table = 0;
    public static int questionsPerRound = 5;
    public static int maxQuestionTotal = 10;
    public static int maxRounds = 2;
    public static int repeatQuestionIndex = 0;

    static List<RoundGroup> rounds;
    static bool followedCalendar = false;

    static SaveData Save => GeneralData.savedData.nudge ?? (GeneralData.savedData.nudge = new SaveData());

    public static bool IsNudgeMode()
    {
        return GeneralData.CourseMnemonic == "nudges";
    }

    public static int day => Save.day;

    /// <summary>
    /// Built from the question data on first use.
    /// </summary>
    public static QuestionList questionList
    {
        get
        {
            if (Save.questionList == null)
            {
                CreateLists(true);
            }
            return Save.questionList;
        }
        set => Save.questionList = value;
    }

    /// <summary>
    /// Today's rounds, built on first use (after moving the day on to today's date).
    /// </summary>
    public static List<RoundGroup> currentRounds
    {
        get
        {
            if (rounds == null)
            {
                if (!followedCalendar)
                {
                    followedCalendar = true;
                    int today = (DateTime.Today - DayZero).Days;
                    if (today > Save.day)
                    {
                        Save.day = today;
                    }
                }
                GetTodaysQuestions(Save.day);
            }
            return rounds;
        }
        set => rounds = value;
    }

    /// <summary>
    /// The Monday the player started nudges on.
    /// </summary>
    static DateTime DayZero
    {
        get
        {
            if (Save.startTicks == 0)
            {
                Save.startTicks = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)).Ticks;
            }
            return new DateTime(Save.startTicks);
        }
    }

    public static DateTime VirtualDateTime => DayZero.AddDays(Save.day);

    // Monday of the current week.
    public static DateTime StartDateTime => VirtualDateTime.AddDays(-(Save.day % 7));

    public static DateTime LastPlayedDateTime
    {
        get => new DateTime(Save.lastPlayedTicks);
        set => Save.lastPlayedTicks = value.Ticks;
    }

    // DateTime.MinValue while no week start is recorded.
    public static DateTime WeekDisplayDateTime
    {
        get => new DateTime(Save.weekDisplayTicks);
        set => Save.weekDisplayTicks = value.Ticks;
    }

    public static string DayOfWeek(int dayIndex)
    {
        return ((System.DayOfWeek)((dayIndex + 1) % 7)).ToString().Substring(0, 3);
    }

    /// <summary>
    /// Every topic nudges can ask from, with its course name: the topics of the nudge question
    /// sets, or the course's own quiz when the sets hold none.
    /// </summary>
    static IEnumerable<KeyValuePair<string, QD_Topic>> Topics()
    {
        var data = GameDataJSON_Data.data;
        if (data == null)
        {
            yield break;
        }
        bool anySet = false;
        if (data.nudges_questions != null)
        {
            foreach (NudgesQuestionSet set in data.nudges_questions)
            {
                if (set.quiz != null && set.quiz.topic != null)
                {
                    foreach (QD_Topic topic in set.quiz.topic)
                    {
                        anySet = true;
                        yield return new KeyValuePair<string, QD_Topic>(set.quiz.extraSettings != null ? set.quiz.extraSettings.courseName : set.mnemonic, topic);
                    }
                }
            }
        }
        if (!anySet && data.quiz != null && data.quiz.topic != null)
        {
            foreach (QD_Topic topic in data.quiz.topic)
            {
                yield return new KeyValuePair<string, QD_Topic>(GeneralData.CourseMnemonic, topic);
            }
        }
    }

    static QD_Topic FindTopic(Question q)
    {
        foreach (KeyValuePair<string, QD_Topic> t in Topics())
        {
            if (t.Key == q.course && t.Value.topicID == q.topicID)
            {
                return t.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// With reset, starts again with every question new; without, only questions not yet in the
    /// lists are added. New questions are due from the current day.
    /// </summary>
    public static void CreateLists(bool reset)
    {
        if (reset || Save.questionList == null)
        {
            Save.questionList = new QuestionList();
        }
        QuestionList lists = Save.questionList;
        foreach (KeyValuePair<string, QD_Topic> t in Topics())
        {
            foreach (Round round in t.Value.round)
            {
                foreach (QuestionGroup group in round.questionGroup)
                {
                    Predicate<Question> same = q => q.course == t.Key && q.topicID == t.Value.topicID && q.ID == group.questionID;
                    if (!lists.available.Exists(same) && !lists.asked.Exists(same))
                    {
                        lists.available.Add(new Question { ID = group.questionID, topicID = t.Value.topicID, course = t.Key, topic = t.Value.heading, day = Save.day });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the rounds of a day: every asked question due by then (earliest first, so a day can
    /// hold more than maxRounds rounds), then new questions while the day has fewer than
    /// maxQuestionTotal. Questions new in the data are added first, and the nudge score tables are
    /// made sure to exist.
    /// </summary>
    public static void GetTodaysQuestions(int forDay)
    {
        CreateLists(false);
        foreach (TableType table in Enum.GetValues(typeof(TableType)))
        {
            GeneralData.AddNewScoreIfDoesNotExist(GeneralData.savedData.scoresList, (uint)table, table.ToString());
            GeneralData.AddNewScoreIfDoesNotExist(GeneralData.savedData.lastPlayedScoresList, (uint)table, table.ToString());
        }
        List<Question> today = questionList.asked.FindAll(q => q.day <= forDay);
        today.Sort((a, b) => a.day.CompareTo(b.day));
        foreach (Question q in questionList.available)
        {
            if (today.Count >= maxQuestionTotal)
            {
                break;
            }
            if (q.day <= forDay)
            {
                today.Add(q);
            }
        }
        rounds = new List<RoundGroup>();
        for (int i = 0; i < today.Count; i += questionsPerRound)
        {
            rounds.Add(new RoundGroup { questions = today.GetRange(i, Math.Min(questionsPerRound, today.Count - i)) });
        }
        repeatQuestionIndex = 0;
    }

    /// <summary>
    /// After the day count moved by the given number of days: builds that day's rounds.
    /// </summary>
    public static void IncrementDay(int days)
    {
        GetTodaysQuestions(Save.day);
    }

    /// <summary>
    /// Takes back the answers of a day: what was answered that day is due that day again.
    /// </summary>
    public static void RemoveRound(int forDay)
    {
        foreach (Question q in questionList.asked)
        {
            if (q.answered == forDay)
            {
                q.day = forDay;
                q.answered = -1;
            }
        }
        rounds = null;
    }

    static Question CurrentQuestion(int round)
    {
        List<Question> questions = currentRounds[round].questions;
        return questions[Math.Min(repeatQuestionIndex, questions.Count - 1)];
    }

    public static QD_Topic GetCurrentTopic(int round)
    {
        return FindTopic(CurrentQuestion(round));
    }

    /// <summary>
    /// The question of the current group; each repeat asks the next alternative wording.
    /// </summary>
    public static QD_Question GetCurrentQuestion(int round)
    {
        Question q = CurrentQuestion(round);
        QD_Topic topic = FindTopic(q);
        if (topic != null)
        {
            foreach (Round r in topic.round)
            {
                QuestionGroup group = r.questionGroup.Find(g => g.questionID == q.ID);
                if (group != null && group.question.Count > 0)
                {
                    return group.question[q.repeat % group.question.Count];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A question is worth the round-one correct score once more for each right answer in a row.
    /// </summary>
    public static int AnswerScore(Question q)
    {
        return ScoreSystem.scoreValues.round[0].correct * (q.repeat + 1);
    }

    /// <summary>
    /// Scores an answer and schedules the question again. maxScore is the most it could have
    /// scored: its worth plus the full time bonus, which equals that worth.
    /// </summary>
    public static int Answered(Question q, out int maxScore, bool correct)
    {
        int score = AnswerScore(q);
        maxScore = score * 2;
        if (questionList.available.Remove(q))
        {
            questionList.asked.Add(q);
        }
        q.answered = Save.day;
        if (correct)
        {
            q.day = Save.day + (1 << Math.Min(q.repeat, 6));
            q.repeat++;
            return score;
        }
        q.repeat = 0;
        q.day = Save.day + 1;
        return ScoreSystem.scoreValues.round[0].incorrect;
    }

    /// <summary>
    /// Days from the current day to the next one with a question due (0: none is due).
    /// </summary>
    public static int DaysToNextNudge()
    {
        int next = questionList.available.Count > 0 ? Save.day + 1 : int.MaxValue;
        foreach (Question q in questionList.asked)
        {
            if (q.day > Save.day && q.day < next)
            {
                next = q.day;
            }
        }
        return next == int.MaxValue ? 0 : next - Save.day;
    }

    /// <summary>
    /// True when a topic of that course still has questions never asked (QuestionHelp marks its
    /// help material for review).
    /// </summary>
    public static bool FindCourseInAvailable(string course, string topic)
    {
        return questionList.available.Exists(q => q.course == course && q.topic == topic);
    }
}
