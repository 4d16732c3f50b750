/*
 * Runs the sign-in sequence behind the hub's connecting screen. Each enable sends a login request:
 * either a hub login carrying the first valid course mnemonic, or a first-time login. On success,
 * a hub login goes on to send the pin for verification, while a first-time login decodes the
 * course list and shows the pin entry screen. When GeneralData.DontAccessInternet() is true the
 * network is skipped: short coroutine waits continue the flow locally and accept one fixed pin.
 * Failures are shown through ErrorMessage or HelpMessage, which fill in and open signInScript's
 * shared server error screen and report to GAWrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

public class contactingServer_Hub : MonoBehaviour
{
	/// <summary>
	/// Motion for the connecting panel. If it is unassigned, the first enable finds it among the
	/// children; it is closed before error screens open.
	/// </summary>
	public EMOpenCloseMotion emoc { get; set; }

	void Awake()
	{
		// The most recently awoken component replaces any earlier static instance.
		instance = this;
	}

	public static contactingServer_Hub instance;

	public bool firstTimeLogin;

	/// <summary>
	/// Each enable starts a new login attempt. Both paths leave firstTimeLogin true, so after the
	/// first enable every later enable takes the first-time branch.
	/// </summary>
	void OnEnable()
	{
		if (emoc == null)
		{
			emoc = GetComponentInChildren<EMOpenCloseMotion>();
		}

		if (firstTimeLogin)
		{
			SendFirstTimeLoginRequest();
		}
		else
		{
			HubLoginAttempt();
		}
	}

	/// <summary>
	/// Offline path: after one second it moves on to pin verification, as if the login reply had
	/// succeeded.
	/// </summary>
	IEnumerator dummyWait_OnPinSent()
	{
		yield return new WaitForSeconds(1f);
		SendVerifyPin();
	}

	/// <summary>
	/// Offline success: fills in a completion date ten days from now and a user name, then tells
	/// signInScript the pin was accepted, as the server path does.
	/// </summary>
	IEnumerator dummyWait_OnPinOK()
	{
		yield return new WaitForSeconds(1.5f);
		GeneralData.serverRegistrationData.completionDate = DateTime.Now + TimeSpan.FromDays(10); 
		GeneralData.UserName = "Sam Smith";
		signInScript.OnPinOK("dummyWait_OnPinOK");
	}

	public void CloseServerErrorScreen()
	{
		signInScript.serverErrorScreen.Close();
	}

	public SignIn_Hub signInScript;

	/// <summary>
	/// Prefixes the translated oops text to the message and closes the connecting motion. Unlike
	/// HelpMessage, it assigns only onClickOK and sets no sprite or contact subject.
	/// </summary>
	void ErrorMessage(String errorMessage, OnButtonClicked callbackOK = null)
	{
		if (signInScript.firewallTestCurrent != null)
			signInScript.firewallTestCurrent.errorText = errorMessage;
		if (emoc != null)
		{
			emoc.Close();
		}
		signInScript.serverErrorScreen.GetComponent<serverError>().onClickOK = callbackOK;
		signInScript.serverErrorScreen.GetComponent<serverError>().errorCode = translate.errorOops + errorMessage;
		signInScript.serverErrorScreen.Open();

		GAWrapper.Fail("Login", errorMessage);
	}

	/// <summary>
	/// Each shorter overload forwards to the five-argument version, filling the omitted arguments
	/// with null callbacks, a null sprite and no contact subject.
	/// </summary>
	public void HelpMessage(string errorMessage)
	{
		HelpMessage(errorMessage, null, null);
	}

	public void HelpMessage(string errorMessage, OnButtonClicked callbackOK)
	{
		HelpMessage(errorMessage, callbackOK, null);
	}

	public void HelpMessage(string errorMessage, OnButtonClicked callbackOK, OnButtonClicked callbackOption)
	{
		HelpMessage(errorMessage, callbackOK, callbackOption, null, ContactUs.ContactSendServerData.SubjectType.none);
	}

	public void HelpMessage(string errorMessage, OnButtonClicked callbackOK, OnButtonClicked callbackOption, Sprite sprite)
	{
		HelpMessage(errorMessage, callbackOK , callbackOption, sprite, ContactUs.ContactSendServerData.SubjectType.none);
	}

	/// <summary>
	/// Shows errorMessage exactly as given, with no prefix or translation. It closes
	/// panelConnecting rather than emoc and records the message on any running firewall test.
	/// </summary>
	public void HelpMessage(string errorMessage, OnButtonClicked callbackOK, OnButtonClicked callbackOption, Sprite sprite, ContactUs.ContactSendServerData.SubjectType subjectType)
	{
		if (signInScript.firewallTestCurrent != null)
			signInScript.firewallTestCurrent.errorText = errorMessage;
		if (signInScript.panelConnecting)
		{
			signInScript.panelConnecting.Close();
		}

		signInScript.contactUs.SetSubject(subjectType);

		signInScript.serverErrorScreen.GetComponent<serverError>().onClickOK = callbackOK;
		signInScript.serverErrorScreen.GetComponent<serverError>().onClickOption = callbackOption;
		signInScript.serverErrorScreen.GetComponent<serverError>().errorCode = (errorMessage);
		signInScript.serverErrorScreen.Open();
		// A null sprite falls back to the no-internet image, so every help screen shows a picture.
		if (sprite == null)
			sprite = errorNoInternet;

		signInScript.serverErrorScreen.GetComponent<serverError>().Sprite(sprite);
		GAWrapper.Fail("Login", errorMessage);
	}

	public void HideErrorScreen()
	{
		signInScript.serverErrorScreen.Close();
	}

	/// <summary>
	/// Success requires both a Reply_CREATED status and a body that decodes. A 406 status means a
	/// wrong pin and shows the wrong-user image with no callbacks; any other status shows the
	/// server message and code.
	/// </summary>
	private void OnPinVerifyRequestFinished(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
	{
		switch (request.State)
		{
			//The request finished without any problem.
			case HTTPRequestStates.Finished:
				Debug.Log("Request Finished Successfully!\n" + response.DataAsText);
				if (response.StatusCode == GeneralData.Reply_CREATED)
				{
					// Success!
					if (!GeneralData.DecodePinCodeResponse(response.DataAsText))
					{
						ErrorMessage(translate.instance.ConvertString("Server Data returned an error"));
					}
					else
					{
						signInScript.OnPinOK("OnPinVerifyRequestFinished");
					}
				}
				else if (response.StatusCode == 406) // "not acceptable"
				{
					// incorrect pin
					HelpMessage(translate.instance.ConvertString("The pin you entered was incorrect. Please check the email sent to you for the correct pin number and try again."), null, null, errorUserWrong);
				}
				else
				{
					ErrorMessage(response.Message + " (Code " + response.StatusCode + " )");
				}
				break;

			// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
			case HTTPRequestStates.Error:

				Debug.LogError("OnPinVerifyRequestFinished Request Finished with Error! " + (request.Exception != null ? (request.Exception.Message + "\n" + request.Exception.StackTrace) : "No Exception"));
				if (emoc != null)
				{
					emoc.Close();
				}
				if (response != null && response.Message != null && !response.Message.Equals(string.Empty))
				{
					ErrorMessage(request.Exception.Message + " " + response.Message);
				}
				else
				{
					ErrorMessage(request.Exception.Message);
				}
				break;

				// The request aborted, initiated by the user.
			case HTTPRequestStates.Aborted:

				// Connecting to the server is timed out.
			case HTTPRequestStates.ConnectionTimedOut:

				// The request didn't finished in time.
			case HTTPRequestStates.TimedOut:
				if (emoc != null)
				{
					emoc.Close();
				}
				// Aborted and both timeout states share this branch and show the failure text that
				// GeneralData builds from the request.
				ErrorMessage(GeneralData.RequestFailure(request));
				break;
		}
	}

	/// <summary>
	/// Offline mode compares the entered pin with a fixed value instead of asking the server. On a
	/// mismatch, the OK button returns the user to the pin panel.
	/// </summary>
	private void SendVerifyPin()
	{

		if (GeneralData.DontAccessInternet())
		{
			if (GeneralData.UserEnteredPin == "998877")
				StartCoroutine(dummyWait_OnPinOK());
			else
			{
				HelpMessage("Incorrect pin number. Please try again.", PinNoNetwork_Error_OkPressed);
			}
			return; // Do not access the internet
		}

		// Reachability is checked before sending, so an unreachable server leads to the
		// no-internet help screen rather than a request error.
		if (PingAPI.CannotReachE3Servers())
		{
			HelpMessage("I can't connect to the internet, so you can't sign in.  Please enable the internet or go somewhere where you have internet access and try again.", PinNoNetwork_Error_OkPressed);
		}
		else
		{
			GeneralData.SendPinCode(OnPinVerifyRequestFinished);
		}
	}

	private void PinNoNetwork_Error_OkPressed()
	{
		signInScript.panelEnterPin.gameObject.SetActive(true);
		if (emoc != null)
		{
			emoc.Close();
		}
	}

	IEnumerator ErrorNoEmailEntered()
	{
		yield return new WaitForSeconds(0.5f);
		HelpMessage(signInScript.contactUs.ErrorNoEmailEntered(),
						null,
						ContactUsButton, errorUserWrong);
	}

	/// <summary>
	/// Both entry points set firstTimeLogin and differ only in hubLoginAttempt. AttemptLogin reads
	/// that flag to pick the request, and OnLoginRequestFinished reads it to pick the success path,
	/// so it must be set first.
	/// </summary>
	public void HubLoginAttempt()
	{
		firstTimeLogin = true;
		hubLoginAttempt = true;
		AttemptLogin();
	}

	private void SendFirstTimeLoginRequest()
	{
		hubLoginAttempt = false;
		firstTimeLogin = true;
		AttemptLogin();
	}

	bool hubLoginAttempt = true;

	/// <summary>
	/// Checks run in order: offline mode (which skips analytics), then reachability, then an empty
	/// email. An email equal to string.Empty stops here; a null one does not match this test.
	/// </summary>
	private void AttemptLogin()
	{
		if (GeneralData.DontAccessInternet())
		{
			StartCoroutine(dummyWait_OnPinSent());
			return; // Do not access the internet
		}

		GAWrapper.Start("Login");
		// If we can't reach the server, switch to the no network screen
		if (PingAPI.CannotReachE3Servers())
		{
			HelpMessage(translate.instance.ConvertString("I can't connect to the internet, so you can't sign in. Please enable the internet or go somewhere where you have internet access and try again."), SigninNoNetwork_Error_OkPressed);
			GAWrapper.Fail("Login", "No Internet");
		}
		else if (GeneralData.UserEmailAddress == string.Empty)
		{
			StartCoroutine(ErrorNoEmailEntered());
			GAWrapper.Fail("Login", "No Email");
		}
		else
		{
			// Clears the failure data from any earlier reply before a new request is sent.
			contactingServer.failSessionTokenResults = null;
			if (hubLoginAttempt)
			{
				// The hub request needs GeneralData.HubCourseData to be non-null, since its first
				// valid course mnemonic is read here.
				string defaultCourseMnemonic = GeneralData.HubCourseData.FindFirstValidCourseMnemonic();
				GeneralData.SendLoginRequest(OnLoginRequestFinished, defaultCourseMnemonic, false, true);
				GeneralData.loginRequest = null;
			}
			else
			{
				GeneralData.SendLoginRequest(OnLoginRequestFinished, true, false);
			}
		}
	}

	private void SigninNoNetwork_Error_OkPressed()
	{
		signInScript.panelSignin.gameObject.SetActive(true);
		if (emoc != null)
		{
			emoc.Close();
		}
	}


		#region ContactUs

	public void ContactUsBackButton()
	{
		signInScript.panelSignin.SetActive(true);
		signInScript.panelConnecting.Close();
	}

	public void ContactUsButton()
	{
		if (signInScript.contactPanel)
		{
			if (emoc != null)
			{
				emoc.Close();
			}
			signInScript.contactPanel.SetActive(true);
			var eMOpenCloseMotion = signInScript.contactPanel.GetComponentInChildren<EMOpenCloseMotion>();
			if (eMOpenCloseMotion != null)
			{
				eMOpenCloseMotion.Open();
			}
		}
	}
	#endregion

	public Sprite errorUserConfused;
	public Sprite errorUserWrong;
	public Sprite errorNoInternet;
	public Sprite errorSuccess;

	/// <summary>
	/// The whole handler sits in a try block. Any exception, for example from decoding a reply,
	/// ends in a generic translated help message and a Login failure report.
	/// </summary>
	private void OnLoginRequestFinished(HTTPRequest request, HTTPResponse response)
	{
		try
		{
			switch (request.State)
			{

				//The request finished without any problem.
				case HTTPRequestStates.Finished:
					Debug.Log("Request Finished Successfully!\n" + response.DataAsText);
					if (response.StatusCode == GeneralData.Reply_OK || response.StatusCode == GeneralData.Reply_CREATED)
					{
						// A hub login decodes the reply and goes straight to pin verification. A
						// first-time login opens the pin screen, decodes the course list and fills
						// the registration data and public id locally.
						if (hubLoginAttempt)
						{
							GeneralData.DecodeLoginRequest(response.DataAsText);
							SendVerifyPin();
						}
						else
						{
							signInScript.ShowEnterPinScreen();
							GeneralData.HubCourseData = new HUB_CourseList();
							GeneralData.HubCourseData.Decode(response.DataAsText);
							// Removes every trailing slash, so "a/b//" becomes "a/b". A null URL
							// throws into the outer catch.
							GeneralData.HubCourseData.hub_download_url = GeneralData.HubCourseData.hub_download_url.TrimEnd('/');

							// 2017 06 09 HUB Dummy Response
							// server registration data to use valid license dates, etc.
							GeneralData.serverRegistrationData = new ServerRegistrationData();
							GeneralData.serverRegistrationData.licenseExpiryDate = GeneralData.ConvertStringToDateTime("2020-12-24T00:00:00.000Z");
							GeneralData.serverRegistrationData.licence_code = "1234";
							GeneralData.serverRegistrationData.rapid_response_code = string.Empty;
							if (GeneralData.HubCourseData != null)
							{
								GeneralData.Public_id = GeneralData.HubCourseData.FindValidPublicID();
							}
						}
						GAWrapper.End("Login");
					}
					else if (response.StatusCode == 202) // "accepted"
					{
						// A 202 reply means the login cannot start yet. The body is decoded for
						// the countdown screen, and the attempt is still reported as a completed
						// login.
						GeneralData.DecodeLoginRequest_CantStart(response.DataAsText);
						signInScript.ShowCountdownScreen();
						GAWrapper.End("Login");
					}
					else // unsuccessful. there are many options here
					{
						GAWrapper.Fail("Login", "Server Response:" + response.StatusCode);
						// Parses the body as session-token failure data. A parse exception leaves
						// it null, which the unauthorized case below tests for.
						contactingServer.failSessionTokenResults = new FailSessionTokenData();
						try
						{
							JsonUtility.FromJsonOverwrite(response.DataAsText, contactingServer.failSessionTokenResults);
						}
						catch (Exception exception)
						{
							contactingServer.failSessionTokenResults = null;
						}
						switch (response.StatusCode)
						{
							// For Reply_UNAUTHORIZED the handler returns here. It shows the
							// server's error with a contact option, subject trial request, only if
							// the body parsed; otherwise no screen is opened.
							case GeneralData.Reply_UNAUTHORIZED: // password change, usually
								if (contactingServer.failSessionTokenResults != null)
								{
									HelpMessage(contactingServer.failSessionTokenResults.error, ContactUsBackButton, ContactUsButton,
										errorUserConfused, ContactUs.ContactSendServerData.SubjectType.trial_request
										);
								}
								return;
						}
						// Any other status parses the body again as FailData to build a detail
						// suffix.
						FailData failData = new FailData();
						try
						{
							JsonUtility.FromJsonOverwrite(response.DataAsText, failData);
						}
						catch (Exception exception)
						{
							failData = null;
							Debug.LogException(exception);
						}
						if (failData != null)
						{
							// The suffix is "(status/code/username)". The HTTP status replaces a
							// missing code, and a missing username adds nothing: status "fail", no
							// code, HTTP 403 and user "abc" give "(fail/403/abc)".
							string codestr = failData.code;
							if (codestr == null)
								codestr = response.StatusCode.ToString();
							codestr = "/" + codestr;
							string usernamestr = failData.username;
							if (usernamestr != null)
							{
								usernamestr = "/" + usernamestr;
							}
							switch (response.StatusCode)
							{
								case 472: // Login was attempted with a difference Event ID, but had already partially logged in to another event. -> 
									HelpMessage(failData.error + "\n(" + failData.status + codestr + usernamestr + ")");
									// A 472 reply also stores the returned username and refreshes
									// the sign-in fields with it.
									GeneralData.UserName = failData.username;
									signInScript.SetUsernameAndEmail();
									break;
								case 406:
									// A 406 reply ignores the parsed body and shows the contact-us
									// 406 text, with subject trial request.
									HelpMessage(signInScript.contactUs.Error406(),
										null,
										ContactUsButton,
										errorUserConfused, ContactUs.ContactSendServerData.SubjectType.trial_request);
									break;
								case 403: // tried to enter an invalid event ID
									HelpMessage(failData.error + "\n(" + failData.status + codestr + usernamestr + ")", null, ContactUsButton);
									break;
								default:
									HelpMessage(failData.error + "\n(" + failData.status + codestr + usernamestr + ")");
									break;
							}
						}
						else
						{
							HelpMessage((translate.instance.ConvertString("An error occured during signing in. The error was") + "\"" + response.Message + "\" " + translate.instance.ConvertString("with an error code") + " \"" + response.StatusCode + "\"." + "" +
							translate.instance.ConvertString("Please try again If the error persists, please email hello@solrolor.com.")));
						}
					}

					break;

				// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
				case HTTPRequestStates.Error:

					// Logs whatever status, body and exception are present, then shows the generic
					// sign-in connection error, whose OK button reopens the sign-in panel.
					GAWrapper.Fail("Login", " HTTPRequestStates.Error");

					if (response != null)
					{
						Debug.LogError("Response.status = " + response.StatusCode);
						Debug.LogError("Response.dataastext = " + response.DataAsText);

					}
					else
					{
						Debug.LogError("Response is null");
					}

					if (request.Exception != null)
					{
						Debug.LogError("Exception status type " + request.Exception.GetType());
					}

					Debug.LogError("OnLoginRequestFinished Request Finished with Error! " + (request.Exception != null ?
						(request.Exception.Message + "\n" + request.Exception.StackTrace) : "No Exception"));
					if (emoc != null)
					{
						emoc.Close();
					}
					HelpMessage(translate.instance.ConvertString("Connection_UnknownErrorSignin"), SigninNoNetwork_Error_OkPressed);
					break;

				// The request aborted, initiated by the user.
				case HTTPRequestStates.Aborted:

					GAWrapper.Fail("Login", " HTTPRequestStates.Aborted");

					if (emoc != null)
					{
						emoc.Close();
					}
					HelpMessage(translate.instance.ConvertString("The login attempt has failed (Aborted). Please try again. Thank you. (Code:470)"));
					ErrorMessage(GeneralData.RequestFailure(request));
					break;

				// Connecting to the server is timed out.
				case HTTPRequestStates.ConnectionTimedOut:

					GAWrapper.Fail("Login", " HTTPRequestStates.ConnectionTimedOut");

					if (emoc != null)
					{
						emoc.Close();
					}
					ErrorMessage(GeneralData.RequestFailure(request));

					break;

				// The request didn't finished in time.
				case HTTPRequestStates.TimedOut:

					GAWrapper.Fail("Login", " HTTPRequestStates.TimedOut");

					if (emoc != null)
					{
						emoc.Close();
					}

					ErrorMessage(GeneralData.RequestFailure(request));
					break;
			}
		}
		catch (Exception ex)
		{
			GAWrapper.Fail("Login", ex.Message);
			HelpMessage(translate.instance.ConvertString("The login attempt has failed (Unknow exception). Please try again. Thank you."));
		}
	}

}
