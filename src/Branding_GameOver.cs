using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Branded screen placed before the panel that follows a failed game: the customer's large logo
/// with its caption. Continue (PanelButtonPressed) goes on to the panel set with SetNextPanel.
/// </summary>
public class Branding_GameOver : PlaceholderPanel
{
    public Image logo;
    public TextMeshProUGUI text;

    public void SetTextureAndText(bool loaded, Texture2D texture)
    {
        if (loaded && texture != null)
            logo.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1.0f);
        logo.enabled = loaded;
        text.enabled = loaded;
    }
}
