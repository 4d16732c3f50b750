/*
 * Shows a heading and explanation text and runs a callback supplied by the caller when its child
 * button is clicked. Awake finds the first child Button and InputField. Start finds the open/close
 * motion, opens it, and wires the button to OkButtonPressed, which invokes the callback stored by
 * SetButtonCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class QG_PopupDialog : MonoBehaviour {
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI explanationText;
    public InputField explanationTextInput;

    private EMOpenCloseMotion OCanimation = null;

    protected PopupOkButtonCallback callbackOkPressed = null;
    Button okButton = null;
    public virtual void Awake()
    {
        okButton = GetComponentInChildren<Button>();
        explanationTextInput = GetComponentInChildren<InputField>();
    }
    public virtual void OnEnable()
    {
        // OCanimation is still null on the first enable, because Start assigns it and Unity runs
        // OnEnable before Start. So only a later re-enable hides the panel, resets it to closed
        // and replays the opening.
        if(OCanimation)
        {
            OCanimation.HideUIElement();
            OCanimation.SetStateToClose();
            OCanimation.Open(false);
        }
    }
    void Start()
    {
        OCanimation = GetComponent<EMOpenCloseMotion>();
        if (OCanimation != null)
        {
            OCanimation.Open(false);
        }

        if (okButton)
            okButton.onClick.AddListener(() => {
                OkButtonPressed();
            });
    }

    //---------------------------------------------------
    public void SetText(string header, string explanation)
    {
        // Without a heading field the header is dropped, and a coloured, translated label is
        // written as the first line of the explanation instead.
        if (headingText)
        {
            headingText.text = header;
            explanationText.text = string.Empty;
        } else {
			explanationText.text = "<color=#FFF568>" + translate.instance.ConvertString("Explanation:") + "</color>\n";
        }

        explanationText.text += explanation;
    }

    public void SetExplanationText(string explanation)
    {
        explanationText.text = explanation;
    }

    //---------------------------------------------------
    /// <summary>
    /// Callback passed from the caller of the popup
    /// </summary>
    public void SetButtonCallback(PopupOkButtonCallback callbackOkPressed)
    {
        this.callbackOkPressed = callbackOkPressed;
    }

    //---------------------------------------------------
    public void OkButtonPressed()
    {
        Debug.Assert(callbackOkPressed != null); // null =popup--> Caller not passing in anything.  Use SetButtonCallback
        // The assert only reports the problem. This return stops a null delegate from being
        // invoked.
        if (callbackOkPressed == null) return;
        callbackOkPressed();    // Call the caller
    }
}
