using System;
using System.Collections;
using BestHTTP;
using UnityEngine;

/// <summary>
/// The course app's sign-in talker, on SignIn.panelConnecting. Each enable sends, as
/// contactingServer_Hub does for the hub: the e-mail registration (POST FirstTimeLogon_url) while
/// firstTimeLogin is set, else the PIN verification (PUT FirstTimeLogon_url/public_id). Replies
/// lead to the PIN screen, the countdown screen or SignIn's serverError screen.
/// </summary>
public class contactingServer : MonoBehaviour
{
    public static contactingServer instance;

    /// <summary>
    /// The body of the last failed registration reply; cleared before each request.
    /// </summary>
    public static FailSessionTokenData failSessionTokenResults;

    /// <summary>
    /// True at the e-mail step, false at the PIN step; SignIn sets it and serverError reads it.
    /// </summary>
    public bool firstTimeLogin = true;

    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        instance = this;
        if (firstTimeLogin)
            AttemptLogin();
        else
            SendVerifyPin();
    }

    void AttemptLogin()
    {
        SignIn.instance.FirewallTestCurrent = new FirewallTest();
        if (GeneralData.DontAccessInternet())
        {
            StartCoroutine(OfflineReply());
            return; // Do not access the internet
        }

        if (PingAPI.CannotReachE3Servers())
        {
            Help(translate.instance.ConvertString("I can't connect to the internet, so you can't sign in. Please enable the internet or go somewhere where you have internet access and try again."));
        }
        else if (GeneralData.UserEmailAddress == string.Empty)
        {
            Help(SignIn.instance.ContactUs.ErrorNoEmailEntered(), null, ContactUsButton);
        }
        else
        {
            failSessionTokenResults = null;
            // A login from the hub already has its PIN, so the server is asked not to mail one.
            GeneralData.SendLoginRequest(OnLoginRequestFinished, false, GeneralData.SilentLogin);
        }
    }

    public void SendVerifyPin()
    {
        SignIn.instance.FirewallTestCurrent = new FirewallTest();
        if (GeneralData.DontAccessInternet())
        {
            StartCoroutine(OfflineReply());
            return; // Do not access the internet
        }

        if (PingAPI.CannotReachE3Servers())
            Help(translate.instance.ConvertString("I can't connect to the internet, so you can't sign in. Please enable the internet or go somewhere where you have internet access and try again."));
        else
            GeneralData.SendPinCode(OnPinVerifyRequestFinished);
    }

    /// <summary>
    /// Offline builds cannot check a PIN.
    /// </summary>
    IEnumerator OfflineReply()
    {
        yield return new WaitForSeconds(1f);
        if (firstTimeLogin)
            SignIn.instance.ShowEnterPinScreen();
        else
            Help(translate.instance.ConvertString("Incorrect pin number. Please try again."));
    }

    /// <summary>
    /// 200/201: registration known, PIN screen. 202: course not started yet (course_starts_in),
    /// countdown screen. Anything else is shown from its body (error, status, code).
    /// </summary>
    void OnLoginRequestFinished(HTTPRequest request, HTTPResponse response)
    {
        if (request.State != HTTPRequestStates.Finished)
        {
            ConnectionFailed(request);
            return;
        }

        Debug.Log("Login reply " + response.StatusCode + "\n" + response.DataAsText);
        if (response.StatusCode == GeneralData.Reply_OK || response.StatusCode == GeneralData.Reply_CREATED)
        {
            if (GeneralData.DecodeLoginRequest(response.DataAsText))
                SignIn.instance.ShowEnterPinScreen();
            else
                Help(translate.errorOops + translate.instance.ConvertString("Server Data returned an error"));
        }
        else if (response.StatusCode == 202)
        {
            GeneralData.DecodeLoginRequest_CantStart(response.DataAsText);
            SignIn.instance.ShowCountdownScreen();
        }
        else
        {
            ReplyFailed(response);
        }
    }

    /// <summary>
    /// 201 with the registration: signed in. 406: wrong PIN; try again shows the PIN screen.
    /// </summary>
    void OnPinVerifyRequestFinished(HTTPRequest request, HTTPResponse response)
    {
        if (request.State != HTTPRequestStates.Finished)
        {
            ConnectionFailed(request);
            return;
        }

        Debug.Log("Pin reply " + response.StatusCode + "\n" + response.DataAsText);
        if (response.StatusCode == GeneralData.Reply_CREATED)
        {
            bool decoded;
            try
            {
                decoded = GeneralData.DecodePinCodeResponse(response.DataAsText);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                decoded = false;
            }

            if (decoded)
                SignIn.instance.OnPinOK("contactingServer");
            else
                Help(translate.errorOops + translate.instance.ConvertString("Server Data returned an error"));
        }
        else if (response.StatusCode == 406)
        {
            Help(translate.instance.ConvertString("The pin you entered was incorrect. Please check the email sent to you for the correct pin number and try again."));
        }
        else
        {
            ReplyFailed(response);
        }
    }

    void ReplyFailed(HTTPResponse response)
    {
        failSessionTokenResults = new FailSessionTokenData();
        FailData failData = new FailData();
        try
        {
            JsonUtility.FromJsonOverwrite(response.DataAsText, failSessionTokenResults);
            JsonUtility.FromJsonOverwrite(response.DataAsText, failData);
        }
        catch (Exception)
        {
            failSessionTokenResults = null;
            failData = null;
        }

        ContactUs contactUs = SignIn.instance.ContactUs;
        if (response.StatusCode == 406)
        {
            contactUs.SetSubject(ContactUs.ContactSendServerData.SubjectType.trial_request);
            Help(contactUs.Error406(), null, ContactUsButton);
        }
        else if (response.StatusCode == GeneralData.Reply_UNAUTHORIZED && failSessionTokenResults != null && !string.IsNullOrEmpty(failSessionTokenResults.error))
        {
            contactUs.SetSubject(ContactUs.ContactSendServerData.SubjectType.trial_request);
            Help(failSessionTokenResults.error, null, ContactUsButton);
        }
        else if (failData != null && !string.IsNullOrEmpty(failData.error))
        {
            Help(failData.error + "\n(" + failData.status + "/" + (failData.code ?? response.StatusCode.ToString()) + ")");
        }
        else
        {
            Help(translate.instance.ConvertString("An error occured during signing in. The error was") + " \"" + response.Message + "\" " + translate.instance.ConvertString("with an error code") + " \"" + response.StatusCode + "\".");
        }
    }

    void ConnectionFailed(HTTPRequest request)
    {
        Debug.LogError("contactingServer request " + request.State + " " + (request.Exception != null ? request.Exception.Message : "No Exception"));
        Help(translate.instance.ConvertString("Connection_UnknownErrorSignin"));
    }

    /// <summary>
    /// Opens SignIn's error screen. With no OK callback its try again goes back to the e-mail
    /// panel (e-mail step) or the PIN panel (PIN step); the option button opens Contact Us.
    /// </summary>
    void Help(string message, OnButtonClicked callbackOK = null, OnButtonClicked callbackOption = null)
    {
        if (SignIn.instance.FirewallTestCurrent != null)
            SignIn.instance.FirewallTestCurrent.errorText = message;

        serverError error = SignIn.instance.serverErrorScreen.GetComponent<serverError>();
        error.onClickOK = callbackOK;
        error.onClickOption = callbackOption;
        error.errorCode = message;
        SignIn.instance.serverErrorScreen.Open();
        error.Sprite(null);
    }

    /// <summary>
    /// The form opens over the e-mail panel, as from the panel's own Contact us, so its Back leaves
    /// the player there.
    /// </summary>
    void ContactUsButton()
    {
        SignIn.instance.signIn.Open();
        SignIn.instance.contact.Open();
    }
}
