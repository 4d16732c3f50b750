/*
 * Debug options panel. On enable it loads the toggles and the soak-test topic count from
 * GeneralData; on exit it writes them back and hides itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel2 : MonoBehaviour
{
  public Toggle SimulateIncorrectPin;

  public Toggle OfflineSimulateHS;
  public InputField HighScoreEntry;

  public Toggle AddDummyHighscore;

  public Toggle VideoSoakTest;
  public Toggle GameSoakTest;
  public InputField SoakTestTopics;

  public void OnClickSetLicenseExpiry()
  {
    // Sets the license expiry to the current moment.
    GeneralData.serverRegistrationData.licenseExpiryDate = System.DateTime.Now;
  }

  public void OnClickExit()
  {
    GeneralData.debugInfo.bOfflineSimulateHS = OfflineSimulateHS.isOn;
    GeneralData.debugInfo.bAddDummyHighscore = AddDummyHighscore.isOn;
    GeneralData.bVideoSoakTest = VideoSoakTest.isOn;
    GeneralData.debugInfo.gameSoakTest = GameSoakTest.isOn;

    // The topic count changes only when the field exists and parses as an integer. Otherwise the
    // previous value stays.
    int topics;
    if (SoakTestTopics &&
      int.TryParse(SoakTestTopics.text, out topics))
      GeneralData.numberOfTopicsForSoak = topics;

    gameObject.SetActive(false);
  }

  public void UpdateButtonSelection()
  {
  }

  public void OnEnable()
  {
    OfflineSimulateHS.isOn = GeneralData.debugInfo.bOfflineSimulateHS;
    AddDummyHighscore.isOn = GeneralData.debugInfo.bAddDummyHighscore;
    // Reset to 100 each time the panel is shown.
    HighScoreEntry.text = 100.ToString();

    if (SoakTestTopics)
      SoakTestTopics.text = GeneralData.numberOfTopicsForSoak.ToString();

    VideoSoakTest.isOn = GeneralData.bVideoSoakTest;
    GameSoakTest.isOn = GeneralData.debugInfo.gameSoakTest;
  }
}
