using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// One leaderboard table (a topic, the course total, or a nudge table): entries kept best first,
/// with the player's own entry updated locally and the table refreshed from the server. Saved with
/// the other tables by Leaderboards (JSON, and BinaryFormatter in old saves).
/// </summary>
[Serializable]
public class LeaderboardScores
{
    [Serializable]
    public class ScoreEntry
    {
        public string publicId;
        public string name;
        public string avatarName;
        public int score;
        public int stars;
        public float timeInSeconds;
        public TimeSpan time;
        public bool ninja;
    }

    // Debug: when 0 or more, the table is cut to this many entries before it is shown.
    public static int debugScoresLengthHack = -1;

    public List<ScoreEntry> scores = new List<ScoreEntry>();

    /// <summary>
    /// Higher score first; on equal scores the faster time first.
    /// </summary>
    void Sort()
    {
        scores.Sort((a, b) => a.score != b.score ? b.score.CompareTo(a.score) : a.timeInSeconds.CompareTo(b.timeInSeconds));
    }

    public bool FindMyScore(string publicId, out ScoreEntry entry)
    {
        entry = scores.Find(e => e.publicId == publicId);
        return entry != null;
    }

    /// <summary>
    /// Position of the player's entry in the table, or -1.
    /// </summary>
    public int FindMyScoreIndex(string publicId)
    {
        return scores.FindIndex(e => e.publicId == publicId);
    }

    /// <summary>
    /// Adds the player's entry, or replaces it when forced, when the score is higher, or when it
    /// ties with a faster time. Returns true when the table changed, so the score is worth sending.
    /// </summary>
    public bool AddMyScore(uint topicID, int score, int stars, float time, bool force)
    {
        ScoreEntry mine;
        if (FindMyScore(GeneralData.Public_id, out mine))
        {
            if (!force && (score < mine.score || (score == mine.score && time >= mine.timeInSeconds)))
            {
                return false;
            }
        }
        else
        {
            mine = new ScoreEntry { publicId = GeneralData.Public_id };
            scores.Add(mine);
        }
        mine.name = GeneralData.UserName;
        mine.avatarName = GeneralData.AvatarSprite_global != null ? GeneralData.AvatarSprite_global.name : mine.avatarName;
        mine.ninja = GeneralData.IsNinjaMode();
        mine.score = score;
        mine.stars = stars;
        mine.timeInSeconds = time;
        mine.time = TimeSpan.FromSeconds(time);
        Sort();
        return true;
    }

    /// <summary>
    /// Fetches the best <paramref name="count"/> entries (and the player's own) of the table:
    /// GET scores/{id} for the course total, topic_scores/{topic}/{id} for a topic, and
    /// nudges/scores/{table}/{id} in nudge mode. The reply { "scores": [ { public_id, name,
    /// avatarName, score, stars, timeInSeconds, ninja } ] } is merged into the table.
    /// </summary>
    public void GetDataFromServer(uint topicID, int count)
    {
        if (GeneralData.DontAccessInternet() || string.IsNullOrEmpty(GeneralData.Public_id))
        {
            return;
        }
        string url;
        if (NudgeData.IsNudgeMode())
        {
            url = GeneralData.NudgeScore_URL + "/" + topicID;
        }
        else
        {
            url = (topicID == 0) ? GeneralData.HighScore_URL : GeneralData.TopicScore_URL + "/" + topicID;
        }
        url += "/" + GeneralData.Public_id + "?count=" + count;
        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, response) => OnDataFromServer(topicID, req, response));
        request.DisableCache = true;
        request.Send();
    }

    void OnDataFromServer(uint topicID, HTTPRequest request, HTTPResponse response)
    {
        if (request.State != HTTPRequestStates.Finished || response == null || !response.IsSuccess)
        {
            GeneralData.GetServerData_Error = true;
            GeneralData.GetServerData_ErrorCode = (response != null) ? response.StatusCode : -1;
            GeneralData.GetServerData_ErrorMessage = (request.Exception != null) ? request.Exception.Message : (response != null ? response.Message : request.State.ToString());
            return;
        }
        try
        {
            foreach (JToken item in (JArray)JObject.Parse(response.DataAsText)["scores"])
            {
                string publicId = (string)item["public_id"];
                ScoreEntry entry;
                if (!FindMyScore(publicId, out entry))
                {
                    entry = new ScoreEntry { publicId = publicId };
                    scores.Add(entry);
                }
                entry.name = (string)item["name"];
                entry.avatarName = (string)item["avatarName"];
                entry.score = (int)item["score"];
                entry.stars = (int?)item["stars"] ?? 0;
                entry.timeInSeconds = (float?)item["timeInSeconds"] ?? 0.0f;
                entry.time = TimeSpan.FromSeconds(entry.timeInSeconds);
                entry.ninja = (bool?)item["ninja"] ?? false;
            }
            Sort();
            GeneralData.GetServerData_Error = false;
            GeneralData.GetServerData_ErrorCode = response.StatusCode;
            GeneralData.GetServerData_ErrorMessage = string.Empty;
            if (GeneralData.Instance)
            {
                GeneralData.ScoreUpdated(topicID);
            }
        }
        catch (Exception ex)
        {
            GeneralData.GetServerData_Error = true;
            GeneralData.GetServerData_ErrorMessage = ex.Message;
            Debug.LogError("Leaderboard reply not understood - " + ex.Message);
        }
    }
}
