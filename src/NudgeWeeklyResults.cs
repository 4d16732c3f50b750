/*
 * Shows the weekly summary. On enable it shows the date range from the week start to the last play
 * date, and the score, wrong and correct totals from the latest week table entry. It then clears
 * the week start so the next round result sets a new one. Once the panel has opened, Update runs
 * ShowScore once, which sends high scores and a player session and then unlocks the continue
 * button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class NudgeWeeklyResults : IntroPanel {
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

  private Vector2 cellSizeMax;

  private bool shown = false;
  private List<GameObject> incorrectSmileys = new List<GameObject>();
  private List<GameObject> correctSmileys = new List<GameObject>();

  void Awake() {
    base.Awake();

    // The cell size is read only if a correct-answer grid is assigned.
    if (gridCorrect!=null)
      cellSizeMax = gridCorrect.cellSize;
  }

  void OnDisable() {
    foreach (GameObject go in incorrectSmileys)
      Destroy(go);

    foreach (GameObject go in correctSmileys)
      Destroy(go);
  }

  void OnEnable() {
    base.OnEnable();

    if (continueButton) continueButton.interactable = false;
    // starObject is optional here. Every star is switched off on each enable.
    if (starObject) starObject.SetActive(false);

    foreach (ProgressStar p in stars)
      p.SetStarOn(false);

    shown = false;

    date.text = GeneralData.LongDate(NudgeData.WeekDisplayDateTime) + " - " + GeneralData.LongDate(NudgeData.LastPlayedDateTime);
    // Cleared after it is shown, so NudgeResults.ShowScore picks a fresh start date on the next
    // result.
    NudgeData.WeekDisplayDateTime = System.DateTime.MinValue;

    incorrectSmileys.Clear();
    correctSmileys.Clear();

    GeneralData.singleTopicStats = null;
    GeneralData.ScoreEntry entry = GeneralData.GetLatestScoreEntryFromTopicID((uint)NudgeData.TableType.week);

    // The wrong and correct counts come from the first element of the entry's answer arrays.
    totalScore.text = entry.GetTotalScore().ToString();
    incorrectTotal.text = entry.wrongAnswers[0].ToString();
    correctTotal.text = entry.correctAnswers[0].ToString();
  }

  void AnimOffset(GameObject go) {
    Animator anim = go.GetComponentInChildren<Animator>();
    AnimatorClipInfo[] animInfo = anim.GetCurrentAnimatorClipInfo(0);
    if (animInfo.Length > 0) {
      AnimationClip currClip = animInfo[0].clip;
      anim.Play(currClip.name, 0, currClip.length * Random.Range(0f, 1f));
    }
  }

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
    // shown is reset in OnEnable, so ShowScore starts once each time the panel is opened.
    if (AreAllOpen()) {
      if (shown == false) {
        shown = true;
        StartCoroutine(ShowScore());
      }
      return;
    }
  }

  IEnumerator ShowScore() {
    // This runs once, after the panel has fully opened. The week table's entry is rewritten before
    // the high scores are sent.
    GeneralData.ScoreEntrySetStatsNudge((uint)NudgeData.TableType.week, 0, 0, false, false);

    GeneralData.Instance.NudgeSendHighScores();

    ServerDataSender.AddPlayerSession();

    // The button has stayed non-interactable since OnEnable until the data has been sent.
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
