/*
 * Runs a review minigame: the player sees a character's request, marks each of up to five tabs as
 * accept or reject, then answers Accept, Reject or Refer by button or swipe. Enabling the panel
 * runs InitialSetup to set the question count and load the first question, then animates the panel
 * in; FinishedMoveInMinigame opens the answer buttons and unlocks input. An answer runs
 * HandleAnswer and then the HandleAnswerPart2 coroutine, which scores the tabs, sends stats and
 * shows an explanation popup. Its OK button calls AdvanceQuestions, and FinishedMoveOutMinigame
 * then loads the next question or shows the summary. Meanwhile HandleScore keeps ticking the shown
 * score toward totalScore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class Minigame_AML : Minigame
{
	[Serializable]
	public class SpriteMapping
	{
		public string name;

		public Image[] images;
	}

	/// <summary>
	/// Cast to int for MinigameServerStats.answerButtonPressed, so the declared order fixes the
	/// recorded codes: Accept 0, Reject 1, Refer 2.
	/// </summary>
	private enum AnswerButtons
	{
		Accept,
		Reject,
		Refer
	}

	/// <summary>
	/// Per-answer record: AcceptRejectReferButtonPressed_Common creates it, HandleAnswer and
	/// HandleAnswerPart2 fill it, and HandleAnswerPart2 sends it with
	/// GeneralData.SendToServer_MinigameStats.
	/// </summary>
	[Serializable]
	public class MinigameServerStats
	{
		public string id;

		public string app_version;

		public string uid;

		public int questions_version;

		public int nTabs;

		public bool[] accept;

		public bool[] reject;

		public int[] tabPoints;

		public int answerButtonPressed;

		public int answerButtonPoints;

		/// <summary>
		/// Whole seconds, because the countdown's elapsed time is truncated by an int cast.
		/// </summary>
		public int timeToAnswer;

		public int timePoints;

		public int questionScore;
	}

	/// <summary>
	/// Set in Awake; HandleAnswer reaches the countdown and summary through it.
	/// </summary>
	public static Minigame_AML instance;

	public TextMeshProUGUI personsName;

	public TextMeshProUGUI occupation;

	public TextMeshProUGUI AsksFor;

	public EMOpenCloseMotion animateTabs;

	[Header("Central Area")]
	public GameObject NameOccupation;

	public GameObject Character;

	public GameObject SpeechBubble;

	public GameObject TimerScore;

	public GameObject outOfTimePanel;

	[Header("Bottom Buttons")]
	public GameObject Accept;

	public GameObject Reject;

	public GameObject Refer;

	[Header("Other")]
	public GameObject InputGobbler;

	public GameObject InputGobbler_Tutorial;

	public GameObject Leaderboard;

	public MinigameTutorial minigameTutorial;

	public GameObject WrongOrDontKnow_Popup;

	private EMOpenCloseMotion WrongAnswer_OpenClose;

	public MinigameIcons iconMapping;

	/// <summary>
	/// Each group's motions are gathered once in Awake, so the name, character, bubble and each
	/// answer button can be opened or closed on their own.
	/// </summary>
	private EMOpenCloseMotion[] animationNameOccupation;

	private EMOpenCloseMotion[] animationCharacter;

	private EMOpenCloseMotion[] animationSpeechBubble;

	private EMOpenCloseMotion[] animationAccept;

	private EMOpenCloseMotion[] animationReject;

	private EMOpenCloseMotion[] animationRefer;

	/// <summary>
	/// Fixed at five slots; a question's tab count must not exceed this, since SetupQuestionData
	/// indexes mgTabHandler and tabColours by tab position.
	/// </summary>
	public GameObject[] minigameTabs = new GameObject[5];

	[Header("Colour of the minigame tabs")]
	public Color[] tabColours = new Color[5];

	private Minigame_AML_TabHandler[] mgTabHandler = new Minigame_AML_TabHandler[5];

	private MinigameQuestion_AML currentQuestion;

	/// <summary>
	/// Questions still to play; stays -1 until InitialSetup runs with question data present, and
	/// AdvanceQuestions lowers it by one per question.
	/// </summary>
	private int questionCount = -1;

	/// <summary>
	/// Every motion under the panel except those tagged "exclude"; OpenAllTabs and CloseAllTabs use
	/// it when called with no delay.
	/// </summary>
	private List<EMOpenCloseMotion> animationObjects = new List<EMOpenCloseMotion>();

	private float openclosetabsdelay = 0.05f;

	/// <summary>
	/// Incremented by OutOfTime.
	/// </summary>
	private int timoutAnswers;

	private int correctAnswers;

	private int wrongAnswers;

	private int timeOutAnswers;

	/// <summary>
	/// Seconds of active play, added up in Update only while a question is live, the tutorial is
	/// hidden and the countdown runs.
	/// </summary>
	private float roundTime;

	/// <summary>
	/// Points for a tab whose accept or reject mark agrees with the tab's Select flag.
	/// </summary>
	public int MG_TabCorrect = 50;

	/// <summary>
	/// Points for a marked tab whose mark disagrees with Select.
	/// </summary>
	public int MG_TabIncorrect = -50;

	public int MG_AcceptRejectRefer_Correct = 100;

	public int MG_AcceptRejectRefer_Incorrect = -100;

	/// <summary>
	/// Countdown length given to the countdown bar at the start of every question.
	/// </summary>
	public int MG_Time = 120;

	public int MG_questionsToAsk = 7;

	public CountdownBar countDown;

	/// <summary>
	/// Indexes of tabs scored right in the last answer, rebuilt by HandleAnswerPart2 and read by
	/// Display_WrongAnswerDialogue.
	/// </summary>
	private List<int> correct = new List<int>();

	/// <summary>
	/// Indexes of tabs scored wrong in the last answer; unmarked tabs are in neither list.
	/// </summary>
	private List<int> inCorrect = new List<int>();

	public MinigameSummary summary;

	public bool forceTutorial;

	public TextMeshProUGUI scoreText;

	public SpriteMapping[] spriteMappings;

	/// <summary>
	/// Lets OnEnable skip InitialSetup before Start has run, so the first enable does not set up
	/// twice.
	/// </summary>
	private bool started;

	private bool bMinigamePlaying;

	/// <summary>
	/// Reset at the start of each answer's scoring and then holds that question's score;
	/// HandleScore animates scoreText toward it.
	/// </summary>
	public int totalScore;

	/// <summary>
	/// Running sum of tab points over the round, passed to the summary and to the final stats.
	/// </summary>
	public int supplimental;

	private MinigameServerStats questionStats;

	private MinigameSummary.MinigameScore.ScoreType scoreType;

	/// <summary>
	/// True unless the pressed answer matched the correct result; chooses the popup wording.
	/// </summary>
	private bool wrong;

	/// <summary>
	/// Labels used in the explanation text, indexed like the tabs, so it needs an entry for every
	/// tab index.
	/// </summary>
	public string[] tabText;

	/// <summary>
	/// Guards AddGestures so the swipe handler is subscribed at most once.
	/// </summary>
	private bool bAddedGesture;

	public override void LoadAssets()
	{
		// The bundle name is the GameObject name with the "Panel - Minigame - " prefix removed,
		// e.g. "Panel - Minigame - AML" becomes "AML".
		GeneralDataAssetBundle.instance.LoadMinigame(base.gameObject.name.Replace("Panel - Minigame - ", string.Empty), null, true);
	}

	private void Awake()
	{
		base.Awake();
		instance = this;
		// The summary's first two callbacks both finish the round through SummaryDone; the third
		// retries.
		summary.SetCallbacks(SummaryDone, SummaryDone, RetryCallback);
		foreach (EMOpenCloseMotion motion in GetComponentsInChildren<EMOpenCloseMotion>())
		{
			if (motion.tag != "exclude")
			{
				animationObjects.Add(motion);
			}
		}
		animationNameOccupation = NameOccupation.GetComponentsInChildren<EMOpenCloseMotion>();
		animationCharacter = Character.GetComponentsInChildren<EMOpenCloseMotion>();
		animationSpeechBubble = SpeechBubble.GetComponentsInChildren<EMOpenCloseMotion>();
		animationAccept = Accept.GetComponentsInChildren<EMOpenCloseMotion>();
		animationReject = Reject.GetComponentsInChildren<EMOpenCloseMotion>();
		animationRefer = Refer.GetComponentsInChildren<EMOpenCloseMotion>();
		// The popup starts configured as the wrong-answer dialog and hidden;
		// Display_WrongAnswerDialogue sets its wording and shows it.
		WrongAnswer_OpenClose = WrongOrDontKnow_Popup.GetComponent<EMOpenCloseMotion>();
		WrongOrDontKnow_Popup.GetComponent<WrongOrDontKnowDialog>().SetButtonCallback(OnClicked_WongAnswer_Ok);
		WrongOrDontKnow_Popup.GetComponent<WrongOrDontKnowDialog>().SetDialogueAsWrongDialog(true, false);
		WrongOrDontKnow_Popup.SetActive(false);
		// Handlers are stored at the same index as their tab GameObject, which is how
		// SetupQuestionData and HandleAnswerPart2 pair a tab with its question data.
		int tabIndex = 0;
		foreach (GameObject tab in minigameTabs)
		{
			mgTabHandler[tabIndex] = tab.GetComponent<Minigame_AML_TabHandler>();
			tabIndex++;
		}
	}

	private void Start()
	{
		started = true;
		InitialSetup();
	}

	private void InitialSetup()
	{
		// Without question data the count keeps its previous value, -1 on the first run.
		if (MinigameQuestionsData.Instance != null)
		{
			questionCount = GetQuestionToAsk();
			if (GeneralData.debugInfo.debugQuestionMode == DebugQuestionMode.OneQuestion)
			{
				questionCount = 1;
			}
		}
		started = true;
		// When the tutorial is done and not forced, one question is skipped and one taken off the
		// count: with 7, the count becomes 6, and the summary appears after 6 answers instead of
		// 7.
		if (playerPrefsLoadSave.HasKey("tutorialDone") && !forceTutorial)
		{
			MinigameQuestionsData.Instance.AdvanceToNextQuestion();
			questionCount--;
		}
		summary.Hide(true);
		// Input stays blocked until FinishedMoveInMinigame calls StartPlayingMinigame.
		PreventUserInput();
		if (outOfTimePanel)
		{
			outOfTimePanel.SetActive(false);
		}
		SetupQuestionData();
		bMinigamePlaying = false;
		timoutAnswers = 0;
		correctAnswers = 0;
		wrongAnswers = 0;
		timeOutAnswers = 0;
		roundTime = 0f;
	}

	private void Update()
	{
		if (!minigameTutorial.gameObject.activeSelf && bMinigamePlaying && !countDown.IsStopped)
		{
			roundTime += Time.deltaTime;
		}
	}

	public int GetQuestionToAsk()
	{
		// Both sales builds play a fixed three questions.
		if (GeneralData.SalesVersion || GeneralData.SalesVersion_Login)
		{
			return 3;
		}
		return MG_questionsToAsk;
	}

	private void OnEnable()
	{
		base.OnEnable();
		// The score label stays hidden until the first answer is scored.
		scoreText.enabled = false;
		StartCoroutine(HandleScore());
		minigameTutorial.gameObject.SetActive(true);
		// Only after Start has run, since Start does the first setup itself.
		if (started)
		{
			InitialSetup();
		}
		if (outOfTimePanel)
		{
			outOfTimePanel.SetActive(false);
		}
		totalScore = 0;
		supplimental = 0;
		// The short delay lets the panel finish enabling before the move-in animations start.
		StartCoroutine(DelayMoveInMinigame());
	}

	private void OnDisable()
	{
		StopCoroutine(HandleScore());
		RemoveGestures();
	}

	private IEnumerator DelayMoveInMinigame()
	{
		yield return new WaitForSeconds(0.1f);
		MoveInMinigame();
	}

	private void EnableHandAnimations()
	{
		RejectReferAccept choice = Reject.GetComponentInChildren<RejectReferAccept>();
		choice.ShowText();
		choice.ShowHandAnimation();
		choice = Accept.GetComponentInChildren<RejectReferAccept>();
		choice.ShowText();
		choice.ShowHandAnimation();
		choice = Refer.GetComponentInChildren<RejectReferAccept>();
		choice.ShowText();
		choice.ShowHandAnimation();
	}

	private void HideHandAnimations()
	{
		RejectReferAccept choice = Reject.GetComponentInChildren<RejectReferAccept>();
		choice.HideText();
		choice.HideHandAnimation();
		choice = Accept.GetComponentInChildren<RejectReferAccept>();
		choice.HideText();
		choice.HideHandAnimation();
		choice = Refer.GetComponentInChildren<RejectReferAccept>();
		choice.HideText();
		choice.HideHandAnimation();
	}

	private void DisableTimerScore()
	{
		TimerScore.SetActive(false);
	}

	/// <summary>
	/// Opens the tabs with a stagger and the centre pieces at once; the answer buttons open later
	/// in FinishedMoveInMinigame.
	/// </summary>
	private void MoveInMinigame()
	{
		EnableHandAnimations();
		DisableTimerScore();
		OpenAllTabs(true, openclosetabsdelay);
		OpenCloseAllAnimations(animationNameOccupation, true, true);
		OpenCloseAllAnimations(animationCharacter, true, true);
		OpenCloseAllAnimations(animationSpeechBubble, true, true);
	}

	/// <summary>
	/// Opening the answer buttons before enabling input means a question is only playable once all
	/// its controls are shown.
	/// </summary>
	public void FinishedMoveInMinigame()
	{
		OpenCloseAllAnimations(animationAccept, true, true);
		OpenCloseAllAnimations(animationReject, true, true);
		OpenCloseAllAnimations(animationRefer, true, true);
		StartPlayingMinigame();
	}

	/// <summary>
	/// Closes every part of the panel; FinishedMoveOutMinigame is the step that follows.
	/// </summary>
	private void MoveOutMinigame()
	{
		scoreText.enabled = false;
		CloseAllTabs(false, openclosetabsdelay);
		OpenCloseAllAnimations(animationNameOccupation, false, true);
		OpenCloseAllAnimations(animationCharacter, false, true);
		OpenCloseAllAnimations(animationSpeechBubble, false, true);
		OpenCloseAllAnimations(animationAccept, false, true);
		OpenCloseAllAnimations(animationReject, false, true);
		OpenCloseAllAnimations(animationRefer, false, true);
	}

	private IEnumerator StartSummary()
	{
		summary.gameObject.SetActive(true);
		// Waits a frame after activating the summary before calling Show on it.
		yield return new WaitForEndOfFrame();
		summary.Show(roundTime, supplimental);
		yield return null;
	}

	public void FinishedMoveOutMinigame()
	{
		// A count of zero or less ends the round with the summary; otherwise the next question is
		// loaded and moved in.
		if (questionCount <= 0)
		{
			StartCoroutine(StartSummary());
			return;
		}
		MinigameQuestionsData.Instance.AdvanceToNextQuestion();
		// The out-of-time panel closes with its motion if it has one; otherwise it is simply
		// deactivated.
		if (outOfTimePanel && outOfTimePanel.activeSelf)
		{
			EMOpenCloseMotion outOfTimeMotion = outOfTimePanel.GetComponent<EMOpenCloseMotion>();
			if (outOfTimeMotion != null)
			{
				outOfTimeMotion.Close(true);
			}
			else
			{
				outOfTimePanel.SetActive(false);
			}
		}
		SetupQuestionData();
		MoveInMinigame();
	}

	private void AllowUserInput()
	{
		// Toggles only when needed, so repeated calls are harmless.
		if (InputGobbler.activeSelf)
		{
			InputGobbler.SetActive(false);
		}
	}

	private void PreventUserInput()
	{
		if (!InputGobbler.activeSelf)
		{
			InputGobbler.SetActive(true);
		}
	}

	private void StartPlayingMinigame()
	{
		AllowUserInput();
		bMinigamePlaying = true;
	}

	/// <summary>
	/// Blocks input, shows the out-of-time panel and moves to the next question after one second.
	/// </summary>
	private void OutOfTime()
	{
		PreventUserInput();
		if (outOfTimePanel)
		{
			outOfTimePanel.SetActive(true);
		}
		StartCoroutine(WaitThenNextQuestion(1f));
		timoutAnswers++;
	}

	public IEnumerator WaitThenNextQuestion(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		AdvanceQuestions();
	}

	public void AdvanceQuestions()
	{
		// Decremented before moving out, so FinishedMoveOutMinigame sees the remaining count.
		questionCount--;
		MoveOutMinigame();
	}

	public void SetupQuestionData()
	{
		if (MinigameQuestionsData.Instance != null)
		{
			// Without question data, the previous question is reused.
			currentQuestion = GameDataJSON_Data.data.minigame_AML.GetQuestion();
		}
		personsName.text = currentQuestion.Name;
		occupation.text = currentQuestion.Occupation;
		// The countdown restarts from MG_Time for every question.
		countDown.SetCountDownAmount(MG_Time);
		countDown.StartCountDown();
		AsksFor.text = currentQuestion.AsksFor;
		Image characterImage = Character.GetComponent<Image>();
		Sprite sprite = iconMapping.FindSpriteFromIconName(currentQuestion.Character);
		// If no sprite matches the character name, the previous character image stays.
		if (sprite != null && characterImage != null)
		{
			characterImage.sprite = sprite;
		}
		for (int i = 0; i < currentQuestion.Tabs.Length; i++)
		{
			mgTabHandler[i].Title.text = currentQuestion.Tabs[i].Title;
			mgTabHandler[i].Image.sprite = iconMapping.FindSpriteFromIconName(currentQuestion.Tabs[i].Icon);
			mgTabHandler[i].Text.text = currentQuestion.Tabs[i].Text;
			mgTabHandler[i].SetTabColour(tabColours[i]);
			mgTabHandler[i].Init();
		}
	}

	/// <summary>
	/// Staggers the tabs: each handler hides its score, animates, then waits fDelay, so with five
	/// tabs and 0.05 s the last tab starts 0.2 s after the first.
	/// </summary>
	private IEnumerator OpenCloseTabs(bool bOpen, bool bForce, float fDelay)
	{
		foreach (Minigame_AML_TabHandler tabHandler in mgTabHandler)
		{
			tabHandler.HideScore();
			OpenCloseAllAnimations(tabHandler.GetComponentsInChildren<EMOpenCloseMotion>(), bOpen, bForce);
			yield return new WaitForSeconds(fDelay);
		}
	}

	/// <summary>
	/// A positive delay staggers only the tab handlers; no delay opens every motion in
	/// animationObjects at once, not only the tabs.
	/// </summary>
	public void OpenAllTabs(bool bForce = true, float fDelay = 0f)
	{
		if (fDelay > 0f)
		{
			StartCoroutine(OpenCloseTabs(true, bForce, fDelay));
			return;
		}
		foreach (EMOpenCloseMotion motion in animationObjects)
		{
			motion.Open(bForce);
		}
	}

	public void CloseAllTabs(bool bForce = true, float fDelay = 0f)
	{
		if (fDelay > 0f)
		{
			StartCoroutine(OpenCloseTabs(false, bForce, fDelay));
			return;
		}
		foreach (EMOpenCloseMotion motion in animationObjects)
		{
			motion.Close(bForce);
		}
	}

	private void OpenCloseAllAnimations(EMOpenCloseMotion[] anims, bool bOpen, bool bForce)
	{
		foreach (EMOpenCloseMotion motion in anims)
		{
			if (bOpen)
			{
				motion.Open(bForce);
			}
			else
			{
				motion.Close(bForce);
			}
		}
	}

	/// <summary>
	/// Closes the popup, then counts the question done and moves the panel out, and hides the
	/// button hints.
	/// </summary>
	public void OnClicked_WongAnswer_Ok()
	{
		WrongAnswer_OpenClose.Close(false);
		AdvanceQuestions();
		HideHandAnimations();
	}

	public void SummaryDone()
	{
		summary.Hide(false);
		uint topicID = GameDataJSON_Data.data.minigame.topicID;
		// Reports the round's counters, time and tab total, then updates leaderboards and hands
		// off to the base panel.
		GeneralData.ScoreEntry_SetStats_Minigame(topicID, totalScore, correctAnswers, wrongAnswers, timeOutAnswers, roundTime, supplimental);
		GeneralData.UpdateLeaderboardsAndScore(0u);
		PanelButtonPressed();
	}

	public void RetryCallback()
	{
		summary.Retry(GeneralData.Instance.panelMinigameIntro);
	}

	private void AcceptRejectReferButtonPressed_Common()
	{
		// A fresh stats object per answer; blocking input here keeps a second press from starting
		// another HandleAnswer.
		questionStats = new MinigameServerStats();
		questionStats.id = currentQuestion.QuestionId;
		questionStats.app_version = Application.version;
		questionStats.uid = GeneralData.UniqueID;
		questionStats.questions_version = GameDataJSON_Data.data.version;
		PreventUserInput();
	}

	public void OnClickAccept()
	{
		AcceptRejectReferButtonPressed_Common();
		HandleAnswer(AnswerButtons.Accept);
	}

	public void OnClickReject()
	{
		AcceptRejectReferButtonPressed_Common();
		HandleAnswer(AnswerButtons.Reject);
	}

	public void OnClickRefer()
	{
		AcceptRejectReferButtonPressed_Common();
		HandleAnswer(AnswerButtons.Refer);
	}

	/// <summary>
	/// Case-insensitive match, so "refer" gives Refer; any other text is logged and treated as
	/// Reject.
	/// </summary>
	private AnswerButtons GetCorrectAnswer()
	{
		string correctResult = currentQuestion.CorrectResult;
		if (string.Compare(correctResult, "Accept", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return AnswerButtons.Accept;
		}
		if (string.Compare(correctResult, "Reject", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return AnswerButtons.Reject;
		}
		if (string.Compare(correctResult, "Refer", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return AnswerButtons.Refer;
		}
		Debug.LogError("Error- string " + correctResult + " is not Accept/Reject/Refer.  This is in the source question data");
		return AnswerButtons.Reject;
	}

	private void HandleAnswer(AnswerButtons buttonPressed)
	{
		// Stopped first so the elapsed time and the time bonus reflect the moment of the press.
		instance.countDown.StopCountDown();
		AnswerButtons correctAnswer = GetCorrectAnswer();
		if (buttonPressed == correctAnswer)
		{
			correctAnswers++;
			scoreType = MinigameSummary.MinigameScore.ScoreType.correct;
		}
		else
		{
			wrongAnswers++;
			scoreType = MinigameSummary.MinigameScore.ScoreType.wrong;
		}
		// Each case keeps the pressed button and hides the text of the other two.
		GameObject pressedButton = null;
		switch (buttonPressed)
		{
		case AnswerButtons.Accept:
		{
			pressedButton = Accept;
			RejectReferAccept choice = Reject.GetComponentInChildren<RejectReferAccept>();
			choice.HideText();
			choice = Refer.GetComponentInChildren<RejectReferAccept>();
			choice.HideText();
			break;
		}
		case AnswerButtons.Refer:
		{
			pressedButton = Refer;
			RejectReferAccept choice = Accept.GetComponentInChildren<RejectReferAccept>();
			choice.HideText();
			choice = Reject.GetComponentInChildren<RejectReferAccept>();
			choice.HideText();
			break;
		}
		case AnswerButtons.Reject:
		{
			pressedButton = Reject;
			RejectReferAccept choice = Accept.GetComponentInChildren<RejectReferAccept>();
			choice.HideText();
			choice = Refer.GetComponentInChildren<RejectReferAccept>();
			choice.HideText();
			break;
		}
		}
		questionStats.answerButtonPressed = (int)buttonPressed;
		questionStats.timeToAnswer = (int)instance.countDown.TimeFromStart();
		// Defaults to wrong and is cleared only when the pressed button matched.
		wrong = true;
		if (pressedButton)
		{
			if (buttonPressed == correctAnswer)
			{
				// The points shown equal the summary's base score for a correct answer plus the
				// countdown bonus, the same amounts HandleAnswerPart2 adds.
				int points = instance.summary.GetScore(scoreType) + instance.countDown.GetCountDownScore();
				pressedButton.GetComponentInChildren<RejectReferAccept>().correct.SetActive(true);
				pressedButton.GetComponentInChildren<RejectReferAccept>().ShowPoints(points);
				wrong = false;
			}
			else
			{
				pressedButton.GetComponentInChildren<RejectReferAccept>().inCorrect.SetActive(true);
			}
		}
		StartCoroutine(HandleAnswerPart2());
	}

	/// <summary>
	/// Scores each tab, reports the answer and shows the explanation. Untouched tabs score nothing;
	/// a tab with Select true marked accept gives +50, one with Select false marked accept gives
	/// -50. Only tabs whose DisplayScore returns true add to totalScore, each followed by a 0.15 s
	/// pause.
	/// </summary>
	private IEnumerator HandleAnswerPart2()
	{
		questionStats.nTabs = currentQuestion.Tabs.Length;
		questionStats.accept = new bool[questionStats.nTabs];
		questionStats.reject = new bool[questionStats.nTabs];
		questionStats.tabPoints = new int[questionStats.nTabs];
		totalScore = 0;
		scoreText.enabled = true;
		correct.Clear();
		inCorrect.Clear();
		for (int count = 0; count < currentQuestion.Tabs.Length; count++)
		{
			int score = 0;
			questionStats.accept[count] = mgTabHandler[count].accept;
			questionStats.reject[count] = mgTabHandler[count].reject;
			if (mgTabHandler[count].accept && mgTabHandler[count].reject)
			{
				Debug.LogError("Problem - accept and reject are both TRUE");
			}
			if (mgTabHandler[count].accept || mgTabHandler[count].reject)
			{
				if ((currentQuestion.Tabs[count].Select && mgTabHandler[count].accept) || (!currentQuestion.Tabs[count].Select && mgTabHandler[count].reject))
				{
					score = MG_TabCorrect;
					correct.Add(count);
				}
				else
				{
					score = MG_TabIncorrect;
					inCorrect.Add(count);
				}
				questionStats.tabPoints[count] = score;
				if (mgTabHandler[count].DisplayScore(score))
				{
					totalScore += score;
					yield return new WaitForSeconds(0.15f);
				}
			}
		}
		yield return new WaitForSeconds(0.25f);
		// The round's tab total takes only tab points, before the answer and time points are added
		// below.
		supplimental += totalScore;
		if (!wrong)
		{
			// The first argument is this answer's zero-based position in the round; -1 marks a
			// wrong answer with no time ratio.
			summary.SetCountDownTime(correctAnswers + wrongAnswers - 1, countDown.GetCountDownRatio());
		}
		else
		{
			summary.SetCountDownTime(correctAnswers + wrongAnswers - 1, -1f);
		}
		// The popup opens 1.5 s later in its own coroutine while scoring finishes here.
		StartCoroutine(Display_WrongAnswerDialogue(1.5f, wrong));
		// Final question score is tab points plus the answer score, plus the time bonus only when
		// correct: e.g. three right tabs and one wrong give 100 before those are added.
		totalScore += instance.summary.GetScore(scoreType);
		if (scoreType == MinigameSummary.MinigameScore.ScoreType.correct)
		{
			totalScore += instance.countDown.GetCountDownScore();
		}
		instance.summary.DoScore(scoreType, totalScore);
		questionStats.questionScore = totalScore;
		GeneralData.SendToServer_MinigameStats(questionStats, OnSendStatsFinished);
		yield return null;
	}

	/// <summary>
	/// Counts the shown number up by 5 about every 1/30 s toward totalScore, so 0 to 100 takes 20
	/// ticks, about 0.67 s; a lower totalScore is jumped to at once.
	/// </summary>
	private IEnumerator HandleScore()
	{
		int localScore = 0;
		totalScore = 0;
		while (true)
		{
			scoreText.text = localScore.ToString();
			if (localScore < totalScore)
			{
				localScore += 5;
				if (localScore > totalScore)
				{
					localScore = totalScore;
				}
			}
			else
			{
				localScore = totalScore;
			}
			yield return new WaitForSeconds(0.033333335f);
		}
	}

	/// <summary>
	/// Only logs the outcome; a failed send does not affect play.
	/// </summary>
	private void OnSendStatsFinished(HTTPRequest request, HTTPResponse response)
	{
		if (request == null)
		{
			return;
		}
		switch (request.State)
		{
		case HTTPRequestStates.Finished:
			Debug.Log("Request Finished Successfully!\n" + response.DataAsText);
			break;
		default:
			if (response == null)
			{
				Debug.Log("OnSendStatsFinished Request Finished with Error!, response==null\n");
			}
			else
			{
				Debug.Log("OnSendStatsFinished Request Finished with Error!\n" + response.DataAsText);
			}
			break;
		}
	}

	/// <summary>
	/// Builds the explanation. A right answer whose correct result is not exactly "Accept"
	/// (case-sensitive here) with a wrongly marked Select-false tab gives the "failed to spot"
	/// text; a wrong answer with a rightly marked Select-false tab gives the "spotted" text.
	/// Otherwise the right tabs are listed, or else the wrong ones, e.g. indexes 0, 2 and 3 read
	/// "You got A, B and C correct" using tabText, and five or more read "every check".
	/// </summary>
	public IEnumerator Display_WrongAnswerDialogue(float waitTime, bool wrong)
	{
		yield return new WaitForSeconds(waitTime);
		WrongOrDontKnow_Popup.GetComponent<WrongOrDontKnowDialog>().SetDialogueAsWrongDialog(wrong, !wrong);
		WrongOrDontKnow_Popup.GetComponent<WrongOrDontKnowDialog>().SetButtonCallback(OnClicked_WongAnswer_Ok);
		string explanation = string.Empty;
		bool saidCorrect = false;
		bool gotVitalWrong = false;
		bool gotVitalRight = false;
		if (!wrong)
		{
			if (currentQuestion.CorrectResult != "Accept")
			{
				for (int i = 0; i < inCorrect.Count; i++)
				{
					if (!currentQuestion.Tabs[inCorrect[i]].Select)
					{
						gotVitalWrong = true;
						break;
					}
				}
			}
		}
		else
		{
			for (int j = 0; j < correct.Count; j++)
			{
				if (!currentQuestion.Tabs[correct[j]].Select)
				{
					gotVitalRight = true;
					break;
				}
			}
		}
		if (gotVitalWrong)
		{
			explanation = explanation + "You correctly answered <b><i> " + currentQuestion.CorrectResult.ToUpper() + "</i></b> ";
			explanation = explanation + "but you failed to spot that " + currentQuestion.Explanation;
		}
		else if (gotVitalRight)
		{
			explanation = explanation + "You spotted that " + currentQuestion.Explanation;
			explanation = explanation + " So you should have answered <b><i>" + currentQuestion.CorrectResult.ToUpper() + "</i></b>.";
		}
		else
		{
			if (correct.Count > 0)
			{
				explanation += "You got ";
				saidCorrect = true;
				if (correct.Count < 5)
				{
					for (int k = 0; k < correct.Count; k++)
					{
						if (k != 0)
						{
							if (k != correct.Count - 1)
							{
								explanation += ", ";
							}
							else
							{
								explanation += " and ";
							}
						}
						explanation += tabText[correct[k]];
					}
					explanation += " correct";
				}
				else
				{
					explanation += "every check correct";
				}
			}
			else if (inCorrect.Count > 0)
			{
				explanation += "You got ";
				if (inCorrect.Count < 5)
				{
					for (int l = 0; l < inCorrect.Count; l++)
					{
						if (l != 0)
						{
							if (l != inCorrect.Count - 1)
							{
								explanation += ", ";
							}
							else
							{
								explanation += " and ";
							}
						}
						explanation += tabText[inCorrect[l]];
					}
					explanation += " wrong";
				}
				else
				{
					explanation += "every check wrong";
				}
			}
			else
			{
				explanation += "You didn't answer any check";
			}
			// saidCorrect records whether the right-tab list was printed, which picks " but " or "
			// and " so the joined sentence reads correctly.
			if (wrong)
			{
				if (saidCorrect)
				{
					explanation += " but ";
				}
				else
				{
					explanation += " and ";
				}
				explanation += currentQuestion.Explanation;
				explanation = explanation + " You should <b><i><nobr>" + currentQuestion.CorrectResult.ToUpper() + "</i></b>.</nobr>";
			}
			else
			{
				if (saidCorrect)
				{
					explanation += " and";
				}
				else
				{
					explanation += " but";
				}
				explanation = explanation + " correctly answered <b><i><nobr>" + currentQuestion.CorrectResult.ToUpper() + "</i></b>.</nobr>";
			}
		}
		WrongOrDontKnow_Popup.GetComponent<WrongOrDontKnowDialog>().SetText(currentQuestion.CorrectResult, explanation);
		WrongOrDontKnow_Popup.SetActive(true);
		WrongAnswer_OpenClose.Open(false);
		yield return null;
	}

	/// <summary>
	/// The dominant axis wins: left presses Reject, right Accept, up Refer, and down or an exact
	/// diagonal presses nothing; e.g. a delta of (-30, 10) presses Reject. Invoking onClick runs
	/// the same handler as a tap.
	/// </summary>
	public void OnFingerSwipe(Lean.LeanFinger finger)
	{
		Vector2 swipeDelta = finger.SwipeDelta;
		Button button = null;
		if (swipeDelta.x < -Mathf.Abs(swipeDelta.y))
		{
			Debug.Log("You swiped left!");
			button = Reject.GetComponentInChildren<Button>();
		}
		else if (swipeDelta.x > Mathf.Abs(swipeDelta.y))
		{
			Debug.Log("You swiped right!");
			button = Accept.GetComponentInChildren<Button>();
		}
		if (swipeDelta.y < -Mathf.Abs(swipeDelta.x))
		{
			Debug.Log("You swiped down!");
		}
		else if (swipeDelta.y > Mathf.Abs(swipeDelta.x))
		{
			Debug.Log("You swiped up!");
			button = Refer.GetComponentInChildren<Button>();
		}
		if (button != null)
		{
			button.onClick.Invoke();
		}
	}

	private void AddGestures()
	{
		if (!bAddedGesture)
		{
			Lean.LeanTouch.OnFingerSwipe += OnFingerSwipe;
			bAddedGesture = true;
		}
	}

	private void RemoveGestures()
	{
		Lean.LeanTouch.OnFingerSwipe -= OnFingerSwipe;
		bAddedGesture = false;
	}
}
