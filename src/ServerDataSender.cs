/*
 * Keeps one static queue of outgoing items, such as answer stats, leaderboard scores, reset and
 * game-complete queries, session data and device info, and sends them to the server one at a time.
 * Static Add methods build an item and append it, or prepend it for nudge sessions. Update calls
 * SendData, which takes the head item, picks a Send_ method by its exact runtime type and builds a
 * request through CreateHTTPRequest. That request is tagged with the item and marks sendingData.
 * The shared callback OnDataSent removes the item on success and hands query replies to handlers,
 * or passes failures to HandleFailedSend, which counts retries, reorders the queue and sets the
 * next send time. The queue is saved after every reply, and the retry counters drive the
 * AnyItemsToSend and AnyItemsFailedToSend checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

public class ServerDataSender : MonoBehaviour
{
    /// <summary>
    /// The shared queue: index 0 is always the next item SendData tries. An item stays in the list
    /// while its request is in flight. It is removed on a successful reply in OnDataSent, on the
    /// failures HandleFailedSend drops, or when an Add method replaces a duplicate.
    /// </summary>
    static List<DataListObject> dataSendQueue = new List<DataListObject>();

    /// <summary>
    /// Set when a Send_ method reports that its request went out, and cleared in OnDataSent. While
    /// it is set SendData returns at once, so at most one queued request is in flight.
    /// </summary>
    static bool sendingData = false;
    public static bool isSendingData => sendingData;

    /// <summary>
    /// A Time.realtimeSinceStartup value; SendData does nothing before it. It is 0 at start and
    /// after AddNudgeSession, pushed 0.2 s ahead after a failed dispatch, and moved ahead by
    /// HandleFailedSend after a failed reply.
    /// </summary>
    static float nextSend = 0;
    /// <summary>
    /// Key under which Save, Load and Delete_Save store the queue.
    /// </summary>
    const string storedDataName = "SendDataQ";

    #region Classes
    // since the original data is not designed to send to the internet we need to have a new class containing only the
    // bits we wish to send
    [System.Serializable()]
    public class SendStatsData : DataListObject
    {
        public string nudges_guid;
        public uint course_element_id;
        public int question_round;
        public int question_sequence;
        /// <summary>
        /// Sent through DateTime.ToString() with no format, so the text follows the device's
        /// current culture.
        /// </summary>
        public DateTime device_question_reported_time;
        public int correct_answer_position;
        public int chosen_answer_position;
        public int points;
        public int answer_time_millisecs;
        public int result;
        public int app_duration;
        public int app_duration_focused;
        /// <summary>
        /// Null means no answer_index field is sent; otherwise it holds the answer indices joined
        /// with commas, for example a list 2, 0, 1 becomes "2,0,1".
        /// </summary>
        public string answer_index_string = null;
    }

    [Serializable]
    public class SendGetHubProgress : DataListObject
    {
        public string ID;
        /// <summary>
        /// Receives the raw request and response through OnGetProgressFinished. OnDataSent makes
        /// that call before it checks the request state, so the caller is told about failed
        /// requests too.
        /// </summary>
        public HUB_Feedback.Feedback caller;
    }

    [Serializable]
    public class SendResetQuery : DataListObject
    {
        public int dummy; // not actually used but since the data send system can't cope with null packets then we need to send a dummy packet
    }

    [Serializable]
    public class SendLeaderboardData : DataListObject
    {
        public uint topicID;
        public int score;
        /// <summary>
        /// Milliseconds: Add_Leaderboard stores seconds times 1000, so 12.5 s becomes 12500, and
        /// Send_LeaderboardData sends it as app_duration.
        /// </summary>
        public int uTime;
        public bool passed;
        public bool ninja;
        public int numStars;
        /// <summary>
        /// Sent as topic_stats for a non-zero topicID. After a successful send, OnDataSent also
        /// parses it into a ScoreEntry to find which topic leaderboard to fetch again.
        /// </summary>
        public string extraJSONData;
    }

    [Serializable()]
    public class SendResetConfirmation : DataListObject
    {
        public string notification_id;
        /// <summary>
        /// Turned into text by ResetRequest_ResetTypesToString and sent inside the JSON data field
        /// built in Send_ResetConfirmation.
        /// </summary>
        public ResetRequestHandler.ResetTypes resetTypes;
    }

    [Serializable()]
    public class PlayerSession : DataListObject
    {
        /// <summary>
        /// Filled from GeneralData.PlayerSessionToString when the item is queued, so the server
        /// gets the session as it was at enqueue time, not at send time.
        /// </summary>
        public string progressJSON;
        public DateTime timeAdded;
    }

    [Serializable()]
    public class SendTimeZoneData : DataListObject
    {
        public int dummyTimezoneData; // not actually used but since the data send system can't cope with null packets then we need to send a dummy packet
    }

    [Serializable()]
    public class SendQueryGameComplete : DataListObject
    {
        public int dummy; // not actually used but since the data send system can't cope with null packets then we need to send a dummy packet
    }

    [Serializable()]
    public class SendPassFailResult : DataListObject
    {
        public int score;
        public int app_duration;
        public int app_duration_focused;
        public bool passed;
        public bool ninja;
    }

    [Serializable()]
    public class SendNudgeSession : DataListObject
    {
        /// <summary>
        /// False exactly when daysToNext is 0; AddNudgeSession with 3 days sets it to true.
        /// </summary>
        public bool notify;
        public int daysToNext;
        public DateTime dateOfNext;
        
        public string progressJSON;

    }

    [Serializable()]
    public class MinigameStatsInfo : DataListObject
    {
        public string statsJSON;
    }

    [Serializable()]
    public class OneSignalInfo : DataListObject
    {
        public string userID;
        public string pushToken;
    }

    [Serializable()]
    public class SendAvatarInfo : DataListObject
    {
        public string AvatarSprite_global_name;
    }

    #endregion


    /// <summary>
    /// Posts one answer record to StatsURL as form fields. It returns true when Send hands back a
    /// request, and SendData takes that as the sign that the item is now in flight. public_id is
    /// added only when it is not null.
    /// </summary>
    bool Send_StatsData(SendStatsData item)
    {
        HTTPRequest req = CreateHTTPRequest(new Uri(GeneralData.StatsURL), HTTPMethods.Post, item);
        if (req != null)
        {
            if(GeneralData.Public_id!= null)
                req.AddField("public_id", GeneralData.Public_id);

            req.AddField("course_element_id", item.course_element_id.ToString());
            req.AddField("question_round", item.question_round.ToString());
            req.AddField("question_sequence", item.question_sequence.ToString());
            req.AddField("device_question_reported_time", item.device_question_reported_time.ToString());
            req.AddField("correct_answer_position", item.correct_answer_position.ToString());
            req.AddField("chosen_answer_position", item.chosen_answer_position.ToString());
            req.AddField("points", item.points.ToString());
            req.AddField("answer_time_millisecs", item.answer_time_millisecs.ToString());
            req.AddField("result", item.result.ToString());
            req.AddField("app_duration", item.app_duration.ToString());

            // app_version, uid and questions_version are read when the request is built, not when
            // the item was queued. An item queued before a question download and sent afterwards
            // therefore reports the newer questions version.
            req.AddField("app_version", UnityEngine.Application.version);
            req.AddField("uid", GeneralData.UniqueID);
            req.AddField("questions_version", GameDataJSON_Data.data.version.ToString());
            if (item.answer_index_string != null)
                req.AddField("answer_index", item.answer_index_string);
            if (req.Send() != null) return true;
        }

        return false;

    }

	/// <summary>
	/// Completion callback for every request made by CreateHTTPRequest. It uses request.Tag to find
	/// the queue item: success removes it and may process the reply, and failure sends it to
	/// HandleFailedSend so it stays queued for a retry.
	/// </summary>
	public static void OnDataSent(HTTPRequest request, HTTPResponse response)
    {
        if (request != null)
        {
            // Progress requests hand their outcome to the waiting caller first, whatever the state
            // or status.
            DataListObject item = request.Tag as DataListObject;

            Type tp = item.GetType();
            if (tp.Equals(typeof(SendGetHubProgress)))
                HandleGetHubProgress(item as SendGetHubProgress, request);
        }


        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                {
                    // A finished request with an error status counts as a failure: the item stays
                    // in the queue and HandleFailedSend decides its position and the delay.
                    if (GeneralData.IsStatusAnError(response.StatusCode))
                    {
                        GeneralData.ReportFail(request, response);
                        HandleFailedSend(request.Tag as DataListObject, response.StatusCode);
                        break;
                    }

                    // Without a tag the reply cannot be matched to an item, so the head of the
                    // queue is removed in its place; SendData always sends index 0.
                    if (request.Tag==null )
                    {
                        if (request.Tag == null)
                        {
                            Debug.LogError("OnDataSent request TAG is NULL - ITEM WONT BE REMOVED - THIS IS A SERIOUS ISSUE!");
                            dataSendQueue.Remove(dataSendQueue[0]);
                        }
                        break;
                    }

                    // Else it is a normal request as displayed below
                    DataListObject item = request.Tag as DataListObject;

                    // The exact item object is removed, so its position in the queue does not
                    // matter. Query types then read the reply body.
                    dataSendQueue.Remove(item);
                    Type tp = item.GetType();

                    if (tp.Equals(typeof(SendResetQuery)))
                    {
                        HandleResetResponse(response.StatusCode, response.DataAsText);
                    }
                    else if (tp.Equals(typeof(SendQueryGameComplete)))
                    {
                        HandleGameCompleteQuery(response.StatusCode, response.DataAsText);
                    }
                    else if (tp.Equals(typeof(SendLeaderboardData)))
                    {
                        SendLeaderboardData send = request.Tag as SendLeaderboardData;
                        // A fresh ScoreEntry is overwritten from the stored topic JSON only to get
                        // its topicID. That topic's leaderboard is then requested from the server.
                        var entry = new GeneralData.ScoreEntry(0);
                        JsonUtility.FromJsonOverwrite(send.extraJSONData, entry);
                        Leaderboards.GetLeaderboardFromServer(entry.topicID, 1);
                    }
                }
                break;
            // Any state other than Finished, such as a timeout, abort or error. The response may
            // be null here, so status 0 is used, which in HandleFailedSend gives the short
            // two-frame delay.
            default:
                {
                    GeneralData.ReportFail(request, response);
                    if (response != null)
                        HandleFailedSend(request.Tag as DataListObject, response.StatusCode);
                    else
                        HandleFailedSend(request.Tag as DataListObject, 0);
                }
                break;
        }


        // Cleared on every path so the next SendData can go ahead, whether the send succeeded or
        // failed. The stored queue follows the reply, so a later Load (loading again after a
        // question download) does not send an item again.
        sendingData = false;
        Save();
    }
    #region helper

    /// <summary>
    /// Reads the reply to a reset query. OK and NO_CHANGE replies with a payload that decodes set
    /// needToDoAReset and run the logout check; NO_CONTENT clears the flag. OnDataSent has already
    /// removed the item, so other statuses are only logged and not retried.
    /// </summary>
    static void HandleResetResponse(int StatusCode, string responseText)
    {
        switch (StatusCode)
        {
            case GeneralData.Reply_OK:
            case GeneralData.Reply_NO_CHANGE:
                if (ResetRequestHandler.ResetRequest_DecodePayload(responseText))
                {
                    ResetRequestHandler.needToDoAReset = true;
                    ResetRequestHandler.ResetRequest_Check_Logout();
                }
                break;
            case GeneralData.Reply_NO_CONTENT:
                ResetRequestHandler.needToDoAReset = false;
                break;
            default:
                Debug.LogError("HandleResetResponse recieved a " + StatusCode);
                break;
        }
    }

    /// <summary>
    /// OK and NO_CHANGE replies to the game-complete query are passed to
    /// PassFail_DecodeQueryPayload; other statuses are logged.
    /// </summary>
    static void HandleGameCompleteQuery(int StatusCode, string responseText)
    {
        switch (StatusCode)
        {
            case GeneralData.Reply_OK:
            case GeneralData.Reply_NO_CHANGE:
                if (GeneralData.PassFail_DecodeQueryPayload(responseText))
                {
                }
                break;
            default:
                Debug.LogError("HandleResetResponse recieveid a " + StatusCode);
                break;
        }
    }

    /// <summary>
    /// Forwards the request and its Response to the caller stored on the item. A null item or a
    /// null caller is ignored.
    /// </summary>
    static void HandleGetHubProgress(SendGetHubProgress item, BestHTTP.HTTPRequest request)
    {
        if (item == null) return;

        var feedback = item.caller;
        if (feedback == null) return;

        feedback.OnGetProgressFinished(request, request.Response);
    }

#endregion helper

    /// <summary>
    /// The whole stats object goes as one JsonUtility string in the video_stats field. As in the
    /// other Send_ methods, an exception such as a malformed URL in new Uri is logged and returns
    /// false, so SendData treats it as a failed dispatch.
    /// </summary>
    public static bool Send_VideoStats(videoclipPanelStats stats)
    {
        try
        {
            UV.Url url = GeneralData.VideoViewingStatsURL;
            HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Post, stats);
            if (req != null)
            {
                string text = JsonUtility.ToJson(stats);
                req.AddField("public_id", GeneralData.Public_id);
                req.AddField("video_stats", text);

                if (req.Send() != null) return true;

            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_VideoStats" + ex.Message);
        }


        return false;
    }
    public static bool Send_Timezone(SendTimeZoneData item)
    {
        try
        {
            // UtcNow minus Now gives UTC minus local time. A device at UTC+2 sends -120, and one
            // at UTC-5 sends 300. The value is worked out at send time, not when the item was
            // queued.
            TimeSpan timeDifference = DateTime.UtcNow - DateTime.Now;
            float timezone = (float)timeDifference.TotalMinutes;
			UV.Url url = GeneralData.TimezoneURL;
            HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Post, item);
            if (req != null)
            {
				req.AddField("public_id", GeneralData.Public_id);
				req.AddField("timezoneoffset_minutes", timezone.ToString());

				if (req.Send() != null) return true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_Timezone" + ex.Message);
        }


        return false;
    }



    public static bool Send_AvatarInfo(SendAvatarInfo item)
    {
        try
        {
			UV.Url url = GeneralData.AvatarURL;
            HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Post, item);
            if (req != null)
            {
				req.AddField("public_id", GeneralData.Public_id);
				req.AddField("avatar_name", item.AvatarSprite_global_name);
				if (req.Send() != null) return true;
			}
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_Timezone" + ex.Message);
        }


        return false;
    }

    /// <summary>
    /// Every queued request goes through here. It gets OnDataSent as its callback and the item as
    /// its Tag, which OnDataSent uses to find and remove the item later. Connect and overall
    /// timeouts are both 20 seconds; the caller still has to add fields and call Send.
    /// </summary>
    public static HTTPRequest CreateHTTPRequest(Uri uri, HTTPMethods methodType, object item)
    {
       
        var req = new HTTPRequest(uri, methodType, OnDataSent);

        if (req != null)
        {
            req.Tag = item;
            req.ConnectTimeout = System.TimeSpan.FromSeconds(20);
            req.Timeout = System.TimeSpan.FromSeconds(20);
        }

        return req;
    }

    public static bool Send_ResetQuery(SendResetQuery item)
    {
        try
        {
			// The identity travels in the path as ResetSettingsURL/public_id/uid.
			// Send_ResetConfirmation PUTs to the same URL.
			UV.Url url = GeneralData.ResetSettingsURL + "/"+GeneralData.Public_id+"/"+GeneralData.UniqueID;
            HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Get, item);
            if (req != null)
                if (req.Send() != null) return true;
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_ResetQuery" + ex.Message);
        }

        return false;
    }

    public static bool Send_PassFailResult(SendPassFailResult item)
    {
        try
        {
			UV.Url url = GeneralData.PassFail_URL;
            HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Post, item);
            if (req != null)
            {
				req.AddField("public_id", GeneralData.Public_id);
				req.AddField("score", item.score.ToString());
				req.AddField("app_duration", item.app_duration.ToString());
				// bool.ToString() sends "True" or "False".
				req.AddField("passed", item.passed.ToString());
				req.AddField("ninja", item.ninja.ToString());

				if (req.Send() != null) return true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_PassFailResult" + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Puts the nudge session at the head and clears nextSend, so it becomes the next item sent
    /// ahead of everything already queued. If a request is in flight it waits for that reply.
    /// </summary>
    public static void AddNudgeSession(int daysToNext, DateTime nextDate, string progressJSON)
    {
        SendNudgeSession item = new SendNudgeSession();
        item.notify = (daysToNext == 0) ? false : true;
        item.daysToNext = daysToNext;
        item.dateOfNext = nextDate;
        item.progressJSON = progressJSON;

        dataSendQueue.Insert(0, item);
        nextSend = 0;
    }

    public static bool Send_NudgeSession(SendNudgeSession item)
    {
        try
        {
            // public_id is sent both in the path and as a form field.
            UV.Url url = GeneralData.NudgeSession_URL + "/" + GeneralData.Public_id;
			HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Post, item);
			if (req != null)
			{
				req.AddField("public_id", GeneralData.Public_id);
				req.AddField("notify", item.notify.ToString());
				req.AddField("days_until_next_nudge", item.daysToNext.ToString());
				req.AddField("date_of_next_nudge", item.dateOfNext.ToString());
				req.AddField("session", item.progressJSON);
				if (req.Send() != null)
					return true;
			}
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_ResetQuery" + ex.Message);
        }


        return false;
    }

    public static bool Send_GetProgressData(SendGetHubProgress item)
    {
        try
        {
			UV.Url url = GeneralData.StudentProgress_URL + "/" + item.ID;
			HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Get, item);
			if (req != null)
			{
				// Turns off caching so each progress request gets a fresh reply.
				req.DisableCache = true;
				if (req.Send() != null)
					return true;
			}
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_ProgressData" + ex.Message);
        }


        return false;
    }

    public static bool Send_LeaderboardData(SendLeaderboardData item)
    {
        try
        {
            // A topicID of 0 selects the overall high-score endpoint. Any other value selects the
            // per-topic endpoint and adds topic_id and topic_stats. In nudge mode the topicID is the
            // nudge table, sent to the nudge score endpoint as table.
            string url = NudgeData.IsNudgeMode() ? GeneralData.NudgeScore_URL : (item.topicID>0) ? GeneralData.TopicScore_URL: GeneralData.HighScore_URL;
            HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Put, item);
            if (req != null)
            {
                req.SetHeader("Content-Type", "application/json; charset=UTF-8");

                req.AddField("public_id", GeneralData.Public_id);
                if (item.topicID != 0)
                    req.AddField("topic_id", item.topicID.ToString());
                // In nudge mode topicID goes out as table, and when it is non-zero it also goes as
                // topic_id.
                if (NudgeData.IsNudgeMode())
                    req.AddField("table", item.topicID.ToString());

                req.AddField("score", item.score.ToString());
                req.AddField("app_duration", item.uTime.ToString());
                req.AddField("passed", item.passed.ToString());
                req.AddField("ninja", item.ninja.ToString());
                req.AddField("star_count", item.numStars.ToString());
                if (item.topicID != 0)
                    req.AddField("topic_stats", item.extraJSONData);

                if (req.Send() != null) return true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_ResetQuery" + ex.Message);
        }


        return false;
    }

    public static bool Send_GameCompleteQuery(SendQueryGameComplete item)
    {
        try
        {
			UV.Url url = GeneralData.PassFail_URL + "/" +GeneralData.Public_id;
			HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Get, item);
			if (req != null)
			{
				req.DisableCache = true;
				if (req.Send() != null) return true;
			}
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_ResetQuery" + ex.Message);
        }

        return false;
    }


    public static bool Send_ResetConfirmation(SendResetConfirmation item)
    {
        try
        {
            UV.Url url = GeneralData.ResetSettingsURL + "/" + GeneralData.Public_id + "/" + GeneralData.UniqueID;
            HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Put, item);
            if (req != null)
            {
				string resetTypesString = ResetRequestHandler.ResetRequest_ResetTypesToString(item.resetTypes);
				
				// The converted text is inserted verbatim as the elements of the confirm array.
				// The request is only valid JSON if ResetRequest_ResetTypesToString returns valid
				// array elements.
				string resetTypes_string = "{ \"confirm\":[ " + resetTypesString + " ] } ";


				req.AddField("notification_id", item.notification_id);
				req.AddField("data", resetTypes_string);
				Debug.Log("Send_ResetConfirmation :" + resetTypes_string);
				if (req.Send() != null) return true;
			}
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_ResetQuery" + ex.Message);
        }

        return false;
    }

    public static bool Send_PlayerSessionData(PlayerSession item)
    {
        try
        {
			UV.Url url = GeneralData.PlayerSessionURL + "/"+ GeneralData.Public_id;
			HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Put, item);
			if (req != null)
			{
				// Only the session JSON is sent as a field; the identity is in the URL path.
				req.AddField("session", item.progressJSON);
				if (req.Send() != null) return true;
			}
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_PlayerSessionData" + ex.Message);
        }

        return false;
    }

    // Sets the data to be sent to onesignal
    public static bool Send_OneSignalInfo(OneSignalInfo item)
    {
        try
        {
            UV.Url url = GeneralData.OneSignalURL;
            HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Post, item);
            if (req != null)
            {
				req.AddField("public_id", GeneralData.Public_id);
				req.AddField("onesignal_user_id", item.userID);
				req.AddField("onesignal_push_token", item.pushToken);
				if (req.Send() != null) return true;
			}
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in Send_OneSignalInfo" + ex.Message);
        }


        return false;
    }


    /// <summary>
    /// Polls every frame; the guards in SendData make most of these calls return at once.
    /// </summary>
    void Update()
    {
        SendData();
    }

    /// <summary>
    /// Tries to start sending the head item. It returns false at once if the queue is empty, the
    /// delay has not passed, a request is in flight, or internet access is off or unavailable.
    /// Types are matched exactly with GetType, so a subclass matches no branch. A failed dispatch
    /// and an unmatched type both reach the rotation and the 0.2 s delay at the end.
    /// </summary>
    public bool SendData()
    {

        if (dataSendQueue.Count <= 0) return false;
        // realtimeSinceStartup ignores Time.timeScale, so delays keep running while the game is
        // paused.
        if (Time.realtimeSinceStartup < nextSend) return false;
        if (sendingData) return false;
        if (GeneralData.DontAccessInternet()) return false;
        if (GeneralData.CannotAccessInternet()) return false;
        if (PingAPI.CannotReachE3Servers()) return false;

        DataListObject ToBeSent = dataSendQueue[0];
        Type tp = ToBeSent.GetType();

        if (tp.Equals(typeof(SendStatsData)))
        {
            if (Send_StatsData(ToBeSent as SendStatsData))
            {
                Debug.Log("Sent SendStatsData");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(videoclipPanelStats)))
        {
            if (Send_VideoStats(ToBeSent as videoclipPanelStats))
            {
                Debug.Log("Sent videoclipPanelStats");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(SendTimeZoneData)))
        {
            if (Send_Timezone(ToBeSent as SendTimeZoneData))
            {
                Debug.Log("Sent SendTimeZoneData");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(PlayerSession)))
        {
            if (Send_PlayerSessionData(ToBeSent as PlayerSession))
            {
                Debug.Log("Sent PlayerSession");
                sendingData = true;
                return true;
            }         
        }
        else if (tp.Equals(typeof(OneSignalInfo)))
        {
            if (Send_OneSignalInfo(ToBeSent as OneSignalInfo))
            {
                Debug.Log("Sent OneSignalInfo");
                sendingData = true;
                return true;
            }
        }
     
        else if (tp.Equals(typeof(MinigameStatsInfo)))
        {
            if (Send_MinigameInfo(ToBeSent as MinigameStatsInfo))
            {
                Debug.Log("Sent MinigameStatsInfo");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(SendAvatarInfo)))
        {
            if (Send_AvatarInfo(ToBeSent as SendAvatarInfo))
            {
                Debug.Log("Sent SendAvatarInfo");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(SendResetQuery)))
        {
            if (Send_ResetQuery(ToBeSent as SendResetQuery))
            {
                Debug.Log("Sent SendResetQuery");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(SendResetConfirmation)))
        {
            if (Send_ResetConfirmation(ToBeSent as SendResetConfirmation))
            {
                Debug.Log("Sent SendResetConfirmation");

                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(SendQueryGameComplete)))
        {
            if (Send_GameCompleteQuery(ToBeSent as SendQueryGameComplete))
            {
                Debug.Log("Sent SendQueryGameComplete");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(SendLeaderboardData)))
        {
            if (Send_LeaderboardData(ToBeSent as SendLeaderboardData))
            {
                Debug.Log("Sent SendLeaderboardData");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(SendPassFailResult)))
        {
            if (Send_PassFailResult(ToBeSent as SendPassFailResult))
            {
                Debug.Log("Sent SendPassFailResult");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(SendNudgeSession)))
        {
            if (Send_NudgeSession(ToBeSent as SendNudgeSession))
            {
                Debug.Log("Sent SendNudgeSession");
                sendingData = true;
                return true;
            }
        }
        else if (tp.Equals(typeof(SendGetHubProgress)))
        {
            if (Send_GetProgressData(ToBeSent as SendGetHubProgress))
            {
                Debug.Log("Sent SendGetHubProgress");
                sendingData = true;
                return true;
            }
        }


        // now since the top one didnt work - we want to send the top non-matching one next - as long as there are at least 2 items
        if (dataSendQueue.Count > 1)
        {
            MoveNotSameAsTopItemToTop();
        }
            // The delay also applies when only one item is queued, so a single failing item is
            // retried every 0.2 s.
            nextSend = Time.realtimeSinceStartup + 0.2f;

        return false;
    }

    // this flips the sending to the first item of another data type if the top data type fails to send
    // - this ensures that any other data types than the top one
    // will also get a chance even if there are a lot of items in the queue
    // for the top one on its own
    void MoveNotSameAsTopItemToTop()
    {
        
        // Moves the first item whose type differs from the head's to the front and keeps the order
        // of the rest. For example A1 A2 B1 A3 B2 becomes B1 A1 A2 A3 B2. If every item has the
        // head's type, nothing changes.
        if (dataSendQueue.Count <= 1) return;
        // find the top item data type

        Type toptype = dataSendQueue[0].GetType();
       
        // find first item with different data type

        for (int i = 1; i < dataSendQueue.Count; i++)
            if (toptype != dataSendQueue[i].GetType())
            {
                // and move it to the top
                DataListObject temp = dataSendQueue[i];
                dataSendQueue.Remove(temp);
                dataSendQueue.Insert(0, temp);

                break;
            }

        // else all items are same data type
    }


	/// <summary>
	/// Instance method called only from SendData; it posts the stored stats JSON as minigame_stats.
	/// </summary>
	bool Send_MinigameInfo(MinigameStatsInfo item)
	{
		try
		{
			UV.Url url = GeneralData.Minigame_stats_URL;
			HTTPRequest req = CreateHTTPRequest(new Uri(url), HTTPMethods.Post, item);
			if (req != null)
			{
				req.AddField("public_id", GeneralData.Public_id);
				req.AddField("minigame_stats", item.statsJSON);

				if (req.Send() != null) return true;
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Exception in Send_MinigameInfo" + ex.Message);
		}

		return false;
	}

	/// <summary>
	/// Appends with no duplicate check, unlike the timezone, reset and game-complete queries.
	/// </summary>
	public static void AddMinigameStats(string statsJSON)
	{
		MinigameStatsInfo item = new MinigameStatsInfo();
		item.statsJSON = statsJSON;
		dataSendQueue.Add(item);
	}


	public static void AddOneSignalInfo(string userID,string pushToken)
	{
	
		OneSignalInfo item = new OneSignalInfo();
		item.userID = userID;
		item.pushToken = pushToken;

		dataSendQueue.Add(item);
	}

	public static void AddPlayerSession()
	{

		PlayerSession item = new PlayerSession();
		item.progressJSON = GeneralData.PlayerSessionToString();
		item.timeAdded = System.DateTime.Now;
		dataSendQueue.Add(item);
	}


	/// <summary>
	/// Keeps at most one timezone item queued; a second call while one is waiting does nothing.
	/// </summary>
	public static void AddTimeZoneInfo()
    {
        var existing = dataSendQueue.Find(item => item.GetType() == typeof(SendTimeZoneData));
        if (existing != null) return;

        SendTimeZoneData item = new SendTimeZoneData();
        dataSendQueue.Add(item);
    }

    /// <summary>
    /// A videoclipPanelStats is queued as it is, since it is a DataListObject, and SendData sends
    /// it through Send_VideoStats.
    /// </summary>
    public static void AddStatsData(videoclipPanelStats stats)
    {
        dataSendQueue.Add(stats);
    }


    public static void AddStatsData(string nudges_guid, uint course_element_id, int question_round, int question_sequence, DateTime device_question_reported_time, int correct_answer_position,
        int chosen_answer_position, int points, int answer_time_millisecs, int result, List<int> answer_index = null)
    {

        SendStatsData item = new SendStatsData();

        item.nudges_guid = nudges_guid;
        item.course_element_id = course_element_id;
        item.question_round = question_round;
        item.question_sequence = question_sequence;
        item.device_question_reported_time = device_question_reported_time;
        item.correct_answer_position = correct_answer_position;
        item.chosen_answer_position = chosen_answer_position;
        item.points = points;
        item.answer_time_millisecs = answer_time_millisecs;
        item.result = result;
        // Play-time totals are sampled when the answer is queued and cast to int, which drops any
        // fraction.
        item.app_duration = (int)GeneralData.PlayTime_GetTime();
        item.app_duration_focused = (int)GeneralData.PlayTime_GetTime_focused();

        if (answer_index != null)
        {
            // For example, a list 1, 3, 0 is stored as "1,3,0"; a null list leaves the field null.
            item.answer_index_string = String.Join(",", Array.ConvertAll(answer_index.ToArray(), x => x.ToString()));
        }

        dataSendQueue.Add(item);
    }

    /// <summary>
    /// Runs only when an avatar sprite is set. If an avatar item is already queued with the same
    /// sprite name, nothing is added; with a different name the old item is replaced, so the newest
    /// choice is sent.
    /// </summary>
    public static void AddAvatarData()
    {
        if (GeneralData.AvatarSprite_global)
        {
            DataListObject existing = dataSendQueue.Find(item => item.GetType() == typeof(SendAvatarInfo));
            if (existing != null)
            {
                if ((existing as SendAvatarInfo).AvatarSprite_global_name == GeneralData.AvatarSprite_global.name) return; // already there duplicate
                dataSendQueue.Remove(existing);
            }

            SendAvatarInfo item = new SendAvatarInfo();
            item.AvatarSprite_global_name = GeneralData.AvatarSprite_global.name;
            dataSendQueue.Add(item);
        }

    }

    /// <summary>
    /// Keeps at most one reset query queued.
    /// </summary>
    public static void AddResetQuery()
    {
        var existing = dataSendQueue.Find(item => item.GetType() == typeof(SendResetQuery));
        if (existing != null) return;
        SendResetQuery item = new SendResetQuery();
        dataSendQueue.Add(item);
    }

    /// <summary>
    /// Keeps at most one game-complete query queued.
    /// </summary>
    public static void AddGamecompleteQuery()
    {
        var existing = dataSendQueue.Find(item => item.GetType() == typeof(SendQueryGameComplete));
        if (existing != null) return;

        SendQueryGameComplete item = new SendQueryGameComplete();
        dataSendQueue.Add(item);
    }


    /// <summary>
    /// Confirmations are not merged; each call queues one, and AnyPending_Reset_Confirms reports
    /// whether any are still waiting.
    /// </summary>
    public static void AddReset_Confirm(string notification_id, ResetRequestHandler.ResetTypes whatToReset)
    {
        SendResetConfirmation item = new SendResetConfirmation();


        item.notification_id = notification_id;
        item.resetTypes = whatToReset;

        dataSendQueue.Add(item);
    }

    /// <summary>
    /// Pass state, stars and topic JSON are read now, when the item is queued. The time in seconds
    /// is turned into whole milliseconds, so 2.3456 s becomes 2345.
    /// </summary>
    public static void Add_Leaderboard( uint topicID, int score, float time=0)
    {
        SendLeaderboardData item = new SendLeaderboardData();

        item.topicID = topicID;

        item.score = score;
        item.uTime = (int)(time*1000);
        item.passed = GeneralData.ScoreEntry_IsPassed_BytopicID(topicID);
        item.ninja = GeneralData.IsNinjaMode();
        item.numStars = GeneralData.GetScoreEntryStars_BytopicID(topicID);
        item.extraJSONData = GeneralData.GetExtraTopicDataJSON(topicID);

        dataSendQueue.Add(item);
    }

    public static void Add_GetProgress(HUB_Feedback.Feedback caller, string ID)
    {
        SendGetHubProgress item = new SendGetHubProgress();
        item.ID = ID;
        item.caller = caller;
        dataSendQueue.Add(item);
    }

    /// <summary>
    /// Removes every queued pass/fail result, then appends one fresh snapshot, so only the latest
    /// totals are sent.
    /// </summary>
    public static void Add_PassFailResult()
    {
        while (true)
        {
            DataListObject item = dataSendQueue.Find(item2 => item2.GetType() == typeof(SendPassFailResult));
            if (item == null) break;
            dataSendQueue.Remove(item);
        } // cannot add it more than once - if there are any we need to remove them first and other duplicates

        SendPassFailResult passFailResult = new SendPassFailResult();

        passFailResult.score = GeneralData.ScoreEntry_CalculateRealTotalScore(0);
        passFailResult.app_duration = (int)GeneralData.PlayTime_GetTime();
        passFailResult.app_duration_focused = (int)GeneralData.PlayTime_GetTime_focused();
        passFailResult.passed = ComplianceGame.HasPlayerPassedAllTopics();
        passFailResult.ninja = GeneralData.IsNinjaMode();

        dataSendQueue.Add(passFailResult);
    }

    public static bool AnyPending_Reset_Confirms()
    {
        // returns true if there are reset confirmations still waiting to be sent
        DataListObject item = dataSendQueue.Find(item2 => item2.GetType() == typeof(SendResetConfirmation));

        if (item != null) return true;

        return false;
    }

    /// <summary>
    /// Handles a failed reply. UNAUTHORIZED marks the player logged out and drops the item. A 406
    /// drops the item only if it is a OneSignalInfo. Every other case counts a retry, records the
    /// error, moves the item to the back and sets the next send time.
    /// </summary>
    static void HandleFailedSend(DataListObject item, int error)
    {
        switch (error)
        {
            case GeneralData.Reply_UNAUTHORIZED:
                GeneralData.LoggedIn = false;  // we dont want to continue - as we got fail response from server
                Debug.LogError("Not signed in (got a " + error + " so setting loggedin to False");

                // remove it so it is not retried
                dataSendQueue.Remove(item);
                return;

            case 406:
                // 406 is a 'not acceptable' response - the parameters are wrong for that type of call
                if (item.GetType().Equals(typeof(OneSignalInfo)))
                {
                    dataSendQueue.Remove(item);
                    return;
                }
                break;

            default:

                break;
        }
        // The item is null when the request's Tag was not a DataListObject; the retry count and
        // error are then not recorded.
        if (item != null)
        {
            item.IncreaseRetryAttempts();
            item.SetLastError(error);
        }
            

        // if there are other items then move the failed one to the back of the queue
        if (dataSendQueue.Count > 1)
        {
            // Remove then Add moves the item to the end. With a single item it stays at the head,
            // which gives the longer delay below.
            dataSendQueue.Remove(item);  //send it to the back of the queue
            dataSendQueue.Add(item);
        }

        // Status 0 means there was no response, as with a timeout or abort. The retry waits two
        // frames, about 0.033 s at 60 fps.
        if (error == 0)
        {
            nextSend = Time.realtimeSinceStartup + (Time.deltaTime * 2);
        }
        else
        {
            // and we want to slow things down if the item failed to get there


            // if the failed item is still the top one of the list
            // then we need to slow everything down..
            if (item.Equals(dataSendQueue[0]))
                nextSend = Time.realtimeSinceStartup + 0.75f;        // retry in 0.75 seconds to let the server recover
            else
                nextSend = Time.realtimeSinceStartup + 0.25f;      // retry in 1/4 second to let the server recover but not be too long delayed

            
        }
    }

    public static void Delete_Save()
    {
        playerPrefsLoadSave.DeleteKey(storedDataName);
    }

    /// <summary>
    /// On WebGL nothing is stored, so the queue does not outlive the session there.
    /// </summary>
    public static void Save()
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer)
            return;

        playerPrefsLoadSave.Save(storedDataName, dataSendQueue, true);
    }

    /// <summary>
    /// Replaces the in-memory queue with the stored one, so items queued before Load are lost; that
    /// case is logged. WebGL always starts empty, and a null load result becomes an empty list.
    /// </summary>
    public static void Load()
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            dataSendQueue = new List<DataListObject>(); 
            return;
        }
        if (dataSendQueue.Count != 0)
            Debug.LogError("The dataSendQueue contains " + dataSendQueue.Count + " items on call to Load - this data will be lost");

        dataSendQueue = playerPrefsLoadSave.Load<List<DataListObject>>(storedDataName, true, false);
        if (dataSendQueue == null) dataSendQueue = new List<DataListObject>();
    }


    /// <summary>
    /// Resets every counter, so HaveWeTriedToSendOnce and HaveWeRetriedEnough start over for the
    /// items still queued.
    /// </summary>
    public static void ClearListRetryCounters()
    {
        foreach(DataListObject item in dataSendQueue)
            item.retryAttempts = 0;
    }

    public static bool IsAnyRetryCounterNotZero()
    {
        foreach (DataListObject item in dataSendQueue)
            if (item.retryAttempts != 0)
                return true;
        return false;
    }

    /// <summary>
    /// True only when every queued item has at least 4 attempts. Counters of 5, 4, 3 give false. An
    /// empty queue gives true, which is why callers check Count first.
    /// </summary>
    public static bool HaveWeRetriedEnough()
    {
        foreach (DataListObject item in dataSendQueue)
            if (item.retryAttempts < 4)
                return false;  // this item hasn't been retried enough yet
        return true;
    }

    public static int TotalRetryAttempts()
    {
        int ret = 0;
        foreach (DataListObject item in dataSendQueue)
            ret += item.retryAttempts;
        return ret;
    }


    /// <summary>
    /// True when every queued item has been tried at least once; an empty queue gives true.
    /// </summary>
    public static bool HaveWeTriedToSendOnce()
    {
        foreach (DataListObject item in dataSendQueue)
            if (item.retryAttempts < 1)
                return false;  // we havent tried to send each item at least once
        return true;
    }

    // this is used for end of section to determine if any items are still to be sent - so we cannot proceed until
    // all items are sent
    public static bool AnyItemsToSend()
    {
        if (dataSendQueue.Count == 0) return false;
        // Items that have all failed 4 or more times no longer count as waiting. A queue holding
        // one item with 4 attempts reports nothing to send.
        if (HaveWeRetriedEnough()) return false;  // we have tried to send everything and it failed - or it sent and was removed in a response

        return true;
    }

    /// <summary>
    /// For a non-empty queue this is the opposite of AnyItemsToSend; both return false when the
    /// queue is empty.
    /// </summary>
    public static bool AnyItemsFailedToSend()
    {
        if (dataSendQueue.Count == 0) return false;  // there are nothing to send - so we cant have failed to send anything

        if (HaveWeRetriedEnough()) return true;  // we have tried to send everything and it failed - or it sent and was removed in a response

        return false;
    }


    // ERROR HANDLING

    public class ErrorState
    {
        /// <summary>
        /// The defaults, state Finished, Reply_OK and an empty message, describe the no-error state
        /// that ClearAllErrors restores.
        /// </summary>
        public HTTPRequestStates currentState = HTTPRequestStates.Finished;
        public HTTPRequestStates lastErrorState = HTTPRequestStates.Finished;
        public int lastErrorResponse = GeneralData.Reply_OK;
        public string lastErrorMessage = string.Empty;
    }


    /// <summary>
    /// Null until ClearAllErrors runs; ReportFail writes into it, so ClearAllErrors has to be
    /// called first.
    /// </summary>
    static ErrorState errorState;

    public static void ClearAllErrors()
    {
        errorState = new ErrorState();
    }


    /// <summary>
    /// Turns a failed request into a translated message stored in errorState. For a finished
    /// request it reads the server's error JSON; for timeouts, aborts and errors it chooses a fixed
    /// message by state.
    /// </summary>
    public static void ReportFail(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        errorState.lastErrorState = request.State;
        switch (request.State)
        {
            // The request finished
            case BestHTTP.HTTPRequestStates.Finished:
                FailData jsonHolder = new FailData();
                try
                {
                    if (response.DataAsText != null)
                    {
                        // The body is overlaid onto a new FailData with JsonUtility; fields
                        // missing from the reply keep their FailData defaults.
                        JsonUtility.FromJsonOverwrite(response.DataAsText, jsonHolder);

                        errorState.lastErrorMessage = jsonHolder.error + "(" + jsonHolder.code + ") " + translate.instance.ConvertString("Please try again.");
                        errorState.lastErrorResponse = response.StatusCode;
                        if (errorState.lastErrorMessage == string.Empty)
                            errorState.lastErrorMessage = translate.instance.ConvertString("Hmmm, something went a little wrong sending the data.") + " " + translate.instance.ConvertString("(Code : ") + response.StatusCode + " " + translate.instance.ConvertString("Please try again.");
                    }
                    else if (response != null)
                        errorState.lastErrorMessage = translate.instance.ConvertString("Something went a little wrong when sending the data to the server.") + " " + translate.instance.ConvertString("(Code : ") + response.StatusCode + " " + translate.instance.ConvertString("Please try again.");
                    else
                        errorState.lastErrorMessage = translate.instance.ConvertString("Something went a little wrong when sending the data to the server.") + " " + translate.instance.ConvertString("(Code : ") + "-3) " + translate.instance.ConvertString("Please try again.");



                    if (jsonHolder.error != string.Empty)
                        Debug.LogError(jsonHolder.error + "\n\rObject " + request.Tag.ToString() + " (Status code: " + jsonHolder.status + " - " + response.StatusCode + ")");
                    else
                        Debug.LogError(response.Message + "\n\r(Status code:" + response.StatusCode + ")");
                }
                catch (Exception e)
                {
                    if (response != null)
                        errorState.lastErrorMessage = translate.instance.ConvertString("Something went very wrong when sending the data to the server.") + " " + translate.instance.ConvertString("(Code : ") + response.StatusCode + ")  " + translate.instance.ConvertString("Please try again.") + " " + e.Message;
                    else
                        errorState.lastErrorMessage = translate.instance.ConvertString("Something went very wrong when sending the data to the server.") + " " + translate.instance.ConvertString("(Code : ") + "-3)" + translate.instance.ConvertString("Please try again.");

                    Debug.LogError("Url:" + request.CurrentUri + " Message:" + response.Message + " (Status code:" + response.StatusCode + ")");
                    if (response != null)
                        Debug.LogError("Response Text " + response.DataAsText);
                    else
                        Debug.LogError("Response is null");
                }
                break;

            // Connection timed out
            case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
            // Both kinds of timeout share one message, worded for a weak WIFI signal on mobile
            // builds and for a slow connection elsewhere.
            case BestHTTP.HTTPRequestStates.TimedOut:
				if(GeneralData.IsMobileBuild)
					errorState.lastErrorMessage = translate.instance.ConvertString("The connection timed out. You may have a poor WIFI signal, please go somewhere with better signal and try again.");
				else
					errorState.lastErrorMessage = translate.instance.ConvertString("The connection timed out. Your internet connection may be slow or having problems. Please try again.");

                break;

            // The request aborted, initiated by the user.
            case BestHTTP.HTTPRequestStates.Aborted:
                errorState.lastErrorMessage = translate.instance.ConvertString("It looks like there was a problem sending the results to our servers. Please try again.");
                break;

            // The request finished with an unexpected error.
            case BestHTTP.HTTPRequestStates.Error:
                errorState.lastErrorMessage = translate.instance.ConvertString("Hmmmm, there are some gremlins in the system. This is taking far too long! Please try again.");
                break;

            // For all other states
            default:
                // The logging is wrapped so a failure while reading the exception or URI cannot
                // stop the message below from being set.
                try
                {
                    if (request.Exception != null)
                        Debug.LogError("Url:" + request.CurrentUri + " Msg: " + request.Exception.Message + " (State:" + request.State + ")");
                    else
                        Debug.LogError("Url:" + request.CurrentUri + " (State:" + request.State + ")");

                }
                catch (Exception e)
                {
                    Debug.LogError("Url:" + request.CurrentUri + " exception in error" + e.Message);
                }

                errorState.lastErrorMessage = translate.instance.ConvertString("A crazy error just happened whilst sending your data.") + " " + translate.instance.ConvertString("Please try again.");
                break;
        }
    }
}
