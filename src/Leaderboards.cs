using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Xml.Serialization;
using System.IO;
using System;
using System.Text;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class Leaderboards : MonoBehaviour
{
    public static Dictionary<uint, LeaderboardScores> scores = new Dictionary<uint, LeaderboardScores>();
    private static BinaryFormatter bf = new BinaryFormatter { Binder = new playerPrefsLoadSave.SavedDataBinder() };
    static private string keyName = "Leaderboards";

    public static void Delete_Save()
    {
        playerPrefsLoadSave.DeleteKey(keyName);
    }

    public static void Save()
    {
        try
        {
            if (scores != null)
            {
                playerPrefsLoadSave.Save(keyName, scores, false);
            }
        }
        catch (System.Exception e)
        {
#if UNITY_EDITOR
            Debug.LogError("Failed to save local score\n" + e);
#endif
        }
    }

    public static void Load()
    {
        try
        {
            if (playerPrefsLoadSave.HasKey(keyName))
            {
                scores = playerPrefsLoadSave.Load<Dictionary<uint, LeaderboardScores>>(keyName, false);

                AvatarChanged();
            }

            if (scores == null || !playerPrefsLoadSave.HasKey(keyName))
            {
                // backward compatible with older saves
                string sData = playerPrefsLoadSave.GetString(keyName);
                if (sData == string.Empty)
                {
                    return;
                }

                MemoryStream ms = new MemoryStream(Convert.FromBase64String(sData));
                scores = bf.Deserialize(ms) as Dictionary<uint, LeaderboardScores>;
            }
        }
        catch (Exception ex)
        {
#if UNITY_EDITOR
            Debug.LogError("Failed to deserialize local score\n" + ex);
#endif
            scores = null;
            Debug.LogException(ex);
        }
        if (scores == null)
        {
            scores = new Dictionary<uint, LeaderboardScores>();
        }
    }

    public static bool AddMyScore(uint topicID, int score, int stars, float time, bool force = false)
    {
        LeaderboardScores ls;
        if (!scores.TryGetValue(topicID, out ls))
        {
            ls = new LeaderboardScores();
            scores.Add(topicID, ls);
        }
        return ls.AddMyScore(topicID, score, stars, time, force);
    }

    public static void AvatarChanged()
    {
        for (int i = 0; i < 5; i++)
        {
            LeaderboardScores ls;
            if (scores.TryGetValue((uint)i, out ls))
            {
                LeaderboardScores.ScoreEntry se;
                ls.FindMyScore(GeneralData.Public_id, out se);
                if ((se!= null) && GeneralData.AvatarSprite_global && (se.avatarName != GeneralData.AvatarSprite_global.name))
                {
                    se.avatarName = GeneralData.AvatarSprite_global.name;
                    Leaderboards.AddMyGlobalScore((uint)i, se.score, se.stars, se.timeInSeconds, true);
                }
            }
        }
    }

    public static void AddMyGlobalScore(uint topicID, int score, int stars, float time, bool force = false)
    {
        if (AddMyScore(topicID, score, stars, time, force))
        {
            ServerDataSender.Add_Leaderboard(topicID, score, time);
        }
    }

    public static LeaderboardScores GetGlobalLeaderboard(uint table = 0)
    {
        LeaderboardScores ret = GetLeaderboardFromTopicID(table);
        if (ret == null)
        {
            ret = new LeaderboardScores();
            scores.Add(table, ret);
        }
        return ret;
    }

    // NOTE: Can return null if not loaded yet
    public static LeaderboardScores GetLeaderboardFromTopicID(uint topicID = 0)
    {
        LeaderboardScores ret;
        if (scores.TryGetValue(topicID, out ret))
        {
            return ret;
        }
        return null;
    }

    public static void GetLeaderboardFromServer(uint topicID = 0, int numberOfScores = 100)
    {
        LeaderboardScores board;
        if (!scores.TryGetValue(topicID, out board))
        {
            board = new LeaderboardScores();
            scores.Add(topicID, board);
        }
        board.GetDataFromServer(topicID, numberOfScores);
    }
}
