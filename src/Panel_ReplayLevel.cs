using UnityEngine;
using UnityEngine.UI;

public class Panel_ReplayLevel : IntroPanel
{
  public GameObject NextObjectBack;
  public GameObject[] NextObjectRetryLevel;

  public Button continueButton;

  /// <summary>
  /// This finds only active buttons, since GetComponentsInChildren skips inactive ones.
  /// </summary>
  void EnableAllButtons(bool enable)
  {
    Button[] buttons = GetComponentsInChildren<Button>();
    if (buttons!=null) {
      foreach (Button btn in buttons)
        btn.enabled = enable;
    }
  }

  /// <summary>
  /// The buttons are turned back on here because the button handlers below disable all buttons
  /// (each row then sets its own).
  /// </summary>
  new void OnEnable()
  {
    base.OnEnable();
    EnableAllButtons(true);

    // Each row shows its topic's progress (score list order) and replays it through this panel.
    ProgressItem[] items = GetComponentsInChildren<ProgressItem>(true);
    for (int i = 0; i < items.Length && i < GeneralData.GetScoreDataEntryLength(); i++)
    {
      items[i].SetParentPanel(this);
      items[i].SetEntryProgress(GeneralData.ScoreEntry_GetScoreEntryTopicID(i), GeneralData.GetScoreEntryTopic(i), GeneralData.GetScoreEntryStars(i),
        GeneralData.ScoreEntry_GetTotalScore(i), GeneralData.ScoreEntry_GetTotalTime(i), GeneralData.ScoreEntry_IsPassed(i), GeneralData.ScoreEntry_HasStarted(i));
    }

    if (continueButton!=null)
      continueButton.enabled = true;
  }

  public override void PanelButtonPressed()
  {
    // All buttons are disabled first so a second tap cannot trigger another transition.
    EnableAllButtons(false);

    GAWrapper.Marker("Panel_ReplayLevel", "PanelButtonPressed");
    nextObject = NextObjectBack;
    base.PanelButtonPressed();
  }

  public void RetryLevelButtonPressed()
  {
    EnableAllButtons(false);

    GAWrapper.Marker("Panel_ReplayLevel", "RetryLevelButtonPressed");
    nextObject = Continue_Welcome.instance.GetContinuePanel();
    base.PanelButtonPressed();
  }
}
