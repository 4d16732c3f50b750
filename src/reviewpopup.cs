using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// OK or Cancel callback
/// </summary>
public delegate void OnButtonClicked();

/// <summary>
/// Used for Server API, a message or error popup
/// </summary>
public class reviewpopup : MonoBehaviour
{
    /// <summary>
    /// Messaging of pop up
    /// </summary>
    public Text popupText;

    /// <summary>
    /// Ok button object
    /// </summary>
    public Button okButton;

    /// <summary>
    /// Cancel button object
    /// </summary>
    public Button cancelButton;

    /// <summary>
    /// Current callback for Ok button
    /// </summary>
    private OnButtonClicked callbackOK;

    void Start()
    {

    }

    /// <summary>
    /// Disable ok and cancel buttons
    /// </summary>
    /// <param name="text"></param>
    public void SetNoButton(string text)
    {
        popupText.text = text;
        okButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
        // Text and buttons are set before the popup is shown.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Set a pop up message and enable Ok button
    /// </summary>
    /// <param name="text"></param>
    /// <param name="callbackOK"></param>
    public void SetOK(string text, OnButtonClicked callbackOK = null)
    {
        // Passing no callback clears the earlier one, so an old OK action cannot run again.
        this.callbackOK = callbackOK;
        popupText.text = text;
        okButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Set a pop up message and enable both Ok and cancel buttons
    /// </summary>
    /// <param name="text"></param>
    /// <param name="callbackOK"></param>
    public void SetOkCancel(string text, OnButtonClicked callbackOK = null)
    {
        this.callbackOK = callbackOK;
        popupText.text = text;
        okButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(true);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Set pop up active false and callback Ok Function
    /// </summary>
    public void OnOkButton()
    {
        // Hidden first, so a callback that reopens the popup, as SendClickedOK does, is not hidden
        // afterwards.
        gameObject.SetActive(false);

        if(callbackOK != null)
        {
            callbackOK();
        }
    }

    /// <summary>
    /// Set pop up active to false
    /// </summary>
    public void OnCancelButton()
    {
        // Cancel never calls the callback. It stays stored until the next SetOK or SetOkCancel.
        gameObject.SetActive(false);
    }
}
