/*
 * Debug screen that simulates the nudge question schedule day by day. ChangeDay moves the saved
 * nudge day forward or back; going forward, on days with day % 7 up to 4, it fetches and randomly
 * answers questions and logs a tab-separated line into datatosave, which DoSave writes under
 * Output/<course mnemonic>. ShowDebug rebuilds a scroll list either of per-day question counts,
 * got by calling OnClickRound for each day, or of every available question. OnClickRound borrows
 * the saved day and NudgeData.currentRounds and puts both back. While enabled, the soak-test flag
 * is held off.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NudgeDebug : MonoBehaviour {
  [Serializable]
  public class CSV {
    public int day;
    public int numberOfQuestions;
  }
  /// <summary>
  /// How many of a day's questions came from one origin day; OnClickRound builds one entry per
  /// distinct origin day.
  /// </summary>
  public class Day {
    public int day;
    public int count;
  }

  [Serializable]
  public class YearOut {
    public int maxQuestionTotal;
    public int questionsPerRound;
    public float ratioCorrect;
  }

  /// <summary>
  /// Probability in 0..1 that a simulated answer in AddSaveData counts as correct.
  /// </summary>
  public static float ratioCorrect = 0.6f;
  public static NudgeDebug instance;
  public List<GameObject> roundsText = new List<GameObject>();
  public TextMeshProUGUI dayText;
  public TextMeshProUGUI currentRoundText;
  public GameObject roundText;
  public ScrollRect scrollRect;
  public Transform scrollRectSub;
  public RectTransform scrollContent;

  bool bGameSoakTest;

  List<Day> days;
  public int questionsTotal = 80;
  /// <summary>
  /// Tab-separated lines of day and question count, built by ChangeDay or Save and written by
  /// DoSave.
  /// </summary>
  string datatosave = string.Empty;
  public int courseAdd = 28;
  public YearOut[] yearOuts;
  bool showRemaining = false;
  public TextMeshProUGUI showRemainingButtonText;

  public bool showDebug {
    get; private set;
  }

  void Awake() {
    instance = this;
    // roundText is a template that ShowDebug clones, so the original stays hidden.
    roundText.SetActive(false);
  }

  void OnEnable() {
    // The soak-test flag is stored and cleared while this screen is open; OnDisable puts the
    // stored value back.
    bGameSoakTest = GeneralData.debugInfo.gameSoakTest;
    GeneralData.debugInfo.gameSoakTest = false;
    ShowDebug();
  }

  void OnDisable() {
    GeneralData.debugInfo.gameSoakTest = bGameSoakTest;
  }

  public void ExitButtonPressed() {
    ShowDebug();
    // The main screen under this tool stays open, so its Play follows the simulated day here.
    if (Continue_Welcome.instance != null)
      Continue_Welcome.instance.SetPlayButton();
    gameObject.SetActive(false);
  }

  public void ShowDebug() {
    showDebug = true;
    // Rows from the previous listing, including those Save created, are destroyed before
    // rebuilding.
    foreach(GameObject go in roundsText) {
      Destroy(go);
    }
    roundsText.Clear();
    float height = 0;
    if (showRemaining) {
      foreach(NudgeData.Question q in NudgeData.questionList.available) {
        roundsText.Add(Instantiate(roundText));
        roundsText[roundsText.Count - 1].SetActive(true);
        roundsText[roundsText.Count - 1].transform.parent = scrollRectSub;
        roundsText[roundsText.Count - 1].transform.localPosition = Vector3.zero;
        roundsText[roundsText.Count - 1].transform.localScale = Vector3.one;
        // Naming the row by the question's day lets NudgeDebugButton parse it back into a day.
        roundsText[roundsText.Count - 1].name = q.day.ToString();
        TextMeshProUGUI text = roundsText[roundsText.Count - 1].GetComponentInChildren<TextMeshProUGUI>();
        text.text = q.ID.ToString();
        height += text.rectTransform.sizeDelta.y;
      }
    } else {
      for (int i = 0; i < 365; i++) {
        // Days without questions get no row.
        OnClickRound(i);
        if (days.Count > 0) {
          roundsText.Add(Instantiate(roundText));
          roundsText[roundsText.Count - 1].SetActive(true);
          roundsText[roundsText.Count - 1].transform.parent = scrollRectSub;
          roundsText[roundsText.Count - 1].transform.localPosition = Vector3.zero;
          roundsText[roundsText.Count - 1].transform.localScale = Vector3.one;
          roundsText[roundsText.Count - 1].name = i.ToString();
          TextMeshProUGUI text = roundsText[roundsText.Count - 1].GetComponentInChildren<TextMeshProUGUI>();
          int numQuestionsOfDay = 0;
          foreach (Day d in days) {
            numQuestionsOfDay += d.count;
          }
          // Red marks a day with more questions than the allowed rounds hold; with 5 per round and
          // 3 rounds, 16 shows red.
          if (numQuestionsOfDay > NudgeData.questionsPerRound * NudgeData.maxRounds) {
            text.color = Color.red;
          } else {
            text.color = Color.white;
          }
          text.text = DayToString(i) + " Qs " + numQuestionsOfDay;
          height += text.rectTransform.sizeDelta.y;
        }
      }
    }
    // Content height is the sum of the row heights, so the scroll view covers every row.
    Vector2 newSize = scrollContent.sizeDelta;
    newSize.y = height;
    if (newSize.y >= 0)
      scrollContent.sizeDelta = newSize;
    scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0, 1);
  }

  public void OnClickQuestionLimit() {
    NudgeData.questionList = null;
    NudgeData.CreateLists(true);
    // The saved day is captured, set to 0 for a 28-day simulation on the rebuilt lists, then
    // restored.
    int currentDay = GeneralData.savedData.nudge.day;
    GeneralData.savedData.nudge.day = 0;
    ChangeDay(28);
    GeneralData.savedData.nudge.day = currentDay;
    ShowDebug();
  }

  public void OnClickExportJSON() {
    Save("nudge");
  }

  void Save(string saveName) {
    datatosave = string.Empty;
    // One line per day below NudgeData.day: days with questions get their count, empty days with
    // day % 7 below 5 get 0, and the rest are left out.
    for (int i = 0; i < NudgeData.day; i++) {
      OnClickRound(i);
      int numQuestionsOfDay = 0;
      if (days.Count > 0) {
        // These rows join roundsText, so the next ShowDebug destroys them.
        roundsText.Add(Instantiate(roundText));
        roundsText[roundsText.Count - 1].SetActive(true);
        roundsText[roundsText.Count - 1].transform.parent = scrollRectSub;
        roundsText[roundsText.Count - 1].transform.localPosition = Vector3.zero;
        roundsText[roundsText.Count - 1].transform.localScale = Vector3.one;
        roundsText[roundsText.Count - 1].name = i.ToString();
        TextMeshProUGUI text = roundsText[roundsText.Count - 1].GetComponentInChildren<TextMeshProUGUI>();
        foreach (Day d in days) {
          numQuestionsOfDay += d.count;
        }
        if (numQuestionsOfDay > NudgeData.questionsPerRound * NudgeData.maxRounds) {
          text.color = Color.red;
        } else {
          text.color = Color.white;
        }
        datatosave += i.ToString() + "\t" + numQuestionsOfDay.ToString() + "\n";
      }
      else if(i % 7 < 5) {
        datatosave += i.ToString() + "\t" + numQuestionsOfDay.ToString() + "\n";
      }
    }
    DoSave(saveName); 
  }

  public void AutoSave() {
    // Only in the no-internet dev build: appends the current question count, without answering, to
    // autosave.txt.
    if (GeneralData.devVersion_NoInternet) {
      string newData = AddSaveData();
      string path = "Output/" + GeneralData.CourseMnemonic;
      string file = path + "/autosave.txt";
      System.IO.Directory.CreateDirectory(path);
      System.IO.File.AppendAllText(file, newData);
    }
  }

  void DoSave(string saveName) {
    string path = "Output/" + GeneralData.CourseMnemonic;
    string file = path + "/" + saveName + ".txt";
    System.IO.Directory.CreateDirectory(path);
    // Overwrites the file; AutoSave appends instead.
    System.IO.File.WriteAllText(file, datatosave);
  }

  public void OnClickRound(int day) {
    int currentDay = GeneralData.savedData.nudge.day;
    GeneralData.savedData.nudge.day = day;
    currentRoundText.text = "<color=red>Today: " + DayToString(day) + "</color>\n";
    currentRoundText.text += "\nAsked " + NudgeData.questionList.asked.Count + " Free " + NudgeData.questionList.available.Count + " Total " + (NudgeData.questionList.asked.Count + NudgeData.questionList.available.Count) + "\n";
    // The current rounds are kept because GetTodaysQuestions replaces them, and are restored at
    // the end.
    List<NudgeData.RoundGroup> lastRound = NudgeData.currentRounds;
    NudgeData.GetTodaysQuestions(day);
    days = new List<Day>();
    // Groups today's questions by origin day; questions from days 3, 3 and 10 give entries {3, 2}
    // and {10, 1}.
    foreach (NudgeData.RoundGroup rg in NudgeData.currentRounds) {
      foreach(NudgeData.Question q in rg.questions) {
        bool applied = false;
        foreach(Day d in days) {
          if(d.day == q.day) {
            d.count++;
            applied = true;
            break;
          }
        }
        if (!applied) {
          Day d = new Day();
          d.day = q.day;
          d.count = 1;
          days.Add(d);
        }
      }
    }
    foreach(Day d in days) {
      currentRoundText.text+=" "+DayToString(d.day) + " Qs "+d.count+"\n";
    }
    dayText.text = DayToString(day);
    GeneralData.savedData.nudge.day = currentDay;
    NudgeData.currentRounds = lastRound;
  }

  public static string DayToString(int day) {
    // Days count from 0 with seven per week, so day 9 gives Week 2 and weekday index 2.
    return "Week " + ((day / 7) + 1) + " " + NudgeData.DayOfWeek(day % 7);
  }

  public string DayToStringShort(int day) {
    return "W" + ((day / 7) + 1) + " " + NudgeData.DayOfWeek(day % 7);
  }

  public void DayPlus() {
    ChangeDay(1);
    ShowDebug();
  }

  public void DayMinus() {
    ChangeDay(-1);
    ShowDebug();
  }

  public void WeekPlus() {
    ChangeDay(7);
    ShowDebug();
  }

  public void WeekMinus() {
    ChangeDay(-7);
    ShowDebug();
  }

  public void AddCoursePlus() {
    ChangeDay(courseAdd);
  }

  public void AddYear() {
    if (yearOuts != null) {
      foreach (YearOut y in yearOuts) {
        NudgeData.maxQuestionTotal = y.maxQuestionTotal;
        NudgeData.questionsPerRound = y.questionsPerRound;
        NudgeDebug.ratioCorrect = y.ratioCorrect;
        OneYear();
        // The file name joins the question total, questions per round and the correct ratio as a
        // percentage.
        DoSave(NudgeData.maxQuestionTotal.ToString()+" "+NudgeData.questionsPerRound.ToString()+" "+(100f*ratioCorrect).ToString());
      }
    }
  }

  public void OneYear() {
    // Buttons stay locked for the whole simulation.
    Buttons(false);
    datatosave = string.Empty;
    ComplianceGame.PassAllTopics(false);
    // Twelve additions of courseAdd days, with fresh lists before each one after the first; from
    // day 0 with courseAdd 28, this moves 336 days.
    for (int i = 0; i < 12; i++) {
      if (i>0)
        NudgeData.CreateLists(false);
      AddCoursePlus();
    }
    // Then single days, each answered and logged by ChangeDay, until the saved day reaches 730.
    for (int i = GeneralData.savedData.nudge.day; i < 730; i++) {
      ChangeDay(1);
    }
    Buttons(true);
    ShowDebug();
  }

  public void AddCourseMinus() {
    ChangeDay(-courseAdd);
  }

  void Buttons(bool enable) {
    Button[] buttons = gameObject.GetComponentsInChildren<Button>();
    foreach(Button b in buttons) {
      b.interactable = enable;
    }
  }

  public void GotoNudge() {
  }

  /// <summary>
  /// Counts questions in the current rounds; with answer set, each goes through NudgeData.Answered,
  /// correct when a random value in 0..1 is at most ratioCorrect.
  /// </summary>
  public string AddSaveData(bool answer = false) {
    int numQuestions = 0;
    foreach (NudgeData.RoundGroup rg in NudgeData.currentRounds) {
      foreach (NudgeData.Question q in rg.questions) {
        numQuestions++;
        if (answer) {
          int maxScore = 0;
          bool correct = UnityEngine.Random.Range(0f, 1f) <= ratioCorrect;
          NudgeData.Answered(q, out maxScore, correct);
        }
      }
    }
    return NudgeData.day.ToString() + "\t" + numQuestions.ToString() + "\n";
  }

  public void ChangeDay(int numDays) {
    GotoNudge();
    if (numDays > 0) {
      for (int i = 0; i < numDays; i++) {
        // Only days with day % 7 up to 4 fetch and answer questions, but both day counters advance
        // every step.
        if (GeneralData.savedData.nudge.day % 7 <= 4) {
          NudgeData.GetTodaysQuestions(GeneralData.savedData.nudge.day);
          datatosave += AddSaveData(true);
        }
        GeneralData.savedData.nudge.day++;
        NudgeData.IncrementDay(1);
      }
    } else {
      for (int i = 0; i < -numDays; i++) {
        // Going back, RemoveRound runs only when day % 7 is below 4.
        if (GeneralData.savedData.nudge.day % 7 < 4) {
          NudgeData.RemoveRound(GeneralData.savedData.nudge.day);
        }
        GeneralData.savedData.nudge.day--;
        // The day stops at 0, and the loop ends without calling IncrementDay for that step.
        if (GeneralData.savedData.nudge.day < 0) {
          GeneralData.savedData.nudge.day = 0;
          break;
        }
        NudgeData.IncrementDay(-1);
      }
    }
  }

  public void OnClickShowRemaining() {
    // The button label names the mode a further click switches to.
    showRemaining = !showRemaining;
    if (showRemaining) {
      showRemainingButtonText.text = "Show Normal"; 
    } else {
      showRemainingButtonText.text = "Show Remaining";
    }
    ShowDebug();
  }
}
