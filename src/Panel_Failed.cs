/*
 * End-of-game panel for both outcomes. On enable it posts the global score, shows the right
 * game-over text and the server-send panel, and defers sending the end-of-game data to the next
 * Update. While active, it keeps the send panel up until all data is sent. Its button routes to
 * the passed, failed or ninja-failed panel, optionally through the branding screen.
 */
using UnityEngine;
using TMPro;

public class Panel_Failed : PlaceholderPanel
{
  public TextMeshProUGUI gameOver;
  public TextMeshProUGUI gameOverNinja;

  public GameObject NextObjectPassed;
  public GameObject NextObjectFailed;
  public GameObject NextObjectFailedNinja;
  public GameObject NextObjectRetryLevel;

  public GameObject ServerSendDataPanel;

  public Branding_GameOver BrandingPanel;

  public GameObject underlayObject;
  public TextMeshProUGUI passFailText;

  /// <summary>
  /// Set in OnEnable and consumed once by Update, so the end-of-game data is sent on the frame
  /// after the panel opens.
  /// </summary>
  bool sendEndOfGameData = false;

  void Awake()
  {
    base.Awake();
  }

  /// <summary>
  /// On a failure the player session is added here, after SetupDataForFailure. The passed case adds
  /// it in OnEnable instead.
  /// </summary>
  void SendEndOfGameData()
  {
    GeneralData.PassFailData_SendResult();
    if (ComplianceGame.HasPlayerPassedAllTopics())
      GeneralData.SetGameStateModeTo_Passed();
    else
    {
      GeneralData.SetupDataForFailure();
      ServerDataSender.AddPlayerSession();
    }
  }

  void Update()
  {
    if (sendEndOfGameData)
    {
      SendEndOfGameData();
      sendEndOfGameData = false;
    }

    if (gameObject.activeSelf)
      SetServerPanel();
  }

  void SetServerPanel()
  {
    // Runs every frame while active. Pending data keeps the send panel shown. Once everything is
    // sent and the send panel is closed, this panel disables itself if it has an underlay.
    if (GeneralData.UpdateHandler_IsThereUnsentData() || GeneralData.PassFail_SentOK() == false)
    {
      if (ServerSendDataPanel && !ServerSendDataPanel.activeInHierarchy)
        ServerSendDataPanel.SetActive(true);
    }
    else
    {
      if (underlayObject && !ServerSendDataPanel.activeInHierarchy)
        gameObject.SetActive(false);
    }
  }

  void Retry(bool retry) { }

  new public void OnEnable()
  {
    if (underlayObject)
      underlayObject.SetActive(true);

    Leaderboards.AddMyGlobalScore(0, GeneralData.ScoreEntry_GetTotalScores(0), GeneralData.ScoreEntryTotalStars(0), GeneralData.ScoreEntry_GetTotalTimes(0), false);

    // A topic replay skips the result and goes straight to the failed-next panel.
    if (ComplianceGame.ReplayingTopic())
    {
      SetNextPanel(NextObjectFailed);
      base.PanelButtonPressed();
    }
    else
    {

      GeneralData.PassFail_Reset();

      if (GeneralData.IsNinjaMode())
      {
        if (gameOver)
          gameOver.enabled = false;

        if (gameOverNinja)
          gameOverNinja.enabled = true;
      }
      else
      {
        if (gameOver)
          gameOver.enabled = true;

        if (gameOverNinja)
          gameOverNinja.enabled = false;
      }

      ServerSendDataPanel.SetActive(true);

      // A failure sends its session once, after its data is reset (SendEndOfGameData).
      if (ComplianceGame.HasPlayerPassedAllTopics())
        ServerDataSender.AddPlayerSession();
      sendEndOfGameData = true;
    }
  }

  public override void PanelButtonPressed()
  {
    gameOver.enabled = true;

    if (ComplianceGame.HasPlayerPassedAllTopics())
    {
      SetNextPanel(NextObjectPassed);
      GeneralData.SetGameStateModeTo_Passed();

      if (GeneralData.IsNinjaMode())
        GAWrapper.Marker("Passed", "Ninja");
      else
        GAWrapper.Marker("Passed", "Normal");
    }
    else
    {
      if (GeneralData.IsNinjaMode())
      {
        SetNextPanel(NextObjectFailedNinja);
        GAWrapper.Marker("Failed", "Ninja");
      }
      else
      {
        SetNextPanel(NextObjectFailed);
        GAWrapper.Marker("Failed", "Normal");
      }

      GeneralData.savedData.gameMode = GameMode.Normal; // ALWAYS back to normal on a failure
      GeneralData.SetupDataForFailure();
    }

    // The branding panel takes over the chosen destination as its own next panel, and this panel
    // goes to the branding screen first.
    if (BrandingHandler.Instance.ShowGameOverBrandingScreen())
    {
      BrandingPanel.SetNextPanel(nextObject); // change the default panel panel to the passed in one
      SetNextPanel(BrandingPanel.gameObject);
    }

    base.PanelButtonPressed();
  }

  public void RetryLevelButtonPressed()
  {
    SetNextPanel(NextObjectRetryLevel);
    base.PanelButtonPressed();
  }
}
