/*
 * Keeps the quiz position as static state: the topic index (held in saved data), the round, the
 * question group and the alternative within it, and a list of questions collected for the third
 * round. SetupTopic picks the first uncompleted topic and calls SetRound(0), which reorders
 * required questions and picks a random alternative. AdvanceToNextQuestion then steps through the
 * saved shuffled order. Answer slots are mapped through indexMashup, where answer id 0 is the
 * correct answer and id k is wrong answer k-1. In nudge mode, questions and counts come from
 * NudgeData instead of the topic data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleFirebaseUnity;
using SimpleFirebaseUnity.MiniJSON;
using Newtonsoft.Json;

public class QuizQuestionsData : MonoBehaviour {
    /// <summary>
    /// Set by the first Awake. Any later copy destroys its own GameObject.
    /// </summary>
    public static QuizQuestionsData Instance // Singleton pattern
    { get; private set; }

    /// <summary>
    /// Backed by GeneralData.savedData so the values persist. A RememberedTopic of -1 means none,
    /// and SaveData then stores TopicIndex instead.
    /// </summary>
    static int 	RememberedTopic	{get{ return GeneralData.savedData.rememberedTopic; } set{ GeneralData.savedData.rememberedTopic = value; }}
    static int TopicIndex		{get{ return GeneralData.savedData.topicIndex; } set{ GeneralData.savedData.topicIndex = value; }}
    /// <summary>
    /// Precedence is nudge mode (99), then sales builds (3), then 5 unless extraSettings exists
    /// with noRoundOne set, which gives 10. For example, missing extraSettings gives 5.
    /// </summary>
    public static int MaxQuestionsPerRound
    {
        get
        {
            if (NudgeData.IsNudgeMode())
                return 99;

            if (GeneralData.SalesVersion||GeneralData.SalesVersion_Login)
                return 3;

            if (GameDataJSON_Data.data.quiz.extraSettings == null || GameDataJSON_Data.data.quiz.extraSettings.noRoundOne == false)
                return 5;

            return 10;
        }
    }
    /// <summary>
    /// Stays -1 until SetRound is called. Round value 2 is the third round, which reads
    /// round3Questions instead of topic data.
    /// </summary>
    static int round = -1;
    /// <summary>
    /// Selects which alternative of the current question group is shown.
    /// </summary>
    static int indexIntoQuizQuestionGroup = 0;
	public static	bool	isLoading = false;
	/// <summary>
	/// One row each for 2, 3 and 4 answers, with the row chosen by GetIndexIndex. Each row is a
	/// permutation of answer ids shuffled in place and shared by every question with that answer
	/// count. readonly fixes only the outer array.
	/// </summary>
	private static	readonly int[][] indexMashup = new int[][]{new int[]{0,1},new int[]{0,1,2},new int[]{0,1,2,3}};
	private static	int	round3CurrentQuestion = 0;
	private static	List<QD_Question>	round3Questions = new List<QD_Question>();


    /// <summary>
    /// Matched against whole lowercased answer texts by ReshuffleIndexSoSomeAnswersAtBottom.
    /// </summary>
    List<string> alloftheabovePhrases = new List<string>()
    {"all of the above","none of the above","all of these"};


    public static bool IsTopicValid(uint topicID)
    {
        // Prevents reading topic data before any quiz has loaded.
        if (!AreQuestionsLoaded())
            return false;
        return GameDataJSON_Data.data.quiz.IsTopicValid(topicID);
    }

    public static bool AreQuestionsLoaded()
    {
        if (GameDataJSON_Data.data.quiz == null)
            return false;
        if (GameDataJSON_Data.data.quiz.topic == null)
            return false;
        if (GameDataJSON_Data.data.quiz.topic.Count == 0)
            return false;

        return true;        
    }

    public static int GetCurrentRound()
    {
        return round;
    }

    /// <summary>
    /// Outside nudge mode, setting the round also reorders required questions for the current topic
    /// and picks a new random alternative.
    /// </summary>
    public static int SetRound(int roundNumber)
    {
        round = roundNumber;

        if (!NudgeData.IsNudgeMode())
            SetupQuestionsFromTopic();

        return round;
    }

	void Awake() {
        // A second instance, for example one created when a scene reloads, removes its whole
        // object and leaves the first as Instance.
        if (Instance != null) {DestroyImmediate(this.gameObject);	return; }
		Instance = this;
		DontDestroyOnLoad(this.gameObject);
    }

    public static int GetTopicCount()
    {
        if (GameDataJSON_Data.data.quiz != null && GameDataJSON_Data.data.quiz.topic != null)
            return GameDataJSON_Data.data.quiz.topic.Count;
        return 0;
    }

    public void SetupCurrentQuestion()
    {
        SetupQuestionGroupIndex();
    }

    public static void AdvanceTopic()
    {
        // Wraps to 0 past the last topic. Outside nudge mode, SetupTopic's CalculateNextTopicIndex
        // then replaces the value with the first uncompleted topic. The incremented value
        // therefore stays only when every topic is completed.
        TopicIndex++;

        if (TopicIndex >= GetTopicCount())
            TopicIndex = 0;

        SetupTopic();
    }

    public static void SetupTopic()
    {
        CalculateNextTopicIndex();

        ComplianceGame.RecalcualteNextTopicID();

        SetRound(0);
    }

    public bool IsLastTopic()
    {
        // Also true when no topics are loaded, since the count minus one is then -1.
        return ( TopicIndex >= (GetTopicCount()-1) );
    }

    public static int GetTopicIndex()
	{
		return TopicIndex;
	}

    public static void SetTopicIndex(int nIndex)
    {
        // Out-of-range indices are ignored and leave the current topic unchanged.
        if (nIndex >= 0 && nIndex < GetTopicCount())
            TopicIndex = nIndex;
    }

    public static void SetTopicByID(uint topicID)
    {
        for(int n=0; n<GetTopicCount(); n++)
        {
            if (GameDataJSON_Data.data.quiz.topic[n].topicID == topicID)
            {
                TopicIndex = n;
                return;
            }
        }
        // An unknown ID leaves TopicIndex unchanged.
        Debug.Assert(false);
    }

    public static void SaveData()
    {
        // A remembered topic is saved in preference to the current one.
        if (RememberedTopic != -1)
            playerPrefsLoadSave.SetInt("topicIndex", RememberedTopic);
        else
            playerPrefsLoadSave.SetInt("topicIndex", TopicIndex);
    }

    public static void DeleteSaveData()
    {
        playerPrefsLoadSave.DeleteKey("topicIndex");
    }

    public static void CalculateNextTopicIndex()
    {
        // Leaves TopicIndex unchanged in nudge mode or when every topic is completed.
        if(!NudgeData.IsNudgeMode())
            for (int n = 0; n < GetTopicCount(); n++)
            {
                if (!GeneralData.IsCompleted(GameDataJSON_Data.data.quiz.topic[n].topicID))
                {
                    TopicIndex = n;
                    break;
                }
            }
    }

    //---------------------------------------------------
    public static int GetNextTopicIndex()
    {
        // Returns -1 when every topic is completed or none are loaded. GetNextTopicID turns -1
        // into uint.MaxValue.
        for (int n = 0; n < GetTopicCount(); n++)
        {
            if (!GeneralData.IsCompleted(GameDataJSON_Data.data.quiz.topic[n].topicID))
            {
                return n;
            }
        }

        return -1;
    }

    //---------------------------------------------------
    public static uint GetNextTopicID()
    {
        int n = GetNextTopicIndex();
        if (n != -1)
            return GameDataJSON_Data.data.quiz.topic[n].topicID;

        return uint.MaxValue;
    }

    //---------------------------------------------------
    public static int GetQuestionGroupIndex()
    {
        // The third round walks its own list. Other rounds ask the saved shuffled order for the
        // group index of this topic and round.
        if (round == 2)
        {
            return round3CurrentQuestion;
        }

        if (GeneralData.savedData == null)
        {
            Debug.LogError("GeneralData.savedData == null");
            return 0;
        }

        return GeneralData.savedData.shuffledQuestionsData.GetCurrentQuestionIndex(TopicIndex, round);
    }

    public static QD_Topic GetCurrentTopic()
    {
        // Returns null when TopicIndex is past the list, or in nudge mode when no welcome instance
        // exists or the round is beyond the nudge rounds.
        if(!NudgeData.IsNudgeMode())
        {
            if (TopicIndex < GameDataJSON_Data.data.quiz.topic.Count)
                return GameDataJSON_Data.data.quiz.topic[TopicIndex];
        }
        else if (Continue_Welcome.instance != null && GeneralData.Round < NudgeData.currentRounds.Count)
        {
            return (NudgeData.GetCurrentTopic(round));
        }

        return null;
    }

    public static QD_Topic GetTopicFromTopicID(uint topicID)
    {
        for(int n=0;n<GetTopicCount();n++)
        {
            if(GameDataJSON_Data.data.quiz.topic[n].topicID==topicID)
            {
                return GameDataJSON_Data.data.quiz.topic[n];
            }
        }
        return null;
    }

	public static int GetTopicIndexFromTopicID(uint topicID)
	{
		for(int n=0;n<GetTopicCount();n++)
		{
			if(GameDataJSON_Data.data.quiz.topic[n].topicID==topicID)
			{
				return n;
			}
		}
		return -1;
	}

    public static string GetCurrentTopicHeading()
    {
        // Has no bounds check. The overload below returns placeholder text for an index that is
        // too large.
        return GameDataJSON_Data.data.quiz.topic[TopicIndex].heading;
    }

    public static string GetCurrentTopicHeading(int nIndex)
    {
        if(nIndex>=GetTopicCount())
        {
            return "<Data Error 7 ("+GetTopicCount()+")>";
        }

        return GameDataJSON_Data.data.quiz.topic[nIndex].heading;
    }

    public static uint GetCurrentTopicID()
    {
        // Returns 0 when TopicIndex is past the topic list.
        if (TopicIndex >= GameDataJSON_Data.data.quiz.topic.Count)
            return 0;
		return GameDataJSON_Data.data.quiz.topic[TopicIndex].topicID;
    }

    public static uint GetTopicID(int nIndex)
    {
        return GameDataJSON_Data.data.quiz.topic[nIndex].topicID;
        
    }

    public static int GetQuestionsPerRound(int roundNumber)
    {
        int questionCount = GetCurrentTopicQuestionCountForRound(roundNumber);

        // Clamps only outside debug question modes. For example, 8 groups with a maximum of 5
        // gives 5.
        if (GeneralData.debugInfo.debugQuestionMode == DebugQuestionMode.None
            && (questionCount > MaxQuestionsPerRound))
        {
            questionCount = MaxQuestionsPerRound;
        }

        return questionCount;
    }

    public static int GetQuestionsPerRound()
    {
        return GetQuestionsPerRound(GetCurrentRound());
    }

    public int GetCurrentTopicQuestionCount()
    {
        return GetCurrentTopicQuestionCountForRound(GetCurrentRound());
    }

    public static int GetCurrentTopicQuestionCountForRound(int roundNumber, bool allowDebug = true)
    {
        // The third round counts collected questions. AllQuestionsPlusAlternatives counts every
        // alternative when allowDebug is set. OneQuestion gives 1 whether or not allowDebug is
        // set. Otherwise the count is the number of groups.
        if (!NudgeData.IsNudgeMode())
        {
            if (roundNumber == 2)
            {
                return GetNumberofRound3Questions();
            }

            QD_Topic currentTopic = GetCurrentTopic();

            if (currentTopic != null)
            {
                Round round = currentTopic.round[roundNumber];

                if (allowDebug && GeneralData.debugInfo.debugQuestionMode == DebugQuestionMode.AllQuestionsPlusAlternatives)
                {
                    return round.CountQuestionsIncludingAlts();
                }
                if (GeneralData.debugInfo.debugQuestionMode == DebugQuestionMode.OneQuestion)
                {
                    return 1;
                }
                return round.questionGroup.Count;
            }
        }
        else
        {
            // Logs first when the round is past the nudge rounds, then reads that round's question
            // count.
            if (round >= NudgeData.currentRounds.Count)
                Debug.LogError("round >= NudgeData.currentRounds.Count");
            return NudgeData.currentRounds[round].questions.Count;
        }

        return 0;
    }

    static int CountTopicQuestionsIncludingAlts()
    {
        int questionCount = 0;

        Round round = GetCurrentTopic().round[GetCurrentRound()];

        foreach (QuestionGroup group in round.questionGroup)
        {
            questionCount += group.question.Count;
        }

        return questionCount;
    }

    public int GetCurrentQuestionIDAndIndex(out int index)
    {
        int roundNumber = GetCurrentRound();

        // Third-round questions are not stored in groups, so both outputs are -1. A negative round
        // (-1 before SetRound) is treated as round 0.
        if (roundNumber == 2)
        {
            index = -1;
            return -1;
        }


        if (roundNumber < 0)
            roundNumber = 0;

        QD_Topic topic =GetCurrentTopic();
        Round       round = topic.round[roundNumber];

        QuestionGroup questionGroup = round.questionGroup[GetQuestionGroupIndex()];
        index = indexIntoQuizQuestionGroup;
        return (int)questionGroup.questionID;
    }

    public QuestionGroup GetCurrentQuestionGroup()
    {
        int roundNumber = GetCurrentRound();

        if (roundNumber == 2)
        {
            return null;
        }


        if (roundNumber < 0)
            roundNumber = 0;

        QD_Topic topic = GetCurrentTopic();
        Round round = topic.round[roundNumber];

        QuestionGroup questionGroup = round.questionGroup[GetQuestionGroupIndex()];

        // Resets an alternative index that the group is too short for.
        if (indexIntoQuizQuestionGroup >= questionGroup.question.Count)
        {
            indexIntoQuizQuestionGroup = 0;
            Debug.LogError("indexIntoQuizQuestionGroup=" + indexIntoQuizQuestionGroup + " qg.question.Count = " + questionGroup.question.Count);
        }

        return questionGroup;
    }
    
    public QD_Question GetCurrentQuestion()
    {
        if (!NudgeData.IsNudgeMode())
        {
            int roundNumber = GetCurrentRound();

            if (roundNumber == 2)
            {
                return GetCurrentRound3Question();
            }


            if (roundNumber < 0)
                roundNumber = 0;

            QD_Topic topic = GetCurrentTopic();
            Round round = topic.round[roundNumber];

            QuestionGroup questionGroup = round.questionGroup[GetQuestionGroupIndex()];

            if (indexIntoQuizQuestionGroup >= questionGroup.question.Count)
            {
                indexIntoQuizQuestionGroup = 0;
            }

            // The short customer name is preferred. The question's text is adjusted for customer,
            // domain and ligatures on every call before it is returned.
            if (GameDataJSON_Data.data.customer_short_name != null)
            {
                questionGroup.question[indexIntoQuizQuestionGroup].CustomerName(GameDataJSON_Data.data.customer_short_name);
            }
            else
            {
                questionGroup.question[indexIntoQuizQuestionGroup].CustomerName(GameDataJSON_Data.data.customer_name);
            }

            questionGroup.question[indexIntoQuizQuestionGroup].DomainName();
            questionGroup.question[indexIntoQuizQuestionGroup].ReplaceLigatures();
            
            return questionGroup.question[indexIntoQuizQuestionGroup];
        }

        return NudgeData.GetCurrentQuestion(round);
    }

    public static string GetCurrentNudgeGUID()
    {
        return string.Empty;
    }

    public NudgeData.Question GetCurrentNudgeQuestion()
    {
        // repeatQuestionIndex selects the question and is incremented by AdvanceToNextQuestion in
        // nudge mode.
        return NudgeData.currentRounds[round].questions[NudgeData.repeatQuestionIndex];
    }

    public uint GetQuestionUniqueID()
    {
        return GetCurrentQuestion().uniqueID;
    }

    public QD_Question DEBUG_GetRound2Question()
    {
        // The first alternative of the first group in round index 1. GetCurrentRound3Question uses
        // it when the third-round list is empty.
        QD_Topic        topic           =   GetCurrentTopic();
        Round           round           =   topic.round[1];
        QuestionGroup   questionGroup   =   round.questionGroup[0];

        return questionGroup.question[0];
    }

    public string GetDontKnowText()
    {
        // Uses the correct answer's explanation, or the first wrong answer's explanation when that
        // is empty.
        if(GetCurrentQuestion().GetCorrectAnswer().explain!=string.Empty )
            return GetCurrentQuestion().GetCorrectAnswer().explain;
        return GetCurrentQuestion().GetWrongAnswer(0).explain;
    }

    public string GetCorrectAnswerText()
    {
        return GetCurrentQuestion().GetCorrectAnswer().answer;
    }

    public static int GetIndexIntoQuizQuestionGroup()
    {
        if (GetCurrentRound() == 2)
            return round3CurrentQuestion;
        return indexIntoQuizQuestionGroup;
    }

    public void AdvanceToNextQuestion()
    {
        // Nudge mode only moves to the next nudge question. The third round cycles its list.
        if (NudgeData.IsNudgeMode())
        {
            NudgeData.repeatQuestionIndex++;
        }
        else
        {
            if (GetCurrentRound() == 2)
            {
                AdvanceRound3QuestionCounter();
                return;
            }

            QuestionGroup qg = GetCurrentQuestionGroup();
            // In AllQuestionsPlusAlternatives mode, every alternative of a group is shown before
            // the next group. SetupQuestionGroupIndex returns early in that mode, so this counter
            // is kept.
            if (qg != null && GeneralData.debugInfo.debugQuestionMode == DebugQuestionMode.AllQuestionsPlusAlternatives)
            {
                indexIntoQuizQuestionGroup++;
                if (indexIntoQuizQuestionGroup >= qg.question.Count)
                {
                    indexIntoQuizQuestionGroup = 0;
                    GeneralData.savedData.shuffledQuestionsData.IncrementCurrentQuestionIndex(TopicIndex, round);
                }
            }
            else
            {
                // Moves to the next group in the saved order. SetupQuestionGroupIndex then picks a
                // random alternative within it.
                GeneralData.savedData.shuffledQuestionsData.IncrementCurrentQuestionIndex(TopicIndex, round);
            }

            SetupQuestionGroupIndex();
        }
    }

    public static void ShuffleIndexMashup()
    {
        // In this debug mode the rows keep their current order, which is 0, 1, 2… until they are
        // first shuffled.
        if (GeneralData.debugInfo.debugQuestionMode == DebugQuestionMode.AllQuestionsPlusAlternatives)
            return;

        indexMashup[0] = ShuffleArray2(indexMashup[0]);
        indexMashup[1] = ShuffleArray2(indexMashup[1]);
        indexMashup[2] = ShuffleArray2(indexMashup[2]);
    }

    

    //---------------------------------------------------
    static void SetupQuestionGroupIndex()
    {
        // Picks a random alternative in the current group. It resets to 0 for the third round and
        // leaves the counter alone in the all-alternatives debug mode.
        if (!NudgeData.IsNudgeMode())
        {
            int roundNumber = GetCurrentRound();

            if (roundNumber == 2)
            {
                indexIntoQuizQuestionGroup = 0;
                return;
            }

            if (GeneralData.debugInfo.debugQuestionMode == DebugQuestionMode.AllQuestionsPlusAlternatives)
                return;

            int questionGroupIndex = GetQuestionGroupIndex();

            Round groupRound = GetCurrentTopic().round[roundNumber];

            int questionGroupLength = groupRound.questionGroup[questionGroupIndex].question.Count;

            // The integer Range excludes its upper bound, so a group of 3 yields 0, 1 or 2.
            indexIntoQuizQuestionGroup = UnityEngine.Random.Range(0, questionGroupLength);
        }
    }

    //---------------------------------------------------
    int GetIndexIndex(QD_Question question)
    {
        // Maps a question to an indexMashup row: 0, 1 or 2 for two, three or four answers. With
        // round one, 3 wrong answers give 3 - 1 = 2. Otherwise 4 answers give 4 - 2 = 2.
        if (!NoRoundOneQuestions())
        {
            // Default (with round 1)
            if (question.wrong == null || question.wrong.Count == 0)
                return question.GetNumberOfAnswers() - 2;
            return question.wrong.Count - 1;
        }

        // NO ROUND 1 OPTION
        return question.GetNumberOfAnswers() - 2;
    }

    //---------------------------------------------------

    public int GetNumberOfAnswers(QD_Question question)
    {
        return question.GetNumberOfAnswers();
    }

    //---------------------------------------------------
    public string DEBUG_GetIndexMashupString(QD_Question question)
    {
        int indexIndex = GetIndexIndex(question);

        string text = "Index Mashup :";
        for (int n = 0; n < indexMashup[indexIndex].Length; n++)
        {
            text += indexMashup[indexIndex][n] + " ";
        }

        return text;
    }

    //---------------------------------------------------
    public void MoveAnswerByIndexToBottom(int index, QD_Question question)
    {
        int indexIndex = GetIndexIndex(question);

        // Swaps the answer at this display slot with the last slot in the shared row, so it
        // appears last for every question with this answer count.
        int targetIndex = indexMashup[indexIndex].Length - 1;   // Go on the bottom

        int fromIndex = index;
        int toIndex = targetIndex;

        // SWAP
        int temp = indexMashup[indexIndex][targetIndex];
        indexMashup[indexIndex][toIndex] = indexMashup[indexIndex][fromIndex];
        indexMashup[indexIndex][fromIndex] = temp;
    }

    //------------------------------------------------
    public void ReshuffleIndexSoSomeAnswersAtBottom(QD_Question question)
    {
        int numberOfAnswers = Instance.GetNumberOfAnswers(question);

        // Only questions with more than two answers are checked. n is a display slot, because the
        // text is read through the mashup, and only the first match moves.
        if (numberOfAnswers > 2)
        {
            // Check for "All of the above" phrases
            for (int n = 0; n < numberOfAnswers; n++)
            {
                string answerText = Instance.GetAnswerText(n, question).ToLower();

                if (alloftheabovePhrases.Contains(answerText))
                {
                    Instance.MoveAnswerByIndexToBottom(n, question);
                    break;
                }
            }
        }
    }

    //---------------------------------------------------
    public string GetAnswerText(int index, QD_Question question)
    {
        int indexIndex = GetIndexIndex(question);
        string answerText = "";

        // An out-of-range slot returns an empty string. The warning is logged only when round one
        // is present.
        if (index >= indexMashup[indexIndex].Length)
        {
            if (!NoRoundOneQuestions())
                Debug.LogWarning("Oops off the end indexIndex=" + indexIndex + " index=" + index + " indexMashup[indexIndex].Length = " + indexMashup[indexIndex].Length);
            return answerText;
        }

        // For example, with row {2,0,1}, slot 0 shows wrong answer 1 and slot 1 shows the correct
        // answer.
        if (indexMashup[indexIndex][index] == 0)
        {
            return question.GetCorrectAnswer().answer;
        }
        else
        {
            return question.GetWrongAnswer(indexMashup[indexIndex][index] - 1).answer;
        }
    }

    //---------------------------------------------------
    public string GetAnswerExplanation(int index, QD_Question question)
    {
        int indexIndex = GetIndexIndex(question);

        if (index > indexMashup[indexIndex].Length)
        {
            indexIndex = GetIndexIndex(question);
        }

        // Answer ids 1 to 3 map to wrong answers 0 to 2. The correct answer (id 0) returns
        // "Error".
        switch (indexMashup[indexIndex][index])
        {
            case 0:
                return "Error";
            case 1:
                return question.GetWrongAnswer(0).explain;
            case 2:
                return question.GetWrongAnswer(1).explain;
            case 3:
                return question.GetWrongAnswer(2).explain;
        }
        return "Error";
    }

    public string GetAnswerExplanation(int index)
    {
        return GetAnswerExplanation(index, GetCurrentQuestion());
    }

    public bool IsCorrectAnswer(int answerNumber, QD_Question question)
    {
        // The debug override decides correctness before any mashup lookup.
        if (GeneralData.debugInfo.bAlwaysCorrect)
            return GeneralData.debugInfo.Correct();

        int indexIndex = GetIndexIndex(question);

        // With numberCorrect 0, only id 0 is correct. Otherwise every id below numberCorrect
        // counts as correct, so numberCorrect 2 accepts ids 0 and 1.
        if (question.numberCorrect == 0)
        {
            if (indexMashup[indexIndex][answerNumber] == 0)
            {
                return true;
            }
            return false;
        }
        return indexMashup[indexIndex][answerNumber] < question.numberCorrect;
    }

    public int AnswerIndex(int answerNumber, QD_Question question)
    {
        int indexIndex = GetIndexIndex(question);

        // The inverse of the mashup: returns the display slot that holds the given answer id, or
        // -1 if there is none.
        for (int a = 0; a < question.GetNumberOfAnswers(); a++)
        {
            if (indexMashup[indexIndex][a] == answerNumber)
            {
                return a;
            }
        }

        Debug.LogError("AnswerIndex undefined result");
        return -1;
    }

    public bool IsCorrectAnswer(int answerNumber)
    {
        return IsCorrectAnswer(answerNumber, GetCurrentQuestion());
    }

    public bool IsPartialAnswer(int answerNumber, QD_Question question)
    {
        if (GeneralData.debugInfo.bAlwaysCorrect)
            return false;


        int indexIndex = GetIndexIndex(question);


        // Only single-correct questions that have an answers list can be partial. The answer id
        // indexes that list directly.
        if (question.numberCorrect == 0 && question.answers != null && indexMashup[indexIndex][answerNumber] < question.answers.Count)
        {
            return question.answers[indexMashup[indexIndex][answerNumber]].partial;
        }
        return false;
    }
    public int GetIndexOfCorrectAnswer(QD_Question question)
    {
        int indexIndex = GetIndexIndex(question);

        // Returns the display slot holding id 0, or -1 if no slot holds it.
        for (int i = 0; i < indexMashup[indexIndex].Length; i++)
        {
            if (indexMashup[indexIndex][i] == 0)
                return i;
        }
        return -1;
    }

    public int GetIndexOfCorrectAnswer()
    {
        return GetIndexOfCorrectAnswer(GetCurrentQuestion());
    }

    public static string Serialize(QD_Topics value)
    {
        return JsonConvert.SerializeObject(value, Formatting.Indented);
    }

    static int[] ShuffleArray(int[] array)
    {
        // An in-place Fisher–Yates shuffle that swaps from the end and returns the same array.
        for (var i = array.Length; i > 0; i--)
        {
            var j = UnityEngine.Random.Range(0, i);
            var element = array[j];
            array[j] = array[i - 1];
            array[i - 1] = element;
        }

        return array;
    }

    public static int[] ShuffleArray2(int[] array)
    {
        for (var i = 0; i < array.Length; i++)
        {
            // The forward variant: position i swaps with a random position in [i, Length), and i
            // itself can be chosen.
            var j = UnityEngine.Random.Range(i, array.Length);
            var element = array[i];
            array[i] = array[j];
            array[j] = element;
        }

        return array;
    }

    static void SetupQuestionsFromTopic()
    {
        if (GameDataJSON_Data.data.quiz == null)
        {
            Debug.LogWarning("Oops - qc == null");
            return;
        }
        // Required questions are moved to the front of the saved order for this topic before an
        // alternative is picked.
        GeneralData.savedData.shuffledQuestionsData.MoveRequiredQuestionsToTop(GameDataJSON_Data.data, TopicIndex);

        SetupQuestionGroupIndex();
    }

    public void WipeRound3List()
    {
        round3Questions.Clear();
        round3CurrentQuestion = 0;
    }

    public void AddCurrentQuestionToRound3()
    {
        AddRound3Question(GetCurrentQuestion());
    }

    public void AddRound3Question(QD_Question question)
    {
        round3Questions.Add(question);
    }

    public static int GetNumberofRound3Questions()
    {
        return round3Questions.Count;
    }

    public QD_Question GetCurrentRound3Question()
    {
        // The fallback keeps index 0 valid when nothing was collected for the third round.
        if (round3Questions.Count == 0)
        {
            AddRound3Question(DEBUG_GetRound2Question());
        }
        return round3Questions[round3CurrentQuestion];
    }

    public void AdvanceRound3QuestionCounter()
    {
        round3CurrentQuestion++;
        // Wraps to the first collected question after the last.
        if (round3CurrentQuestion >= GetNumberofRound3Questions())
            round3CurrentQuestion = 0;
    }

    public static int GetMaxScoreForAllRounds(bool bNinjaMode)
    {
        // The sum of the first two rounds, each MaxQuestionsPerRound times that round's correct
        // score. For example, 5 × 100 + 5 × 100 = 1000.
        int maxScoreRound1 =  (MaxQuestionsPerRound * ScoreSystem.scoreValues.round[0].correct);
        int maxScoreRound2 = (MaxQuestionsPerRound * ScoreSystem.scoreValues.round[1].correct);
        return maxScoreRound1 + maxScoreRound2;
    }

    //---------------------------------------------------
    public static void GetLeaderboardsForTopics()
    {
        // Needs Instance to exist, because the coroutine runs on the singleton.
        QuizQuestionsData.Instance.StartCoroutine(GetLeaderboardsForTopics_CoRoutine());
    }

    public static IEnumerator GetLeaderboardsForTopics_CoRoutine()
    {
        if(GameDataJSON_Data.data.quiz !=null && GameDataJSON_Data.data.quiz.topic!=null)
        foreach (QD_Topic topic in GameDataJSON_Data.data.quiz.topic)
        {
            Leaderboards.GetLeaderboardFromServer(topic.topicID, 100);

            // Waits one second after each topic's request, so the requests are spread out.
            yield return new WaitForSeconds(1.0f);
        }
    }

    public static bool NoRoundOneQuestions()
    {
        // True when the settings disable round one, or when the current topic's first round has no
        // groups.
        if (GameDataJSON_Data.data.quiz.extraSettings != null
                    && GameDataJSON_Data.data.quiz.extraSettings.noRoundOne == true)
            return true;

        if (GetCurrentTopic().round[0].questionGroup.Count == 0)
            return true;

        return false;
    }
}
