/*
 * Runs a social-media moderation round. On start or re-enable it builds one panel per question in
 * a vertical layout, followed by a spacer panel. Each Ignore, Accept or Report press is checked
 * against the panel's CorrectResult under a countdown, and the panel is then slid out. Sliding
 * panels call PanelGone and PanelRemoved when they finish, and once answers plus reports reach
 * questionsToAsk the summary opens with the accumulated round time. A wrong answer first opens an
 * explanation, and HandleWrongAnswer closes it, counts the miss and moves on. OnDisable destroys
 * the built panels, so each enable rebuilds them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Collections;
using TMPro;

public class Minigame_Equality : Minigame {
    public PlaceholderPanel parentPanel;

    public GameObject[] socialTabs;
    public float countdownTime;
    public CountdownBar countDown;

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance. Media panels call
    /// PanelRemoved through it.
    /// </summary>
    public static Minigame_Equality instance;
    public Transform DIEQ_vLayout;
    public GameObject dummyPanel;
    public EMOpenCloseMotion tutorial;
    /// <summary>
    /// Holds the spacer panel appended after the questions. Update sizes the layout content from
    /// its position.
    /// </summary>
    GameObject lastPanel;

	/// <summary>
	/// Reports are counted apart from right and wrong answers, but PanelRemoved sums all three.
	/// </summary>
	int correctAnswers, wrongAnswers, reportedPosts;
    /// <summary>
    /// Grows in Update only while the countdown runs and the game is not over, and is passed to
    /// summary.Show.
    /// </summary>
    float roundTime;
    bool gameover;
    /// <summary>
    /// Sets both how many panels StartOrEnable builds and the total PanelRemoved waits for.
    /// </summary>
    int questionsToAsk;
    SpriteNameMapping defaultImages;

    List<GameObject> minigamePanels = new List<GameObject>();
    public MinigameSummary summary;

    public EMOpenCloseMotion explanation;
    public TextMeshProUGUI explanationText;

    /// <summary>
    /// Unity calls OnEnable before Start on the first activation. This flag stops that first
    /// OnEnable from building panels a second time.
    /// </summary>
    bool started = false;

    public ScrollRect scrollRect;
    public int minimumPointsPerQuestion;

    /// <summary>
    /// Set when an answer is handled or explained. HandleWrongAnswer counts a miss only when it is
    /// set, and OnInitialSelectable acts only while it is null.
    /// </summary>
    Minigame_MediaPanel selectedPanel;

    public override void LoadAssets()
    {
        // Example: an object named "Panel - Minigame - Equality" loads "Equality".
        GeneralDataAssetBundle.instance.LoadMinigame(gameObject.name.Replace("Panel - Minigame - ", string.Empty), null, true);
    }

	void Awake () {
        base.Awake();

        instance = this;
        questionsToAsk = 0;
        defaultImages = gameObject.GetComponent<SpriteNameMapping>();
        countDown.SetCountDownAmount(countdownTime);
        // The first two summary callbacks both go to SummaryDone.
        summary.SetCallbacks(SummaryDone, SummaryDone, RetryCallback);
	}

    void Start()
    {
        StartOrEnable();
        started = true;
    }

    void StartOrEnable()
    {
        explanation.Close(true);
        explanation.gameObject.SetActive(false);
        tutorial.gameObject.SetActive(false);
        summary.Hide(true);
        selectedPanel = null;

        VerticalLayoutGroup layoutGroup = DIEQ_vLayout.GetComponent<VerticalLayoutGroup>();
        // Height control is enabled for the initial layout pass, and the first Update turns it off
        // again.
        layoutGroup.childControlHeight = true;
        layoutGroup.childForceExpandHeight = true;

        correctAnswers = 0;
		wrongAnswers = 0;
		reportedPosts = 0;
        roundTime = 0.0f;

        countDown.SetCountDownAmount(countdownTime);
        countDown.StopCountDown();
        
		gameover = false;

        // One question in OneQuestion mode, the full question count in either AllQuestions mode,
        // and 10 in Normal mode.
        switch(GeneralData.debugInfo.debugQuestionMode)
        {
        case DebugQuestionMode.OneQuestion:
            questionsToAsk = 1;
            break;

        case DebugQuestionMode.AllQuestions:
        case DebugQuestionMode.AllQuestionsPlusAlternatives:
            questionsToAsk = (int)MinigameQuestionsData.Instance.GetQuestionCount();
            break;

        case DebugQuestionMode.Normal:
            questionsToAsk = 10;
            break;
        }

        // Sales builds override the debug choice with 3 questions.
        if(GeneralData.SalesVersion || GeneralData.SalesVersion_Login)
        {
            questionsToAsk = 3;
        }

        GameObject panel = null;
        for(int i = 0; i < questionsToAsk; i++)
        {
            // SocialMediaType indexes socialTabs directly, so it must lie within that array.
            // AdvanceToNextQuestion is called after each panel is built.
            Minigame_Equality_Question gameData = GameDataJSON_Data.data.minigame_EQUALITY.GetQuestion();
            panel = Instantiate(socialTabs[gameData.SocialMediaType], gameObject.transform);
            // Each clone is created under this object, then reparented into the layout.
            panel.transform.position = Vector3.zero;
            panel.transform.SetParent(DIEQ_vLayout);
            panel.SetActive(true);
            lastPanel = panel;
            minigamePanels.Add(panel);

            Minigame_MediaPanel mediaPanel = panel.GetComponentInChildren<Minigame_MediaPanel>();
            mediaPanel.SetSpriteLookup(defaultImages);
            mediaPanel.SetQuestion(gameData);

            GameDataJSON_Data.data.minigame.AdvanceToNextQuestion();
        }

        // The spacer is kept in lastPanel but not in minigamePanels, so PanelGone never removes it
        // and OnDisable destroys it separately.
        panel = Instantiate(dummyPanel, gameObject.transform);
        panel.transform.position = Vector3.zero;
        panel.transform.SetParent(DIEQ_vLayout);
        panel.SetActive(true);
        lastPanel = panel;

        // Only the socialTabs templates are hidden here; the clones were activated above.
        foreach (GameObject t in socialTabs)
        {            
            t.SetActive(false);
        }

        tutorial.gameObject.SetActive(true);
        tutorial.Open();
    }

    void OnEnable()
    {
        base.OnEnable();

        if(started)
        {
            StartOrEnable();
        }
    }

    /// <summary>
    /// Destroys every listed panel plus the spacer, leaving nothing for the next StartOrEnable to
    /// duplicate.
    /// </summary>
    void OnDisable()
    {
        foreach(GameObject panel in minigamePanels)
        {
            Destroy(panel);
        }
        minigamePanels.Clear();

        if(lastPanel)
        {
            Destroy(lastPanel);
            lastPanel = null;
        }
    }

    public void ScrollToObject(GameObject go)
    {
    }

    /// <summary>
    /// Acts only before any panel is selected, and looks up the Minigame_MediaPanel that owns the
    /// currently selected UI object.
    /// </summary>
    public void OnInitialSelectable()
    {
        if(selectedPanel == null)
        {
            Minigame_MediaPanel panel = EventSystem.current.currentSelectedGameObject.GetComponentInParent<Minigame_MediaPanel>();
            if(panel)
            {
                ScrollToObject(panel.gameObject);
            }
        }
    }

	void Keys () {
	}

    void Update()
    {
        Keys();

        // PanelGone deactivates the first remaining panel after a removal, and this loop
        // reactivates it on the next frame.
        foreach(GameObject panel in minigamePanels)
        {
            if(!panel.activeSelf)
            {
                panel.SetActive(true);
            }
        }

        VerticalLayoutGroup layoutGroup = DIEQ_vLayout.GetComponent<VerticalLayoutGroup>();
        // Runs once after each StartOrEnable, releasing the height control set for the first
        // layout pass.
        if(layoutGroup.childControlHeight)
        {
            layoutGroup.childControlHeight = false;
            layoutGroup.childForceExpandHeight = false;
        }

        if(lastPanel)
        {
            RectTransform rectTransform = DIEQ_vLayout.GetComponent<RectTransform>();
            Vector2 sizeDelta = rectTransform.sizeDelta;
            // Content height equals how far below the top the spacer sits. A spacer at local y
            // -2400 gives a height of 2400, and the scroll position is then clamped to 0..1.
            sizeDelta.y = -lastPanel.transform.localPosition.y;
            rectTransform.sizeDelta = sizeDelta;

            scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0.0f, 1.0f);
        }
        
        // Time stops accumulating while an explanation or the tutorial holds the countdown
        // stopped.
        if(!gameover && !countDown.IsStopped)
            roundTime += Time.deltaTime;
    }

    int GetCorrectResultFromPanel(Minigame_MediaPanel panel)
    {
        return panel.GetCorrectResult();
    }

    void SlideOutPanel(Minigame_MediaPanel panel, bool left)
    {
        panel.SlideOut(left, "Shrink");
    }

    /// <summary>
    /// Resets the countdown to the full countdownTime and restarts it for the next post before
    /// sliding this one away.
    /// </summary>
    void MoveToNextPanel(Minigame_MediaPanel panel, bool left)
    {
        countDown.SetCountDownAmount(countdownTime);
        countDown.StartCountDown();

        SlideOutPanel(panel, left);
    }

    void Summary()
    {
        gameover = true;
        StartCoroutine(StartSummary());
    }

    /// <summary>
    /// Activates the summary and waits until the end of the frame before calling Show.
    /// </summary>
    IEnumerator StartSummary()
    {
        summary.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        summary.Show(roundTime);
        yield return null;
    }

    void Trigger_AllAnswered_Dialog()
    {
        Summary();
    }

	/// <summary>
	/// The countdown ratio is recorded at slot wrong+correct before the counter is incremented.
	/// After 2 right and 1 wrong answers, this answer fills slot 3.
	/// </summary>
	public void HandleCorrectAnswer(Minigame_MediaPanel panel) {

        selectedPanel = panel;
        GeneralData.Instance.buttonAudio.Correct();
        summary.SetCountDownTime(wrongAnswers + correctAnswers, countDown.GetCountDownRatio());
        summary.AddScore(MinigameSummary.MinigameScore.ScoreType.correct, countDown);

        ++correctAnswers;
        MoveToNextPanel(panel, true);
    }

    /// <summary>
    /// Called by each panel as it finishes sliding out; the summary opens once the answers and
    /// reports reach questionsToAsk.
    /// </summary>
    public void PanelRemoved()
    {
        if((wrongAnswers + correctAnswers + reportedPosts) >= questionsToAsk)
        {
            Trigger_AllAnswered_Dialog();
        }
    }

    public void TutorialDone()
    {
        tutorial.Close(false);
        countDown.StartCountDown();
    }

    /// <summary>
    /// With a selected panel, the miss is counted and the panel slides out. With none, the
    /// countdown simply resumes.
    /// </summary>
    public void HandleWrongAnswer()
    {
        explanation.Close(false);
        if(selectedPanel)
        {
            MoveToNextPanel(selectedPanel, true);
            ++wrongAnswers;
            summary.AddScore(MinigameSummary.MinigameScore.ScoreType.wrong, null);
        }
        else
        {
            countDown.StartCountDown();
        }
    }

    /// <summary>
    /// Ignore is right when CorrectResult is 0. Example: a post with CorrectResult 1 explains on
    /// Ignore and scores on Accept. A true debugInfo.Correct() forces the correct path.
    /// </summary>
    public void Equality_IgnoreButton(Minigame_MediaPanel panel)
    {
        countDown.StopCountDown();
        if(GeneralData.debugInfo.Correct() || (GetCorrectResultFromPanel(panel) == 0 ))
        {
			HandleCorrectAnswer(panel);
        }
        else
        {
            Explain(panel);
        }
    }

    /// <summary>
    /// Accept is right for any nonzero CorrectResult, mirroring Ignore.
    /// </summary>
    public void Equality_AcceptButton(Minigame_MediaPanel panel)
    {
        countDown.StopCountDown();
        if(GeneralData.debugInfo.Correct() || (GetCorrectResultFromPanel(panel) != 0 ))
        {
            HandleCorrectAnswer(panel);
        }
        else
        {
            Explain(panel);
        }
    }

    public void Equality_ReportButton(Minigame_MediaPanel panel)
    {
        // Reporting slides the panel right without adding to either answer count; PanelRemoved
        // counts it with them, so the summary still opens after the last post.
        ++reportedPosts;
        MoveToNextPanel(panel, false);
        // MoveToNextPanel has just restarted the countdown, so stopping it afterwards leaves it
        // stopped after a report.
        countDown.StopCountDown();
    }

    public void OnClick_GameOverOK() {
        PanelButtonPressed();
    }

    /// <summary>
    /// Stores the panel so the later HandleWrongAnswer can slide out that same post.
    /// </summary>
    public void Explain(Minigame_MediaPanel panel)
    {
        GeneralData.Instance.buttonAudio.Wrong();
        countDown.StopCountDown();
        explanation.gameObject.SetActive(true);
        explanation.Open(false);
        explanationText.text = panel.mgq.Explanation;
        selectedPanel = panel;
    }

    public void SummaryDone()
    {
        summary.Hide(false);
        PanelButtonPressed();
    }

    /// <summary>
    /// Only the first remaining panel is deactivated, and Update reactivates it on the next frame.
    /// </summary>
    public void PanelGone(GameObject mgp)
    {
        minigamePanels.Remove(mgp);

        if(minigamePanels.Count > 0)
        {
            minigamePanels[0].SetActive(false);
        }
    }

    /// <summary>
    /// Retry receives the minigame intro panel from GeneralData.
    /// </summary>
    public void RetryCallback()
    {
        summary.Retry(GeneralData.Instance.panelMinigameIntro);
    }
}
