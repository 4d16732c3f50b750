using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using BestHTTP;
using System.Diagnostics;

/// <summary>
/// Game history/statistics/ server messages
/// </summary>
public class infobox : MonoBehaviour
{
    /// <summary>
    /// DEBUG ONLY - round 1
    /// </summary>
	public GameObject round1;

    /// <summary>
    /// DEBUG ONLY - round 2
    /// </summary>
    public GameObject round2;

    /// <summary>
    /// Version info for editors
    /// </summary>
	public Text versionInfo;

    /// <summary>
    /// Server API system popup dialog
    /// </summary>
    public reviewpopup popupDialog;

    /// <summary>
    /// Debug variable
    /// </summary>
    public static int round = 0;

    /// <summary>
    /// Main setup, resolution and screen size, on enable setup editor version and pin verification request
    /// </summary>
    private void Awake()
    {
        // Get Current Resolution
        Resolution res = Screen.currentResolution;
        Screen.fullScreen = false;
        int cy = res.height;
        int cx = res.width;

        // Scale Resolution
        cx = (int)(cx * 0.8f);
        // Height is taken from the scaled width to give a 4:3 shape, then both are floored to
        // multiples of 16. Example: width 1366 gives 1092 x 819, then 1088 x 816.
        cy = cx * 3 / 4;

        // Rectify it due to rounding
        cx = (cx / 16) * 16;
        cy = (cy / 16) * 16;

        // A negative local data id makes startup fetch the questions from the server.
        if (GameDataJSON_Data.data.id < 0)
        {
            GeneralData.GetServerQuestionsData(OnGetLatestQuestions_Finished);
        }
    }

    /// <summary>
    /// Handles a pin verification
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void OnPinVerifyRequestFinished(HTTPRequest request, HTTPResponse response)
    {
        UnityEngine.Debug.Log("OnPinVerifyRequestFinished Finished " + (response != null ? response.DataAsText : request.State.ToString()));
        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                UnityEngine.Debug.Log("Request Finished Successfully!\n" + response.DataAsText);

                // Only a 201 whose body DecodePinCodeResponse rejects leads to a version check.
                // Other states and codes are ignored.
                if ((response.StatusCode == GeneralData.Reply_CREATED) && !GeneralData.DecodePinCodeResponse(response.DataAsText))
                {
                    GeneralData.CheckForVersionOfServerQuestions(null);
                }
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request aborted, initiated by the user.
            case HTTPRequestStates.Aborted:
                break;

            // Connecting to the server is timed out.
            case HTTPRequestStates.ConnectionTimedOut:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }

    /// <summary>
    /// On enable call setup version info
    /// </summary>
    private void OnEnable()
    {
		SetupVersionInfo();
    }

    /// <summary>
    /// Timer for restablishing connection of server
    /// </summary>
	float nextcheckTime = 0;

    /// <summary>
    /// Update timer for server connection
    /// </summary>
    private void Update()
    {
        // nextcheckTime starts at 0, so the first check runs as soon as Time.time passes 0, then
        // every 60 seconds.
        if (Time.time > nextcheckTime)
        {
            SetupVersionInfo();

            GeneralData.CheckForVersionOfServerQuestions(null);
            nextcheckTime = Time.time + 60;   // check every minute
        }
    }

    /// <summary>
    /// Debug
    /// </summary>
	public void OnClickRound1()
	{
        // round is 0 or 1, the same index used for a topic's round array. It is set first, so the
        // editor's OnEnable shows the round chosen.
        round = 0;
        round2.SetActive(false);
        round1.SetActive(true);
	}

    /// <summary>
    /// Debug
    /// </summary>
	public void OnClickRound2()
	{
        round = 1;
        round1.SetActive(false);
        round2.SetActive(true);
	}

    /// <summary>
    /// Setup editor version and if its initialised locally
    /// </summary>
	public void SetupVersionInfo()
	{
		// Both the label and the loaded data are optional. If either is missing, the text stays
		// unchanged.
		if (versionInfo == null)
		{
			return;
		}
		if (GameDataJSON_Data.data == null)
			return;
		versionInfo.text =
			"Local is V:" + GameDataJSON_Data.data.version +
			"(" + GameDataJSON_Data.data.date + ") " +
			"Server is " + GeneralData.GetServerDataVersionString();
	}

    /// <summary>
    /// Get server data given a manual override
    /// </summary>
    public void GetServerData()
    {
        // The buttonless popup stays up until a response handler replaces it with an OK message.
        popupDialog.SetNoButton("Getting Data From Server");

        GeneralData.GetServerQuestionsData(OnGetLatestQuestions_Finished);
    }

    /// <summary>
    /// Called upon retrieval of server data, handles success, failure and non accessible responses
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    public void OnGetLatestQuestions_Finished(HTTPRequest request, HTTPResponse response)
    {
        UnityEngine.Debug.Log("DecodeServerJsonToQuestions " + (response != null ? response.StatusCode.ToString() : request.State.ToString()));
        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                UnityEngine.Debug.Log("Request Finished Successfully!\n" + response.StatusCode);
                // 204 means there is no newer data. 200 and 304 carry a body to decode.
                if (response.StatusCode == GeneralData.Reply_NO_CONTENT)
                {
                    popupDialog.SetOK("Data is up to date");

                    SetupVersionInfo();
                }
                else if ((response.StatusCode == GeneralData.Reply_OK) || (response.StatusCode == GeneralData.Reply_NO_CHANGE))
                {
                    if (response.DataAsText != null)
                    {
                        UnityEngine.Debug.LogError("DecodeServerJsonToQuestions from infobox:OnGetLatestQuestions_Finished");
                        // The decoding result alone picks the message. The version label is
                        // refreshed only on success.
                        if (GeneralData.DecodeServerJsonToQuestions(response.DataAsText))
                        {
                            SetupVersionInfo();

                            popupDialog.SetOK("Questions retrieved from Server correctly");
                        }
                        else
                        {
                            popupDialog.SetOK("Decoding error - data may be trashed :(");
                        }
                    }
                    else
                    {
                        popupDialog.SetOK("Failed to get data from the server");
                    }
                }
                else
                {
                    popupDialog.SetOK("Failed to get data from the server");
                }
                break;

            // Any other state means the request did not finish.
            default:
                popupDialog.SetOK("Failed to get data from the server");
                break;
        }
    }

    /// <summary>
    /// Builds the minigame question list and saves the data locally
    /// </summary>
    public void SaveClickedOK()
    {
        // The minigame list is built before saving so the saved file includes it.
        GameDataJSON_Data.data.CreateMinigameQuestionsList(1);
        GameDataJSON_Data.Save();
        popupDialog.SetOK("Data Saved Locally");
    }

    /// <summary>
    /// Should save the current stat to the PC
    /// </summary>
    public void OnClickSaveLocal()
    {
        // Saving happens only if OK is pressed.
        popupDialog.SetOkCancel("Saved Data Locally On this PC", SaveClickedOK);
    }

    /// <summary>
    /// Sends the question data to the server
    /// </summary>
    public void SendClickedOK()
    {
        popupDialog.SetNoButton("Sending data to Server");

        GeneralData.SendServerQuestionsData(OnSendLatestQuestions_Finished);
    }

    /// <summary>
    /// Called upon success or failure with sending custom data to the server
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    public void OnSendLatestQuestions_Finished(HTTPRequest request, HTTPResponse response)
    {
        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                UnityEngine.Debug.Log("Request Finished Successfully!\n" + response.StatusCode);
                // Known status codes map to fixed messages. Any other code shows the code and the
                // server message.
                if (response.StatusCode == GeneralData.Reply_NO_CONTENT)
                {
                    popupDialog.SetOK("Data is up to date");

                    SetupVersionInfo();
                }
                else if (response.StatusCode == GeneralData.Reply_OK)
                {
                    if (response.DataAsText != null)
                    {
                        if (GeneralData.DecodeSendServerJsonResponse(response.DataAsText))
                        {
                            popupDialog.SetOK("Completed OK");
                        }
                        else
                        {
                            popupDialog.SetOK("Decoding error - data may be trashed :(");
                        }
                    }
                    else
                    {
                        popupDialog.SetOK("Failed to get data from the server");
                    }
                }
                else if (response.StatusCode == 403)
                {
                    popupDialog.SetOK("Hmmm - looks like you are not allowed to edit questions.  Please contact your compliance officer or help@support.example");
                }
                else if (response.StatusCode == 406)
                {
                    popupDialog.SetOK("Eek! Internal code error - .  Please contact help@support.example");
                }
                else if (response.StatusCode == 422)
                {
                    popupDialog.SetOK("Oops! The server is having a bad day today :( Please try again shortly.  If this continues, please contact help@support.example");
                }
                else
                {
                    popupDialog.SetOK("Oh No!  I got an error code " + response.StatusCode + " but I don't know why - maybe this explains something - " + response.Message);
                }
                break;

            // Any other state means the request did not finish.
            default:
                // Error, abort and timeout states are logged, and the popup gets its OK button.
                UnityEngine.Debug.LogError("OnSendLatestQuestions_Finished " + request.State.ToString());
                popupDialog.SetOK("Failed to send data to the server");
                break;
        }
    }

    /// <summary>
    /// "Save" current data, server or local
    /// </summary>
    public void OnClickSendToServer()
    {
        popupDialog.SetOkCancel("Send Question data back to the server?", SendClickedOK);
    }

    /// <summary>
    /// Serialize into JSON format
    /// </summary>
    public void OnClickExportJSON()
    {
        string json_string = QuizQuestionsData.Serialize(GameDataJSON_Data.data.quiz);

        // The path is relative to the working directory. For example, mnemonic ABC writes
        // Output/ABC/questions.json.txt, replacing an existing file. CreateDirectory does nothing
        // if the folder exists.
        string basePath = "Output/" + GeneralData.CourseMnemonic;
        string fname = basePath + "/questions.json.txt";

        System.IO.Directory.CreateDirectory(basePath);
        System.IO.File.WriteAllText(fname, json_string);

        popupDialog.SetOK("JSON Data Exported to " + fname);
    }

    /// <summary>
    /// Blank method
    /// </summary>
    public void OpenCSVOk2()
    {
    }

    /// <summary>
    /// Blank method
    /// </summary>
    public void OpenTXTOk2()
    {
    }

    /// <summary>
    /// Given topic and unique ID attaches the topic to the ID
    /// </summary>
    /// <param name="topic"></param>
    /// <param name="uniqueTopicID"></param>
    /// <returns></returns>
    static private QD_Topic FindTopic(string topic, ref uint uniqueTopicID)
    {
        // Headings match case-insensitively, so "Safety" and "SAFETY" share one topic.
        string search = topic.ToLower();
        foreach (QD_Topic element in GameDataJSON_Data.data.quiz.topic)
        {
            string lhs = element.heading.ToLower();
            if (search.CompareTo(lhs) == 0)
            {
                return element;
            }
        }

        // A new topic takes the current counter value and advances it. It gets two empty rounds so
        // indexes 0 and 1 are both valid.
        QD_Topic item = new QD_Topic
        {
            topicID = uniqueTopicID++,
            round1PassPercent = 0,
            round2PassPercent = 60,
            heading = topic,
            round = new Round[2]
        };
        item.round[0] = new Round();
        item.round[1] = new Round();

        GameDataJSON_Data.data.quiz.topic.Add(item);

        // The topic just added is the last element.
        return GameDataJSON_Data.data.quiz.topic[GameDataJSON_Data.data.quiz.topic.Count - 1];
    }

    /// <summary>
    /// Given round and unique ID, checks if that question is in the round otherwise sets the question
    /// </summary>
    /// <param name="round"></param>
    /// <param name="nQuestionID"></param>
    /// <returns></returns>
    static private QuestionGroup GetQuestionGroup(Round round, uint nQuestionID)
    {
        // Groups are matched by questionID. A missing one is added empty to the round.
        foreach (QuestionGroup element in round.questionGroup)
        {
            if (element.questionID == nQuestionID)
            {
                return element;
            }
        }

        QuestionGroup item = new QuestionGroup
        {
            questionID = nQuestionID
        };

        round.questionGroup.Add(item);

        return round.questionGroup[round.questionGroup.Count - 1];
    }

    /// <summary>
    /// Convert parsed CSV rows into Quiz Questions
    /// This function will set GameDataJSON_Data.data.quiz
    /// </summary>
    /// <param name="csvFile"></param>
    static private void ProcessCSVFile(List<Dictionary<string, object>> csvFile)
    {
        // Fallback ids restart from these values on each call, so ids assigned this way repeat
        // between imports.
        uint unusedNumber = 1000000;
        uint unusedUniqueID = 2000000;
        uint uniqueTopicID = 11;

        // The whole quiz is replaced before any row is read. A failure midway leaves it partly
        // filled.
        GameDataJSON_Data.data.quiz = new QD_Topics();
        for (int row = 0; row < csvFile.Count; row++)
        {
            string topic = (string)csvFile[row]["TOPIC"];
            //
            // Find the right topic
            //
            QD_Topic currentTopic = FindTopic(topic, ref uniqueTopicID);

            int round = 1;
            // A blank INCORRECT 2 cell puts the row in round 0 with one wrong answer; otherwise it
            // goes to round 1 with three. A missing column reads as "Error :(" and so counts as
            // round 1.
            string incorrect2 = GetEntryAsString(csvFile, row, "INCORRECT 2");
            incorrect2 = incorrect2.Trim();
            if (incorrect2 == string.Empty)
                round = 0;

            //
            // The question Group ID needs to be the same for round 1 and round 2
            // use NUMBER.  If that does not exist (probably because its round 1 and a new question) 
            // Just set one up in list unusedNumber
            //
            if (!csvFile[row].ContainsKey("NUMBER"))
            {
                continue;
            }
            uint questionGroupID;
            if (csvFile[row].ContainsKey("NUMBER"))
            {
                string number = csvFile[row]["NUMBER"].ToString();
                int n;
                // Negative numbers wrap when cast, e.g. -1 becomes 4294967295. Non-numeric text
                // gets a fallback id that no other row shares.
                if (int.TryParse(number, out n))
                {
                    questionGroupID = (uint)n;
                }
                else
                {
                    questionGroupID = unusedNumber++;
                }
            }
            else
            {
                questionGroupID = unusedNumber++;
            }
            // Rows with the same NUMBER in the same topic and round join one group.
            QuestionGroup currentQuestionGroup = GetQuestionGroup(currentTopic.round[round], questionGroupID);

            //
            // Create the question structure in moment
            //
            QD_Question q = new QD_Question();
            if (csvFile[row].ContainsKey("UNIQUE ID"))
            {
                string uniqueID = csvFile[row]["UNIQUE ID"].ToString();
                int n;
                if (int.TryParse(uniqueID, out n))
                {
                    q.uniqueID = (uint)n;
                }
                else
                {
                    q.uniqueID = unusedUniqueID++;
                }
            }
            else
            {
                q.uniqueID = unusedUniqueID++;
            }
            // QUESTION and PASS EXPLANATION must exist and hold strings; otherwise the indexer or
            // cast throws.
            q.question = (string)csvFile[row]["QUESTION"];
            q.correct = new Answer_Explain();
            q.correct.answer = GetEntryAsString(csvFile, row, "CORRECT ANSWER");
            q.correct.explain = (string)csvFile[row]["PASS EXPLANATION"];

            if (round == 0)// only ONE possible answer
            {
                Answer_Explain wrong1 = new Answer_Explain();
                wrong1.answer = GetEntryAsString(csvFile, row, "INCORRECT 1");
                wrong1.explain = GetEntryAsString(csvFile, row, "EXPLANATION 1");
                q.wrong.Add(wrong1);
            }
            else    // must have lots of wrong answers
            {
                for (int i = 1; i <= 3; i++)
                {
                    Answer_Explain wrong = new Answer_Explain();
                    wrong.answer = GetEntryAsString(csvFile, row, "INCORRECT " + i.ToString());
                    // Round 1 rows also need string columns EXPLANATION 1 to 3.
                    wrong.explain = (string)csvFile[row]["EXPLANATION " + i.ToString()];
                    q.wrong.Add(wrong);
                }
            }

            //
            // Finally add the question to this questionGroup
            //
            currentQuestionGroup.question.Add(q);
        }
    }

    /// <summary>
    /// Checks if the row contains a given entry which is then returned as a string
    /// Errors if the index is out of bounds in which case an error string is returned
    /// </summary>
    /// <param name="csvFile"></param>
    /// <param name="row"></param>
    /// <param name="entry"></param>
    /// <returns></returns>
    static private string GetEntryAsString(List<Dictionary<string, object>> csvFile, int row, string entry)
    {
        // Missing rows or columns are logged and yield "Error :(" instead of throwing.
        if (row >= csvFile.Count)
        {
            UnityEngine.Debug.LogError("Error - csvFile.Count " + csvFile.Count + " row:" + row);
        }
        else
        if (!csvFile[row].ContainsKey(entry))
        {
            UnityEngine.Debug.LogError("Error - csvFile[row].Count " + csvFile[row].Count + " row:" + row + " entry:" + entry);
        }
        else
        {
            return csvFile[row][entry].ToString();
        }
        return "Error :(";
    }

    /// <summary>
    /// Read from a CSV file and generate the new questions data
    /// </summary>
    public void OpenCSVOk1()
    {
        // Second confirmation before the import step.
        popupDialog.SetOkCancel("Last chance - you loose everything. Ok to procees?", OpenCSVOk2);
    }

    /// <summary>
    /// Read from a CSV file and generate the new questions data
    /// </summary>
	public void OnClickOpenCSV()
    {
        popupDialog.SetOkCancel("Read From CSV and overwrite current data?", OpenCSVOk1);
    }

    /// <summary>
    /// Read from a CSV file and generate the new questions data
    /// </summary>
    public void OpenTXTOk1()
    {
        popupDialog.SetOkCancel("Last chance - you loose everything. Ok to procees?", OpenTXTOk2);
    }

    /// <summary>
    /// Read from a CSV file and generate the new questions data
    /// </summary>
    public void OnClickOpenUTF8()
    {
        popupDialog.SetOkCancel("Read From UTF8 Text tab delimited file and overwrite current data?", OpenTXTOk1);
    }
}
