/*
 * Runs the server error panel. On enable it shows errorCode and hides the title, image and debug
 * button. It shows the optional button only when an option callback is set, and it closes SignIn's
 * connecting panel. Each button closes the error screen of signInScript or, if that is not set, of
 * signInScript_HUB. It then runs a stored callback or a default sign-in step, chosen by
 * contactingServer.instance.firstTimeLogin. Sprite switches between an image and the text title.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;


public class serverError : MonoBehaviour
{
    public SignIn    signInScript;
    public SignIn_Hub signInScript_HUB;
    public TextMeshProUGUI errorText;
    /// <summary>
    /// Copied into errorText each time the panel is enabled, so set it before enabling.
    /// </summary>
    public string errorCode = "Unkown";
    public GameObject debugSkipButton;

    public OnButtonClicked onClickOK;

    public GameObject optionalButton;
    public OnButtonClicked onClickOption;
  
    public GameObject errorTitle;
    public Image errorImage;

    void Start()
    {
        if (debugSkipButton != null)
            debugSkipButton.SetActive(false);
    }

    void OnEnable()
    {
        if (errorTitle)
            errorTitle.SetActive(false);

        if (errorImage != null)
            errorImage.enabled = false;

        if (optionalButton)
            optionalButton.gameObject.SetActive(onClickOption != null);
            
        if (errorText != null)
            errorText.text = errorCode;

        if (debugSkipButton != null)
            debugSkipButton.SetActive(false);

        if (SignIn.instance != null)
            SignIn.instance.panelConnecting.Close();
    }

    public void SkipTheError()
    {
        if (signInScript && signInScript.serverErrorScreen)
            signInScript.serverErrorScreen.Close();
        else if (signInScript_HUB && signInScript_HUB.serverErrorScreen)
            signInScript_HUB.serverErrorScreen.Close();

        // Records in GeneralData that the login error was skipped.
        GeneralData.skippedLoginError = true;

        if (signInScript)
        {
            // An error at the email step moves on to PIN entry; an error at the PIN step is
            // handled as if the PIN were accepted.
            if (contactingServer.instance.firstTimeLogin)
                signInScript.ShowEnterPinScreen();
            else
                signInScript.OnPinOK("SkipTheError");
        }
        else if (signInScript_HUB)
            signInScript_HUB.Show_MainEmailPanel();
    }

    public void Option()
    {
        if (signInScript && signInScript.serverErrorScreen)
            signInScript.serverErrorScreen.Close();
        else if (signInScript_HUB && signInScript_HUB.serverErrorScreen)
            signInScript_HUB.serverErrorScreen.Close();

        // Unlike TryAgain, there is no default step when no option callback is set.
        if (onClickOption != null)
        {
            // Both callbacks are cleared before the call, so handlers that the callback assigns
            // during the call (a reopened panel's) are kept.
            OnButtonClicked callback = onClickOption;
            onClickOption = null;
            onClickOK = null;
            callback();
        }
    }

    public void TryAgain()
    {
        if (signInScript && signInScript.serverErrorScreen)
            signInScript.serverErrorScreen.Close();
        else if (signInScript_HUB && signInScript_HUB.serverErrorScreen)
            signInScript_HUB.serverErrorScreen.Close();

        if (onClickOK != null)
        {
            // Cleared before the call, as in Option, so a panel the callback reopens keeps its handlers.
            OnButtonClicked callback = onClickOK;
            onClickOK = null;
            onClickOption = null;
            callback();
        }
        else if (signInScript != null)
        {
            // With no callback, an email-step error returns to the email panel, and a PIN-step
            // error goes back to PIN entry, or straight to verification during a silent login.
            if (contactingServer.instance.firstTimeLogin)
                signInScript.OnClick_Pin_Back();
            else 
                signInScript.ShowEnterPinScreen();
        }
        else if (signInScript_HUB != null)
        {
            signInScript_HUB.Show_MainEmailPanel();
        }
    }

    /// <summary>
    /// A sprite shows the image and hides the title; null hides the image and shows the title. Both
    /// errorImage and errorTitle must be assigned.
    /// </summary>
    public void Sprite(Sprite sprite)
    {
        if (sprite)
        { 
            errorImage.enabled = true;
            errorImage.sprite  = sprite;
            errorTitle.SetActive(false);
        }
        else
        {
            errorImage.enabled = false;
            errorTitle.SetActive(true);
        }
    }

}
