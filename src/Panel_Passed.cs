/*
 * Sets the game state to passed before moving on to the next panel.
 */
using UnityEngine;

public class Panel_Passed : PlaceholderPanel
{
  public override void PanelButtonPressed()
  {
    GeneralData.SetGameStateModeTo_Passed();

    base.PanelButtonPressed();
  }
}
