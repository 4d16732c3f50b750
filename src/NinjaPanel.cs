/*
 * Continue and back set the inherited next panel to the ninja or skill-level object, then run the
 * shared button handler.
 */
using UnityEngine;

public class NinjaPanel : IntroPanel
{
  public GameObject skillLevel;
  public GameObject nextPanelNinja;
  public void OnClickContinue()
  {
    nextObject = nextPanelNinja;
    PanelButtonPressed();
  }
  public void OnClickBack()
  {
    nextObject = skillLevel.gameObject;
    PanelButtonPressed();
  }
}
