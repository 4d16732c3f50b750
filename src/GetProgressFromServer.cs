/*
 * Runs a panel that, frame by frame while enabled, works through a staged load of saved progress,
 * question data, leaderboards, video data and unsent server updates, then asks the server for the
 * player's progress and reacts to the reply. Update decides what happens each frame. With no
 * internet access it loads bundled course data and exits. If a reset check or a sign-out applies,
 * it hands control back to sign-in. Otherwise Loading moves loadingStage forward once per call,
 * and stage 9 schedules the request that Update sends once Time.time passes timeToGetData.
 */
using UnityEngine;
using BestHTTP;
using System;
using UnityEngine.UI;
using DanMiller.DiffMatchPatch;

public class GetProgressFromServer : SimplePanel
{
	/// <summary>
	/// Time after which Update may send the progress request; the TryGetting methods always set it
	/// 0.75 seconds ahead of now.
	/// </summary>
	float timeToGetData;
	/// <summary>
	/// When true after loading has finished, Update clears it and exits the panel.
	/// </summary>
	bool triggerExit = false;

	/// <summary>
	/// Starts true so that no request is sent until stage 9, a retry or the default failure branch
	/// clears it.
	/// </summary>
	bool triedToGetData = true;

    /// <summary>
    /// Current step of Loading; any value above 9 falls to the default case, which means loading is
    /// complete.
    /// </summary>
    int loadingStage;
    /// <summary>
    /// Static, so it keeps its value while this panel is disabled and enabled again; holds the
    /// player id the push details were last sent for.
    /// </summary>
    static string pushRegisteredFor;

    // Use this for initialization
    void OnEnable()
    {
        // Loading starts again from stage 0 each time the panel is enabled, including when Reload
        // hands back control after a question update.
        loadingStage = 0;
        ResetRequestHandler.Reset_CheckForReset();
    }

    void Update()
    {
        // In this case local data is loaded and the panel exits in the same frame, before any of
        // the server steps below.
        if (GeneralData.DontAccessInternet())
        {
            LoadSalesVersion();
            ExitThisPanel();
            return;
        }

        // While a reset check is pending it is polled every frame. If that leaves the player
        // signed out, the server panel is hidden and the canvases reset instead of going on.
        if (ResetRequestHandler.checkingReset)
        {
            ResetRequestHandler.CheckForReset();
            if (!GeneralData.LoggedIn && GeneralData.Instance.signInPanel != null)
            {
                GeneralData.Instance.serverPanel.Hide();
                CanvasManager.Instance.Reset();
                return;
            }
        }

        // Turning the sign-in panel off and on again makes its OnEnable run even if it was already
        // active. This panel then disables itself, so its Update stops.
        if (!GeneralData.LoggedIn && GeneralData.Instance.signInPanel != null)
        {
            GeneralData.Instance.signInPanel.SetActive(false);
            GeneralData.Instance.signInPanel.SetActive(true);
            gameObject.SetActive(false);
            return;
        }

        // Loading returns true only once loadingStage is past 9, so the request and exit checks
        // wait until every stage has run.
        if (Loading())
        {
            // Sends at most one request each time one is scheduled, because triedToGetData is set
            // back to true straight after the call.
            if (!triedToGetData && Time.time > timeToGetData)
            {
                GetProgressData();
                triedToGetData = true;
            }

            if (triggerExit)
            {
                triggerExit = false;
                ExitThisPanel();
            }
        }
    }
	
	/// <summary>
	/// Used by stage 9, by the retry dialogue and after unexpected status codes. It shows the
	/// server panel and lets Update send the request 0.75 seconds later.
	/// </summary>
	void TryGettingtheData()
	{
		GeneralData.Instance.serverPanel.Show();
		timeToGetData = Time.time + 0.75f;
		triedToGetData = false;
	}
	/// <summary>
	/// Schedules the same delayed request but leaves the server panel as it is.
	/// </summary>
	void TryGettingtheDataFromErrorScreen()
	{
		timeToGetData = Time.time + 0.75f;
		triedToGetData = false;
	}
	
	/// <summary>
	/// If the servers are reported unreachable, the panel exits with whatever was loaded locally.
	/// Otherwise the reply arrives in OnGetProgressDataCallback.
	/// </summary>
	public void GetProgressData()
    {
        if (PingAPI.CannotReachE3Servers() == true)
        {
            ExitThisPanel();
            return;
        }

        GeneralData.RequestServerProgressData(OnGetProgressDataCallback);
    }
	
	/// <summary>
	/// Clears the signing-in flag and recomputes values from the scores before hiding the server
	/// panel and playing this panel's close animations.
	/// </summary>
	public void ExitThisPanel()
    {
		GeneralData.justSigningIn = false;
		GeneralData.RecalculateEverythingFromScoreValues();

		GeneralData.Instance.serverPanel.Hide();
		HandleCloseAnimations();
	}

    /// <summary>
    /// Shows the error dialogue with the translated prefix; the player's choice comes back through
    /// RetryCallback.
    /// </summary>
    void ErrorMessage(String errorMessage)
    {
        GeneralData.Instance.serverPanel.errorScreen.SetupDialogue(translate.errorOops + errorMessage, RetryCallback);
    }

    /// <summary>
    /// Choosing retry schedules a new request 0.75 seconds later; declining exits with the data
    /// loaded so far.
    /// </summary>
    void RetryCallback(bool retry)
    {
        if (retry)
        {
            TryGettingtheData();
        }
        else
        {
            ExitThisPanel();
        }
    }

    /// <summary>
    /// Passed to CheckForVersionOfServerQuestions as what to do next. If the server has newer
    /// questions, the update panel is opened and this one disabled, so loading restarts from stage
    /// 0 when it is enabled again. Otherwise the panel exits.
    /// </summary>
    private void Reload()
    {
        if (GeneralData.IsServerQuestionDataNewer())
        {
            GeneralData.Instance.updateQuestions.gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
        else
        {
            ExitThisPanel();
        }
    }

    /// <summary>
    /// Handles the reply to RequestServerProgressData; StudentPreferences.GetAvatar runs after
    /// every branch of the switch.
    /// </summary>
    void OnGetProgressDataCallback(HTTPRequest request, HTTPResponse response)
    {
        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                // OK and no-change replies carry a session body, while created and no-content
                // replies are treated as having no stored session.
                switch (response.StatusCode)
                {
                    case GeneralData.Reply_OK:
                    case GeneralData.Reply_NO_CHANGE:
                        // A null body on a success code is not processed; the panel exits instead.
                        if (response.DataAsText != null)
                        {
                            GeneralData.ProcessPlayerSession(response.DataAsText);
                            GeneralData.CheckForVersionOfServerQuestions(Reload);
                        }
                        else//*EMPTY MESSAGE. cannot reach server. so logged off.
                        {
                            ExitThisPanel();
                        }

                        break;

                    // WebGL and standalone builds process an empty session, so the question
                    // version check still runs. Other builds log a warning and exit.
                    case GeneralData.Reply_CREATED:
                    case GeneralData.Reply_NO_CONTENT:
                        // if web GL save locally.
                        // SAVE LOCALLY TO WEB PLAYER PREFS.                                
                        if (GeneralData.IsWebGLBuild == true || GeneralData.IsStandaloneBuild == true)
                        {
                            GeneralData.ProcessPlayerSession("");
                            // download new questions.
                            GeneralData.CheckForVersionOfServerQuestions(Reload);
                        }
                        else
                        {
                            Debug.LogWarning("No server stored data");
                            ExitThisPanel();
                        }
                        break;

                    // Both codes mark the player as signed out before exiting.
                    case GeneralData.Reply_UNAUTHORIZED:
                    case GeneralData.Reply_NOT_FOUND:
                        Debug.LogError("Whacky 404 error");
                        GeneralData.LoggedIn = false;
                        ExitThisPanel();
                        break;

                    // Any other status is reported, and the request is scheduled again 0.75
                    // seconds later.
                    default:
                        // Write out the HTTP response
                        GeneralData.ReportFail(request, response);
                        TryGettingtheData();
                        break;
                }

                break;

            // error cases.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                // Error and both timeout states show a translated dialogue. Mobile builds add
                // advice about finding a better Wi-Fi signal; other builds just ask the player to
                // try again.
                if (GeneralData.IsMobileBuild == true)
                {
                    ErrorMessage(translate.instance.ConvertString("The server timed out. You may have a very poor internet connection.") + " " +
                                                                  translate.instance.ConvertString("Please find somewhere with a better WIFI signal and try again."));
                }
                else
                {
                    ErrorMessage(translate.instance.ConvertString("The server timed out. You may have a very poor internet connection.") + " " +
                                                                  translate.instance.ConvertString("Please try again."));
                }

                break;

            // Clearing triedToGetData here, without moving timeToGetData, makes Update resend on
            // its next frame, because the earlier timeToGetData is already in the past.
            default:
                GeneralData.ReportFail(request, response);
                triedToGetData = false;
                break;
        }
		StudentPreferences.GetAvatar();
	}

    /// <summary>
    /// Returns the course's quiz JSON, or null when the loader has no course data; the Unity object
    /// check also treats a destroyed asset as missing.
    /// </summary>
    TextAsset GetGeneral()
    {
        if (GeneralData.Instance.courseDataLoader.courseData)
        {
            return GeneralData.Instance.courseDataLoader.courseData.json;
        }
        return null;
    }

    /// <summary>
    /// Returns the minigame JSON from the same course data, or null under the same conditions.
    /// </summary>
    TextAsset GetMinigame()
    {
        if (GeneralData.Instance.courseDataLoader.courseData)
        {
            return GeneralData.Instance.courseDataLoader.courseData.minigameJson;
        }
        return null;
    }

    /// <summary>
    /// Offline path: it prefers a quiz file and falls back to the course's bundled JSON. It then
    /// runs the same setup chain that the online stages run.
    /// </summary>
    void LoadSalesVersion()
    {
        // When a quiz file loads, saved progress is read only in builds that are not the sales
        // version.
        if (GameDataJSON_Data.LoadQuizFromFile())
        {
            if (GeneralData.SalesVersion == false)
            {
                GeneralData.Load_SavedData();
            }
        }
        else
        {
            TextAsset generalData = GetGeneral();
            // Without bundled quiz JSON the method returns before any setup below, and Update
            // still exits the panel.
            if(generalData == null)
            {
                return;
            }
            GameDataJSON_Data.LoadQuizFromString(generalData.text);

            TextAsset minigameData = GetMinigame();
            // Minigame JSON is optional; the quiz is post-processed either way.
            if (minigameData != null)
            {
                GameDataJSON_Data.LoadMinigameFromString(minigameData.text);
            }

            GameDataJSON_Data.PostProcessQuizData();

            // Here saved progress is restored only in the non-sales build that is set to run
            // without internet.
            if (GeneralData.SalesVersion == false && GeneralData.devVersion_NoInternet == true)
            {
                GeneralData.Load_SavedData();
            }
        }

        // Makes the same calls, in the same order, as Loading's stage 0 and stages 3 to 7. It
        // leaves out the server response read, the retry counter reset and the push registration,
        // and adds video setup from the quiz data at the end.
        GeneralData.LoadNudgeData();		// Questions to workout what order
        GeneralData.LoadShuffledQuestionData();
        GeneralData.ValidateShuffledQuestionData();
        GeneralData.SetupScoreDataFromTopics();
        MinigameQuestionsData.Instance.CreateQuestionsList();

        GeneralData.ScoreEntry_RecalculateAllValues();

        QuizQuestionsData.CalculateNextTopicIndex();
        ComplianceGame.RecalcualteNextTopicID();
		
		Leaderboards.Load();
        GeneralData.GetScoreDataNow();

        TopicVideoManagerMP4.Instance.LoadVideoData();
        GeneralData.UpdateHandler_WipeRetriedFlag();
        GeneralData.UpdateHandler_SendUnsentData();
        GeneralData.UpdateHandler_HaveAllRetried();
        TopicVideoManagerMP4.Instance.InitialiseDataFromQuizData();
    }

    /// <summary>
    /// Update calls this once per frame. It returns false until loadingStage is past 9, and the
    /// asserts mark it as the path for online, non-sales builds only.
    /// </summary>
    bool Loading()
    {
        Debug.Assert(GeneralData.devVersion_NoInternet == false);
        Debug.Assert(GeneralData.SalesVersion == false);

        switch (loadingStage)
        {
            case 0:
                GeneralData.Instance.serverPanel.Message(translate.instance.ConvertString("Getting player progress"));

                GeneralData.Load_SavedData();
                GeneralData.UpdateHandler_Load();

                // When quiz data loads from local storage, stages 1 and 2 are skipped by jumping
                // to 3; otherwise loading goes through both.
                if (GameDataJSON_Data.Load(true))
                {
                    // download CMS Quiz Chunks.
                    if (GeneralData.Instance.CheckLatestVersion())
                    {
                        // loadingStage stays 0, so on the next frame stage 0 runs again, saved
                        // data load included.
                        return false;
                    }

                    GeneralData.LoadNudgeData();		// Questions to workout what order
                    GeneralData.LoadShuffledQuestionData();
                    GeneralData.ValidateShuffledQuestionData();
                    GeneralData.SetupScoreDataFromTopics();
                    MinigameQuestionsData.Instance.CreateQuestionsList();
                    GeneralData.ScoreEntry_RecalculateAllValues();

                    QuizQuestionsData.CalculateNextTopicIndex();
                    ComplianceGame.RecalcualteNextTopicID();

                    loadingStage = 3;
                }
                else
                {
                    loadingStage++;
                }
                break;
            case 1:
                // Minigame questions load in parts. The stage moves on only when a call reports it
                // is done, so this stage can take several frames.
                if (MinigameQuestionsData.Instance.LoadMinigameQuestions_NextStage())
                {
                    loadingStage++;
                    MinigameQuestionsData.Instance.CreateQuestionsList();
                }
                break;
            case 2:
                // Waits until quiz question loading is finished before scores and next topics are
                // recomputed from it.
                if (QuizQuestionsData.isLoading == false)
                {
                    GeneralData.ScoreEntry_RecalculateAllValues();
                    QuizQuestionsData.CalculateNextTopicIndex();
                    ComplianceGame.RecalcualteNextTopicID();
                    loadingStage++;
                }
                break;
            case 3:
                GeneralData.ReadServerResponseData();

                Leaderboards.Load();
                loadingStage++;
                break;
            case 4:
                GeneralData.GetScoreDataNow();
                loadingStage++;
                break;
            case 5:
                TopicVideoManagerMP4.Instance.LoadVideoData();
                loadingStage++;
                break;
            case 6:
                //For retry completed events and react question answers
                ServerDataSender.ClearListRetryCounters();
                GeneralData.UpdateHandler_WipeRetriedFlag();
                GeneralData.UpdateHandler_SendUnsentData();
                // The push service's id for this device, registered once a run for the signed-in player
                // (not again when loading runs a second time after a question download).
                if (pushRegisteredFor != GeneralData.Public_id)
                {
                    // The id is recorded before sending. If a different player signs in during the
                    // same run, the ids no longer match and registration runs again.
                    pushRegisteredFor = GeneralData.Public_id;
                    OSSubscriptionState push = OneSignal.GetPermissionSubscriptionState().subscriptionStatus;
                    ServerDataSender.AddOneSignalInfo(push.userId, push.pushToken);
                }
                loadingStage++;
                break;
            case 7:
                // Moves on once every queued update has been retried and the sender has tried at
                // least once, or as soon as the servers are unreachable.
                if ((GeneralData.UpdateHandler_HaveAllRetried() && ServerDataSender.HaveWeTriedToSendOnce()) || PingAPI.CannotReachE3Servers())
                {
                    loadingStage++;
                }
                break;
            case 8:
                ResetRequestHandler.ResetRequest_SendAllConfirmations();
                loadingStage++;
                break;
            case 9:
                // After this step loadingStage is 10, so from then on Loading returns true and
                // Update handles the request and exit.
                triggerExit = false;
                TryGettingtheData();
                loadingStage++;
                break;

            default:
                return true;
        }

        return false;
    }
}
