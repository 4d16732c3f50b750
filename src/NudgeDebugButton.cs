/*
 * Parses the object's name as a day and shows that day's rounds; unparsable names give day 0.
 */
using UnityEngine;
using TMPro;

public class NudgeDebugButton : MonoBehaviour {

  public void OnClickRound(NudgeDebug nudgeDebug) {
    int day = 0;
    int.TryParse(name, out day);
    if (day >= 0) {
      nudgeDebug.OnClickRound(day);
    }
  }
}
