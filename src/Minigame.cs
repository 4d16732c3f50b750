using UnityEngine;

/// <summary>
/// Base of the minigame panels. A minigame is a panel: GeneralData sets its next panel (game over)
/// through PlaceholderPanel, and PanelButtonPressed hands over to it once the minigame is done.
/// </summary>
public class Minigame : PlaceholderPanel
{
    /// <summary>
    /// Minigames that come from an asset bundle load it here; the base one is already in the scene.
    /// </summary>
    public virtual void LoadAssets()
    {
        Debug.Log("Minigame " + gameObject.name + " uses the assets of the scene");
    }
}
