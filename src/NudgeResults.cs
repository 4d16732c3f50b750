/*
 * Shows the results of the latest quiz round. On enable it builds one animated smiley per answer
 * from the last stored answer list, puts correct and incorrect ones in separate grids sized to
 * fit, and resets the counters to zero. Once the panel has opened, Update starts ShowScore, which
 * reveals the smileys one at a time while counting totals, then sends high scores, records the
 * play dates and sessions, and unlocks the continue button. Both passes walk the same answer list
 * in the same order, so each smiley's list index matches its answer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class NudgeResults : IntroPanel {
  public TextMeshProUGUI incorrectTotal;
  public GridLayoutGroup gridIncorrect;
  public TextMeshProUGUI correctTotal;
  public GridLayoutGroup gridCorrect;

  public TextMeshProUGUI date;
  public TextMeshProUGUI totalScore;
  public TextMeshProUGUI starScore;

  public GameObject[] incorrectSmiley;
  public GameObject[] correctSmiley;

  public GameObject incorrectSmileyHolder;
  public GameObject correctSmileyHolder;
  public GameObject starObject;

  public ProgressStar[] stars;

  public Button continueButton;

  public NudgeDebug nudgeDebug;

  /// <summary>
  /// Grid cell size as set in the scene, read in Awake. SetGridSize can only shrink cells from this
  /// size.
  /// </summary>
  private Vector2 cellSizeMax;

  /// <summary>
  /// Guards Update so ShowScore starts once per enable. OnEnable resets it.
  /// </summary>
  private bool shown = false;

  public List<List<QuizQuestionsGame.AnswerResult>> answersInfo = new List<List<QuizQuestionsGame.AnswerResult>>();

  private List<GameObject> incorrectSmileys = new List<GameObject>();
  private List<GameObject> correctSmileys = new List<GameObject>();

  public List<int> daysToSkip = new List<int>();

  void Awake() {
    base.Awake();

    cellSizeMax = gridCorrect.cellSize;
  }

  /// <summary>
  /// The smileys are created again on every enable, so they are destroyed here to keep them from
  /// piling up in the grids across visits.
  /// </summary>
  void OnDisable() {
    foreach (GameObject go in incorrectSmileys)
      Destroy(go);

    foreach (GameObject go in correctSmileys)
      Destroy(go);
  }

  void OnEnable() {
    base.OnEnable();

    if (continueButton) continueButton.interactable = false;
    starObject.SetActive(false);

    foreach (ProgressStar p in stars)
      p.SetStarOn(false);

    // Rebuilt on each enable from the stored topic answers. There must be at least one list,
    // because only the last one is used below.
    answersInfo = new List<List<QuizQuestionsGame.AnswerResult>>();
    for (int i=0; i<GeneralData.ScoreEntry_GetTopicAnswers().Count; i++) {
      answersInfo.Add(GeneralData.ScoreEntry_GetTopicAnswers()[i]);
    }

    shown = false;
    incorrectSmileys.Clear();
    correctSmileys.Clear();

    GeneralData.singleTopicStats = null;

    int correctCount = 0;
    for (int i=0; i<answersInfo[answersInfo.Count-1].Count; i++) {
      if (answersInfo[answersInfo.Count-1][i].type==QuizQuestionsGame.AnswerResultType.CORRECT)
        correctCount++;
    }

    for (int i=0; i<answersInfo[answersInfo.Count-1].Count; i++) {
      if (answersInfo[answersInfo.Count-1][i].type != QuizQuestionsGame.AnswerResultType.CORRECT) {
        GameObject go = GameObject.Instantiate(incorrectSmiley[Random.Range(0,incorrectSmiley.Length)]);
        AnimOffset(go);
        go.transform.SetParent(gridIncorrect.transform);
        go.transform.localScale = Vector3.one;
        incorrectSmileys.Add(go);
      } else {
        GameObject go = GameObject.Instantiate(correctSmiley[Random.Range(0,correctSmiley.Length)]);
        AnimOffset(go);
        go.transform.SetParent(gridCorrect.transform);
        go.transform.localScale = Vector3.one;

        // Hack it around the sorting  issue by jiggling it
        go.transform.localPosition += Vector3.one;
        go.transform.localPosition -= Vector3.one;

        // Correct smileys get a sorting order that counts down. With 3 correct answers the
        // post-decrement gives 5, 4 and 3, so earlier smileys draw above later ones.
        Animator anim = go.GetComponentInChildren<Animator>();
        anim.GetComponent<Canvas>().overrideSorting = true;
        anim.GetComponent<Canvas>().sortingOrder = 2 + (correctCount--);
        correctSmileys.Add(go);
      }
    }

    SetGridSize();

    date.text = GeneralData.LongDate(NudgeData.VirtualDateTime);
    totalScore.text = "0";
    incorrectTotal.text = "0";
    correctTotal.text = "0";
  }

  /// <summary>
  /// Starts the smiley's current clip at a random point, so copies of the same prefab don't animate
  /// in step.
  /// </summary>
  void AnimOffset(GameObject go) {
    Animator anim = go.GetComponentInChildren<Animator>();
    AnimatorClipInfo[] animInfo = anim.GetCurrentAnimatorClipInfo(0);
    if (animInfo.Length > 0) {
      AnimationClip currClip = animInfo[0].clip;
      anim.Play(currClip.name, 0, currClip.length * Random.Range(0f, 1f));
    }
  }

  /// <summary>
  /// The larger smiley count is divided by 3 using integer division. Above 4 (15 or more smileys)
  /// the cell width becomes the grid height divided by that count. For example, 18 smileys give 6,
  /// and a grid 600 high gives 100. The width is then capped at cellSizeMax and made square for
  /// both grids.
  /// </summary>
  void SetGridSize() {
    int count = 0;
    Vector2 grid = cellSizeMax;
    Vector2 size = gridCorrect.GetComponent<RectTransform>().sizeDelta;

    if (correctSmileys.Count>incorrectSmileys.Count)
      count = correctSmileys.Count;
    else
      count = incorrectSmileys.Count;

    count /= 3;

    if (count>4) {
      grid.x = size.y / count;
    }

    if (grid.x>cellSizeMax.x)
      grid.x = cellSizeMax.x;

    grid.y = grid.x;
    gridIncorrect.cellSize = grid;
    gridCorrect.cellSize = grid;
  }

  void Update() {
    if (AreAllOpen()) {
      if (shown == false) {
        shown = true;
        StartCoroutine(ShowScore());
      }
      return;
    }
  }

  IEnumerator ShowScore() {
    int total = 0;
    int totalIncorrect = 0;
    int totalCorrect = 0;
    int smileyIncorrectIndex = 0;
    int smileyCorrectIndex = 0;
    // Every answer adds its nudgeScore to the total, correct or not. Each reveal waits 0.2 s, so
    // 10 answers take about 2 s.
    for (int i=0; i<answersInfo[answersInfo.Count-1].Count; i++) {
      if (answersInfo[answersInfo.Count-1][i].type != QuizQuestionsGame.AnswerResultType.CORRECT) {
        incorrectSmileys[smileyIncorrectIndex++].gameObject.SetActive(true);
        total += answersInfo[answersInfo.Count-1][i].nudgeScore;
        totalIncorrect++;
        incorrectTotal.text = totalIncorrect.ToString();
        totalScore.text = total.ToString();

        yield return new WaitForSeconds(0.2f);
      } else {
        correctSmileys[smileyCorrectIndex++].gameObject.SetActive(true);
        total += answersInfo[answersInfo.Count-1][i].nudgeScore;
        totalCorrect++;
        correctTotal.text = totalCorrect.ToString();
        totalScore.text = total.ToString();

        yield return new WaitForSeconds(0.2f);
      }
    }

    GeneralData.Instance.NudgeSendHighScores();

    // NudgeWeeklyResults resets this to MinValue after showing it, so only the first result after
    // that sets the start of the next week range.
    if (NudgeData.WeekDisplayDateTime==System.DateTime.MinValue) {
      // if last played exceeded a week in the diary, show a week ago date. otherwise show todays/last played date
      if (NudgeData.LastPlayedDateTime<NudgeData.StartDateTime)
        NudgeData.WeekDisplayDateTime = NudgeData.StartDateTime;
      else
        NudgeData.WeekDisplayDateTime = NudgeData.VirtualDateTime;
    }

    // This is updated only after the check above, which compares against the previous value.
    NudgeData.LastPlayedDateTime = NudgeData.VirtualDateTime;
    ServerDataSender.AddPlayerSession();
    int daysToNext = NudgeData.DaysToNextNudge();
    ServerDataSender.AddNudgeSession(daysToNext, NudgeData.VirtualDateTime.AddDays(daysToNext), GeneralData.PlayerSessionToString());

    // The button has stayed non-interactable since OnEnable until the reveal and sending are done.
    if (continueButton) {
      continueButton.interactable = true;
      continueButton.GetComponent<ColourPingPongImage>().SetColour(Color.white);
    }

    yield return null;
  }

  public void NextPanel() {
    nextObject = GeneralData.Instance.panelContinueWelcome.gameObject;
    PanelButtonPressed();
  }
}
