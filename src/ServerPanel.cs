using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "talking to the server" overlay. The component's object stays active (GeneralData switches
/// it on at start); panel is the visible box with its message and branding image, errorScreen the
/// retry dialogue beside it.
/// </summary>
public class ServerPanel : MonoBehaviour
{
    public GameObject panel;
    public TextMeshProUGUI messageText;
    public Image image;
    public ServerErrorScreen errorScreen;

    /// <summary>
    /// How long HideWithMessage leaves the last message showing.
    /// </summary>
    public float messageTime = 1f;

    Coroutine hiding;

    void Awake()
    {
        panel.SetActive(false);
        errorScreen.gameObject.SetActive(false);
    }

    public void Show()
    {
        StopHiding();
        panel.SetActive(true);
    }

    public void Hide()
    {
        StopHiding();
        panel.SetActive(false);
    }

    /// <summary>
    /// Hides the box after messageTime, so the last message can be read; false hides it at once.
    /// </summary>
    public void HideWithMessage(bool showMessage = true)
    {
        if (showMessage && gameObject.activeInHierarchy)
        {
            StopHiding();
            hiding = StartCoroutine(HideLater());
        }
        else
            Hide();
    }

    IEnumerator HideLater()
    {
        yield return new WaitForSecondsRealtime(messageTime);
        hiding = null;
        panel.SetActive(false);
    }

    void StopHiding()
    {
        if (hiding != null)
            StopCoroutine(hiding);
        hiding = null;
    }

    public void Message(string message)
    {
        messageText.text = message;
        Show();
    }

    public bool ErrorOn()
    {
        return errorScreen.gameObject.activeSelf;
    }

    public void SetImage(Texture2D texture)
    {
        image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
        image.enabled = true;
    }
}
