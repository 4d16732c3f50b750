/*
 * Runs a minigame's end-of-round summary. During play, AddScore or DoScore append each answer to
 * scores and pass its points to ScoreSystem at once. Show then counts the answers and schedules
 * delayed coroutines that reveal smileys (correct, then neutral, then wrong), then stars, then the
 * customers stage that sends scores and updates leaderboards. roundScore grows only inside those
 * coroutines, so their delays set its order. Hide clears scores for the next round, and the
 * buttons forward to callbacks given through SetCallbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MinigameSummary : MonoBehaviour
{
  /// <summary>
  /// Marks "no explicit score" for GetScore and the AddScore overloads, so a real score of -9999
  /// can't be passed through; it is replaced by the table value.
  /// </summary>
  public const int noScore = -9999;

  public EOT_BestComment bestComment;
  public Sprite[] smileys;
  public EndOFTopic_Rivals rivals;
  public TextMeshProUGUI localScore;
  /// <summary>
  /// Smiley slots found among the children; slot i shows scores[i].
  /// </summary>
  ComplaintsSmiley[] resultList;

  public AudioSource audioSource;
  public AudioClip audioCorrect, audioNeutral, audioWrong, audioStar, audioCustomers;

  public EMOpenCloseMotion openClose;
  public StarsAndScore starsAndScore;
  public GameObject parentPanel;
  
  public delegate void ButtonCallback();

  // Store the callback methods
  private ButtonCallback continueCallback;
  private ButtonCallback restartCallback;
  private ButtonCallback retryCallback;

  /// <summary>
  /// One answer's points and outcome, as appended by DoScore.
  /// </summary>
  public class MinigameScore
  {
    public enum ScoreType
    {
      wrong,
      neutral,
      correct
    }
    public int score;
    public ScoreType scoreType;
    public MinigameScore(int score, ScoreType scoreType) {
      this.score = score;
      this.scoreType = scoreType;
    }
  }

  /// <summary>
  /// Recounted from scores by every Show; roundScore and starIndex are then advanced by the
  /// coroutines.
  /// </summary>
  int correctAnswers;
  int wrongAnswers;
  int timeoutAnswers;
  float roundTime;
  int starIndex;
  int roundScore;
  int numStars;
  /// <summary>
  /// Snapshot of roundScore taken after each smiley, sent by SendScores as the round score without
  /// star points.
  /// </summary>
  int roundScoreNoStars;

  public List<MinigameScore> scores = new List<MinigameScore>();

  void Awake()
  {
    // The parent panel is taken from the hierarchy, replacing any Inspector value; Retry hides it.
    parentPanel = transform.parent.gameObject;
    if (openClose == null)
      openClose = GetComponent<EMOpenCloseMotion>();
  }

  void Start()
  {
    if (resultList == null)
      resultList = gameObject.GetComponentsInChildren<ComplaintsSmiley>();
  }

  public void Retry(GameObject introPanel)
  {
    // Recreates topics from 0, then swaps this summary's parent panel for the intro panel.
    GeneralData.CreateTopics(0);
    introPanel.SetActive(true);
    parentPanel.SetActive(false);
  }

  public void Show(float roundTime, int supplimental = 0)
  {
    if (!gameObject.activeSelf)
    {
      gameObject.SetActive(true);
    }
    this.roundTime = roundTime;
    correctAnswers = 0;
    wrongAnswers = 0;
    timeoutAnswers = 0;
    starIndex = 0;

    openClose.Open(true);

    roundScore = 0;
    //clear up prev smilies
    for(int i = 0; i < resultList.Length; i++)
    {
      // Each slot is reset to sprite 0, score 0 and white, then hidden.
      ComplaintsSmiley sm = resultList[i];
      sm.gameObject.SetActive(true);
      sm.SetSmiley(smileys[0], 0, Color.white);
      sm.gameObject.SetActive(false);
    }
    // Delays in seconds: with two correct, one neutral, one wrong and two stars, smileys fire at
    // 1, 1.125, 1.5 and 1.875, stars at 2.25 and 2.5, and ShowCustomers at 3.
    float time = 1f;
    //reveal the customers in the following order: correct, timeout, wrong
    for (int i = 0; i < scores.Count; i++)
    {
      // Scores past the last slot are counted, but ShowSmiley skips them, so their points don't
      // reach roundScore.
      if (i < resultList.Length)
        resultList[i].gameObject.SetActive(true);
      if (scores[i].scoreType == MinigameSummary.MinigameScore.ScoreType.correct)
      {
        correctAnswers++;
        StartCoroutine(ShowSmiley(i, time));
        time += 0.125f;
      }

    }
    time += 0.25f;
    for (int i = 0; i < scores.Count; i++)
    {
      if (scores[i].scoreType == MinigameSummary.MinigameScore.ScoreType.neutral)
      {
        timeoutAnswers++;
        StartCoroutine(ShowSmiley(i, time));
        time += 0.125f;
      }
    }
    time += 0.25f;
    for (int i = 0; i < scores.Count; i++)
    {
      if(scores[i].scoreType == MinigameSummary.MinigameScore.ScoreType.wrong)
      {
        wrongAnswers++;
        StartCoroutine(ShowSmiley(i, time));
        time += 0.125f;
      }
    }
    time += 0.25f;
    // Counts are final here, but roundScore is still 0 because no coroutine has run yet; the star
    // count is then read back from the latest stored score.
    GeneralData.ScoreEntry_SetStats_Minigame(GameDataJSON_Data.data.minigame.topicID, roundScore, correctAnswers, wrongAnswers, timeoutAnswers, roundTime, supplimental);

    numStars = GeneralData.GetLatestScore_Stars(ComplianceGame.GetCurrentTopicID());
    for (int i = 0; i < numStars; i++)
    {
      int starScore = ScoreSystem.scoreValues.starValues[starIndex];
      StartCoroutine(ShowStars(i, time));
      time += 0.25f;
    }
    time += 0.25f;

    StartCoroutine(ShowCustomers(time, supplimental));
  }

  /// <summary>
  /// Each run awards starValues[starIndex] and then advances starIndex, so stars light in the order
  /// of their delays.
  /// </summary>
  IEnumerator ShowStars(int stars, float delay)
  {
    yield return new WaitForSeconds(delay);

    audioSource.PlayOneShot(audioStar);

    int starScore = ScoreSystem.scoreValues.starValues[starIndex];

    starsAndScore.SetStarOn(starIndex, starScore);
    ScoreSystem.Score(starScore, null);
    
    roundScore += starScore;
    localScore.text = roundScore.ToString("N0");
    starIndex++;

    yield return null;
  }

  IEnumerator ShowCustomers(float delay, int supplimental = 0)
  {
    yield return new WaitForSeconds(delay);

    // ShowCustomers has the largest delay, so every smiley and star coroutine has already added
    // its points.
    SendScores(supplimental);

    LeaderboardScores lbs = Leaderboards.GetLeaderboardFromTopicID(ComplianceGame.GetCurrentTopicID());
    // Reset before the lookup, so a best from an earlier round isn't kept when the player has no
    // leaderboard entry.
    GeneralData.Instance.PreviousBest = -Mathf.RoundToInt(Mathf.Infinity);
    LeaderboardScores.ScoreEntry myScore = null;
    if (lbs != null)
      lbs.FindMyScore(GeneralData.Public_id, out myScore);
    if (myScore != null)
      GeneralData.Instance.PreviousBest = myScore.score;

    bestComment.SetRandomComment(numStars, roundScore);
    bestComment.Animate();

    rivals.Show(roundScore);

    audioSource.PlayOneShot(audioCustomers);

    bestComment.ShowButtons(ComplianceGame.MinigamePassed());

    ServerDataSender.AddPlayerSession();
    yield return null;
  }

  /// <summary>
  /// Reveals one slot after its delay: sprite 1 and the correct sound for correct, 2 for neutral, 3
  /// in red for wrong, then adds the points to roundScore.
  /// </summary>
  IEnumerator ShowSmiley(int index, float delay)
  {
    if (index < resultList.Length)
    {
      int sprite = 0;
      Color color = Color.white;
      yield return new WaitForSeconds(delay);
      if (scores[index].scoreType == MinigameSummary.MinigameScore.ScoreType.correct)
      {
        sprite = 1;
        audioSource.PlayOneShot(audioCorrect);
      }
      else if (scores[index].scoreType == MinigameSummary.MinigameScore.ScoreType.neutral)
      {
        sprite = 2;
        audioSource.PlayOneShot(audioNeutral);
      }
      else
      {
        sprite = 3;
        color = Color.red;
        audioSource.PlayOneShot(audioWrong);
      }
      resultList[index].SetSmiley(smileys[sprite], scores[index].score, color);
      roundScore += scores[index].score;
      localScore.text = roundScore.ToString("N0");

      // All smiley delays fall before the first star delay, so the last snapshot is the total
      // before stars.
      roundScoreNoStars = roundScore;
    }
    yield return null;
  }

  public void Hide(bool force = false)
  {
    localScore.text = 0.ToString("N0");
    scores.Clear();
    // Hide may run before Start has filled the slots.
    if (resultList == null)
      Start();
    foreach (ComplaintsSmiley s in resultList)
      s.gameObject.SetActive(false);
    if (openClose)
      openClose.Close(force);

    // Without force, the object stays active and only the close motion runs.
    if (force)
      gameObject.SetActive(false);
  }

  /// <summary>
  /// Only the noScore default looks up round[3] values; an explicit score is returned as it is.
  /// </summary>
  public int GetScore(MinigameScore.ScoreType scoreType, int score = noScore)
  {
    int scoreReturn = 0;
    if (score == noScore)
    {
      switch (scoreType)
      {
        case MinigameScore.ScoreType.correct:
          scoreReturn = ScoreSystem.scoreValues.round[3].correct;
          break;
        case MinigameScore.ScoreType.wrong:
          scoreReturn = ScoreSystem.scoreValues.round[3].incorrect;
          break;
        case MinigameScore.ScoreType.neutral:
          scoreReturn = ScoreSystem.scoreValues.round[3].timeout;
          break;
      }
    }
    else
    {
      scoreReturn = score;
    }
    return scoreReturn;
  }

  /// <summary>
  /// Only a correct answer gets the countdown bonus: with a table value of 100 and a bonus of 40, a
  /// correct answer records 140, while a wrong one records just its table value.
  /// </summary>
  public int AddScore(MinigameScore.ScoreType scoreType, CountdownBar countdown = null, int score = noScore)
  {
    int scoreToAdd = 0;
    scoreToAdd = GetScore(scoreType, score);
    if (countdown && scoreType == MinigameScore.ScoreType.correct)
    {
      scoreToAdd += countdown.GetCountDownScore();
    }
    DoScore(scoreType, scoreToAdd);
    return scoreToAdd;
  }

  /// <summary>
  /// Unlike the overload above, countdownScore is added for every outcome.
  /// </summary>
  public int AddScore(MinigameScore.ScoreType scoreType, int countdownScore, int score =  noScore)
  {
    int scoreToAdd = 0;
    scoreToAdd = GetScore(scoreType, score);
    scoreToAdd += countdownScore;
    DoScore(scoreType, scoreToAdd);
    return scoreToAdd;
  }

  /// <summary>
  /// Stores the answer for Show and adds its points to the running total straight away.
  /// </summary>
  public void DoScore(MinigameScore.ScoreType scoreType, int thisScore)
  {
    MinigameScore newScore = new MinigameScore(thisScore, scoreType);
    scores.Add(newScore);
    //then increment total score
    ScoreSystem.Score(thisScore, null, 0.5f, false);
  }

  void SendScores(int supplimental = 0)
  {
    // Overwrites the stats written in Show, now with the round score without stars.
    GeneralData.ScoreEntry_SetStats_Minigame(GameDataJSON_Data.data.minigame.topicID, roundScoreNoStars, correctAnswers, wrongAnswers, timeoutAnswers, roundTime, supplimental);

    GeneralData.UpdateLeaderboardsAndScore();
  }

  /// <summary>
  /// Hands on the result of a minigame without this summary, each answer scored as GetScore scores it.
  /// </summary>
  public static void SendResult(int correctAnswers, int wrongAnswers)
  {
    // For example, 3 correct and 1 wrong give 3 × correct + 1 × incorrect points; timeouts, time
    // and supplemental are 0.
    GeneralData.ScoreEntry_SetStats_Minigame(GameDataJSON_Data.data.minigame.topicID, correctAnswers * ScoreSystem.scoreValues.round[3].correct + wrongAnswers * ScoreSystem.scoreValues.round[3].incorrect, correctAnswers, wrongAnswers, 0, 0, 0);
    GeneralData.UpdateLeaderboardsAndScore();
  }

  public void SetCountDownTime(int question, float fillAmount)
  {
    GeneralData.ScoreEntry score = GeneralData.GetLatestScoreEntryFromTopicID(GameDataJSON_Data.data.minigame.topicID);
    // Answer times are created if missing or empty; the question index has to lie inside that
    // array.
    if (score.answerTimes == null || score.answerTimes.Length < 1)
      score.CreateAnswerTimes();
    if (score.answerTimes != null && score.answerTimes.Length > 0)
      score.answerTimes[question] = fillAmount;
  }

  /// <summary>
  /// Must be called before any button click; a missing callback logs a failed assertion and the
  /// click does nothing.
  /// </summary>
  public void SetCallbacks(ButtonCallback continueCallback, ButtonCallback restartCallback, ButtonCallback retryCallback)
  {
    this.continueCallback = continueCallback;
    this.restartCallback = restartCallback;
    this.retryCallback = retryCallback;
  }

  public void OnClickContinue()
  {
    Debug.Assert(continueCallback != null);
    if (continueCallback == null)
      return;
    GeneralData.Instance.buttonAudio.Neutral();
    continueCallback();
  }

  public void OnClickRestart()
  {
    Debug.Assert(restartCallback != null);
    if (restartCallback == null)
      return;
    GeneralData.Instance.buttonAudio.Neutral();
    restartCallback();
  }

  public void OnClickRetry()
  {
    Debug.Assert(retryCallback != null);
    if (retryCallback == null)
      return;
    GeneralData.Instance.buttonAudio.Neutral();
    retryCallback();
  }
}
