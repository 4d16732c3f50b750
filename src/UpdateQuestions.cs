using System;
using System.Collections;
using BestHTTP;
using UnityEngine;


/// <summary>
/// Startup panel. It loads local questions, fetches newer ones from the server when needed, then
/// loads branding logos and closes itself.
/// </summary>
public class UpdateQuestions : PlaceholderPanel
{
	public static UpdateQuestions instance;
	public Branding_GameOver branding_GameOver;

	private float timeToGetData;
	private bool triggerExit;
	private bool triedToGetData = true;

	private int brandImagesLoaded;
	private bool brandingLoaded;

	/// <summary>
	/// The most recently woken instance becomes the static reference.
	/// </summary>
	void Awake()
	{
		instance = this;
		base.Awake();
	}

	void Update()
	{
		// Runs a scheduled fetch once, after its delay. Setting triedToGetData stops repeat
		// requests on later frames.
		if (!triedToGetData && Time.time > timeToGetData)
		{
			GetLatestQuestions();
			triedToGetData = true;
		}
		if (triggerExit)
		{
			triggerExit = false;
			ExitThisPanel();
		}
	}

	void OnEnable()
	{
		base.OnEnable();
		triggerExit = false;
		// Cancels any fetch still scheduled from an earlier showing before Load decides again.
		triedToGetData = true;
		GeneralData.Instance.serverPanel.Show();
		Load();
	}
	public void Load()
	{
		// Load from device memory and the json
		GameDataJSON_Data.Load(false);

		// Newer server data is fetched with no delay, and branding is reset so logos reload for
		// the new data. Valid local data skips the fetch. With no data, the fetch runs after the
		// default 0.75 s.
		if (GeneralData.IsServerQuestionDataNewer())
		{

			brandingLoaded = false;
			TryGettingtheData("Getting latest questions", 0f);
        }
        else
        {
            if (GameDataJSON_Data.data.HasLoadedData())
            {
                GameDataJSON_Data.PostProcessQuizData();
                GetBranding();
                triedToGetData = true;
            }
            else
            {
                TryGettingtheData("Updating Data From Server");
            }
        }
	}

    public void TryGettingtheData(string message, float delay=0.75f)
    {
		GeneralData.Instance.serverPanel.Message(translate.instance.ConvertString(message));
		timeToGetData = Time.time + delay;
		triedToGetData = false;
	}
	public void TryGettingtheDataFromErrorScreen(bool retry = false)
    {
		GeneralData.Instance.serverPanel.Message(translate.instance.ConvertString("Updating Data From Server"));
		timeToGetData = Time.time + 0.75f;
		triedToGetData = false;
	}

	/// <summary>
	/// In offline mode, the panel still shows branding from local data before closing. If the
	/// servers are unreachable, it closes without branding.
	/// </summary>
	public void GetLatestQuestions()
	{
		if (GeneralData.DontAccessInternet())
		{
			GetBranding();
			ExitThisPanel();
		}
        else if(PingAPI.CannotReachE3Servers())
        {
			ExitThisPanel();
		}
        else
        { 
			// The nudge versions first; their reply asks for the questions.
			GeneralData.GetServerNudgesVersionsData(OnGetLatestNudgesQuestionsFinished);
        }
	}

	public void ExitThisPanel()
	{
		if (gameObject.activeSelf)
		{
			// The panel stays open while the update-version screen is showing.
			if (GeneralData.Instance.updateVersion.gameObject.activeSelf)
			{
				return;
			}
			HandleCloseAnimations(null);
		}
	}

	void ErrorMessage(string errorMessage, OnButtonClicked exitCallback = default)
	{
		// Shows one error at a time. Its retry button schedules a new fetch 0.75 s later.
		if (!GeneralData.Instance.serverPanel.ErrorOn())
		{
			EMOpenCloseMotion motion = gameObject.GetComponentInChildren<EMOpenCloseMotion>();
			if (motion != null)
			{
				motion.Close(false);
			}		
			GeneralData.Instance.serverPanel.errorScreen.SetupDialogue(translate.errorOops + errorMessage, TryGettingtheDataFromErrorScreen, null);
		}
    }

    public void SaveData()
    {
        // Scores are re-initialised before saving. GetBranding then decides when the panel closes.
        ScoreSystem.scoreValues.InitialiseScores();

        GeneralData.Instance.serverPanel.Message(translate.instance.ConvertString("Saving Data"));
        GameDataJSON_Data.Save();
        GetBranding();
    }

	// -------------------------------------
	// SERVER GETS ---------------------------
	// -------------------------------------

	void OnGetLatestQuestionsFinished(HTTPRequest request, HTTPResponse response)
	{
		switch (request.State)
		{
			case HTTPRequestStates.Finished:
				// No change to data on the server
				if (response.StatusCode == GeneralData.Reply_NO_CONTENT)
				{
					Debug.Log("No change to data");
					ExitThisPanel();
				}
				// The server is telling us the file is at the state already (we tell the server the previous version we have)
				else if (response.StatusCode == GeneralData.Reply_OK || response.StatusCode == GeneralData.Reply_NO_CHANGE)
				{
					// We got the file but it was empty. probably due to being at the same version but the  server silently returned the file. return
					if (response.DataAsText == null)
					{
                        GetBranding();
						break;
					}
					// We got the data, we were missing the data we were expecting so dont save and try again.
					if (!GeneralData.DecodeServerJsonToQuestions(response.DataAsText))
						break;

					GameDataJSON_Data.data.CreateMinigameQuestionsList(1);
					SaveData();
				}
				// Something really bad has happened server side
				else
				{
					ErrorMessage(response.Message);
				}
				break;
			default:
				ErrorMessage(GeneralData.RequestFailure(request));
				break;
		}
	}
	void OnGetLatestNudgesQuestionsFinished(HTTPRequest request, HTTPResponse response)
	{
		switch (request.State)
		{
			case HTTPRequestStates.Finished:
				// No change to data on the server
				if (response.StatusCode == GeneralData.Reply_NO_CONTENT)
				{
					Debug.Log("No change to data");
					ExitThisPanel();
				}
				// The server is telling us the file is at the state already (we tell the server the previous version we have)
				else if (response.StatusCode == GeneralData.Reply_OK || response.StatusCode == GeneralData.Reply_NO_CHANGE)
				{
					// We got the file but it was empty. probably due to being at the same version but the  server silently returned the file. return
					if (response.DataAsText == null)
					{
						break;
					}

					// Set them to their defaults so that any not in the text will at least have a default of 0
					GeneralData.savedData.nudgesVersions = new NudgesVersions();

					GeneralData.FromJsonOverwrite(response.DataAsText, GeneralData.savedData.nudgesVersions);
					// Kept on the device: the loader's next pass reloads the saved data.
					GeneralData.Save_SavedData();
					// The questions request is only sent after nudge versions have been stored.
					GeneralData.GetServerQuestionsData(OnGetLatestQuestionsFinished);
				}
				// Something really bad has happened server side
				else
				{
					ErrorMessage(response.Message);
				}
				break;
			default:
				ErrorMessage(GeneralData.RequestFailure(request));
				break;
		}
	}

	public void GetBranding()
	{
		// Branding loads at most once until Load resets the flag. Once loaded, this only closes
		// the panel.
		if (!brandingLoaded)
        { 

			Branding2 branding = GameDataJSON_Data.GetBranding();
			if (GameDataJSON_Data.data.quiz == null)
			{
				Debug.Log("GameDataJSON_Data.data.quiz == null");
			}
			if (branding != null)
			{
				if ((branding.customer.logo != null && branding.customer.logo.small != string.Empty) ||
					(branding.reseller.logo != null && branding.reseller.logo.small != string.Empty))
				{
					if (branding != null)
					{
						// Customer small logo is preferred. The reseller's is used only when the
						// customer has none.
						if (branding.customer.logo != null && branding.customer.logo.small != null && branding.customer.logo.small != string.Empty)
						{
							BrandingHandler.Instance.customerSmall.LoadTexture(branding.customer.logo.small, GeneralData.Instance.header.BrandingLoaded);
						}
						else if (branding.reseller.logo != null && branding.reseller.logo.small != null && branding.reseller.logo.small != string.Empty)
						{
							BrandingHandler.Instance.resellerSmall.LoadTexture(branding.reseller.logo.small, GeneralData.Instance.header.BrandingLoaded);
						}

						string logo = null;
						if (GameDataJSON_Data.BrandingUseCustomer())
						{
							logo = branding.customer.logo.large;
						}
						else
						if (branding.reseller.logo != null && branding.reseller.logo.large != null && branding.reseller.logo.large != string.Empty)
						{
							logo = branding.reseller.logo.large;
						}
						if (logo != null)
					    {
							brandingLoaded = true;
							// Counts the one splash image that BrandingExit waits for.
							// BrandingSplashLoaded decrements it even when loading fails.
							brandImagesLoaded = 1;
							BrandingHandler.Instance.resellerLarge.LoadTexture(logo, BrandingSplashLoaded);
							// Coroutines cannot start on an inactive object. When it is inactive,
							// no exit is scheduled here.
							if (gameObject.activeSelf)
								StartCoroutine(BrandingExit());
						}
						if (branding_GameOver && branding.customer.logo != null && branding.customer.logo.large != null && branding.customer.logo.large != string.Empty)
						{
							BrandingHandler.Instance.customerLarge.LoadTexture(branding.customer.logo.large, branding_GameOver.SetTextureAndText);
						}
						// A splash load is pending, so BrandingExit closes the panel.
						if (logo != null)
							return;
					}
					ExitThisPanel();
					return;
				}

			}
			// Fallback when the branding has no small logos: use the quiz's own logo.
			if (GameDataJSON_Data.data != null && GameDataJSON_Data.data.quiz != null && GameDataJSON_Data.data.quiz.branding != null &&
			GameDataJSON_Data.data.quiz.branding.logo != null && GameDataJSON_Data.data.quiz.branding.logo != string.Empty)
			{
				brandingLoaded = true;
				// BrandingExit waits for this logo: its callback also counts it loaded, or failed.
				brandImagesLoaded = 1;
				BrandingHandler.Instance.customerSmall.LoadTexture(GameDataJSON_Data.data.quiz.branding.logo, (loaded, texture) => { GeneralData.Instance.header.BrandingLoaded(loaded, texture); brandImagesLoaded--; });
				if (gameObject.activeSelf)
					StartCoroutine(BrandingExit());
				return;
			}
		}

		ExitThisPanel();
	}
	void BrandingSplashLoaded(bool loaded, Texture2D texture)
	{
		if (loaded)
			GeneralData.Instance.serverPanel.SetImage(texture);
		brandImagesLoaded--;
	}
	IEnumerator BrandingExit()
	{
		// Polls every 0.1 s until the splash image has finished loading or failed.
		while (brandImagesLoaded > 0)
		{
			yield return new WaitForSeconds(0.1f);
		}

		ExitThisPanel();
		yield return null;
	}
}
