using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The course's question data: the reply of GET /questions/{id} (id, version, customer names,
/// the quiz of topics and rounds, nudge question sets, branding and one data set per minigame
/// kind). The static data holds the loaded copy, which is also kept in a file on the device.
/// </summary>
[Serializable]
public class GameDataJSON_Data
{
    public static GameDataJSON_Data data = new GameDataJSON_Data();

    static readonly JsonSerializerSettings settings = new JsonSerializerSettings
    {
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    static string SavePath
    {
        get { return Application.persistentDataPath + "/GameDataJSON_Data.json"; }
    }

    /// <summary>
    /// A negative id means no data has been loaded.
    /// </summary>
    public int id = -1;
    public int version = -1;
    public string date = string.Empty;
    public int score_version;
    public float quiz_question_timeout = 20f;
    public string customer_name;
    public string customer_short_name;
    public string customer_domain_name;
    public QD_Topics quiz;
    public List<NudgesQuestionSet> nudges_questions = new List<NudgesQuestionSet>();
    public Branding2 branding;

    public Minigame_ABC_Data minigame_ABC;
    public Minigame_AML_Data minigame_AML;
    public Minigame_ClientAssets_Data minigame_CLIENT_ASSETS;
    public Minigame_Complaints_Data minigame_COMPLAINTS;
    public Minigame_CyberSecurity_Data minigame_CYBER_SECURITY;
    public Minigame_DAPR_Data minigame_DAPR;
    public Minigame_Equality_Data minigame_EQUALITY;
    public Minigame_FAMR_Data minigame_FAMR;
    public Minigame_FCAC_Data minigame_FCAC;
    public Minigame_Fraud_Data minigame_FRAUD;
    public Minigame_MarketAbuse_Data minigame_MARKET_ABUSE;
    public Minigame_NHS_Data minigame_NHS;
    public Minigame_PCI_Data minigame_PCI;
    public Minigame_TCF_Data minigame_TCF;
    public Minigame_WBFCA_Data minigame_WBFCA;

    /// <summary>
    /// The data set of the minigame this course plays, chosen by the course mnemonic (the hub's
    /// mnemonic or the kind's own name); null when the course has none.
    /// </summary>
    [JsonIgnore]
    public Minigame_data_base minigame
    {
        get
        {
            string mnemonic = GeneralData.CourseMnemonic;
            switch (mnemonic == null ? string.Empty : mnemonic.ToLowerInvariant())
            {
                case "abc": return minigame_ABC;
                case "amll": case "aml": return minigame_AML;
                case "client_assets": return minigame_CLIENT_ASSETS;
                case "complaints": return minigame_COMPLAINTS;
                case "cyber_security": return minigame_CYBER_SECURITY;
                case "data_protection": case "dapr": return minigame_DAPR;
                case "discrimination": case "equality": return minigame_EQUALITY;
                case "famr": return minigame_FAMR;
                case "fca_compliance_overview": case "fcac": return minigame_FCAC;
                case "fraud": return minigame_FRAUD;
                case "market_abuse": return minigame_MARKET_ABUSE;
                case "nhs": return minigame_NHS;
                case "pci_front_of_house": case "pci": return minigame_PCI;
                case "treating_customers_fairly": case "tcf": return minigame_TCF;
                case "whistleblowing": case "wbfca": return minigame_WBFCA;
            }
            return null;
        }
    }

    public bool HasLoadedData()
    {
        // A nudges course holds its topics in its nudge question sets.
        return quiz != null && quiz.topic != null && (quiz.topic.Count > 0 || nudges_questions.Exists(s => s.quiz != null && s.quiz.topic.Count > 0));
    }

    public void CreateMinigameQuestionsList(int shuffleFrom)
    {
        if (minigame != null)
        {
            minigame.CreateQuestionsList(shuffleFrom);
        }
    }

    /// <summary>
    /// Reads the data kept on the device. Returns whether it holds topics.
    /// </summary>
    public static bool Load(bool postProcess)
    {
        string json = ReadJSONStringFromFile(SavePath);
        if (json == null || !DataFromJson(json))
        {
            return false;
        }
        if (postProcess && data.HasLoadedData())
        {
            PostProcessQuizData();
        }
        return data.HasLoadedData();
    }

    public static void Save()
    {
        try
        {
            File.WriteAllText(SavePath, JsonConvert.SerializeObject(data, Formatting.Indented));
        }
        catch (Exception ex)
        {
            Debug.LogError("GameDataJSON_Data.Save " + ex.Message);
        }
    }

    /// <summary>
    /// Replaces the data with the JSON given. Bad JSON leaves the data as it was.
    /// </summary>
    public static bool DataFromJson(string json)
    {
        try
        {
            GameDataJSON_Data newData = JsonConvert.DeserializeObject<GameDataJSON_Data>(json, settings);
            if (newData == null)
            {
                return false;
            }
            data = newData;
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError("GameDataJSON_Data.DataFromJson " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Fills in what the data leaves implicit: a multi-answer question's count of correct answers
    /// from its type, and the minigame's own post-processing.
    /// </summary>
    public static void PostProcessQuizData()
    {
        if (data.quiz != null && data.quiz.topic != null)
        {
            foreach (QD_Topic topic in data.quiz.topic)
            {
                if (topic.mediaAssets == null)
                {
                    topic.mediaAssets = new QD_MediaAsset[0];
                }
                foreach (Round round in topic.round)
                {
                    foreach (QuestionGroup group in round.questionGroup)
                    {
                        foreach (QD_Question question in group.question)
                        {
                            if (question.numberCorrect == 0 && question.type >= QD_Question.Type.MultiAnswer1 && question.type <= QD_Question.Type.MultiAnswer4)
                            {
                                question.numberCorrect = 1 + (question.type - QD_Question.Type.MultiAnswer1);
                            }
                        }
                    }
                }
            }
        }
        if (data.minigame != null)
        {
            data.minigame.PostProcess();
        }
    }

    /// <summary>
    /// The quiz as the question-data tool exports it (infobox: Output/MNEMONIC/questions.json.txt).
    /// </summary>
    public static bool LoadQuizFromFile()
    {
        string json = ReadJSONStringFromFile("Output/" + GeneralData.CourseMnemonic + "/questions.json.txt");
        if (json == null)
        {
            return false;
        }
        try
        {
            QD_Topics quiz = JsonConvert.DeserializeObject<QD_Topics>(json, settings);
            if (quiz == null)
            {
                return false;
            }
            data.quiz = quiz;
        }
        catch (Exception ex)
        {
            Debug.LogError("GameDataJSON_Data.LoadQuizFromFile " + ex.Message);
            return false;
        }
        PostProcessQuizData();
        return data.HasLoadedData();
    }

    /// <summary>
    /// The course's bundled question data, in the same shape as the server's reply.
    /// </summary>
    public static void LoadQuizFromString(string json)
    {
        DataFromJson(json);
    }

    /// <summary>
    /// Bundled minigame data ({"minigame_AML": {...}}) laid over the loaded data.
    /// </summary>
    public static void LoadMinigameFromString(string json)
    {
        try
        {
            JsonConvert.PopulateObject(json, data, settings);
        }
        catch (Exception ex)
        {
            Debug.LogError("GameDataJSON_Data.LoadMinigameFromString " + ex.Message);
        }
    }

    /// <summary>
    /// The file's text, or null when there is no such file.
    /// </summary>
    public static string ReadJSONStringFromFile(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        return File.ReadAllText(path);
    }

    public static int GetNumberOfTopics()
    {
        if (data == null || data.quiz == null || data.quiz.topic == null)
        {
            return 0;
        }
        return data.quiz.topic.Count;
    }

    public static Branding2 GetBranding()
    {
        return data == null ? null : data.branding;
    }

    /// <summary>
    /// The customer's large logo is used when there is one; otherwise the reseller's.
    /// </summary>
    public static bool BrandingUseCustomer()
    {
        Branding2 branding = GetBranding();
        return branding != null && branding.customer != null && branding.customer.logo != null && !string.IsNullOrEmpty(branding.customer.logo.large);
    }
}
