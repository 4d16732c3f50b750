using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main screen of the play loop: greets the player by game state and continues with the
/// current topic (its video, which leads on to roundIntros) or, once only the minigame is left,
/// the minigame intro.
/// </summary>
public class Continue_Welcome : IntroPanel
{
    public static Continue_Welcome instance;

    [Header("Round intro panels, indexed by round number 0 to 3")]
    public GameObject[] roundIntros = new GameObject[0];

    public TextMeshProUGUI welcomeText;
    public TextMeshProUGUI playButtonText;
    public Button playButton;

    public bool PlayPressedOnce;

    public override void Awake()
    {
        base.Awake();
        instance = this;
    }

    new void OnEnable()
    {
        base.OnEnable();
        // The topic to play next: the first one not completed (this also ends a replay).
        QuizQuestionsData.SetupTopic();
        nextObject = GetContinuePanel();
        // The topic videos and subtitles are fetched once the quiz data is final (after loading).
        if (!TopicVideoManagerMP4.Instance.AreVideosDownloading() && TopicVideoManagerMP4.Instance.InitialiseDataFromQuizData())
            TopicVideoManagerMP4.Instance.DownloadVideos();

        switch (GeneralData.GetGameStateMode())
        {
            case GeneralData.GameStateMode.FirstTime:
                welcomeText.text = translate.instance.ConvertString("Welcome");
                break;
            case GeneralData.GameStateMode.WelcomeBack:
                welcomeText.text = translate.instance.ConvertString("Welcome back");
                break;
            case GeneralData.GameStateMode.Continue:
                welcomeText.text = translate.instance.ConvertString("You have completed") + " " + GeneralData.GetLastCompletedTopic();
                break;
            default:
                welcomeText.text = translate.instance.ConvertString("You have passed the course");
                break;
        }
        playButtonText.text = translate.instance.ConvertString(PlayPressedOnce ? "Continue" : "Play");
        SetPlayButton();
        // The header shows the player's avatar, chosen here, saved or handed on by the hub.
        if (GeneralData.AvatarSprite_global != null)
        {
            foreach (Image avatarImage in GeneralData.Instance.avatarImages)
                avatarImage.sprite = GeneralData.AvatarSprite_global;
        }
    }

    /// <summary>
    /// In nudge mode Play is held back while today has no round due.
    /// </summary>
    public void SetPlayButton()
    {
        playButton.interactable = !NudgeData.IsNudgeMode() || NudgeData.currentRounds.Count > 0;
    }

    public override void PanelButtonPressed()
    {
        // Only Play counts: the other buttons set the panel to return to first.
        if (returnPanel == null)
            PlayPressedOnce = true;
        nextObject = GetContinuePanel();
        base.PanelButtonPressed();
    }

    public GameObject GetContinuePanel()
    {
        if (GeneralData.Instance.panelMinigameIntro && ComplianceGame.IsMinigameTopic(ComplianceGame.GetCurrentTopicID()))
            return GeneralData.Instance.panelMinigameIntro;
        return GeneralData.Instance.videoPanel.gameObject;
    }

    /// <summary>
    /// 1 -> "1st", 2 -> "2nd", 3 -> "3rd", 11 to 13 -> "11th" to "13th", 21 -> "21st".
    /// </summary>
    public static string ToOrdinal(int number)
    {
        int lastTwo = number % 100;
        if (lastTwo >= 11 && lastTwo <= 13)
            return number + "th";
        switch (number % 10)
        {
            case 1: return number + "st";
            case 2: return number + "nd";
            case 3: return number + "rd";
            default: return number + "th";
        }
    }
}
