using UnityEngine;
using TMPro;

public class NudgeDebugButton : MonoBehaviour {

  public void OnClickRound(NudgeDebug nudgeDebug) {
    int i = 0;
    // The button's object name is its day number; a name that fails to parse gives 0, so it shows
    // day 0.
    int.TryParse(name, out i);
    if (i >= 0) {
      nudgeDebug.OnClickRound(i);
    }
  }
}
