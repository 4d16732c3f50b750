/*
 * Runs the question phase of a timed quiz round in Unity. It takes questions one at a time from
 * QuizQuestionsData, picks an answer-button layout for each one, drains a fill-image timer, and
 * scores clicks, "don't know" presses and timeouts. Anything not fully correct opens a feedback
 * dialog. Control is driven by frames: GotoNextQuestion closes the question animations and loads
 * the next question, and Update calls CheckAllMovedOut, which waits for the text and buttons to
 * finish closing before calling SetupQuestion and reopening them. When the round's question count
 * is used up, QuestionsDone writes the stats and OnDone or OnDoneNudge moves the parent panel on.
 * Each question's outcome goes into an AnswerResult that SetupQuestion appends to answersArray and
 * MarkPassFail fills in. Each answer is also sent to ServerDataSender through SendStats.
 */
using Newtonsoft.Json.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UV;
using System;
using TMPro;

public class QuizQuestionsGame:MonoBehaviour
{
	//We also have this list in ComplianceGame, but we can't see that from here
	[Header("This list is objects we should enable so this runs - just in case someone turned them off")]
	public GameObject[] enableObjectList;

	/// <summary>
	/// Pairs one answer-button set with the motion that opens and closes it. SetupQuestion selects
	/// entries by index, so the inspector order matters: 0 multi-answer, 1 true/false or two-answer
	/// Undefined, 2 single answer with four or more answers, 3 three answers, 4 two-answer
	/// SingleAnswer.
	/// </summary>
	[System.Serializable]
	public class AnswerButtonData
	{
		public AnswerButtons answerButtons;
		public EMOpenCloseMotion answerButtonsOpenClose;
	}

	public AnswerButtonData[] answerButtonDatas;

	/// <summary>
	/// The layout chosen for the current question. OnEnable sets it to null and SetupQuestion
	/// assigns it, so code that can run before the first setup checks it for null.
	/// </summary>
	public AnswerButtonData answerButtonData
	{
		get;
		private set;
	}

	public TextMeshProUGUI QuestionNumber;
	public TextMeshProUGUI QuestionTitle;
	public TextMeshProUGUI QuestionText;
	public EMOpenCloseMotion QuestionTextAnimation;
	public EMOpenCloseMotion QuestionNumberAnimation;
	public EMOpenCloseMotion QuestionTitleAnimation;

	public TextMeshProUGUI timerText;
	public Image timerImage;
	public GameObject timerGraphic;

	public EMOpenCloseMotion thisPanelOpenClose;

	/// <summary>
	/// Zero-based index of the current question in the round. StartOrOnEnable sets it to -1 so that
	/// the first GotoNextQuestion makes it 0. It is shown to the player plus one and also indexes
	/// the answerTimes slot in SetCountDownTime.
	/// </summary>
	int questionCounter;
	/// <summary>
	/// Awake sorts every ColourPingPongImage under this object into one of these two lists. Only
	/// buttonPingPong is switched by TurnOnAllPulseButtonEffects; otherPingPong is filled but never
	/// toggled here.
	/// </summary>
	List<ColourPingPongImage> buttonPingPong = new List<ColourPingPongImage>();
	List<ColourPingPongImage> otherPingPong = new List<ColourPingPongImage>();

	/// <summary>
	/// Passed with timerGraphic to every ScoreSystem.Score call that adds to scoreThisRound.
	/// </summary>
	public float scoreHoldTime = 0.25f;


	/// <summary>
	/// gameElapsedTime grows only while TimeCountdown is on and is reset in OnEnable. The four
	/// counters and scoreThisRound are reset in StartOrOnEnable and reported by QuestionsDone in
	/// normal mode.
	/// </summary>
	float						gameElapsedTime;
	int							scoreThisRound;
	int							correctAnswers;
	int							wrongAnswers;
	int							dontKnowAnswer;
	int							outOfTimeAnswer;

	public Image timerIcon;
	public Image nudgeProgress;
	public Image backgroundImage;

	/// <summary>
	/// Colour of the first Image under timerGraphic, captured in Awake and restored at the start of
	/// every question.
	/// </summary>
	Color initialColor;

	public WrongOrDontKnowDialog wrongOrDontKnowDialog;

	public Image questionBox;

	public VerticalLayoutGroup overLayout;
	public LayoutElement questionAndAnswer;
	public LayoutElement questionAndAnswerText;
	public  LayoutElement titleNumberAndTimer;
	/// <summary>
	/// The motion found under the feedback dialog. It is opened after a wrong-answer effect and
	/// closed when the dialog is dismissed.
	/// </summary>
	EMOpenCloseMotion wrongAnswerOpenClose;

	/// <summary>
	/// Time.time when timing for the current answer began. Each scoring path measures timeToAnswer
	/// from it and then resets it, so the next question is timed from that moment.
	/// </summary>
	float answerClockStart;

	/// <summary>
	/// Serves both as the stored outcome of a question and as the effect type passed to
	/// AnswerButtons.DoSuccess.
	/// </summary>
	public enum AnswerResultType
	{
		NONE,
		CORRECT,
		WRONG,
		DONTKNOW,
		OUTOFTIME,
		PARTIAL
	}

	/// <summary>
	/// The static answer result.  However, note that the first round needs an object appended to the end of the
	/// static list even if you don't answer a question.  Just take/use answerResult locally and at the end of the
	/// question then always append it to the static list (even for round 1).
	/// 
	/// This also puts extra meta data that is written to the leaderboards at the end of the round, not at the end of
	/// each question.
	/// </summary>

	public class AnswerResult
	{
		/// <summary>
		/// timeBonus is set only for correct answers outside nudge mode. nudgeScore and
		/// maxNudgeScore are filled only in nudge mode.
		/// </summary>
		public AnswerResultType  type;
		public int				timeBonus;

		public int				nudgeScore;
		public int				maxNudgeScore;
	}

	/// <summary>
	/// The entry for the current question. The same object was already added to answersArray, so
	/// MarkPassFail and the nudge score fields update the list entry in place.
	/// </summary>
	AnswerResult answerResult;

	/// <summary>
	/// Outside nudge mode a new list is made on every round start. In nudge mode it is recreated
	/// only in round 0, so later rounds of the day keep appending to it.
	/// </summary>
	public List<AnswerResult> answersArray;

	/// <summary>
	///   The questions are shuffled and then pulled sequentially from that selection.  There is a DEBUG class for you to verify
	///   that no one is messing with the selection
	/// </summary>

	public class DEBUG
	{
		public static QD_Question question;
		public static int		indexIntoQuizQuestionGroup;
		public static uint		questionUID;
		public static bool		clickAnswer;
		public static int		indexOfCorrectAnswer;
		public static int		questionGroupIndex;
		public static int		topicIndex;

		DEBUG()
		{
			indexIntoQuizQuestionGroup = -1;
			indexOfCorrectAnswer = -1;
			questionGroupIndex = -1;
			topicIndex = -1;
			clickAnswer = false;
		}
	}

	QD_Question currentQuestion;
	/// <summary>
	/// Text of every correct answer, collected only for questions with more than two answers and
	/// null otherwise. It is handed to the feedback dialog.
	/// </summary>
	List<string> correctAnswerText;
	/// <summary>
	/// False at setup and true once an answer is committed. It stops MoveIn_AnswerButtons_Done from
	/// restarting the countdown after a choice has already been made.
	/// </summary>
	bool answerSelected;

	/// <summary>
	/// ShowWrongStart saves this position before sliding the question block up, and ShowWrongEnd
	/// slides the block back to it.
	/// </summary>
	Vector2 questionAndAnswerStartPosition;
	/// <summary>
	/// Captured in Awake. ShowWrongStart fades the box toward black and ShowWrongEnd fades it back
	/// to this colour.
	/// </summary>
	Color questionBoxColor;

	public static string mutlichoiceText = "Select all that apply:";
	public static string selectOneText = "Select one:";

	/// <summary>
	/// Later calls overwrite earlier ones for the same question. For example, a partial single
	/// answer in nudge mode is first marked PARTIAL and then overwritten with WRONG by the nudge
	/// branch.
	/// </summary>
	void MarkPassFail(AnswerResultType type, int timeBonus = 0)
	{
		answerResult.type = type;
		answerResult.timeBonus = timeBonus;
	}

	/// <summary>
	/// True only when Round is 0 and score_version is 0. In that case the timer bar is hidden, the
	/// timer text is blank and Update never runs the countdown.
	/// </summary>
	bool IsRoundOneOldScoreSystem()
	{
		if (GeneralData.Round == 0)
		{
			if (GameDataJSON_Data.data.score_version == 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Hides any active answer-button set so that only the one SetupQuestion picks is shown. It
	/// also caches colours and the dialog motion, and wires the dialog's button to
	/// OnClickedWrongAnswerOK.
	/// </summary>
	void Awake()
	{
		foreach (AnswerButtonData data in answerButtonDatas)
		{
			if (data.answerButtons.gameObject.activeSelf)
			{
				data.answerButtons.gameObject.SetActive(false);
			}
		}

		initialColor = timerGraphic.GetComponentInChildren<Image>().color;

		wrongAnswerOpenClose = wrongOrDontKnowDialog.GetComponentInChildren<EMOpenCloseMotion>();

		wrongOrDontKnowDialog.SetButtonCallback(OnClickedWrongAnswerOK);
		wrongOrDontKnowDialog.SetDialogueAsWrongDialog(true, false);

		{
			// Passing true also collects components on inactive children, so the button sets that
			// were just hidden are included.
			ColourPingPongImage[] components = GetComponentsInChildren<ColourPingPongImage>(true);
			foreach (ColourPingPongImage c in components)
			{
				// GetComponentInParent also checks the component's own object, so a pulse on the
				// AnswerButtons object itself counts as a button pulse.
				AnswerButtons ab = c.GetComponentInParent<AnswerButtons>();
				if (ab)
				{
					buttonPingPong.Add(c);
				}
				else
				{
					otherPingPong.Add(c);
				}
			}
		}

		//When debugging I get into a state where the enable panels have been turned off - this ensures they are switched on
		foreach (GameObject enableObject in enableObjectList)
		{
			if (!enableObject.activeSelf)
			{
				enableObject.SetActive(true);
			}
		}

		if (questionBox)
		{
			questionBoxColor = questionBox.color;
		}
	}

	/// <summary>
	/// Unity calls OnEnable before Start on the first activation. This flag makes OnEnable skip
	/// setup that first time so that Start runs it once, while later re-enables run it from
	/// OnEnable.
	/// </summary>
	bool startCalled = false;

	/// <summary>
	/// Holds the answer number of the latest click that got past DEBUGOnClickAnswer.
	/// </summary>
	int nFirstPress = -1;

	/// <summary>
	/// Runs the first round setup, then swaps in the course's timer icon and background sprite when
	/// the course data supplies them.
	/// </summary>
	void Start()
	{
		startCalled = true;
		ResetAnimations();
		StartOrOnEnable();
		CourseData courseData = GeneralData.Instance.courseDataLoader.courseData;
		if (courseData)
		{
			if (courseData.timerIcon)
			{
				timerIcon.sprite = courseData.timerIcon;
			}
			if (backgroundImage && courseData.backgroundImage)
			{
				backgroundImage.sprite = courseData.backgroundImage;
			}
		}
	}

	void ResetAnimations()
	{		
		wrongOrDontKnowDialog.gameObject.SetActive(false);
	}

	/// <summary>
	/// Prepares a round. Shuffled data and the round number are validated before GotoNextQuestion
	/// fetches the first question, because that fetch depends on them.
	/// </summary>
	void StartOrOnEnable()
	{
		wrongOrDontKnowDialog.SetOnClose(null);
		wrongOrDontKnowDialog.gameObject.SetActive(false);

		GeneralData.ValidateShuffledQuestionData();

		//This may surprise you, but it sets Round to 2 when it appropriate.  Could you figure this out just by looking at the server_data.json file?
		GeneralData.Round = QuizQuestionsData.SetRound(GeneralData.Round);

		//At the moment, we don't use the repeat, so we might as well always set it to zero to keep the logic away rom buggy
		NudgeData.repeatQuestionIndex = 0;

		// GotoNextQuestion increments first, so the first question is numbered 0.
		questionCounter = -1;

		// Null tells GotoNextQuestion not to advance, so the round starts on the question
		// QuizQuestionsData already points at.
		currentQuestion = null;
		GotoNextQuestion();
		timerImage.enabled = true;

		thisPanelOpenClose.Open(false);

		// In a normal round the time icon is shown and nudge progress is hidden. When Round is 1,
		// the round-3 list is wiped so that it is rebuilt from this round's misses through
		// SelectivelyAddQuesitonToRound3.
		if (!NudgeData.IsNudgeMode())
		{
			answersArray = new List<AnswerResult>();

			if (timerIcon)
			{
				timerIcon.gameObject.SetActive(true);
			}
			if (nudgeProgress)
			{
				nudgeProgress.gameObject.SetActive(false);
			}

			if (GeneralData.Round == 0)
			{
				if (GameDataJSON_Data.data.score_version == 0)
				{
					//Turn off timer bar for round 1 for version 0
					timerImage.enabled = false;
				}
			}
			else if (GeneralData.Round == 1)
			{
				//Wipe the round we are into
				QuizQuestionsData.Instance.WipeRound3List();
			}
			else
			{
			}
		}
		else
		{
			// In nudge mode answers collect across the day's rounds, so the list is only started
			// in round 0.
			if (GeneralData.Round == 0)
			{
				answersArray = new List<AnswerResult>();
			}

			if (timerIcon)
			{
				timerIcon.gameObject.SetActive(false);
			}
			if (nudgeProgress)
			{
				nudgeProgress.gameObject.SetActive(true);
			}
		}

		scoreThisRound				= 0;
		correctAnswers				= 0;
		wrongAnswers				= 0;
		dontKnowAnswer				= 0;
		outOfTimeAnswer				= 0;
	}

	/// <summary>
	/// Resets per-activation state. done is cleared so Update runs again, the question text is
	/// hidden until the first question opens, the countdown is stopped and quizPlaying is set to 2
	/// (playing). In round 0 it also reads the player's stored leaderboard score into PreviousBest.
	/// </summary>
	void OnEnable()
	{
		done						= false;
		QuestionText.gameObject.SetActive(false);
		answerButtonData = null;

		if (GeneralData.Round == 0)
		{
			LeaderboardScores leaderboard = Leaderboards.GetLeaderboardFromTopicID(ComplianceGame.GetCurrentTopicID());
			// int.MinValue remains as the marker when the topic has no leaderboard or no entry for
			// this player.
			GeneralData.Instance.PreviousBest = int.MinValue;
			LeaderboardScores.ScoreEntry score = null;
			if (leaderboard != null)
			{
				leaderboard.FindMyScore(GeneralData.Public_id, out score);
			}
			if (score != null)
			{
				GeneralData.Instance.PreviousBest = score.score;
			}
		}

		if (timerImage)
		{
			timerImage.fillAmount = 1;
		}

		TimeCountdown = false;
		TurnOnAllPulseButtonEffects(false);
		quizPlaying = 2;
		gameElapsedTime = 0;
		answerClockStart = Time.time;

		if (startCalled)
		{
			ResetAnimations();
			StartOrOnEnable();
		}
	}

	public UnityEngine.Vector2 PointerClickPosition
	{
		get;
		set;
	}

	/// <summary>
	/// Returns the current topic's heading, or an empty string when there is no topic.
	/// GotoNextQuestion compares the value before and after advancing to detect a change of topic.
	/// </summary>
	string GetQuestionTitle()
	{
		string title = string.Empty;
		QD_Topic topic = QuizQuestionsData.GetCurrentTopic();
		if (topic != null)
		{
			title = topic.heading;
		}

		return title;
	}

	/// <summary>
	/// Called from CheckAllMovedOut once the previous question has finished closing. It picks the
	/// button layout, shows the score on offer, collects the correct-answer text, takes the DEBUG
	/// snapshot, fills the question texts and appends a fresh AnswerResult.
	/// </summary>
	public void SetupQuestion()
	{
		DEBUG.indexOfCorrectAnswer					= -1;
		DEBUG.clickAnswer							= false;

		// A type outside the listed cases only logs an error, and answerButtonData keeps whatever
		// it held before.
		switch (currentQuestion.type)
		{
			case QD_Question.Type.TrueFalse:
				answerButtonData = answerButtonDatas[1];
				break;

			case QD_Question.Type.MultiAnswer1:
			case QD_Question.Type.MultiAnswer2:
			case QD_Question.Type.MultiAnswer3:
			case QD_Question.Type.MultiAnswer4:
				answerButtonData = answerButtonDatas[0];
				break;

			case QD_Question.Type.SingleAnswer:
				if (currentQuestion.GetNumberOfAnswers() == 2)
				{
					answerButtonData = answerButtonDatas[4];
				}
				else if (currentQuestion.GetNumberOfAnswers() == 3)
				{
					answerButtonData = answerButtonDatas[3];
				}
				else
				{
					answerButtonData = answerButtonDatas[2];
				}
				break;

			default:
				Debug.LogError("Unrecognized question type " + currentQuestion.type.ToString());
				break;

			// Undefined questions are classified by content: numberCorrect above 0 means
			// multi-answer, two answers use the true/false layout, three use index 3, and anything
			// else uses index 2.
			case QD_Question.Type.Undefined:
				if (currentQuestion.numberCorrect > 0)
				{
					answerButtonData = answerButtonDatas[0];
				}
				else if (currentQuestion.GetNumberOfAnswers() == 2)
				{
					answerButtonData = answerButtonDatas[1];
				}
				else if (currentQuestion.GetNumberOfAnswers() == 3)
				{
					answerButtonData = answerButtonDatas[3];
				}
				else
				{
					answerButtonData = answerButtonDatas[2];
				}
				break;
		}

		// A repeat count of 0 hides the progress image. Otherwise the count picks a sprite and is
		// clamped to the last one; for example, repeat 5 with three images uses index 2.
		if (NudgeData.IsNudgeMode())
		{
			NudgeData.Question question = QuizQuestionsData.Instance.GetCurrentNudgeQuestion();
			int repeat = question.repeat;

			if (question.repeat == 0)
			{
				nudgeProgress.enabled = false;
			}
			else
			{
				nudgeProgress.enabled = true;
				if (repeat >= nudgeProgressImages.Count)
				{
					repeat = nudgeProgressImages.Count-1;
				}
				nudgeProgress.sprite = nudgeProgressImages[repeat];
			}
		}

		answerSelected = false;
		// Shows the score on offer if answered at once, with the fill still at 1. Outside nudge
		// mode this is the round's correct value plus timeAddScore[0]; for example, 100 + 50 shows
		// 150. In nudge mode it is score + score, which matches score + GetCountDownScore(score)
		// at full fill.
		if (IsRoundOneOldScoreSystem())
		{
			timerText.text = string.Empty;
		}
		else if (NudgeData.IsNudgeMode())
		{
			NudgeData.Question question		= QuizQuestionsData.Instance.GetCurrentNudgeQuestion();
			int score						= NudgeData.AnswerScore(question);
			timerText.text					= (score + score).ToString();
		}
		else
		{
			timerText.text					= (ScoreSystem.scoreValues.round[GeneralData.Round].timeAddScore[0] + ScoreSystem.scoreValues.round[GeneralData.Round].correct).ToString();
		}

		timerGraphic.GetComponentInChildren<Image>().color = initialColor;

		QuizQuestionsData.ShuffleIndexMashup();


		// Collected only when there are more than two answers; otherwise the field is cleared so
		// no stale list reaches the dialog.
		if (currentQuestion.GetNumberOfAnswers() > 2)
		{
			correctAnswerText = new List<string>();

			for (int i = 0; i < currentQuestion.GetNumberOfAnswers(); i++)
			{
				if (QuizQuestionsData.Instance.IsCorrectAnswer(i, currentQuestion))
				{
					correctAnswerText.Add(QuizQuestionsData.Instance.GetAnswerText(i, currentQuestion));
				}
			}
		}
		else
		{
			correctAnswerText = null;
		}

		// The reshuffle, DEBUG snapshot and question text below run only when QuestionTitle is
		// assigned.
		if (QuestionTitle != null)
		{
			QuestionTitle.text = GetQuestionTitle();


			QuizQuestionsData.Instance.ReshuffleIndexSoSomeAnswersAtBottom(currentQuestion);

			DEBUG.question = currentQuestion;
			DEBUG.indexIntoQuizQuestionGroup = QuizQuestionsData.GetIndexIntoQuizQuestionGroup();
			DEBUG.questionUID = QuizQuestionsData.Instance.GetQuestionUniqueID();
			DEBUG.indexOfCorrectAnswer = QuizQuestionsData.Instance.GetIndexOfCorrectAnswer();
			DEBUG.questionGroupIndex = QuizQuestionsData.GetQuestionGroupIndex();
			DEBUG.topicIndex = QuizQuestionsData.GetTopicCount();

			if (currentQuestion != null)
			{
				QuestionText.text = currentQuestion.question;
			}

			// The two debug question modes add the question ID and alternative index to the number
			// line. Every other mode shows the translated "Question {0} of {1}" with a one-based
			// count.
			switch (GeneralData.debugInfo.debugQuestionMode)
			{
				case DebugQuestionMode.AllQuestions:
				case DebugQuestionMode.AllQuestionsPlusAlternatives:
					{
						int alternativeIndex;
						int questionID = QuizQuestionsData.Instance.GetCurrentQuestionIDAndIndex(out alternativeIndex);

						QuestionNumber.text = "Question " + (questionCounter + 1) + " of " + QuizQuestionsData.GetQuestionsPerRound() + " - ID:" + questionID+" (" + alternativeIndex + ")";
					}
					break;

				default:
					QuestionNumber.text = string.Format(translate.instance.ConvertString("Question {0} of {1}"),
					(questionCounter + 1), QuizQuestionsData.GetQuestionsPerRound());
					break;
			}
		}

		// Appending here means every question that is set up has an entry, even one never
		// answered, whose type stays NONE until MarkPassFail runs.
		answerResult			= new AnswerResult();
		answersArray.Add(answerResult);
	}

	/// <summary>
	/// Outside nudge mode and only in Round 1, queues the current question for the round-3 list.
	/// Questions shown with the three-answer layout (answerButtonDatas[3]) are excluded. It is
	/// called for timeouts, don't-knows, and wrong or partial answers.
	/// </summary>
	public void SelectivelyAddQuesitonToRound3()
	{
		if (!NudgeData.IsNudgeMode())
		{
			if (GeneralData.Round == 1)
			{
				//Down side in that we add correct nudge questions - no way around this as we can't keep track of which questions
				//were added for nudge and which were random - we take them all on the basis of the first Round = 1 - maybe do this in the validation
				if (answerButtonData != answerButtonDatas[3])
				{
					QuizQuestionsData.Instance.AddCurrentQuestionToRound3();
				}
			}
		}
	}

	/// <summary>
	/// Called by UpdateCountdown when the fill reaches 0. It reveals the answer, stops the timer,
	/// opens the out-of-time dialog, queues the question for round 3 and scores it:
	/// NudgeData.Answered with false in nudge mode, otherwise the round's timeout value. Stats go
	/// out with answer -1 and result code 2.
	/// </summary>
	public void OutOfTime()
	{
		GAWrapper.Marker("Questions " + (GeneralData.Round).ToString(), "Out Of Time");
		outOfTimeAnswer++;
		answerButtonData.answerButtons.ShowCorrect(currentQuestion);
		MarkPassFail(AnswerResultType.OUTOFTIME);
		TimeCountdown = false;
		TurnOnAllPulseButtonEffects(false);

		string whyWrongText = QuizQuestionsData.Instance.GetDontKnowText();

		// Without don't-know text, the correct answer is spelled out only for a nudge true/false
		// question or in round 0; otherwise the explanation stays empty.
		if( whyWrongText == string.Empty )
		{
			if( NudgeData.IsNudgeMode() )
			{
				//True false timeout - show answer
				if( answerButtonDatas[1].answerButtons.gameObject.activeSelf == true )
				{
					whyWrongText						= "The correct answer was " + QuizQuestionsData.Instance.GetAnswerText(QuizQuestionsData.Instance.GetIndexOfCorrectAnswer(), currentQuestion) + ".";
				}
			}
			else
			{
				if( GeneralData.Round == 0 )
				{
					//Round 1
					whyWrongText						= "The correct answer was " + QuizQuestionsData.Instance.GetAnswerText(QuizQuestionsData.Instance.GetIndexOfCorrectAnswer(), currentQuestion) + ".";
				}
			}
		}

		wrongOrDontKnowDialog.SetDialogueTypeAndCallbackAndText(WrongOrDontKnowDialog.DialogueType.OutOfTime, OnClickedOutOfTimeOK, translate.instance.ConvertString("Out Of Time"), whyWrongText, correctAnswerText);
		DisplayWrongAnswerDialogue();
		SelectivelyAddQuesitonToRound3();

		int			score;
		if (NudgeData.IsNudgeMode())
		{
			NudgeData.Question		question;
			question				= QuizQuestionsData.Instance.GetCurrentNudgeQuestion();
			// Answered writes the maximum score straight into this question's AnswerResult.
			score					= NudgeData.Answered(question, out answerResult.maxNudgeScore, false);
			answerResult.nudgeScore = score;
		}
		else
		{
			score					= ScoreSystem.scoreValues.round[GeneralData.Round].timeout;
		}

		float				timeToAnswer;
		// The elapsed time is read before the clock is reset, so the next question is timed from
		// now.
		timeToAnswer					= Time.time - answerClockStart;
		answerClockStart						= Time.time;
		scoreThisRound					+= ScoreSystem.Score(score, timerGraphic, scoreHoldTime);
		ScoreSystem.AddToTime(timeToAnswer);
		SendStats(-1, score, timeToAnswer, 2);
	}

	/// <summary>
	/// Returns true to make OnClickAnswer ignore the click. Outside nudge mode it logs any
	/// difference between the setup snapshot and the live data. With DEBUG_onlyCorrectAnswers set,
	/// it also drops don't-know presses and any click on an answer that is not correct. In every
	/// mode it drops clicks once an answer has been committed.
	/// </summary>
	bool DEBUGOnClickAnswer(int answerNumber)
	{
		if (!NudgeData.IsNudgeMode())
		{
			//There is some possibility that the topic shuffle array might take a while to generate - there have been some bugs on this
			//particular section of code in the past so this debug code is here to hopefully trap/catch any future mistakes
			if(DEBUG.topicIndex != QuizQuestionsData.GetTopicCount() )
			{
				Debug.LogError("DEBUG.topicIndex != QuizQuestionsData.GetTopicCount()("+DEBUG.topicIndex+","+ QuizQuestionsData.GetTopicCount()+")");
			}

			if (QuizQuestionsGame.DEBUG.indexIntoQuizQuestionGroup != QuizQuestionsData.GetIndexIntoQuizQuestionGroup())
			{
				Debug.LogError("Question has been messed with, DEBUG.indexIntoQuizQuestionGroup   (" + QuizQuestionsGame.DEBUG.indexIntoQuizQuestionGroup + ") != QuizQuestionsData.GetIndexIntoQuizQuestionGroup() (" + QuizQuestionsData.GetIndexIntoQuizQuestionGroup() + "), round " + GeneralData.Round);
			}

			if (QuizQuestionsGame.DEBUG.question != currentQuestion)
			{
				Debug.LogError("Question has been messed with, DEBUG.question != QuizQuestionsData.Instance.GetCurrentQuestion(), round " + GeneralData.Round+", topic "+QuizQuestionsData.GetTopicCount()+", TopicID "+QuizQuestionsData.GetCurrentTopicID());
			}

			if (QuizQuestionsGame.DEBUG.questionUID != QuizQuestionsData.Instance.GetQuestionUniqueID())
			{
				Debug.LogError("UID is wrong??!!(Had:" + QuizQuestionsGame.DEBUG.questionUID + " Now:" + QuizQuestionsData.Instance.GetQuestionUniqueID() + "), round " + GeneralData.Round);
			}

			if (QuizQuestionsGame.DEBUG.questionGroupIndex != QuizQuestionsData.GetQuestionGroupIndex())
			{
				Debug.LogError("questionGroupIndex??!!(Had:" + QuizQuestionsGame.DEBUG.questionGroupIndex + " Now:" + QuizQuestionsData.GetQuestionGroupIndex() + "), round " + GeneralData.Round);
			}


			if (QuizQuestionsGame.DEBUG.indexOfCorrectAnswer == -1)
			{
				Debug.LogError("DEBUG.getIndexOfCorrectAnswer not set up - logic error");
			}


			if (GeneralData.DEBUG_onlyCorrectAnswers)
			{
				if (QuizQuestionsGame.DEBUG.indexOfCorrectAnswer != answerNumber)
				{
					Debug.LogError("oops - logic error");
				}
				if (answerNumber == 4)
				{
					//don't know
					return true;
				}

				if (!QuizQuestionsData.Instance.IsCorrectAnswer(answerNumber, QuizQuestionsGame.DEBUG.question))
				{
					return true;
				}

				if (QuizQuestionsGame.DEBUG.indexOfCorrectAnswer != answerNumber)
				{
					Debug.LogError("oops - logic error");
					return true;
				}
			}
		}

		if( QuizQuestionsGame.DEBUG.clickAnswer==true )
		{
			return true;
		}

		nFirstPress = answerNumber;

		return false;
	}

	/// <summary>
	/// answerNumber 4 is "don't know" and 5 submits a multi-answer selection. Any other number is
	/// an answer button: for multi-answer questions (numberCorrect above 0) it only toggles that
	/// selection, and for single-answer questions it is judged at once.
	/// </summary>
	public void OnClickAnswer(int answerNumber)
	{
		if (DEBUGOnClickAnswer(answerNumber))
		{
			return;
		}

		int score = 0;
		List<int> answer_index = new List<int>();
		float timeToAnswer = Time.time - answerClockStart;
		switch (answerNumber)
		{
			// Don't-know scores 0 and adds nothing to scoreThisRound. The dialog heading is the
			// correct answer text for single-answer questions and "I Don't Know" for multi-answer
			// ones. Stats go out with answer_index [-1] and result code 3.
			case 4:
				dontKnowAnswer++;
				answerButtonData.answerButtons.ShowCorrect(currentQuestion);
				MarkPassFail(AnswerResultType.DONTKNOW);
				TimeCountdown = false;

				GAWrapper.Marker("Questions" + (GeneralData.Round).ToString(), "Dont Know");

				if (currentQuestion.numberCorrect == 0)
				{
					wrongOrDontKnowDialog.SetDialogueTypeAndCallbackAndText(WrongOrDontKnowDialog.DialogueType.DontKnow, OnClickedDontKnowOK, QuizQuestionsData.Instance.GetCorrectAnswerText(), QuizQuestionsData.Instance.GetDontKnowText(), correctAnswerText);
				}
				else
				{
					wrongOrDontKnowDialog.SetDialogueTypeAndCallbackAndText(WrongOrDontKnowDialog.DialogueType.DontKnow, OnClickedDontKnowOK, translate.instance.ConvertString("I Don't Know"), QuizQuestionsData.Instance.GetDontKnowText(), correctAnswerText);
				}
				DisplayWrongAnswerDialogue();

				answer_index.Add(-1);

				SendStats(-1, 0, timeToAnswer, 3, answer_index);
				answerClockStart					= Time.time;
				SelectivelyAddQuesitonToRound3();

				return;

			case 5:
				break;

			default:
				if (currentQuestion.numberCorrect > 0)
				{
					answerButtonData.answerButtons.MultiSelect(answerNumber);
					return;
				}
				break;
		}

		// From here the answer is committed: further clicks are blocked through DEBUG.clickAnswer,
		// the timer and pulses stop, and the buttons stop taking input.
		QuizQuestionsGame.DEBUG.clickAnswer = true;
		TimeCountdown = false;
		TurnOnAllPulseButtonEffects(false);	
		answerButtonData.answerButtons.Interactable(false);
		answerSelected = true;

		bool correct = false;

		// A multi-answer question is correct only if every correct answer is selected and no wrong
		// one is. For example, with correct answers {0,2}, choosing {0,1} gives
		// usersCorrectAnswers 1 and a PARTIAL result, while choosing {1} gives 0 and a WRONG
		// result.
		if (currentQuestion.numberCorrect > 0)
		{
			int		usersCorrectAnswers = 0;
			//This isn't very neat, but it just adds the answers to the answer index so I can see what users are doing wrong

			correct = true;

			// For stats, records each position i whose mapped button index AnswerIndex(i, ...) is
			// selected.
			for (int i = 0; i < currentQuestion.GetNumberOfAnswers(); i++)
			{
				int ansIndex = QuizQuestionsData.Instance.AnswerIndex(i, QuizQuestionsGame.DEBUG.question);
				if (answerButtonData.answerButtons.MultiSelected(ansIndex))
				{
					answer_index.Add(i);
				}
			}

			for (int i = 0; i < currentQuestion.GetNumberOfAnswers(); i++)
			{
				if (QuizQuestionsData.Instance.IsCorrectAnswer(i, QuizQuestionsGame.DEBUG.question))
				{
					if (answerButtonData.answerButtons.MultiSelected(i))
					{
						usersCorrectAnswers++;
					}
					else
					{
						correct = false;
					}
				}
				else
				{
					if (answerButtonData.answerButtons.MultiSelected(i))
					{
						correct = false;
					}
				}
			}

			if (GeneralData.debugInfo.bAlwaysCorrect)
			{
				correct = GeneralData.debugInfo.Correct();
			}

			// Only the first DoSuccess call receives the finish callback, because oneShot is set
			// to null after each use. That way either AnswerButtonEffectFinished or
			// AnswerButtonFailEffectFinished runs once.
			FunctionFinished oneShot;
			if (correct)
			{
				oneShot = AnswerButtonEffectFinished;
			}
			else
			{
				oneShot = AnswerButtonFailEffectFinished;
			}

			for (int i = 0; i < currentQuestion.GetNumberOfAnswers(); i++)
			{
				if (QuizQuestionsData.Instance.IsCorrectAnswer(i, QuizQuestionsGame.DEBUG.question))
				{
					// Correct answers play CORRECT when selected and DONTKNOW when missed. Wrong
					// answers play WRONG only when selected.
					if (answerButtonData.answerButtons.MultiSelected(i) || GeneralData.debugInfo.Correct())
					{
						answerButtonData.answerButtons.DoSuccess(i, AnswerResultType.CORRECT, oneShot);
						oneShot = null;
					}
					else
					{
						answerButtonData.answerButtons.DoSuccess(i, AnswerResultType.DONTKNOW, oneShot);
						oneShot = null;
					}
				}
				else
				{
					if (answerButtonData.answerButtons.MultiSelected(i))
					{
						answerButtonData.answerButtons.DoSuccess(i, AnswerResultType.WRONG, oneShot);
						oneShot = null;
					}
				}
			}

			// A correct result opens no dialog. Otherwise the dialog text is set here and the
			// dialog is shown later by AnswerButtonFailEffectFinished.
			if (correct)
			{
				GeneralData.Instance.buttonAudio.Correct();
			}
			else
			{
				if (usersCorrectAnswers == 0)
				{
					score = ScoreSystem.scoreValues.round[GeneralData.Round].incorrect;
					MarkPassFail(AnswerResultType.WRONG);
				}
				else
				{
					score = ScoreSystem.scoreValues.round[GeneralData.Round].partial;
					MarkPassFail(AnswerResultType.PARTIAL);
				}

				wrongOrDontKnowDialog.SetDialogueTypeAndCallbackAndText(WrongOrDontKnowDialog.DialogueType.Wrong, OnClickedWrongAnswerOK, translate.instance.ConvertString("WRONG"), QuizQuestionsData.Instance.GetDontKnowText(), correctAnswerText);
			}
		}
		else
		{
			// answer_index gets the one position whose mapped index equals the clicked button.
			correct = QuizQuestionsData.Instance.IsCorrectAnswer(answerNumber, QuizQuestionsGame.DEBUG.question);

			for (int i = 0; i < currentQuestion.GetNumberOfAnswers(); i++)
			{
				int ansIndex = QuizQuestionsData.Instance.AnswerIndex(i, QuizQuestionsGame.DEBUG.question);
				if (ansIndex == answerNumber)
				{
					answer_index.Add(i);
					break;
				}
			}

			if (correct)
			{
				GeneralData.Instance.buttonAudio.Correct();
				answerButtonData.answerButtons.DoSuccess(answerNumber, AnswerResultType.CORRECT, AnswerButtonEffectFinished);
			}
			else
			{
				// Partial and wrong single answers both reveal the correct answer, play the wrong
				// sound, and explain the chosen answer in the dialog. They differ only in dialog
				// type, score and result.
				bool partial = QuizQuestionsData.Instance.IsPartialAnswer(answerNumber, QuizQuestionsGame.DEBUG.question);
				if (partial)
				{
					answerButtonData.answerButtons.ShowCorrect(currentQuestion);
					GeneralData.Instance.buttonAudio.Wrong();
					answerButtonData.answerButtons.DoSuccess(answerNumber, AnswerResultType.PARTIAL, AnswerButtonFailEffectFinished);

					wrongOrDontKnowDialog.SetDialogueTypeAndCallbackAndText(WrongOrDontKnowDialog.DialogueType.partial, OnClickedWrongAnswerOK, QuizQuestionsData.Instance.GetCorrectAnswerText(), QuizQuestionsData.Instance.GetAnswerExplanation(answerNumber), correctAnswerText);
					score = ScoreSystem.scoreValues.round[GeneralData.Round].partial;
					MarkPassFail(AnswerResultType.PARTIAL);
				}
				else
				{
					answerButtonData.answerButtons.ShowCorrect(currentQuestion);
					GeneralData.Instance.buttonAudio.Wrong();
					answerButtonData.answerButtons.DoSuccess(answerNumber, AnswerResultType.WRONG, AnswerButtonFailEffectFinished);

					wrongOrDontKnowDialog.SetDialogueTypeAndCallbackAndText(WrongOrDontKnowDialog.DialogueType.Wrong, OnClickedWrongAnswerOK, QuizQuestionsData.Instance.GetCorrectAnswerText(), QuizQuestionsData.Instance.GetAnswerExplanation(answerNumber), correctAnswerText);
					score = ScoreSystem.scoreValues.round[GeneralData.Round].incorrect;
					MarkPassFail(AnswerResultType.WRONG);
				}
			}
		}

		// In nudge mode Answered supplies the score and its maximum. A correct answer adds a timer
		// bonus scaled from that score; for example, score 10 with fill 0.35 gives ceil(3.5) = 4,
		// so 14. The five ScoreEntrySetStatsNudge calls record score, ratio, percentage, time, and
		// a 1 or 0 correct count in slot 3.
		if( NudgeData.IsNudgeMode() )
		{
			NudgeData.Question question		= QuizQuestionsData.Instance.GetCurrentNudgeQuestion();
			int								maxScoreAllowed;
			score							= NudgeData.Answered(question, out maxScoreAllowed, correct);

			if (correct)
			{
				score		+= GetCountDownScore(score);
				scoreThisRound					+= ScoreSystem.Score(score, timerGraphic, scoreHoldTime);
				correctAnswers++;
				ScoreSystem.AddToTime(timeToAnswer);
				answerClockStart					= Time.time;
				SendStats(answerNumber, score, timeToAnswer, 1, answer_index);
				MarkPassFail(AnswerResultType.CORRECT);
				GAWrapper.Marker("Questions "+(GeneralData.Round).ToString(), "Correct");
			}
			else
			{
				scoreThisRound					+= ScoreSystem.Score(score, timerGraphic, scoreHoldTime);
				wrongAnswers++;
				ScoreSystem.AddToTime(timeToAnswer);
				answerClockStart						= Time.time;
				SendStats(answerNumber, score, timeToAnswer, 0);
				MarkPassFail(AnswerResultType.WRONG);
				GAWrapper.Marker("Questions " + (GeneralData.Round).ToString(), "Wrong");
			}

			answerResult.nudgeScore				= score;
			answerResult.maxNudgeScore			= maxScoreAllowed;

			GeneralData.ScoreEntrySetStatsNudge(0, answerResult.nudgeScore,0,correct,true);					//Score!
			GeneralData.ScoreEntrySetStatsNudge(1, answerResult.nudgeScore, answerResult.maxNudgeScore,correct, true);		//Nudge Ratio - current score + max, e.g. question.points
			GeneralData.ScoreEntrySetStatsNudge(2, answerResult.nudgeScore, answerResult.maxNudgeScore, correct, true);		//Nudge %ratio - current score/max
			GeneralData.ScoreEntrySetStatsNudge(4, answerResult.nudgeScore, answerResult.maxNudgeScore, correct, true);		//Time average as percenntage

			if (correct)
			{
				GeneralData.ScoreEntrySetStatsNudge(3, 1, 0, correct, true);
			}
			else
			{
				GeneralData.ScoreEntrySetStatsNudge(3, 0, 0, correct, false);
			}


		}
		else
		{
			// A correct answer first stores the remaining fill through SetCountDownTime, then
			// scores correct + ceil(fill * timeAddScore[0]). For example, 100 + ceil(0.42 * 50) =
			// 121, and the same bonus is kept as timeBonus. A wrong answer keeps the incorrect or
			// partial score chosen above and is queued for round 3.
			if (correct)
			{
				SetCountDownTime();
				score						= ScoreSystem.scoreValues.round[GeneralData.Round].correct;
				score						+= GetCountDownScore();
				scoreThisRound					+= ScoreSystem.Score(score, timerGraphic, scoreHoldTime);
				correctAnswers++;
				ScoreSystem.AddToTime(timeToAnswer);
				SendStats(answerNumber, score, timeToAnswer, 1, answer_index);
				answerClockStart					= Time.time;
				MarkPassFail(AnswerResultType.CORRECT, GetCountDownScore());
				GAWrapper.Marker("Questions "+(GeneralData.Round).ToString(), "Correct");
			}
			else
			{
				SelectivelyAddQuesitonToRound3();
				scoreThisRound					+= ScoreSystem.Score(score, timerGraphic, scoreHoldTime);
				wrongAnswers++;
				ScoreSystem.AddToTime(timeToAnswer);
				answerClockStart					= Time.time;
				SendStats(answerNumber, score, timeToAnswer, 0, answer_index);
				GAWrapper.Marker("Questions "+(GeneralData.Round).ToString(), "Wrong");
			}
		}
	}

	string GetCorrectAnswerText()
	{
		return QuizQuestionsData.Instance.GetCorrectAnswerText();
	}

	string GetAnswerExplanation(int answerNum)
	{
		return QuizQuestionsData.Instance.GetAnswerExplanation(answerNum);
	}

	/// <summary>
	/// Sends one answer record. Rounds 0 and 1 send the question's position in the saved shuffle;
	/// later rounds send -1. The time is sent in whole milliseconds, so 3.2456 s becomes 3245.
	/// Result codes used by the callers are 0 wrong or partial, 1 correct, 2 out of time and 3
	/// don't know.
	/// </summary>
	void SendStats(int answerNumber, int score, float timeToAnswer, int result, List<int> answer_index = null)
	{
		int shuffleCount;
		if (QuizQuestionsData.GetCurrentRound() >= 2)
		{
			shuffleCount = -1;
		}
		else
		{
			shuffleCount = GeneralData.savedData.shuffledQuestionsData.GetCurrentQuestionIndex(QuizQuestionsData.GetTopicIndex(), QuizQuestionsData.GetCurrentRound());
		}

		ServerDataSender.AddStatsData(
			QuizQuestionsData.GetCurrentNudgeGUID(),
			currentQuestion.uniqueID,
			QuizQuestionsData.GetCurrentRound(),
			shuffleCount,
			System.DateTime.Now,
			QuizQuestionsData.Instance.GetIndexOfCorrectAnswer(currentQuestion),
			answerNumber,
			score,
			(int)(timeToAnswer * 1000),
			result,
			answer_index);
	}

	/// <summary>
	/// Runs after a correct answer's button effect. It closes the buttons and advances, and
	/// CheckAllMovedOut sets up the next question once they have closed.
	/// </summary>
	public void AnswerButtonEffectFinished()
	{
		if (answerButtonData != null)
		{
			answerButtonData.answerButtonsOpenClose.Close(true);
		}

		GotoNextQuestion();
	}

	/// <summary>
	/// Used directly for timeouts and don't-knows, and through AnswerButtonFailEffectFinished after
	/// a wrong answer's effect.
	/// </summary>
	void DisplayWrongAnswerDialogue()
	{
		answerButtonData.answerButtons.DisableAnswers();

		StartCoroutine(ShowWrongStart());
	}

	/// <summary>
	/// When questionAndAnswer is assigned, it turns off the layout group so positions can be
	/// animated, waits a frame for layout, and saves the block's start position. It then slides the
	/// block upward and the dialog to the buttons' wrongDialogPosition while darkening the question
	/// box, timed by the buttons' close easing. Without questionAndAnswer it only shows the dialog
	/// and closes the buttons.
	/// </summary>
	public IEnumerator ShowWrongStart()
	{
		if (questionAndAnswer)
		{
			overLayout.enabled = false;

			//Have to wait a frame to get the layout to work out - doh
			yield return new WaitForEndOfFrame();

			questionAndAnswerStartPosition = questionAndAnswer.GetComponent<RectTransform>().anchoredPosition;
			Vector2 qTo = questionAndAnswer.GetComponent<RectTransform>().localPosition;
			// The target height is minus half the block's height plus the title area's local y.
			qTo.y = -questionAndAnswer.GetComponent<RectTransform>().sizeDelta.y * 0.5f;
			qTo.y += titleNumberAndTimer.GetComponent<RectTransform>().localPosition.y;

			wrongOrDontKnowDialog.gameObject.SetActive(true);

			float timer = 1;
			float duration = 0f;
			if (answerButtonData != null)
			{
				duration = answerButtonData.answerButtonsOpenClose.closeProp.moveEasing.time;
			}
			// The dialog starts at world y 0, keeping its x.
			Vector2 wTo = Vector3.zero;
			wTo.x = wrongOrDontKnowDialog.transform.position.x;
			wrongOrDontKnowDialog.transform.position = wTo;

			while (timer > 0)
			{
				// timer runs from 1 to 0. Lerp(target, current, timer) moves a share of the
				// remaining distance each frame and lands exactly on the target when timer reaches
				// 0.
				timer -= Time.deltaTime / duration;
				timer = Mathf.Clamp(timer, 0, 1);
				questionAndAnswer.GetComponent<RectTransform>().localPosition = Vector2.Lerp(qTo, questionAndAnswer.GetComponent<RectTransform>().localPosition, timer);

				wTo = answerButtonData.answerButtons.wrongDialogPosition.transform.position;
				wTo.x = wrongOrDontKnowDialog.transform.position.x;
				wrongOrDontKnowDialog.transform.position = Vector2.Lerp(wTo, wrongOrDontKnowDialog.transform.position, timer);
				Vector2 newSize = wrongOrDontKnowDialog.GetComponent<RectTransform>().sizeDelta;
				// The dialog's height is kept at twice its local y, so it grows as it moves away
				// from its parent's origin.
				newSize.y = wrongOrDontKnowDialog.transform.localPosition.y * 2.0f;
				wrongOrDontKnowDialog.GetComponent<RectTransform>().sizeDelta = newSize;


				wrongOrDontKnowDialog.transform.position = Vector2.Lerp(wTo, wrongOrDontKnowDialog.transform.position, timer);
				wrongOrDontKnowDialog.GetComponent<RectTransform>().offsetMin = Vector3.zero;

				questionBox.color = Color.Lerp(Color.black, questionBox.color, timer);
				
				yield return new WaitForEndOfFrame();
			}
		}
		else
		{
			wrongOrDontKnowDialog.gameObject.SetActive(true);

			if (answerButtonData != null)
			{
				answerButtonData.answerButtonsOpenClose.Close(false);
			}
		}

		yield return null;
	}

	/// <summary>
	/// Callback after a wrong or partial answer's button effect. It shows the dialog prepared in
	/// OnClickAnswer and opens its motion.
	/// </summary>
	public void AnswerButtonFailEffectFinished()
	{
		DisplayWrongAnswerDialogue();
		if (wrongAnswerOpenClose)
		{
			wrongAnswerOpenClose.Open(false);
		}
	}

	void HideWrongAnswerDialogue()
	{
		StartCoroutine(ShowWrongEnd());
	}

	/// <summary>
	/// Reverses ShowWrongStart: closes the buttons, slides the block back to its saved position and
	/// the dialog toward y 0, and fades the box from black back to its own colour. It then hides
	/// the dialog, restores the layout group, and advances to the next question.
	/// </summary>
	public IEnumerator ShowWrongEnd()
	{
		if (questionAndAnswer)
		{
			Vector2 qTo = questionAndAnswerStartPosition;

			float timer = 1;
			float duration = 0f;
			if (answerButtonData != null)
			{
				answerButtonData.answerButtonsOpenClose.Close(false);
				duration = answerButtonData.answerButtonsOpenClose.closeProp.moveEasing.time;
			}
			Vector2 wTo = Vector3.zero;
			wTo.x = wrongOrDontKnowDialog.transform.position.x;

			Vector2 wStart = wrongOrDontKnowDialog.transform.position;

			while (timer > 0)
			{
				// The duration comes from the answer buttons' close easing. When answerButtonData
				// is null, duration stays 0 and the loop ends in one step.
				timer -= Time.deltaTime / duration;
				timer = Mathf.Clamp(timer, 0, 1);
				questionAndAnswer.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(qTo, questionAndAnswer.GetComponent<RectTransform>().anchoredPosition, timer);
				wrongOrDontKnowDialog.transform.position = Vector2.Lerp(wTo, wrongOrDontKnowDialog.transform.position, timer);

				// At timer 1 the box is black; at 0 it has its original colour again.
				questionBox.color = Color.Lerp(questionBoxColor, Color.black, timer);

				yield return new WaitForEndOfFrame();
			}

			wrongOrDontKnowDialog.gameObject.SetActive(false);
			overLayout.enabled = true;
		}

		TurnOnAllPulseButtonEffects(false);

		if (wrongAnswerOpenClose)
		{
			wrongAnswerOpenClose.Close(false);
		}
		GotoNextQuestion();

		yield return null;
	}

	/// <summary>
	/// Each dialog outcome registers one of these three handlers, and all three dismiss the dialog
	/// and move on the same way.
	/// </summary>
	public void OnClickedWrongAnswerOK()
	{
		HideWrongAnswerDialogue();
	}

	public void OnClickedDontKnowOK()
	{
		HideWrongAnswerDialogue();
	}

	public void OnClickedOutOfTimeOK()
	{
		HideWrongAnswerDialogue();
	}

	public void WrongAnswer_MoveInFinished()
	{
		TurnOnAllPulseButtonEffects(true);
	}

	/// <summary>
	/// Affects only the pulses found under answer buttons in Awake.
	/// </summary>
	public void TurnOnAllPulseButtonEffects(bool bTurnOn)
	{
		foreach (ColourPingPongImage pp in buttonPingPong)
		{
			pp.enabled = bTurnOn;
		}
	}


	/// <summary>
	/// Moves to the next question, or ends the round. While questions remain, it advances the data
	/// (except for the first question) and reloads currentQuestion. The number and title close only
	/// when the topic heading changes, so they stay up between questions of one topic. For example,
	/// with 10 questions per round, the call after question 9 makes the counter 10, closes them and
	/// sets quizPlaying to 1.
	/// </summary>
	public void GotoNextQuestion()
	{
		questionCounter++;

		int useCounter = questionCounter;
		if (GeneralData.debugInfo.debugQuestionMode == DebugQuestionMode.AllQuestionsPlusAlternatives)
		{
			useCounter = questionCounter;
		}

		if (QuestionTextAnimation && QuestionTextAnimation.isActiveAndEnabled)
		{
			QuestionTextAnimation.Close(false);
		}

		if (useCounter < QuizQuestionsData.GetQuestionsPerRound())
		{
			string lastHeading = GetQuestionTitle();

			if (currentQuestion != null)
			{
				QuizQuestionsData.Instance.AdvanceToNextQuestion();
			}

			currentQuestion = QuizQuestionsData.Instance.GetCurrentQuestion();

			if (lastHeading != GetQuestionTitle())
			{
				if (QuestionNumberAnimation && QuestionNumberAnimation.isActiveAndEnabled)
				{
					QuestionNumberAnimation.Close(false);
				}

				if (QuestionTitleAnimation && QuestionTitleAnimation.isActiveAndEnabled)
				{
					QuestionTitleAnimation.Close(false);
				}
			}
		}
		else
		{
			if (QuestionNumberAnimation && QuestionNumberAnimation.isActiveAndEnabled)
			{
				QuestionNumberAnimation.Close(false);
			}

			if (QuestionTitleAnimation && QuestionTitleAnimation.isActiveAndEnabled)
			{
				QuestionTitleAnimation.Close(false);
			}
			quizPlaying = 1;
		}
	}

	/// <summary>
	/// Set once the panel has been moved on; Update then does nothing until OnEnable clears it.
	/// </summary>
	bool done;
	/// <summary>
	/// 2 while questions are being played, 1 once the questions are used up and closing, and 0
	/// after QuestionsDone has run, so the round ends only once.
	/// </summary>
	int quizPlaying;

	/// <summary>
	/// In nudge mode it writes the day's answers after the last round, indexed by day of week minus
	/// one (Monday gives 0). Normal mode writes the round's stats and answers, blanks the round-3
	/// answers after Round 1, and updates leaderboards after Round 2, or after Round 1 when round 3
	/// has no questions. If the dialog is still open, the hand-off waits for its close callback.
	/// </summary>
	void QuestionsDone()
	{
		if (NudgeData.IsNudgeMode())
		{
			if (GeneralData.Round == NudgeData.currentRounds.Count - 1)
			{
				GeneralData.ScoreEntry_SetTopicAnswersInfo(answersArray, 0,(int) NudgeData.VirtualDateTime.DayOfWeek-1);		//Day -1 to make it more manageable
			}

			if (wrongOrDontKnowDialog.gameObject.activeSelf)
			{
				wrongOrDontKnowDialog.SetOnClose(OnDoneNudge);
			}
			else
			{
				OnDoneNudge();
			}
		}
		else
		{
			//Now set the round 1 score - there is an array of round 2 scores.  Round one should occur before round 2 so we already have that array of scores
			GeneralData.ScoreEntry_SetStats(QuizQuestionsData.GetCurrentTopic(), GeneralData.Round, correctAnswers, wrongAnswers, dontKnowAnswer, outOfTimeAnswer, scoreThisRound, gameElapsedTime);
			GeneralData.ScoreEntry_SetTopicAnswersInfo(answersArray, GeneralData.Round);

			//If we've done round two, we need to update the round 1 scores.  Additionally, if the round 2 has finished by zero questions then we also need to do this
			if (GeneralData.Round == 1)
			{
				//Blank round info for round 3, we don't do this there as we need to preload with the previous results (these would otherwise be erased) 
				List<AnswerResult> round2Results = new List<AnswerResult>(0);
				GeneralData.ScoreEntry_SetTopicAnswersInfo(round2Results, 2);
			}

			//This is in addition to QuestionsDone - there we set results to ensure no hack - here we set them to the leaderboard and overall score
			if (GeneralData.Round == 2 || (GeneralData.Round == 1 && QuizQuestionsData.GetNumberofRound3Questions() == 0))
			{
				GeneralData.UpdateLeaderboardsAndScore(0);
			}

			if (wrongOrDontKnowDialog.gameObject.activeSelf)
			{
				wrongOrDontKnowDialog.SetOnClose(OnDone);
			}
			else
			{
				OnDone();
			}
		}
	}

	/// <summary>
	/// Advances Round, using 3 to mean the topic is finished. After round 0 it skips straight to 3
	/// when the topic has no non-empty second round. After Round 1 it skips to 3 when round 3 has
	/// no questions. For example, Round 1 with no round-3 questions becomes 2 and then 3, opens
	/// roundIntros[3], sets the continue state and resets Round to 0.
	/// </summary>
	void OnDone()
	{
		PlaceholderPanel panel = GetComponentInParent<PlaceholderPanel>();
		GeneralData.Round++;

		if (GeneralData.Round == 1)
		{
			Round round2 = QuizQuestionsData.GetCurrentTopic().round.Length > 1 ? QuizQuestionsData.GetCurrentTopic().round[1] : null;	//Round 1 is actually 2
			if (round2 == null || round2.questionGroup.Count == 0)
			{				
				GeneralData.Round = 3;
			}
		}

		if (GeneralData.Round == 2 && QuizQuestionsData.GetNumberofRound3Questions() == 0)
		{
			GeneralData.Round++;
		}

		panel.SetNextPanel(Continue_Welcome.instance.roundIntros[GeneralData.Round]);

		if (GeneralData.Round == 3)
		{
			GeneralData.SetGameStateModeTo_Continue(QuizQuestionsData.GetCurrentTopicHeading(), QuizQuestionsData.GetTopicIndex());
			GeneralData.Round = 0;
		}

		panel.PanelButtonPressed();
		done = true;
	}

	void OnDoneNudge()
	{
		// The day's next round (through the round intro), after the last one the day's results.
		PlaceholderPanel panel = GetComponentInParent<PlaceholderPanel>();
		GeneralData.Round++;
		// For example, with three rounds the day's round index 1 becomes 2, which is below 3, so
		// the round intro follows; round index 2 becomes 3 and the end-of-nudge score panel
		// follows.
		if (GeneralData.Round < NudgeData.currentRounds.Count)
		{
			panel.SetNextPanel(Continue_Welcome.instance.roundIntros[0]);
		}
		else
		{
			GeneralData.Round = 0;
			// The answered questions are due on later days: today's rounds are built again from what is still due.
			NudgeData.currentRounds = null;
			panel.SetNextPanel(GeneralData.Instance.endOfNudgeScore);
		}
		panel.PanelButtonPressed();
		done = true;
	}

	/// <summary>
	/// Runs every frame and returns until the question text and the current buttons have both
	/// reached Closed. Then quizPlaying 2 sets up and opens the next question, and quizPlaying 1
	/// drops to 0 and calls QuestionsDone.
	/// </summary>
	void CheckAllMovedOut()
	{
		if (QuestionTextAnimation)
		{
			if (QuestionTextAnimation.motionState != EMBaseMotion.MotionState.Closed)
			{
				return;
			}
		}

		if (answerButtonData != null && answerButtonData.answerButtonsOpenClose)
		{
			if (answerButtonData.answerButtonsOpenClose.motionState != EMBaseMotion.MotionState.Closed)
			{
				return;
			}
		}

		//Must be up here - else the text update might miss it
		QuizQuestionsGame.DEBUG.clickAnswer = false;

		if (quizPlaying == 2)
		{
			SetupQuestion();
			answerButtonData.answerButtons.SetQuestion(currentQuestion);
			answerButtonData.answerButtons.Open();
			timerImage.fillAmount = 1;

			// The first question of a round opens without the move part of its animation; later
			// questions move in.
			QuestionNumberAnimation.openProp.isMove = !(questionCounter == 0);
			QuestionTitleAnimation.openProp.isMove = !(questionCounter == 0);
			QuestionTextAnimation.openProp.isMove = !(questionCounter == 0);

			if (QuestionTextAnimation && QuestionTextAnimation.isActiveAndEnabled)
			{
				QuestionText.gameObject.SetActive(true);
				QuestionTextAnimation.Open(true);
			}

			if (QuestionNumberAnimation)
			{
				QuestionNumberAnimation.Open(false);
			}

			if (QuestionTitleAnimation)
			{
				QuestionTitleAnimation.Open(false);
			}
		}
		else if (quizPlaying == 1)
		{
			quizPlaying--;
			QuestionsDone();
		}
	}

	/// <summary>
	/// Once the buttons have moved in, the countdown starts only if no answer has been committed,
	/// and the buttons and pulses become active.
	/// </summary>
	public void MoveIn_AnswerButtons_Done()
	{
		if (!answerSelected)
		{
			TimeCountdown = true;
		}

		answerButtonData.answerButtons.Interactable(true);
		TurnOnAllPulseButtonEffects(true);
	}

	/// <summary>
	/// Gates both the timer drain and gameElapsedTime. It is set in MoveIn_AnswerButtons_Done and
	/// cleared whenever an answer, don't-know or timeout happens.
	/// </summary>
	public bool TimeCountdown
	{
		get;
		set;
	}

	string FormatSeconds(float elapsed)
	{
		// Works in hundredths of a second. For example, 3725.5 s gives totalHundredths = 372550, so
		// hours = 1, minutes = 62 (shown as 02 through % 60), seconds = 5 and hundredths = 50,
		// printed as "01:02:05.50".
		int totalHundredths = (int)(elapsed * 100.0f);
		int hours = (totalHundredths / (100 * 3600));
		int minutes = (totalHundredths / (100 * 60));
		int seconds = (totalHundredths % (100 * 60)) / 100;
		int hundredths = (totalHundredths % 100);

		if (hours > 0)
		{
			return string.Format("{0:00}:{1:00}:{2:00}.{3:00}", hours, minutes % 60, seconds, hundredths);
		}
		else
		{
			// Below an hour, minutes are not wrapped; for example, 75.25 s gives 7525 hundredths
			// and prints 01:15.25.
			return string.Format("{0:00}:{1:00}.{2:00}", minutes, seconds, hundredths);
		}
	}

	/// <summary>
	/// Stops once done is set. Otherwise it checks the close animations every frame and drains the
	/// countdown where it applies: round 0 only when score_version is not 0, rounds 1 and 2 always,
	/// and nudge mode always.
	/// </summary>
	void Update()
	{
		if (done)
		{
			return;
		}

		CheckAllMovedOut();

		if (TimeCountdown)
		{
			gameElapsedTime += Time.deltaTime;
		}

		if (!NudgeData.IsNudgeMode())
		{
			switch (GeneralData.Round)
			{
				case 0:
					if (GameDataJSON_Data.data.score_version != 0)
					{
						UpdateCountdown();
					}
					break;

				case 1:
				case 2:
					UpdateCountdown();
					break;
			}
		}
		else
		{
			UpdateCountdown();
		}
	}

	/// <summary>
	/// Drains the fill by deltaTime / quiz_question_timeout, so a 20 s timeout empties a full bar
	/// after 20 s of countdown. At 0 it clamps and calls OutOfTime, which turns the countdown off
	/// so this fires once. Before then it refreshes the score on offer in timerText.
	/// </summary>
	void UpdateCountdown()
	{
		if (TimeCountdown)
		{
			if (quizPlaying == 2)
			{
				timerImage.fillAmount = timerImage.fillAmount - Time.deltaTime / GameDataJSON_Data.data.quiz_question_timeout;
				if (timerImage.fillAmount <= 0)
				{
					timerImage.fillAmount = 0;
					OutOfTime();
				}
				else
				{
					if (timerText)
					{
						if (NudgeData.IsNudgeMode())
						{
							NudgeData.Question question = QuizQuestionsData.Instance.GetCurrentNudgeQuestion();
							int score = NudgeData.AnswerScore(question);
							timerText.text = (score + GetCountDownScore(score)).ToString();
						}
						else
						{
							timerText.text = (GetCountDownScore() + ScoreSystem.scoreValues.round[GeneralData.Round].correct).ToString();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Stores the remaining fill, from 0 to 1, in the latest score entry for this topic. The
	/// answerTimes array is created first if it is missing or shorter than three rounds' worth. The
	/// slot is Round * MaxQuestionsPerRound + questionCounter; for example, 10 per round, Round 1
	/// and question 3 give slot 13.
	/// </summary>
	public void SetCountDownTime()
	{
		GeneralData.ScoreEntry latestScore = GeneralData.GetLatestScoreEntryFromTopicID(QuizQuestionsData.GetCurrentTopic().topicID);
		if (latestScore.answerTimes == null || latestScore.answerTimes.Length < QuizQuestionsData.MaxQuestionsPerRound * 3)
		{
			latestScore.CreateAnswerTimes();
		}

		if (latestScore.answerTimes != null && latestScore.answerTimes.Length > 0)
		{
			latestScore.answerTimes[GeneralData.Round * QuizQuestionsData.MaxQuestionsPerRound + questionCounter] = timerImage.fillAmount;
		}
	}

	/// <summary>
	/// Uses the round's timeAddScore[0] as the full bonus at a full bar.
	/// </summary>
	public int GetCountDownScore()
	{
		return GetCountDownScore(ScoreSystem.scoreValues.round[GeneralData.Round].timeAddScore[0]);
	}


	/// <summary>
	/// Rounds up, so any fill left gives at least 1 point when score is positive; for example, fill
	/// 0.01 with score 50 gives ceil(0.5) = 1.
	/// </summary>
	public int GetCountDownScore( int score )
	{
		return Mathf.CeilToInt(timerImage.fillAmount * score);
	}

	/// <summary>
	/// Indexed by a nudge question's repeat count in SetupQuestion, with counts past the end using
	/// the last sprite.
	/// </summary>
	public List<Sprite> nudgeProgressImages;
}
