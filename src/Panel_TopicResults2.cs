/*
 * Shows the end-of-topic results screen in timed steps. OnEnable resets up to three round rows,
 * loads the stored answer results for rounds 0 to 2, hides rows with nothing to show and picks the
 * panel that Continue leads to. Update then reveals one score disc every 0.2 seconds through
 * HandleScoreDiscs and HandleDisc, which add each answer's value into per-row totals and the
 * shared ScoreDisplay. Once every row is done, HandleStarsDisplay lights one star every 0.4
 * seconds up to the stored star count, then shows rivals and a comment. Both phases share
 * nextTime, so the star phase first waits out the last disc's delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_TopicResults2 : IntroPanel
{
    /// <summary>
    /// Indexes match answersInfo and scoreRow, one entry per round; OnEnable skips null entries.
    /// </summary>
    public EndofTopic_scoreRow[] roundRow = new EndofTopic_scoreRow[3];

    //score discs data
    public Sprite round1Image;
    public Sprite round2Image;
    public Sprite round3Image;
    public Color round1Colour;
    public Color round2Colour;
    public Color round3Colour;
    public Sprite emptyCircle;
    public Sprite normalCircle;
    public Sprite tick;
    public Color tickCircleColour;
    public Sprite cross;
    public Color crossCircleColour;
    public Sprite exclamation;
    public Color exclamationCircleColour;
    public Sprite outOfTime;
    public Color outOfTimeCircleColour;
    public Color partialCircleColour;

    /// <summary>
    /// Time.time before which the next disc or star step may not run; shared by both phases.
    /// </summary>
    public float nextTime = 0;

    public StarsAndScore starsAndScore;
    public EndOFTopic_Rivals rivals;
    public EOT_BestComment bestComment;
    public ScoreDisplay scoreDisplay;

    [System.NonSerialized]
    public bool scoreDiscIntro = true;
    /// <summary>
    /// Position of the next disc within scoreDiscRow; once it equals the row's answer count, the
    /// next step shows the row total instead of a disc.
    /// </summary>
    private int scoreDiscCount = 0;
    private int scoreDiscRow = 0;

    private int starStateCount = 0;

    /// <summary>
    /// Running score per row, re-created on each enable so that every total starts at zero.
    /// </summary>
    private int[] scoreRow;

    public AudioSource  audioSource;
    public AudioClip    audioCorrect;
    public AudioClip    audioNeutral;
    public AudioClip    audioWrong;
    public AudioClip    audioStar;
    public AudioClip    audioRivals;

    public GridLayoutGroup gridLayout;

    //
    // get from game data
    //
    [System.NonSerialized]
    public System.Collections.Generic.List<System.Collections.Generic.List<QuizQuestionsGame.AnswerResult>> answersInfo = 
        new System.Collections.Generic.List<System.Collections.Generic.List<QuizQuestionsGame.AnswerResult>>();

    /// <summary>
    /// Stars to award, read from the latest stored score for the current topic; a negative value is
    /// shown as 3 stars.
    /// </summary>
    private int targetStars   = 0;
    private bool starsDisplayOn = false;

    private void Start()
    {
        // Replaces any Inspector reference with the ScoreDisplay on this object. Unity runs
        // OnEnable before Start on the first enable, which is why OnEnable checks scoreDisplay
        // before using it.
        scoreDisplay = GetComponent<ScoreDisplay>();
        scoreDisplay.SetScoreBlank();
    }

    private Sprite GetBarSprite(int nIndex)
    {
        switch (nIndex)
        {
            case 0: return round1Image;
            case 1: return round2Image;
            case 2: return round3Image;
        }
        return null;
    }

    private Color GetBarColour(int nIndex)
    {
        switch (nIndex)
        {
            case 0: return round1Colour;
            case 1: return round2Colour;
            case 2: return round3Colour;
        }
        return Color.white;
    }

    private void OnEnable()
    {
        GeneralData.WriteAndSavePlayerPrefs("Topic_Results2");

        base.OnEnable();

        targetStars = GeneralData.GetLatestScore_Stars(ComplianceGame.GetCurrentTopicID());

        for (int i = 0; i < roundRow.Length; ++i)
        {
            if (roundRow[i] != null)
            {
                // The row's question count is the per-round maximum, lowered to the round's group
                // size when that is smaller; a maximum of 10 with a group of 6 gives 6.
                int nQuestionCount = QuizQuestionsData.MaxQuestionsPerRound;

                // When the topic has fewer rounds than rows, a row uses the last round's question
                // count. For example, with 2 rounds, row 2 uses round 1's count; with 1, rows 1 and
                // 2 use round 0's.
                if (i >= QuizQuestionsData.GetCurrentTopic().round.Length)  
                {
                    int last = QuizQuestionsData.GetCurrentTopic().round.Length - 1;
                    if (QuizQuestionsData.GetCurrentTopic().round[last].questionGroup.Count < nQuestionCount)
                        nQuestionCount = QuizQuestionsData.GetCurrentTopic().round[last].questionGroup.Count;
                }
                else
                {
                    if (QuizQuestionsData.GetCurrentTopic().round[i].questionGroup.Count < nQuestionCount)
                        nQuestionCount = QuizQuestionsData.GetCurrentTopic().round[i].questionGroup.Count;
                }

                // Resets the row to empty circles, no ticks, blank scores and no particles before
                // sizing it, so nothing from an earlier showing remains.
                roundRow[i].gameObject.SetActive(true);
                roundRow[i].OnEnable();
                roundRow[i].SetAllCircleSprites(emptyCircle, GetCircleColour(QuizQuestionsGame.AnswerResultType.NONE));
                roundRow[i].HideAllTicks();
                roundRow[i].SetBarColour(GetBarColour(i));
                roundRow[i].SetIcon(GetBarSprite(i));
                roundRow[i].SetAllScoresToEmpty();
                roundRow[i].DisableAllParticleEffects();

                roundRow[i].Questions(nQuestionCount);
            }
        }

        // Rebuilt on every enable with exactly three entries, one per round; any entry may be
        // null, which the later steps check for.
        answersInfo = new System.Collections.Generic.List<System.Collections.Generic.List<QuizQuestionsGame.AnswerResult>>();

        answersInfo.Add(GeneralData.ScoreEntry_GetTopicAnswersInfo(0));
        answersInfo.Add(GeneralData.ScoreEntry_GetTopicAnswersInfo(1));
        answersInfo.Add(GeneralData.ScoreEntry_GetTopicAnswersInfo(2));

        // Row 0 is hidden by the question data, while rows 1 and 2 are hidden when their stored
        // answers are null or empty.
        if (QuizQuestionsData.NoRoundOneQuestions())
        {
            if (roundRow[0] != null)
            {
                roundRow[0].gameObject.SetActive(false);
            }
        }

        if (answersInfo[1] == null || answersInfo[1].Count == 0)
        {
            if (roundRow[1] != null)
            {
                roundRow[1].gameObject.SetActive(false);
            }
        }

        if (answersInfo[2] == null || answersInfo[2].Count == 0)
        {
            if (roundRow[2] != null)
            {
                roundRow[2].gameObject.SetActive(false);
            }
        }

        // Resets both phases so the sequence replays from the first disc of row 0 each time the
        // panel opens.
        starsDisplayOn = false;

        scoreDiscIntro = true;

        nextTime = 0;

        scoreDiscCount = 0;
        scoreDiscRow = 0;
        scoreRow = new int[roundRow.Length];

        if (starsAndScore != null)
        {
            starsAndScore.TurnStarsOff();
        }

        if (scoreDisplay)
            scoreDisplay.SetScoreBlank();

        // The Continue target is fixed when the panel opens; Retry replaces it with the continue
        // panel.
        nextObject = GetNextPanel();

        ServerDataSender.AddPlayerSession();

    }

    /// <summary>
    /// Runs every Update until the parent rect has a non-zero size, since layout may not be
    /// resolved yet. It then clears gridLayout so the layout is computed once. With no round 2
    /// answers stored there is nothing to size it from.
    /// </summary>
    void GridLayoutInit()
    {
        if (gridLayout && answersInfo[1] != null)
        {
            RectTransform rect = gridLayout.transform.parent.GetComponent<RectTransform>();

            if (rect.sizeDelta != Vector2.zero)
            {
                int totalCount = answersInfo[1].Count;
                // Starts with one row holding everything, then adds rows until the column count,
                // found by integer division, is 5 or fewer. For 12 answers: 1x12, then 2x6, then 3
                // rows of 4 columns.
                int rows = 1, cols = totalCount;

                while (cols > 5)
                {
                    rows++;
                    cols = totalCount / rows;
                }

                gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                gridLayout.constraintCount = cols;

                // Cells are square: the free space after padding and spacing is split by columns
                // and by rows, and the smaller share wins. For a 500x300 area with no padding or
                // spacing and 3 rows of 4, width 125 and height 100 give 100.
                Vector2 size = rect.sizeDelta;
                size.x -= (gridLayout.padding.left + gridLayout.padding.right);
                size.x -= gridLayout.spacing.x * (cols - 1);
                size.y -= (gridLayout.padding.top + gridLayout.padding.bottom);
                size.y -= gridLayout.spacing.y * (rows - 1);

                float width = size.x / cols;
                float height = size.y / rows;

                float newSize = height;
                if (height > width)
                    newSize = width;

                Vector2 newCellSize = Vector2.zero;
                newCellSize.x = newSize;
                newCellSize.y = newSize;

                gridLayout.cellSize = newCellSize;

                gridLayout = null;
            }
        }
    }

    private Sprite GetTickImage(QuizQuestionsGame.AnswerResultType type)
    {
        switch (type)
        {
            // PARTIAL reuses the tick sprite; only its circle colour sets it apart.
            case QuizQuestionsGame.AnswerResultType.CORRECT     : return tick;
            case QuizQuestionsGame.AnswerResultType.WRONG       : return cross;
            case QuizQuestionsGame.AnswerResultType.PARTIAL     : return tick;
            case QuizQuestionsGame.AnswerResultType.DONTKNOW    : return exclamation;
            case QuizQuestionsGame.AnswerResultType.OUTOFTIME   : return outOfTime;
        }
        return null;
    }

    private Sprite GetCircleImage(QuizQuestionsGame.AnswerResultType type)
    {
        switch (type)
        {
            // Only NONE gets the empty circle; every other result gets the normal one.
            case QuizQuestionsGame.AnswerResultType.NONE        : return emptyCircle;
        }
        return normalCircle;
    }

    private Color GetCircleColour(QuizQuestionsGame.AnswerResultType type)
    {
        switch (type)
        {
            case QuizQuestionsGame.AnswerResultType.CORRECT     : return tickCircleColour;
            case QuizQuestionsGame.AnswerResultType.WRONG       : return crossCircleColour;
            case QuizQuestionsGame.AnswerResultType.PARTIAL     : return partialCircleColour;
            case QuizQuestionsGame.AnswerResultType.DONTKNOW    : return exclamationCircleColour;
            case QuizQuestionsGame.AnswerResultType.OUTOFTIME   : return outOfTimeCircleColour;
        }
        return Color.white;
    }

    private int GetScoreValue(int round, QuizQuestionsGame.AnswerResultType type)
    {
        switch (type)
        {
            // Values come from this row's round entry in ScoreSystem; DONTKNOW and NONE score 0
            // here.
            case QuizQuestionsGame.AnswerResultType.CORRECT     : return ScoreSystem.scoreValues.round[round].correct;
            case QuizQuestionsGame.AnswerResultType.WRONG       : return ScoreSystem.scoreValues.round[round].incorrect;
            case QuizQuestionsGame.AnswerResultType.OUTOFTIME   : return ScoreSystem.scoreValues.round[round].timeout;
            case QuizQuestionsGame.AnswerResultType.PARTIAL     : return ScoreSystem.scoreValues.round[round].partial;
        }
        return 0;
    }

    private void HandleScoreDiscs()
    {
        // Each call takes one step: a disc, the row total, or a move to the next row.
        System.Collections.Generic.List<QuizQuestionsGame.AnswerResult> questionInfo = answersInfo[scoreDiscRow];

        if (questionInfo != null)
        {
            switch (scoreDiscRow)
            {
                case 0:
                case 1:
                    if (scoreDiscCount < questionInfo.Count)
                    {
                        HandleDisc(questionInfo[scoreDiscCount], scoreDiscCount);
                    }
                    break;
                case 2:
                    if (scoreDiscCount < questionInfo.Count)
                    {
                        if (!NudgeData.IsNudgeMode())
                        {
                            // Outside nudge mode, the n-th round 2 result goes at the index of the
                            // n-th round 1 answer that was not CORRECT. Counting starts at -1, so
                            // with round 1 results C, W, C, W disc 0 lands at 1 and disc 1 at 3.
                            int wrongAnswerCount = -1;

                            for (int i = 0; i < answersInfo[1].Count; ++i)
                            {
                                if (answersInfo[1][i].type != QuizQuestionsGame.AnswerResultType.CORRECT)
                                    wrongAnswerCount++;

                                if (wrongAnswerCount == scoreDiscCount)
                                {
                                    HandleDisc(questionInfo[scoreDiscCount], i);
                                    break;
                                }
                            }
                        }
                        else
                        {
                                // In nudge mode results fill the row in order.
                                HandleDisc(questionInfo[scoreDiscCount], scoreDiscCount);
                        }
                    }
                    break;
            }

            // One step after the last disc, the row total is shown and added to the display; for
            // an empty list this happens on the first step, with a total of 0.
            if (scoreDiscCount == questionInfo.Count)
            {
                if (roundRow[scoreDiscRow] != null)
                {
                    roundRow[scoreDiscRow].SetTotalScore(scoreRow[scoreDiscRow].ToString("N0"));
                }
                scoreDisplay.AddToScore(scoreRow[scoreDiscRow]);
            }

            scoreDiscCount++;
        }

        // The increment above pushes the count past the list size right after the total, so the
        // row advances in that same call; a null list advances at once.
        if ((questionInfo == null) || scoreDiscCount > questionInfo.Count)
        {
            scoreDiscRow++;
            scoreDiscCount = 0;
            // After the last row the disc phase ends and stars start from the first one.
            if (scoreDiscRow >= roundRow.Length)
            {
                scoreDiscIntro = false;
                starsDisplayOn = true;
                starStateCount = 0;
            }
        }
    }

    private void HandleDisc(QuizQuestionsGame.AnswerResult questionResult, int position)
    {
        int scoreValue = 0;

        // Score is the round's base value plus the answer's time bonus. Its sign picks the sound,
        // and positive values get a '+' prefix: 50 plus a bonus of 10 shows '+60'.
        scoreValue   = GetScoreValue(scoreDiscRow, questionResult.type);
        scoreValue  += questionResult.timeBonus;

        string sScore;
        if (scoreValue == 0)
        {
            audioSource.PlayOneShot(audioNeutral);
            sScore = scoreValue.ToString("N0");
        }
        else
        if (scoreValue < 0)
        {
            audioSource.PlayOneShot(audioWrong);
            sScore = scoreValue.ToString("N0");
        }
        else
        {
            audioSource.PlayOneShot(audioCorrect);
            sScore = "+"+scoreValue.ToString("N0");
        }

        // position is the slot in the row, which for round 2 outside nudge mode differs from
        // scoreDiscCount.
        roundRow[scoreDiscRow].SetTick(
            GetTickImage(questionResult.type),
            GetCircleImage(questionResult.type),
            GetCircleColour(questionResult.type),
            sScore,
            position);

        // Accumulated here and shown by HandleScoreDiscs when the row ends.
        scoreRow[scoreDiscRow] += scoreValue;
    }

    //star animation
    private void HandleStarsDisplay()
    {
        if (starsDisplayOn == false)
            return;


        if (Time.time < nextTime)
            return;

        // Stars step every 0.4 seconds; the first star waits for the nextTime left by the last
        // disc.
        nextTime = Time.time + 0.4f;

        if (targetStars < 0)
        {
            targetStars = 3;
        }

        if ((targetStars > starStateCount) && starsAndScore)
        {
            // Star values are taken in order from starValues and added both to ScoreSystem and to
            // the on-screen total.
            int starValue = ScoreSystem.scoreValues.starValues[starStateCount];

            audioSource.PlayOneShot(audioStar);
            starsAndScore.SetStarOn(starStateCount, starValue);
            ScoreSystem.Score(starValue, null, 0.5f, false, true);
            scoreDisplay.AddToScore(starValue, true);
            starStateCount++;
        }
        else
        {
            // Reached once no stars remain, including when targetStars is 0 or starsAndScore is
            // missing. It ends the phase for good and shows rivals with the final total, plus the
            // buttons and a comment.
            starsDisplayOn = false;

            if (rivals)
            {
                rivals.Show(scoreDisplay.GetScore());
            }
            audioSource.PlayOneShot(audioRivals);

            if (bestComment)
            {
                bestComment.ShowButtons(GeneralData.ScoreEntry_IsPassed(QuizQuestionsData.GetTopicIndex()));

                bestComment.SetRandomComment(targetStars, scoreDisplay.GetScore());
                bestComment.Animate();
            }
        }
    }

    public void Retry()
    {
        // nextObject is replaced before PanelButtonPressed, and topics are rebuilt with
        // CreateTopics in between.
        nextObject = GeneralData.Instance.panelContinueWelcome.GetContinuePanel();

        GeneralData.CreateTopics();
        PanelButtonPressed();
    }

    void Update()
    {
        // Runs every frame until it succeeds, even while the panel is still opening.
        GridLayoutInit();
        
        // No disc or star step happens until AreAllOpen reports true.
        if (AreAllOpen() == false)
            return;

        if (scoreDiscIntro && (Time.time > nextTime))
        {
            nextTime = Time.time + 0.2f;
            HandleScoreDiscs();
        }

        HandleStarsDisplay();
    }

    //Continue - NextTopic or Start MiniGame
    private GameObject GetNextPanel()
    {
        // Checks run in order and the first match wins. && binds tighter than ||, so this means
        // sales version without all topics, or sales login; it also switches the current topic to
        // the minigame topic.
        if (GeneralData.SalesVersion && !GeneralData.SalesVersionAllTopics || GeneralData.SalesVersion_Login)
        {
            //Sales mode should only ever show the one topic - then go back back to minigame
            ComplianceGame.SetTopicByID(GameDataJSON_Data.data.minigame.topicID);
            return GeneralData.Instance.panelMinigameIntro;
        }
        
        if (ComplianceGame.ReplayingTopic())
        {
            return GeneralData.Instance.panelContinueWelcome.gameObject;
        }

        // In ninja mode a topic that was not passed ends the game.
        if (GeneralData.IsNinjaMode() && !GeneralData.ScoreEntry_IsPassed(QuizQuestionsData.GetTopicIndex()))
        {
            return GeneralData.Instance.gameOver;
        }

        if (GeneralData.debugInfo.bOneTopicOnly)
        {
            return GeneralData.Instance.gameOver;
        }

        // On the last topic the game ends unless the minigame is to be played; every other case
        // falls through to the continue panel.
        if (QuizQuestionsData.Instance.IsLastTopic() || 
            (GeneralData.SalesVersion && !GeneralData.SalesVersionAllTopics || 
             GeneralData.SalesVersion_Login))
        {
            if (!GeneralData.DoWePlayTheMinigame())
            {
                return GeneralData.Instance.gameOver;
            }
        }

        return GeneralData.Instance.panelContinueWelcome.gameObject;
    }
}
