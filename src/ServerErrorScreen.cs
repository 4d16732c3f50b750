using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ServerPanel's error dialogue: a message, a try-again button (answers true) and an optional
/// second button (answers false). Answering closes it, so ServerPanel.ErrorOn goes false.
/// </summary>
public class ServerErrorScreen : MonoBehaviour
{
    public TextMeshProUGUI messageText;
    public Button retryButton;
    public Button optionButton;
    public TextMeshProUGUI optionText;

    DialogueResponseCallback callback;

    void Awake()
    {
        retryButton.onClick.AddListener(() => Answer(true));
        optionButton.onClick.AddListener(() => Answer(false));
    }

    /// <summary>
    /// With no option text given, the second button reads "Cancel".
    /// </summary>
    public void SetupDialogue(string message, DialogueResponseCallback callback)
    {
        SetupDialogue(message, callback, "Cancel");
    }

    /// <summary>
    /// A null optionButtonText leaves only the try-again button.
    /// </summary>
    public void SetupDialogue(string message, DialogueResponseCallback callback, string optionButtonText)
    {
        this.callback = callback;
        messageText.text = message;
        optionButton.gameObject.SetActive(optionButtonText != null);
        if (optionButtonText != null)
            optionText.text = translate.instance.ConvertString(optionButtonText);
        gameObject.SetActive(true);
    }

    void Answer(bool retry)
    {
        gameObject.SetActive(false);
        DialogueResponseCallback answered = callback;
        callback = null;
        if (answered != null)
            answered(retry);
    }
}
