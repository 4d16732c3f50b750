/*
 * Holds the app's shared state as one persistent MonoBehaviour plus many static fields: device and
 * login identity, saved progress, per-topic score records, debug flags and the server endpoints.
 * Awake picks the course data loader, keeps a single instance, sets which panels start visible and
 * loads device details from PlayerPrefs; pause, destroy and quit write everything back through
 * WriteAndSavePlayerPrefs. Round results go into a topic's entry in LastPlayedScoresList, and
 * ScoreEntry_UpdateToLastIfBetter copies it into ScoresList, which feeds totals, leaderboards and
 * server sends. BestHTTP callbacks store status codes in static fields that screens read later.
 * savedData is replaced when the public id changes or when a newer server copy arrives.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using BestHTTP;
using UnityEngine.UI;
using TMPro;
using System.IO;

/// <summary>
/// Only the first instance survives (see Awake), and Instance points at it. Several static members
/// read Instance, such as VersionNumber, CourseMnemonic and CheckLatestVersion, so they need Awake
/// to have run first.
/// </summary>
public class GeneralData : MonoBehaviour
{
    /// <summary>
    /// Awake switches this panel and serverPanelLight on, whatever state the scene saved them in.
    /// </summary>
    public ServerPanel serverPanel;
    public ServerPanel serverPanelLight;
    public videoclipPanel videoPanel;
    public GameObject documentPanel;
    public GameObject Debug_startPanel;
    public static Sprite AvatarSprite_global;
    public Image[] avatarImages;
    public CourseDataLoader courseDataLoader;

    /// <summary>
    /// Backing field for Public_id. GetPlayerDetailsForThisDevice writes this field directly, so
    /// loading the stored id does not go through the setter and does not reset savedData.
    /// </summary>
    private static string publicID;

    [Header("Panel used to display internal error issues")]
    public internalError internalErrorPanel;

    [Header("Use this gameObject as where to send the app when you are signed out")]
    public SignIn signInScript;

    /// <summary>
    /// ResetLogin looks for a contactingServer component under this panel. PerformSelfTest expects
    /// it to be the same object as CanvasManager's first panel.
    /// </summary>
    public GameObject signInPanel;

    public GameObject signInFirstPanel;

    /// <summary>
    /// MinigameSetup makes this panel the next step after the minigame panel.
    /// </summary>
    public GameObject gameOver;

    /// <summary>
    /// Whatever the Inspector holds here is replaced in MinigameSetup by the child Minigame whose
    /// object name ends with the course mnemonic.
    /// </summary>
    public GameObject panelMinigame;

    /// <summary>
    /// Replaced in MinigameSetup by the child MinigameIntro whose name matches the course mnemonic.
    /// When it is found, the flow is linked intro, then minigame, then gameOver.
    /// </summary>
    public GameObject panelMinigameIntro;

    public GameObject endOfNudgeScore;

    public ChooseAvatar chooseAvatar;

    public UpdateQuestions updateQuestions;

    [Header("Use this gameObject as the main screen in the app play loop.")]
    public Continue_Welcome panelContinueWelcome;

    [Header("The header")] public PanelHeader header;

    [Header("Plays the correct/incorrect/neutral sounds")]
    public ButtonAudio buttonAudio;

    [Header("Screen to go to if we need to update version")]
    public GameObject updateVersion;

    [Header("Screen to go to if we need to update version for PC")]
    public GameObject updateVersionPC;

    public TextMeshProUGUI updateVersionPCText;

    /// <summary>
    /// Toggled by Escape in Update, by QuitContinue and by WantsToQuit when a quit request is
    /// caught.
    /// </summary>
    public GameObject quitDialog;

    public GameObject logoutDialog;

    /// <summary>
    /// Awake activates every entry here and deactivates every entry of forceOff, so the start state
    /// does not depend on how the scene was saved. Null entries are logged and skipped.
    /// </summary>
    public GameObject[] forceOn;

    public GameObject[] forceOff;

    public GameObject staging;

    public Image headerColour;

    /// <summary>
    /// Collected once in Awake, including inactive children. SetVariantNames writes one text into
    /// each of them.
    /// </summary>
    private VariantName[] variantNames;

    [NonSerialized]
    public static bool justSigningIn = false;

    public float statusbarHeight = 0;

    // Will preven the quit screen from occurring. Used in the soak test
    public bool silentQuit = false;

    /// <summary>
    /// Cleared by ResetLogin together with the stored credentials.
    /// </summary>
    public static bool SilentLogin { get; set; } = false;

    public static bool LaunchedFromHub { get; set;} = false;

    [NonSerialized]
    public static string AvatarParameter = string.Empty;
    /// <summary>
    /// Progress states for the welcome screen. Passed, Continue and WelcomeBack never replace
    /// PassedDone; only SetGameStateModeTo_FirstTime leaves it.
    /// </summary>
    public enum GameStateMode
    {
        Continue,
        WelcomeBack,
        FirstTime,
        Passed,
        PassedDone
    }

    /// <summary>
    /// Static and never saved, so it is null on each new run until SetGameStateModeTo_Continue sets
    /// it. WelcomeBackUnlessATopicWasCompletedThisRun relies on that.
    /// </summary>
    private static string nameofTopicCompleted = null;
    private static int indexOfTopicCompleted = 0;

    /// <summary>
    /// The per-player record saved under "GeneralData_SavedData" and exchanged with the server
    /// session. Any code that cached a reference to the old object keeps stale data after the
    /// Public_id setter, Load_SavedData, ResetPlayerSession or ProcessPlayerSessionSave replaces
    /// it.
    /// </summary>
    public static GeneralData_SavedData savedData = new GeneralData_SavedData(string.Empty);
    /// <summary>
    /// Device-only login details. They are saved locally through SaveLocalOnlyData, but
    /// PlayerSessionToString does not include them.
    /// </summary>
    private static GeneralData_NotSavedData localOnlySavedData = new GeneralData_NotSavedData();
    /// <summary>
    /// Fallback device id made from a new GUID the first time UniqueID finds no MAC address. It
    /// lasts for this run only, because nothing here saves it.
    /// </summary>
    public static string _stringUID = string.Empty;


    /// <summary>
    /// Licence data from the login and PIN replies. It is saved under "ServerRegistrationData", and
    /// requests check it for null before they send.
    /// </summary>
    public static ServerRegistrationData serverRegistrationData = new ServerRegistrationData();

    /// <summary>
    /// Filled by DecodeLoginRequest_CantStart. While it is null, TimeUntilCanStartCourse reports
    /// -1.
    /// </summary>
    private static FirstTimeLoginData_CantStart cantStartCourseData;
    /// <summary>
    /// Absolute start time worked out from the can't-start reply's minute count.
    /// TimeSpanToCourseStart measures from here.
    /// </summary>
    private static DateTime courseStartDate;

#pragma warning disable 0675


    public static string dummyDebugPin = "67933";
    // Code starts here

    public static string URL_HEADER = "https://api.course-server.example";
    /// <summary>
    /// Used by SetupDataForFailure only when ShowDebugButton is set. There, -1 leaves the topic
    /// index at 0.
    /// </summary>
    public static int debugTopicIndex = 0;  // Choose which topic to play. -1 is all

    public static string passFailData_lastErrorMessage = null;

    /// <summary>
    /// When set, Awake wipes PlayerPrefs, SavePersistentGameData saves only debug settings, and
    /// DontAccessInternet returns true, so no server call is made.
    /// </summary>
    public static bool SalesVersion = false;
    public static bool devVersion_NoInternet = false;

    /// <summary>
    /// Makes IsCompleted report every topic as completed, but only together with SalesVersion.
    /// </summary>
    public static bool SalesVersionAllTopics = false;
    /// <summary>
    /// SendToServer_Leaderboard treats a score as delivered without sending it when this is set.
    /// </summary>
    public static bool SalesVersion_Login = false;

    public static bool ShowDebugButton = false;

    public static bool DEBUG_onlyCorrectAnswers = false;

    /// <summary>
    /// When set, OnDestroy deletes every PlayerPref and every file and folder under
    /// persistentDataPath, right after saving.
    /// </summary>
    public static bool resetProgress = false;
    public static bool skippedLoginError = false;

    public static bool bVideoSoakTest = false;
    public static int numberOfTopicsForSoak = 1;
    public static bool bForceVideoLoad = false;

    /// <summary>
    /// The last login request, kept in a static so other code can reach it after SendLoginRequest
    /// returns.
    /// </summary>
    public static BestHTTP.HTTPRequest loginRequest = null;
#pragma warning restore 0675

    /// <summary>
    /// Saved locally under "localOnlySavedData" and never sent to the server. versionNumber starts
    /// at -1, so an object that was never loaded always differs from the course version.
    /// </summary>
    [Serializable]
    class GeneralData_NotSavedData
    {
        public string userName = string.Empty;
        public string userEmailAddress = string.Empty;
        public string userEnteredPin;
        public bool loggedIn = false;
        public bool keepLoggedIn = true;
        /// <summary>
        /// Compared with the course data's internal version in LoadPersistentGameData. A mismatch
        /// wipes all PlayerPrefs.
        /// </summary>
        public int versionNumber = -1;
        /// <summary>
        /// Starts at the default DateTime value, so any comparison with the current time treats the
        /// prompt as already due.
        /// </summary>
        public DateTime nextNotificationPrompt = new DateTime();

        public HUB_CourseList hubCourseData = null;
    }

    /// <summary>
    /// Serialized with JsonUtility for the server session and through playerPrefsLoadSave locally.
    /// JsonUtility writes public fields only, so the MG_questionIndex auto-property is not part of
    /// the JSON.
    /// </summary>
    [Serializable]
    public class GeneralData_SavedData
    {
        /// <summary>
        /// A fresh record starts in FirstTime. Replacing savedData therefore also resets the
        /// welcome state.
        /// </summary>
        public GameStateMode gameStateMode = GameStateMode.FirstTime;
        public int rememberedTopic = -1;

        public GameMode gameMode = GameMode.Undefined;
        public bool showSubtitles;

        /// <summary>
        /// Holds a sprite name, not a sprite. SaveAvatarData fills it from AvatarSprite_global, and
        /// AvatarNameMapping turns it back into a sprite on load.
        /// </summary>
        public string avatarSprite = string.Empty;
        public int topicIndex;

        public int topicID;

        /// <summary>
        /// Update increases both play-time values every frame. They live in this record, so a
        /// replaced savedData restarts the count.
        /// </summary>
        public float PlayTime_lastPlaytime;
        public float PlayTime_lastPlaytime_focused;

        /// <summary>
        /// Round-trip "O" timestamp written on each save. ProcessPlayerSessionSave compares the
        /// local and server copies with it; empty means this record was never saved.
        /// </summary>
        public string dateTimeSaved = string.Empty;


        public int[] MG_questionIndexes = null;

        public int MG_questionIndex { get; set; } = 0;
        /// <summary>
        /// scoresList holds the best attempt per topic, and lastPlayedScoresList holds the most
        /// recent one. Round setters write the latter, and ScoreEntry_UpdateToLastIfBetter copies
        /// into the former.
        /// </summary>
        public List<ScoreEntry> scoresList = new List<ScoreEntry>();
        public List<ScoreEntry> lastPlayedScoresList = new List<ScoreEntry>();


        /// <summary>
        /// Also saved on its own under "shuffledQuestionsData". A null here tells
        /// ProcessPlayerSessionSave that the device has no question data, so the server copy is
        /// taken.
        /// </summary>
        public ShuffledQuestions shuffledQuestionsData;

        public NudgesVersions nudgesVersions = null;
        public NudgeData.SaveData nudge = new NudgeData.SaveData();

        /// <summary>
        /// The label only feeds the log. An empty label, as the static initializer passes, skips
        /// the log line.
        /// </summary>
        public GeneralData_SavedData(string from)
        {
            if (from != string.Empty)
            {
                Debug.Log("GeneralData_SavedData created from " + from);
            }
        }
    }
    /// <summary>
    /// Routes the state through savedData, so it is saved with the record and is lost when
    /// savedData is replaced.
    /// </summary>
    private static GameStateMode gameStateMode
    {
        get => savedData.gameStateMode;
        set => savedData.gameStateMode = value;
    }

    public static string GetLastCompletedTopic()
    {
        return nameofTopicCompleted;
    }

    public static int GetLastCompletedTopicIndex()
    {
        return indexOfTopicCompleted;
    }

    /// <summary>
    /// Leaving FirstTime logs one player session first. Then: FirstTime, Continue or WelcomeBack
    /// become Passed, and PassedDone stays as it is.
    /// </summary>
    public static void SetGameStateModeTo_Passed()
    {
        if (gameStateMode == GameStateMode.FirstTime)
        {
            ServerDataSender.AddPlayerSession();
        }
        if (gameStateMode != GameStateMode.PassedDone)
        {
            gameStateMode = GameStateMode.Passed;
        }
    }

    /// <summary>
    /// A session is logged only for the first move out of Passed. The state always ends as
    /// PassedDone, which later setters keep.
    /// </summary>
    public static void SetGameStateModeTo_PassedSubsequent()
    {
        if (gameStateMode == GameStateMode.Passed)
        {
            ServerDataSender.AddPlayerSession();
        }
        gameStateMode = GameStateMode.PassedDone;
    }

    /// <summary>
    /// The topic name and index are stored even when the state stays PassedDone, so
    /// GetLastCompletedTopic reflects this run either way.
    /// </summary>
    public static void SetGameStateModeTo_Continue(string topicCompletedName, int indexOfTopic)
    {
        nameofTopicCompleted = topicCompletedName;
        indexOfTopicCompleted = indexOfTopic;
        if (gameStateMode != GameStateMode.PassedDone)
        {
            gameStateMode = GameStateMode.Continue;
        }
    }

    /// <summary>
    /// The only setter here that can leave PassedDone. It is also used by SetupDataForFailure.
    /// </summary>
    public static void SetGameStateModeTo_FirstTime()
    {
        gameStateMode = GameStateMode.FirstTime;
    }

    public static void SetGameStateModeTo_WelcomeBack()
    {
        if (gameStateMode != GameStateMode.PassedDone)
        {
            gameStateMode = GameStateMode.WelcomeBack;
        }
    }

    public static GameStateMode GetGameStateMode()
    {
        return gameStateMode;
    }


    /// <summary>
    /// PlayerPrefs key for DebugInfo, used by save, read and delete.
    /// </summary>
    static string key_DebugSettings = "DebugSettings";

    /// <summary>
    /// Written on every SavePersistentGameData, even in SalesVersion.
    /// ReadDebuggingPersistentGameData reloads it, but the load step that LoadPersistentGameData
    /// calls does nothing, so startup keeps the defaults.
    /// </summary>
    [Serializable]
    public class DebugInfo
    {
        // Debug mode for questions
        public DebugQuestionMode debugQuestionMode = DebugQuestionMode.Normal;

        // Dropdown 1
        // Start on one topic only. .
        public bool bOneTopicOnly = false;

        // Dropdown2
        // Always Pass
        public bool bAlwaysPass = false;

        // Dropdown2
        // Simulate failing to connect to the server
        // Possible future: Buggy. Is better outside the 2 second cycle
        public bool bOfflineSimulateHS = false;

        // Dropdown3   Add dummy high score entry
        public bool bAddDummyHighscore = false;

        // Dropdown3  Unlock all levels
        public bool unlockAllLevels = false;

        // Dropdown4      Answer Score
        public bool bAlwaysCorrect = false;

        // Only used when bAlwaysCorrect is true - Random chance of being correct
        public float percentCorrect = 1.0f;

        public bool gameSoakTest = false;

        /// <summary>
        /// Returns true only when bAlwaysCorrect is set and a random draw in 0..1 is at or below
        /// percentCorrect. With 1.0 every draw passes; with 0.7 about seven answers in ten do.
        /// </summary>
        public bool Correct()
        {
            if (bAlwaysCorrect)
            {
                if (UnityEngine.Random.Range(0.0f, 1.0f) <= percentCorrect)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public static DebugInfo debugInfo = new DebugInfo();

    //Video Properties
    private static Color darkText = Color.black;
    /// <summary>
    /// InverseColor returns darkText for light backgrounds and this for dark ones.
    /// </summary>
    private static Color lightText = Color.white;
    /// <summary>
    /// A background counts as light when any single channel is above this value.
    /// </summary>
    private static float lightThreshold = 0.75f;

    /// <summary>
    /// Despite the names, these two hold the next allowed retrieval times in realtimeSinceStartup
    /// seconds, not the last ones.
    /// </summary>
    private static float lastTimeScoreRetrieved = 0.0f;
    private static float lastTimeScoreRetrieved_Error = 0.0f;
    /// <summary>
    /// 300 seconds between normal retrievals, and 600 seconds while GetServerData_Error is set.
    /// </summary>
    private static float timeToNextRetrieveOfServerScore = (60) * 5;
    private static float timeToNextRetrieveOfServerScoreError = (60) * 10;
    /// <summary>
    /// When set, GetScoreData waits for the longer error interval.
    /// </summary>
    public static bool GetServerData_Error = false;
    public static int GetServerData_ErrorCode = 0;
    public static string GetServerData_ErrorMessage = string.Empty;

    //Pass/Fail
    [Serializable]
    public class PassFailQuery
    {

        /// <summary>
        /// Filled by Newtonsoft from the pass/fail query. The field names match the JSON keys.
        /// </summary>
        public bool course_complete = false;
        public bool course_passed = false;

        public string last_completed_at = "";
    } // course_complete, course_passed

    /// <summary>
    /// recieved stays false until PassFail_DecodeQueryPayload parses a reply. Until then
    /// NeedToDoPassFailPanel returns false.
    /// </summary>
    public class PassFail
    {
        public bool recieved = false;
        public PassFailQuery fromServer = new PassFailQuery();
    }

    /// <summary>
    /// Starts at 200, so PassFail_IsError reports no error before any send.
    /// </summary>
    public static int passFailData_lastError_StatusCode = Reply_OK;
    /// <summary>
    /// HTTP status codes used by the reply handlers. IsStatusAnError accepts any 2xx code and 304.
    /// </summary>
    public const int Reply_OK = 200, Reply_CREATED = 201, Reply_NO_CONTENT = 204, Reply_NO_CHANGE = 304, Reply_UNAUTHORIZED = 401, Reply_NOT_FOUND = 404;

    /// <summary>
    /// Starts true. PassFailData_SendResult sets it false until a reply confirms the send.
    /// </summary>
    private static bool passFailDataSentOK = true;

    /// <summary>
    /// Also written by PassFailData_SendResult, which sets course_passed locally once every topic
    /// is passed.
    /// </summary>
    private static PassFail passFail = new PassFail();

    public static NudgesVersions serverNudgesQuestionDataVersion = new NudgesVersions();

    /// <summary>
    /// Filled by OnGotQuestionsVersion. With the default min_app_version every part parses to 0, so
    /// CheckLatestVersion can never ask for an update.
    /// </summary>
    [Serializable]
    public class ServerVersionInfo
    {
        public int version = 0;
        public int score_version = 0;
        public string min_app_version = "000.000.000";
        public string date = string.Empty;
    }

    /// <summary>
    /// Replaced with a new object on each successful version reply before the JSON is applied, so
    /// fields missing from the reply go back to their defaults.
    /// </summary>
    public static ServerVersionInfo serverQuestionDataVersion = new ServerVersionInfo();

    public delegate void NewerVersionCallback();

    /// <summary>
    /// One shared slot. Each CheckForVersionOfServerQuestions call replaces it, and it runs once
    /// per check whatever the outcome.
    /// </summary>
    private static NewerVersionCallback newerVersionCallback = null;

    /// <summary>
    /// DecodeSendServerJsonResponse reads only version from this reply.
    /// </summary>
    public class SendServerDataResponse
    {
        public string status;
        public int version;
    }

    /// <summary>
    /// course_starts_in is in minutes, because DecodeLoginRequest_CantStart passes it to
    /// TimeSpan.FromMinutes. The -1 default is what TimeUntilCanStartCourse returns when nothing
    /// was decoded.
    /// </summary>
    private class FirstTimeLoginData_CantStart
    {
        public string error = "Error 0xBADC0DE1 occured";
        public double course_starts_in = -1;
    }

    /// <summary>
    /// One record per topic in sentScores, saved under "sentScores". bSent means a reply or a
    /// deliberate skip came back; bRetried drives UpdateHandler_HaveAllRetried.
    /// </summary>
    [Serializable]
    public class SendData
    {
        public uint uTopicID;
        public bool bSent;
        public bool bRetried;
        public int nScore;
        public int nTime;
        public bool bPassed;
        public bool bNinja;
        public int starCount;
        public string extraJSONData;

        /// <summary>
        /// The flags start false. UpdateHandle_SendActualData clears them again before each send.
        /// </summary>
        public SendData(uint uTopicID, int nScore, int nTime, bool bPassed, bool bNinja, int starCount, string extraJSONData = null)
        {
            this.uTopicID = uTopicID;
            this.nScore = nScore;
            this.nTime = nTime;
            this.bPassed = bPassed;
            this.bNinja = bNinja;
            this.starCount = starCount;
            this.extraJSONData = extraJSONData;
        }

        /// <summary>
        /// Reflects bSent only, so a failed reply also counts as sent once ProcessServerData
        /// handles it.
        /// </summary>
        public bool IsSentOk()
        {
            return bSent;
        }
    }

    // Game Data

    // Score Data

    public static string UserName
    {
        // All these wrappers read through localOnlySavedData. After LoadLocalOnlyData replaces
        // that object, they return the loaded values.
        get => localOnlySavedData.userName;
        set => localOnlySavedData.userName = value;
    }

    public static string UserEmailAddress
    {
        get => localOnlySavedData.userEmailAddress;
        set => localOnlySavedData.userEmailAddress = value;
    }

    public static string UserEnteredPin
    {
        get => localOnlySavedData.userEnteredPin;
        set => localOnlySavedData.userEnteredPin = value;
    }

    public static bool KeepLoggedIn
    {
        get => localOnlySavedData.keepLoggedIn;
        set => localOnlySavedData.keepLoggedIn = value;
    }

    public static bool LoggedIn
    {
        get => localOnlySavedData.loggedIn;
        set => localOnlySavedData.loggedIn = value;
    }

    public static DateTime NextNotificationPrompt
    {
        get => localOnlySavedData.nextNotificationPrompt;
        set => localOnlySavedData.nextNotificationPrompt = value;
    }

    public static HUB_CourseList HubCourseData
    {
        get => localOnlySavedData.hubCourseData;
        set => localOnlySavedData.hubCourseData = value;
    }

    /// <summary>
    /// Compares major, then minor, of the server's minimum version with the app's, and ignores the
    /// third part. Server "2.3.0" with app "2.1.5": majors match, 1 is less than 3, so the update
    /// screen opens and the method returns true. Server "1.9.0" with app "2.0.0" returns false.
    /// int.Parse throws on a non-numeric part, and the OnGotQuestionsVersion caller catches and
    /// logs that.
    /// </summary>
    public bool CheckLatestVersion()
    {
        if (!SalesVersion && !devVersion_NoInternet)
        {
            char[] separator = new char[] { '.' };
            string[] serverVersion = serverQuestionDataVersion.min_app_version.Split(separator);
            string[] appVersion = Instance.courseDataLoader.min_app_version.Split(separator);
            bool needsUpdate = false;
            // A server value with only a major part leaves the required minor at 0.
            int serverMinor = 0;
            if (serverVersion.Length > 1)
            {
                serverMinor = int.Parse(serverVersion[1]);
            }
            if (serverVersion.Length > 0)
            {
                int appMajor = int.Parse(appVersion[0]);
                int serverMajor = int.Parse(serverVersion[0]);
                if (appMajor < serverMajor)
                {
                    needsUpdate = true;
                }
                else if (appMajor == serverMajor)
                {
                    // Reached only when the majors are equal. The app string must then have a
                    // minor part.
                    int appMinor = int.Parse(appVersion[1]);
                    if (appMinor < serverMinor)
                    {
                        needsUpdate = true;
                    }
                }
                if (needsUpdate)
                {
                    Instance.updateVersion.SetActive(true);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Opens the store page for the app id in courseDataLoader.appPage, then quits. Quit sets the
    /// quit flag, so WantsToQuit lets the quit through without the dialog.
    /// </summary>
    public void GetLatestVersion()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + courseDataLoader.appPage);
        Quit();
    }

    /// <summary>
    /// Decides from the server's pass/fail reply whether the result panel must show. Ninja mode,
    /// when the server reports neither complete nor passed: true if a completed topic is not
    /// passed, or if all topics are done and passed. Other modes: true when all topics are done and
    /// the local all-passed result differs from the server. Example: five topics done and all
    /// passed locally, server course_passed false, so true.
    /// </summary>
    public static bool NeedToDoPassFailPanel()
    {
        if (passFail.recieved)
        {
            if (IsNinjaMode())
            {
                if (!passFail.fromServer.course_complete && !passFail.fromServer.course_passed)
                {
                    if (ScoreEntry_CountTopicsCompleted() != ScoreEntry_CountTopicsPassed())
                    {
                        return true;
                    }
                    if (ScoreEntry_CountTopicsCompleted() == ScoreEntry_CountTopics() && ComplianceGame.HasPlayerPassedAllTopics())
                    {
                        return true;
                    }
                }
            }
            else if (ScoreEntry_CountTopicsCompleted() == ScoreEntry_CountTopics() && ComplianceGame.HasPlayerPassedAllTopics() != passFail.fromServer.course_passed)
            {
                return true;
            }
        }
        return false;
    }

    public static int Round { get; set; }

    /// <summary>
    /// Round is zero-based. A course without round-one questions starts at round 1.
    /// </summary>
    public static void SetGameStartRound()
    {
        if (QuizQuestionsData.NoRoundOneQuestions())
        {
            Round = 1;
        }
        else
        {
            Round = 0;
        }
    }

    /// <summary>
    /// Reads through Instance. Calling it before Awake has set Instance and courseDataLoader
    /// throws.
    /// </summary>
    private static int VersionNumber
    {
        get => Instance.courseDataLoader.courseData.internalVersionNumber;
    }

    public static string CourseMnemonic
    {
        // Any exception, such as a missing Instance or course data, gives null instead.
        get
        {
            try
            {
                return Instance.courseDataLoader.courseData.CourseMnemonic;
            }
            catch
            {
                return null;
            }
        }
    }

    public static GameMode GameMode
    {
        get => savedData.gameMode;
        set => savedData.gameMode = value;
    }

    public static bool ShowSubtitles
    {
        get => savedData.showSubtitles;
        set => savedData.showSubtitles = value;
    }

    public static string DemoVideoMnemonic
    {
        // Maps the "amll" mnemonic to "aml" for demo videos. Every other mnemonic passes through
        // unchanged.
        get
        {
            if (CourseMnemonic == "amll")
            {
                return "aml";
            }
            return CourseMnemonic;
        }
    }

    public static string UniqueID
    {
        // Prefers the first non-empty MAC address. When there is none, it makes a GUID once and
        // reuses it for the rest of the run. SendLoginRequest sends this value as uid.
        get
        {
            string uid = GetMacAddress();
            if (uid == string.Empty)
            {
                if (_stringUID == string.Empty)
                {
                    _stringUID = Guid.NewGuid().ToString();
                }
                uid = _stringUID;
                Debug.LogWarning("Failed to get mac address - getting UID ");
            }
            return uid;
        }
    }

    /// <summary>
    /// Walks the interfaces in the order the system lists them and returns the first address whose
    /// string is not empty. PhysicalAddress.ToString gives hex digits with no separators.
    /// </summary>
    private static string GetMacAddress()
    {
        NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        foreach (NetworkInterface networkInterface in networkInterfaces)
        {
            PhysicalAddress address = networkInterface.GetPhysicalAddress();
            if (address.ToString() != string.Empty)
            {
                return address.ToString();
            }
        }
        return string.Empty;
    }

    public static GeneralData Instance { get; private set; }

    public int PreviousBest { get; set; }

    /// <summary>
    /// Setting a different id replaces savedData with a fresh record, so scores and state from the
    /// previous player are dropped. For example, a login reply with a new account id starts an
    /// empty record. Setting the same id only logs.
    /// </summary>
    public static string Public_id
    {
        get => publicID;
        set
        {
            if (publicID != value)
            {
                publicID = value;
                savedData = new GeneralData_SavedData("publicID - Resetting GeneralData_SavedData");
            }
            else
            {
                Debug.Log("publicID - Not resetting GeneralData_SavedData");
            }
        }
    }

    /// <summary>
    /// Each endpoint is rebuilt from URL_HEADER on every read.
    /// </summary>
    public static string FirstTimeLogon_url => URL_HEADER + "/player_registrations";
    public static string VerifyPin_url => URL_HEADER + "/player_verify";
    public static string TopicScore_URL => URL_HEADER + "/topic_scores";
    public static string HighScore_URL => URL_HEADER + "/scores";
    public static string AvatarURL => URL_HEADER + "/avatars";
    public static string OneSignalURL => URL_HEADER + "/player/onesignal_registration";
    public static string StatsURL => URL_HEADER + "/stats";
    public static string QuestionsURL => URL_HEADER + "/questions";
    public static string Minigame_stats_URL => URL_HEADER + "/minigame_stats";
    public static string PassFail_URL => URL_HEADER + "/player_registration_results";
    public static string PlayerSessionURL => URL_HEADER + "/session";
    public static string VideoViewingStatsURL => URL_HEADER + "/video_stats";
    public static string TimezoneURL => URL_HEADER + "/timezone";
    public static string ResetSettingsURL => URL_HEADER + "/device_reset";
    public static string AckResetSettingsURL => URL_HEADER + "/clearReset";
    public static string SurveyURL => URL_HEADER + "/questions";
    public static string SurveyAnswers => URL_HEADER + "/session";
    public static string ContactURL => URL_HEADER + "/contact";
    public static string ContactInfoURL => URL_HEADER + "/user_messages";
    public static string NudgeVersions_URL => URL_HEADER + "/nudges/questions/version";
    public static string NudgeScore_URL => URL_HEADER + "/nudges/scores";
    public static string NudgeSession_URL => URL_HEADER + "/nudges/session";
    public static string GameMarkers_URL => URL_HEADER + "/nudges/session";
    /// <summary>
    /// A fixed absolute address, not built from URL_HEADER.
    /// </summary>
    public static string ErrorLogURL => "https://logger.course-server.example/YOUR_LOGGER_TOKEN/app.log";
    public static string PingAPIURL => URL_HEADER + "/ping";
    public static string StudentProgress_URL => URL_HEADER + "/progress";

    /// <summary>
    /// Runs after Awake has set Instance. The self-test logs any missing references, and a PingAPI
    /// component is added when none exists among the children, including inactive ones.
    /// </summary>
    private void Start()
    {
        Screen.fullScreen = false;
        PerformSelfTest();
        PingAPI pingAPI = gameObject.GetComponentInChildren<PingAPI>(true);
        if (pingAPI == null)
        {
            gameObject.AddComponent<PingAPI>();
        }
    }

    public static string PostURL => FirstTimeLogon_url;

    /// <summary>
    /// Uses Public_id as it is when read, so read it only after login has set the id.
    /// </summary>
    public static string PutURL => FirstTimeLogon_url + "/" + Public_id;

    public static bool IsNinjaMode()
    {
        return GameMode == GameMode.Ninja;
    }

    /// <summary>
    /// Decided by build flags, not by connectivity. CannotAccessInternet and HaveLANInternetAccess
    /// check Unity's reachability instead.
    /// </summary>
    public static bool DontAccessInternet()
    {
        if (SalesVersion || devVersion_NoInternet)
        {
            return true;
        }
        return false;
    }

    public static bool CannotAccessInternet()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return true;
        }
        return false;
    }

    public static bool HaveLANInternetAccess()
    {
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Puts the state back to FirstTime, clears every round in both score lists and points at topic
    /// 0, or at the debug topic. It then pushes the total to ScoreSystem. After the wipe every
    /// entry has correctAnswers -1 and numStars -1, so that total is normally 0.
    /// </summary>
    public static void SetupDataForFailure()
    {
        gameStateMode = GameStateMode.FirstTime;
        ScoreEntry_ResetValues();
        QuizQuestionsData.SetTopicIndex(0);
        if (ShowDebugButton && debugTopicIndex != -1)
        {
            QuizQuestionsData.SetTopicIndex(debugTopicIndex);
        }
        int totalScore = ScoreEntry_CalculateRealTotalScore(0);
        ScoreSystem.ForceScoreAfterLoad(totalScore);
    }

    /// <summary>
    /// The order matters here. courseDataLoader must be found and Instance set before
    /// LoadPersistentGameData and MinigameSetup, because VersionNumber and CourseMnemonic read
    /// Instance.courseDataLoader.
    /// </summary>
    private void Awake()
    {
        // Takes the first child loader tagged "CourseData", including inactive children.
        CourseDataLoader[] loaders = GetComponentsInChildren<CourseDataLoader>(true);
        foreach (CourseDataLoader loader in loaders)
        {
            if (loader.tag == "CourseData")
            {
                courseDataLoader = loader;
                break;
            }
        }

        // A second copy, for example from a reloaded scene, removes itself at once, so the first
        // instance and its state stay in use.
        if (Instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        foreach (GameObject go in forceOn)
        {
            if (go == null)
            {
                // The message carries this object's name, not the missing entry's.
                Debug.LogError("ObjectInitialState missing: " + name);
            }
            else
            {
                go.SetActive(true);
            }
        }
        foreach (GameObject go in forceOff)
        {
            if (go == null)
            {
                Debug.LogError("ObjectInitialState missing: " + name);
            }
            else
            {
                go.SetActive(false);
            }
        }

        if (staging)
        {
            staging.SetActive(false);
        }
        if (headerColour)
        {
            headerColour.color = Color.black;
        }
        if (serverPanel)
        {
            serverPanel.gameObject.SetActive(true);
        }
        if (serverPanelLight)
        {
            serverPanelLight.gameObject.SetActive(true);
        }
        // Sales builds clear PlayerPrefs before loading, so every run starts from defaults.
        if (SalesVersion)
        {
            PlayerPrefs.DeleteAll();
        }
        LoadPersistentGameData();
        // Seeds Unity's random generator from the clock. Casting the long tick count to int keeps
        // its low 32 bits.
        UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
        MinigameSetup();
        variantNames = GetComponentsInChildren<VariantName>(true);
        Statusbar();
    }

    /// <summary>
    /// variantNames is filled in Awake, so calling this earlier has nothing to walk. Each
    /// VariantName gets the text in its first TextMeshProUGUI child.
    /// </summary>
    public void SetVariantNames(string text)
    {
        foreach (VariantName variantName in variantNames)
        {
            variantName.GetComponentInChildren<TextMeshProUGUI>().text = text;
        }
    }

    /// <summary>
    /// Waits one frame at a time until the asset bundle singleton exists, loads the "minigames"
    /// bundle, then loads assets for the first minigame whose name ends with the course mnemonic.
    /// </summary>
    private IEnumerator MinigameAssetbundle()
    {
        while (GeneralDataAssetBundle.instance == null)
        {
            yield return null;
        }
        yield return StartCoroutine(GeneralDataAssetBundle.instance.GetAssetBundle("minigames"));
        Minigame[] minigames = GetComponentsInChildren<Minigame>(true);
        foreach (Minigame minigame in minigames)
        {
            if (minigame.gameObject.name.EndsWith(CourseMnemonic, StringComparison.CurrentCultureIgnoreCase))
            {
                minigame.LoadAssets();
                break;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Picks the minigame and intro whose object names end with the course mnemonic, ignoring case,
    /// and hides both. For a mnemonic "aml", an object named "Panel_AML" matches. Only the first
    /// match of each kind is used.
    /// </summary>
    private void MinigameSetup()
    {
        Minigame[] minigames = GetComponentsInChildren<Minigame>(true);
        foreach (Minigame minigame in minigames)
        {
            if (minigame.gameObject.name.EndsWith(CourseMnemonic, StringComparison.CurrentCultureIgnoreCase))
            {
                panelMinigame = minigame.gameObject;
                panelMinigame.SetActive(false);
                minigame.LoadAssets();
                break;
            }
        }
        MinigameIntro[] intros = GetComponentsInChildren<MinigameIntro>(true);
        foreach (MinigameIntro intro in intros)
        {
            if (intro.gameObject.name.EndsWith(CourseMnemonic, StringComparison.CurrentCultureIgnoreCase))
            {
                panelMinigameIntro = intro.gameObject;
                panelMinigameIntro.SetActive(false);
                break;
            }
        }
        // The links are made only when an intro was found, and a matching minigame panel must then
        // exist as well.
        if (panelMinigameIntro)
        {
            panelMinigameIntro.GetComponentInChildren<PlaceholderPanel>(true).nextObject = panelMinigame;
            panelMinigame.GetComponentInChildren<PlaceholderPanel>(true).nextObject = gameOver;
        }
    }

    /// <summary>
    /// Hides every Taskbar child, including inactive ones.
    /// </summary>
    private void Statusbar()
    {
        Taskbar[] taskbars = gameObject.GetComponentsInChildren<Taskbar>(true);
        foreach (Taskbar taskbar in taskbars)
        {
            taskbar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds each frame's time to the total play time, and to focused time only while the app has
    /// focus. Both live in savedData. Escape, which is also the Android back button in Unity,
    /// toggles the quit dialog.
    /// </summary>
    private void Update()
    {
        float deltaTime = Time.deltaTime;
        PlayTime_playtime += deltaTime;
        if (Application.isFocused)
        {
            PlayTime_playtime_focused += deltaTime;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            quitDialog.SetActive(!quitDialog.gameObject.activeSelf);
        }
    }

    /// <summary>
    /// Clears the login flags and the email and PIN, but keeps UserName and Public_id. The change
    /// is then saved, so the next start is signed out.
    /// </summary>
    public void SignOutFromApp()
    {
        Debug.LogWarning("SignOutFromApp called");
        LoggedIn = false;
        KeepLoggedIn = false;
        UserEmailAddress = string.Empty;
        UserEnteredPin = string.Empty;
        WriteAndSavePlayerPrefs("QuitSignOut");
    }

    public void QuitSignOut()
    {
        SignOutFromApp();
        Quit();
    }

    /// <summary>
    /// The email and PIN survive the quit only when KeepLoggedIn is set. Everything is saved before
    /// quitting.
    /// </summary>
    public void QuitQuit()
    {
        if (!KeepLoggedIn)
        {
            UserEmailAddress = string.Empty;
            UserEnteredPin = string.Empty;
        }
        WriteAndSavePlayerPrefs("QuitQuit");
        Quit();
    }

    /// <summary>
    /// Set by Quit, so WantsToQuit lets a quit through that the app itself started.
    /// </summary>
    public static bool quit { get; private set; }

    public void Quit()
    {
        quit = true;
        Application.Quit();
    }

    /// <summary>
    /// Registered on Application.wantsToQuit, where returning false cancels the quit. Outside
    /// Quit() and silentQuit, a close request toggles the quit dialog and is cancelled, so the user
    /// must confirm.
    /// </summary>
    private static bool WantsToQuit()
    {
        if (quit)
        {
            return true;
        }
        Debug.LogError("Instance.silentQuit " + Instance.silentQuit);
        if (!Instance.silentQuit)
        {
            // Strings are translated before the dialog shows.
            translate.instance.ProcessAllStrings();
            Instance.quitDialog.SetActive(!Instance.quitDialog.gameObject.activeSelf);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs once per app start, by default after the first scene loads. It hooks the quit check and
    /// clears any quit flag left from an earlier run in the same domain.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void RunOnStart()
    {
        Application.wantsToQuit += WantsToQuit;
        quit = false;
    }

    /// <summary>
    /// Marks the contacting panel as first-time and clears the login identity in memory only.
    /// Nothing is saved here.
    /// </summary>
    public void ResetLogin()
    {
        contactingServer contacting = signInPanel.GetComponentInChildren<contactingServer>(true);
        if (contacting)
        {
            contacting.firstTimeLogin = true;
        }
        LoggedIn = false;
        SilentLogin = false;
        UserEmailAddress = string.Empty;
        UserEnteredPin = string.Empty;
        UserName = string.Empty;
    }

    public void QuitContinue()
    {
        quitDialog.SetActive(!quitDialog.gameObject.activeSelf);
    }

    public void Logout_OnClick()
    {
        if (logoutDialog && !logoutDialog.activeSelf)
        {
            logoutDialog.SetActive(true);
        }
    }

    /// <summary>
    /// Two separate try blocks: a failure while building the saved data still lets PlayerPrefs.Save
    /// write the keys already set. from only labels the warning.
    /// </summary>
    public static void WriteAndSavePlayerPrefs(string from)
    {
        try
        {
            SavePersistentGameData();
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Exception on SavePersistentGameData() " + ex.Message + " from " + from);
        }
        try
        {
            PlayerPrefs.Save();
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Exception on PlayerPrefs.Save() " + ex.Message + " from " + from);
        }
    }

    /// <summary>
    /// pauseStatus is true when the app goes to the background, which is the save point on mobile.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            WriteAndSavePlayerPrefs("OnApplicationPause");
        }
    }

    /// <summary>
    /// Saves first and then, with resetProgress, wipes. The wipe therefore also removes what was
    /// just written. Files are deleted first, then folders recursively; each failure is logged and
    /// the loop goes on.
    /// </summary>
    private void OnDestroy()
    {
        WriteAndSavePlayerPrefs("OnDestroy");
        if (TopicVideoManagerMP4.Instance)
        {
            TopicVideoManagerMP4.Instance.SaveVideoData();
        }
        if (resetProgress)
        {
            PlayerPrefs.DeleteAll();
            List<string> files = new List<string>();
            files.AddRange(Directory.GetFiles(Application.persistentDataPath));
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Exception deleting file " + file + " - " + ex.Message);
                }
            }
            string[] directories = Directory.GetDirectories(Application.persistentDataPath);
            foreach (string directory in directories)
            {
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Exception deleting directory " + directory + " - " + ex.Message);
                }
            }
        }
    }

    private static void Delete_Save_SavedData()
    {
        playerPrefsLoadSave.DeleteKey("GeneralData_SavedData");
    }

    /// <summary>
    /// Stores the sprite's name, or an empty string when no avatar is chosen.
    /// </summary>
    public static void SaveAvatarData()
    {
        savedData.avatarSprite = (AvatarSprite_global != null) ? AvatarSprite_global.name : string.Empty;
    }

    /// <summary>
    /// The "O" timestamp written here is what ProcessPlayerSessionSave compares with the server
    /// copy.
    /// </summary>
    public static void Save_SavedData()
    {
        SaveAvatarData();
        savedData.dateTimeSaved = DateTime.Now.ToString("O");
        playerPrefsLoadSave.Save<GeneralData_SavedData>("GeneralData_SavedData", savedData, false);
    }

    /// <summary>
    /// The completed topic's name is kept only for the run that completed it, so a Continue saved
    /// by an earlier run, here or on another device, reads Welcome back.
    /// </summary>
    static void WelcomeBackUnlessATopicWasCompletedThisRun()
    {
        if (gameStateMode == GameStateMode.Continue && nameofTopicCompleted == null)
        {
            SetGameStateModeTo_WelcomeBack();
        }
    }

    /// <summary>
    /// A missing or unreadable record becomes a fresh one. A Continue state from an earlier run
    /// becomes WelcomeBack, AvatarParameter overrides the sprite name, and the sprite is resolved
    /// only if AvatarNameMapping exists. The ServerDataSender queue is loaded last.
    /// </summary>
    public static void Load_SavedData()
    {
        savedData = playerPrefsLoadSave.Load<GeneralData_SavedData>("GeneralData_SavedData", false, false);
        if (savedData == null)
        {
            savedData = new GeneralData_SavedData("Load_SavedData");
        }
        WelcomeBackUnlessATopicWasCompletedThisRun();
        Debug.Log("Loaded save data");
        if (AvatarParameter != null && AvatarParameter != string.Empty)
        {
            savedData.avatarSprite = AvatarParameter;
            Debug.Log("Setyting sprite " + AvatarParameter);
        }
        if (AvatarNameMapping.Instance)
        {
            AvatarSprite_global = AvatarNameMapping.Instance.FindSpriteFromName(savedData.avatarSprite);
        }
        ServerDataSender.Load();
    }

    /// <summary>
    /// Removes the progress keys that SavePersistentGameData writes, the debug settings and the
    /// send queue. The public id, registration data and local-only login data are kept.
    /// </summary>
    public static void Delete_SavePersistentGameData()
    {
        Delete_Save_SavedData();
        ServerDataSender.Delete_Save();
        playerPrefsLoadSave.DeleteKey("shuffledQuestionsData");
        playerPrefsLoadSave.DeleteKey("nudge");
        QuizQuestionsData.DeleteSaveData();
        Leaderboards.Delete_Save();
        if (GameDataJSON_Data.data != null && GameDataJSON_Data.data.minigame != null)
        {
            GameDataJSON_Data.data.minigame.Delete_Save();
        }
        Delete_DebuggingPersistentGameData();
        Delete_UpdateHandler_Save();
    }

    /// <summary>
    /// Debug settings are always written, and sales builds stop there. Exceptions from the early
    /// steps reach WriteAndSavePlayerPrefs, which logs them. Exceptions from the leaderboard,
    /// minigame and send-record saves are caught here and dropped.
    /// </summary>
    private static void SavePersistentGameData()
    {
        WriteDebuggingPersistentGameData();
        if (SalesVersion)
        {
            return;
        }
        Save_SavedData();
        ServerDataSender.Save();
        playerPrefsLoadSave.Save<ShuffledQuestions>("shuffledQuestionsData", savedData.shuffledQuestionsData, false);
        QuizQuestionsData.SaveData();
        WriteServerResponseData();
        try
        {
            Leaderboards.Save();
            if (GameDataJSON_Data.data != null && GameDataJSON_Data.data.minigame != null)
            {
                GameDataJSON_Data.data.minigame.Save();
            }
            UpdateHandler_Save();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Loads only device and login details; savedData is loaded separately by Load_SavedData. A
    /// stored version that differs from the course version wipes PlayerPrefs and reloads, e.g.
    /// stored 3 and course 4. On a fresh install the fallback reads "versionNumber" with the
    /// current version as default, so nothing is wiped.
    /// </summary>
    private static void LoadPersistentGameData()
    {
        GetPlayerDetailsForThisDevice();
        if (VersionNumber != localOnlySavedData.versionNumber)
        {
            PlayerPrefs.DeleteAll();
            GetPlayerDetailsForThisDevice();
        }
        GetDebuggingPersistentGameData();
    }

    public static void SaveNudgeData()
    {
    }

    public static void LoadNudgeData()
    {
    }

    /// <summary>
    /// May store null when nothing was saved. ValidateShuffledQuestionData rebuilds it later.
    /// </summary>
    public static void LoadShuffledQuestionData()
    {
        savedData.shuffledQuestionsData = playerPrefsLoadSave.Load<ShuffledQuestions>("shuffledQuestionsData", false, false);
    }

    /// <summary>
    /// Rebuilds the shuffle when it is missing or does not match the current question data. An
    /// exception is logged, and the previous value stays.
    /// </summary>
    public static void ValidateShuffledQuestionData()
    {
        try
        {
            if (savedData.shuffledQuestionsData == null || !savedData.shuffledQuestionsData.ValidateDataStructure(GameDataJSON_Data.data))
            {
                savedData.shuffledQuestionsData = new ShuffledQuestions(GameDataJSON_Data.data);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// On WebGL the key gets the course mnemonic appended, e.g. "public_id_aml", so each course
    /// keeps its own id there. Other platforms use the plain key.
    /// </summary>
    private static string GetPlayerPrefID(string stringID)
    {
        Debug.Assert(CourseMnemonic != string.Empty);
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            return stringID + "_" + CourseMnemonic;
        }
        return stringID;
    }

    /// <summary>
    /// Writes the public id as a plain pref, then the registration data, then the device-only login
    /// data.
    /// </summary>
    private static void WriteServerResponseData()
    {
        PlayerPrefs.SetString(GetPlayerPrefID("public_id"), Public_id);
        playerPrefsLoadSave.Save<ServerRegistrationData>("ServerRegistrationData", serverRegistrationData, false);
        SaveLocalOnlyData();
    }

    public static void ReadServerResponseData()
    {
        serverRegistrationData = playerPrefsLoadSave.Load<ServerRegistrationData>("ServerRegistrationData", false, false);
        if (serverRegistrationData == null)
        {
            serverRegistrationData = new ServerRegistrationData();
        }
    }

    public static void SaveLocalOnlyData()
    {
        playerPrefsLoadSave.Save<GeneralData_NotSavedData>("localOnlySavedData", localOnlySavedData, false);
    }

    /// <summary>
    /// When the combined record is missing, each field is read from its own PlayerPrefs key.
    /// KeepLoggedIn defaults to the fresh object's true, and versionNumber defaults to the current
    /// course version.
    /// </summary>
    public static void LoadLocalOnlyData()
    {
        localOnlySavedData.versionNumber = VersionNumber;
        localOnlySavedData = playerPrefsLoadSave.Load<GeneralData_NotSavedData>("localOnlySavedData", false, true);
        if (localOnlySavedData == null)
        {
            localOnlySavedData = new GeneralData_NotSavedData();
            UserName = PlayerPrefs.GetString("userName", string.Empty);
            UserEmailAddress = PlayerPrefs.GetString("userEmailAddress", string.Empty);
            UserEnteredPin = PlayerPrefsX.GetString("userEnteredPin", string.Empty);
            KeepLoggedIn = PlayerPrefsX.GetBool("keepLoggedIn", KeepLoggedIn);
            LoggedIn = PlayerPrefsX.GetBool("loggedIn", false);
            localOnlySavedData.versionNumber = PlayerPrefs.GetInt("versionNumber", VersionNumber);
        }
    }

    /// <summary>
    /// Writes publicID directly so a load does not reset savedData. A stored id missing from
    /// PlayerPrefs reads as empty, which forces LoggedIn false. With the current build flags
    /// IsDesktop is false, so keepLoggedIn is forced true here.
    /// </summary>
    public static void GetPlayerDetailsForThisDevice()
    {
        publicID = PlayerPrefs.GetString(GetPlayerPrefID("public_id"));
        LoadLocalOnlyData();
        if (!IsDesktop())
        {
            localOnlySavedData.keepLoggedIn = true;
        }
        if (!localOnlySavedData.keepLoggedIn)
        {
            LoggedIn = false;
        }
        if (Public_id == string.Empty)
        {
            LoggedIn = false;
        }
    }

    public static void WriteDebuggingPersistentGameData()
    {
        playerPrefsLoadSave.Save<DebugInfo>(key_DebugSettings, debugInfo, false);
    }

    private static void Delete_DebuggingPersistentGameData()
    {
        playerPrefsLoadSave.DeleteKey(key_DebugSettings);
    }

    public static void ReadDebuggingPersistentGameData()
    {
        debugInfo = playerPrefsLoadSave.Load<DebugInfo>(key_DebugSettings, false, false);
        if (debugInfo == null)
        {
            debugInfo = new DebugInfo();
        }
    }

    private static void GetDebuggingPersistentGameData()
    {
    }

    /// <summary>
    /// Only the part before 'T' is parsed, as yyyy-MM-dd, so the time and zone are dropped. Null or
    /// an unparseable value gives a date 180 days from now.
    /// </summary>
    public static DateTime ConvertStringToDateTime(string date)
    {
        if (date != null)
        {
            string[] parts = date.Split(new char[] { 'T' });
            DateTime result;
            if (DateTime.TryParseExact(parts[0], "yyyy-MM-dd", CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
        }
        return DateTime.Now + TimeSpan.FromDays(180);
    }

    /// <summary>
    /// The fixed build flags are checked first. With the mobile flag true, the method returns false
    /// before the platform switch is reached.
    /// </summary>
    public static bool IsDesktop()
    {
        if (IsWebGLBuild)
        {
            return true;
        }
        if (IsMobileBuild)
        {
            return false;
        }
        if (IsEditorBuild)
        {
            return true;
        }
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.Android:
            case RuntimePlatform.WSAPlayerARM:
            case RuntimePlatform.tvOS:
                return false;
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
                return true;
            default:
                Debug.LogError("Unknown build " + Application.platform.ToString());
                return true;
        }
    }

    /// <summary>
    /// Tells PingAPI about the network error, then logs. For a finished request, it tries to read
    /// the error body into FailData and logs its message with the request tag. When that throws, it
    /// logs the URL and raw text. For an unfinished request it logs the exception or the state.
    /// </summary>
    public static void ReportFail(HTTPRequest request, HTTPResponse response)
    {
        PingAPI.NetworkError();
        if (request.State == HTTPRequestStates.Finished)
        {
            FailData failData = new FailData();
            try
            {
                if (response.DataAsText != null)
                {
                    JsonUtility.FromJsonOverwrite(response.DataAsText, failData);
                }
                if (failData.error != string.Empty)
                {
                    if (request.Tag != null)
                    {
                        Debug.LogError(failData.error + "\n\rObject " + request.Tag.ToString() + " (Status code: " + failData.status + " - " + response.StatusCode + ")");
                    }
                    else
                    {
                        Debug.LogError(failData.error + " (Status code: " + failData.status + " - " + response.StatusCode + ")");
                    }
                }
                else
                {
                    Debug.LogError(response.Message + "\n\r(Status code:" + response.StatusCode + ")");
                }
            }
            catch (Exception ex)
            {
                if (response != null)
                {
                    Debug.LogError("Url:" + request.CurrentUri + " Message:" + response.Message + " (Status code:" + response.StatusCode + ") " + ex.Message);
                    Debug.LogError("Response Text " + response.DataAsText);
                }
                else
                {
                    Debug.LogError("Response is null");
                }
            }
        }
        else
        {
            try
            {
                if (request.Exception != null)
                {
                    Debug.LogError("Url:" + request.CurrentUri + " Msg: " + request.Exception.Message + " (State:" + request.State.ToString() + ")");
                }
                else
                {
                    Debug.LogError("Url:" + request.CurrentUri + " (State:" + request.State.ToString() + ")");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Url:" + request.CurrentUri + " exception in error" + ex.Message);
            }
        }
    }

    /// <summary>
    /// Fixed values that select mobile behaviour in IsDesktop and other checks.
    /// </summary>
    public static bool IsWebGLBuild => false;

    public static bool IsStandaloneBuild => false;

    public static bool IsMobileBuild => true;

    public static bool IsEditorBuild => false;

    /// <summary>
    /// Opens the error panel on the first message and appends each later one. Without a panel the
    /// message goes to the error log.
    /// </summary>
    public void AddInternalErrorMessage(string message)
    {
        if (internalErrorPanel)
        {
            if (!internalErrorPanel.gameObject.activeSelf)
            {
                internalErrorPanel.gameObject.SetActive(true);
            }
            internalErrorPanel.AddText(message);
        }
        else
        {
            Debug.LogError(message);
        }
    }

    public void Test(bool passed, string errormessage)
    {
        if (!passed)
        {
            AddInternalErrorMessage(errormessage);
        }
    }

    /// <summary>
    /// Each check adds a panel message when its condition is false. The last one expects the first
    /// canvas panel and signInPanel to be the same object.
    /// </summary>
    public void PerformSelfTest()
    {
        Test(signInPanel != null, "GeneralData.signInPanel is null - will cause issues if server says we are signed out");
        Test(quitDialog != null, "quitDialog ==null, will cause issues on android and pc if we try to quit");
        Test(logoutDialog != null, "logoutDialog ==null, will cause issues on WebGL and pc if we try to logout");
        Test(courseDataLoader != null, "courseDataLoader==null, will cause issues running this");
        Test(courseDataLoader.tag != "EditorOnlyme", "courseDataLoader tag is editor only - won't work on device");
        Test(CanvasManager.Instance.firstPanel != null, "CanvasManager.Instance.firstPanel==null, wont run");
        Test(Instance.header != null, "GeneralData.Instance.header ==null, score will not work");
        Test(Instance.gameOver != null, "GeneralData.Instance.gameOver  ==null, end of game will fail");
        Test(CanvasManager.Instance.firstPanel == signInPanel, "First panel and signing panel are different - they should be the same.");
    }

    /// <summary>
    /// For nudge tables 0 to 4, copies each latest entry into the best list, updates local and
    /// server boards, then posts each table's total as the player's global score.
    /// </summary>
    public void NudgeSendHighScores()
    {
        for (int table = 0; table < 5; table++)
        {
            UpdateLeaderboardsAndScore((uint)table);
            Leaderboards.AddMyGlobalScore((uint)table, ScoreEntry_GetTotalScoreByTopicID((uint)table), 0, 0f, false);
        }
    }

    /// <summary>
    /// Table 0 gets the raw total and table 1 the total as a share of the maximum in hundredths of
    /// a percent. 450 of 600 gives 450 × 10000 / 600 = 7500. A maximum of 0 posts 0.
    /// </summary>
    public static void FlowSendHighScores()
    {
        int totalScore = ScoreEntry_GetTotalScores(0);
        Leaderboards.AddMyGlobalScore(0, totalScore, 0, 0f, false);
        int maxScore = ScoreEntry_CalculateMaxScore(0);
        int ratio = 0;
        if (maxScore != 0)
        {
            ratio = totalScore * 10000 / maxScore;
        }
        Leaderboards.AddMyGlobalScore(1, ratio, 0, 0f, false);
    }

    /// <summary>
    /// A leading '#' is dropped and the first six hex digits are read; alpha is always 255.
    /// "#FF8800" gives red 255, green 136, blue 0. Fewer than six digits throw.
    /// </summary>
    public static Color StringToColor(string hexstring)
    {
        if (hexstring.StartsWith("#"))
        {
            hexstring = hexstring.Substring(1);
        }
        byte r = byte.Parse(hexstring.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hexstring.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hexstring.Substring(4, 2), NumberStyles.HexNumber);
        return new Color32(r, g, b, 255);
    }

    /// <summary>
    /// Chooses a text colour for a background. Red 0.8, green 0.1, blue 0.1 has one channel above
    /// 0.75, so the text is black. Mid grey at 0.5 gives white.
    /// </summary>
    public static Color InverseColor(Color color)
    {
        if (color.r > lightThreshold)
        {
            return darkText;
        }
        if (color.g > lightThreshold)
        {
            return darkText;
        }
        if (color.b > lightThreshold)
        {
            return darkText;
        }
        return lightText;
    }

    /// <summary>
    /// "dddd, dd MMMMM yyyy" gives the weekday name, a two-digit day, the full month name and the
    /// year, in the current culture.
    /// </summary>
    public static string LongDate(DateTime dateTime)
    {
        return dateTime.ToString("dddd, dd MMMMM yyyy");
    }

    /// <summary>
    /// Fetches the top 100 of the overall table and each topic's board, only when logged in or in
    /// an offline build.
    /// </summary>
    public static void GetScoreDataNow()
    {
        if (LoggedIn || DontAccessInternet())
        {
            Leaderboards.GetLeaderboardFromServer(0, 100);
            QuizQuestionsData.GetLeaderboardsForTopics();
        }
    }

    /// <summary>
    /// Only nudge mode uses the table argument. Quiz mode always fetches table 0.
    /// </summary>
    public static void GetLeaderboardDataNow(uint table = 0)
    {
        if (LoggedIn || DontAccessInternet())
        {
            if (NudgeData.IsNudgeMode())
            {
                Leaderboards.GetLeaderboardFromServer(table, 100);
            }
            else
            {
                Leaderboards.GetLeaderboardFromServer(0, 100);
            }
        }
    }

    /// <summary>
    /// Throttled fetch. A call at t=100 sets the next normal time to 400 and the error time to 700.
    /// A call at t=350 does nothing, and while GetServerData_Error is set, the next fetch waits
    /// until after 700.
    /// </summary>
    public static void GetScoreData()
    {
        float now = Time.realtimeSinceStartup;
        float nextTime = lastTimeScoreRetrieved;
        if (GetServerData_Error)
        {
            nextTime = lastTimeScoreRetrieved_Error;
        }
        if (now > nextTime)
        {
            lastTimeScoreRetrieved = now + timeToNextRetrieveOfServerScore;
            lastTimeScoreRetrieved_Error = now + timeToNextRetrieveOfServerScoreError;
            GetScoreDataNow();
        }
    }

    /// <summary>
    /// Sends "ScoreUpdateFromServer" with the topic id to every component on this object and its
    /// children. Objects without that method are skipped silently.
    /// </summary>
    public static void ScoreUpdated(uint topicID)
    {
        Instance.BroadcastMessage("ScoreUpdateFromServer", topicID, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Stored in the minigame entry's correctAnswers[1] to mark it as unlocked for ninja mode.
    /// HasCompletedTopic treats that entry as not completed, and score totals skip it.
    /// </summary>
    public static int minigameUnlocked = -12345;

    public static bool addNinjaMinigame = true;

    /// <summary>
    /// One topic's results. Arrays indexed 0 to 2 hold rounds 1 to 3, where round 3 replays round
    /// 2's failures, and correctAnswers of -1 marks an unplayed round. percentage arrays cover
    /// rounds 1 and 2 only. Minigame entries keep their counts in slot 0, and nudge entries keep
    /// accumulated scores in roundScores.
    /// </summary>
    [Serializable]
    public class ScoreEntry
    {
        public uint topicID;
        public string topic;

        public int numStars;

        public bool bRound3Played;

        public bool bTopicCompleted;

        public bool bTopicPassed;

        public int[] roundScores;
        public float[] roundTimes;

        public int[] correctAnswers;
        public int[] wrongAnswers;

        public int[] timeOutAnswers;

        public int[] dontKnowAnswers;

        public int[] percentage;

        public float[] percentageRatio;

        public float[] adjustedPercentage;

        public float[] answerTimes;


        /// <summary>
        /// ResetValues runs at once, and through NeedAnswerTimes it reads GameDataJSON_Data.data,
        /// so question data must already be loaded when an entry is built.
        /// </summary>
        public ScoreEntry(uint newtopicID = 0)
        {
            roundScores = new int[3];
            roundTimes = new float[3];
            correctAnswers = new int[3];
            wrongAnswers = new int[3];
            timeOutAnswers = new int[3];
            dontKnowAnswers = new int[3];
            percentage = new int[2];
            percentageRatio = new float[2];
            adjustedPercentage = new float[2];
            topicID = newtopicID;
            topic = string.Empty;
            ResetValues();
        }

        /// <summary>
        /// Marks every round unplayed (correctAnswers -1) and sets stars to -1. timeOutAnswers and
        /// dontKnowAnswers are not touched; GetFailedAnswersForRound ignores them while
        /// correctAnswers is -1.
        /// </summary>
        public void ResetValues()
        {
            numStars = -1;
            bRound3Played = false;
            bTopicCompleted = false;
            bTopicPassed = false;

            roundScores[0] = 0;
            roundScores[1] = 0;
            roundScores[2] = 0;

            correctAnswers[0] = -1;
            correctAnswers[1] = -1;
            correctAnswers[2] = -1;

            roundTimes[0] = 0.0f;
            roundTimes[1] = 0.0f;
            roundTimes[2] = 0.0f;

            wrongAnswers[0] = 0;
            wrongAnswers[1] = 0;
            wrongAnswers[2] = 0;

            percentage[0] = 0;
            percentage[1] = 0;

            percentageRatio[0] = 0;
            percentageRatio[1] = 0;

            adjustedPercentage[0] = 0;
            adjustedPercentage[1] = 0;

            CreateAnswerTimes();
        }

        // Answer times are used to determine score and star count for co

        public void CreateAnswerTimes()
        {
            // Allocates only when score_version is not 0; otherwise any existing array stays. With
            // 10 questions per round there are 30 slots, question i of round r sits at r×10+i, and
            // -1 means not answered.
            if (NeedAnswerTimes())
            {
                answerTimes = new float[3 * QuizQuestionsData.MaxQuestionsPerRound];
                for (int i = 0; i < answerTimes.Length; ++i)
                {
                    answerTimes[i] = -1.0f;
                }
            }
        }

        /// <summary>
        /// These getters hand out the entry's own arrays, not copies. Writes by the caller change
        /// the entry.
        /// </summary>
        public void GetCalculatedAdjustedPercentages(out float[] outadjustedPercentage)
        {
            outadjustedPercentage = adjustedPercentage;
        }

        public void GetRoundScores(out int[] outroundScores)
        {
            outroundScores = roundScores;
        }

        public void GetRoundCorrectAnswers(out int[] outcorrectAnswers)
        {
            outcorrectAnswers = correctAnswers;
        }

        /// <summary>
        /// Asked = failed + correct per round. An unplayed round gives -1 + -1 = -2. A round with 7
        /// correct, 2 wrong and 1 timeout gives 10.
        /// </summary>
        public void GetRoundAskedQuestions(out int[] outaskedQuestions)
        {
            outaskedQuestions = new int[3];
            for (int n = 0; n < 3; ++n)
            {
                outaskedQuestions[n] = GetFailedAnswersForRound(n) + correctAnswers[n];
            }
          }

        public static bool NeedAnswerTimes()
        {
            return (GameDataJSON_Data.data.score_version == 0) ? false : true;
        }

        public bool HasAnswerTimes()
        {
            if (answerTimes == null || answerTimes.Length < 1)
            {
                return false;
            }
            return true;
        }

        // for each round correct questions, well give you maxscore = score + answertimeper *len(questions)
        // for wrongs and the 3rd round, they reward the standard point.
        public int GetStars()
        {
            // -1 after a reset until CalculateData or RecalculateMinigameScores runs, and the star
            // totals add that -1 in.
            return numStars;
        }

        /// <summary>
        /// Zero until the topic is completed, and zero for minigames scored by answer time. Nudges
        /// return roundScores[0]. For quiz topics with answer times, each of rounds 1 and 2 is
        /// worth MaxQuestionsPerRound × (correct value + top time bonus): 10 × (100 + 50) plus 10 ×
        /// (200 + 50) gives 4000. Every star value is then added.
        /// </summary>
        public int GetMaxScore()
        {
            int totalScore = 0;
            if (bTopicCompleted == false)
            {
                return totalScore;
            }
            if (ComplianceGame.IsNudge(topicID))
            {
                totalScore += roundScores[0];
            }
            else if (ComplianceGame.IsMinigameTopic(topicID) && NeedAnswerTimes() && HasAnswerTimes())
            {
                // return 0 so the max score is not used in the leaderboard
            }
            else
            {
                //calculate total score from scratch and return.
                for (int round = 0; round < roundScores.Length - 1 /* ignore round 3 */; ++round)
                {
                    int tmpscore = 0;
                    if (round < correctAnswers.Length)
                    {
                        // if we dont have time data, then just calculate normally
                        if (!HasAnswerTimes())
                        {
                            totalScore += roundScores[round];
                        }
                        else
                        {
                            switch (GameDataJSON_Data.data.score_version)
                            {
                                // 0 is original score version
                                case 0:
                                    totalScore += roundScores[round];
                                    break;

                                // later versions share the same score calculation but different display - see topicscoreview
                                default:
                                    tmpscore += QuizQuestionsData.MaxQuestionsPerRound * ScoreSystem.scoreValues.round[round].correct;
                                    tmpscore += QuizQuestionsData.MaxQuestionsPerRound * ScoreSystem.scoreValues.round[round].timeAddScore[0] /* Max time add score*/;
                                    totalScore += tmpscore;
                                    break;
                            }
                        }
                    }
                }
                // Add on Round3 star count
                for (int starCount = 0; starCount < ScoreSystem.scoreValues.starValues.Count; starCount++)
                {
                    totalScore += ScoreSystem.scoreValues.starValues[starCount];
                }
            }
            return totalScore;
        }

        // This function should be used to calculate the user's actual total score
        public int GetTotalScore()
        {
            // Nudge tables total, streak and week return roundScores[0]. Lifetime and month return
            // accuracy in hundredths of a percent: 7 right and 3 wrong give 7000. For quiz topics
            // with answer times this call also recomputes stars and pass through CalculateData,
            // and minigames recalculate theirs, so the entry changes.
            int totalScore = 0;
            if (ComplianceGame.IsNudge(topicID))
            {
                switch ((NudgeData.TableType)topicID)
                {
                    case NudgeData.TableType.total:
                    case NudgeData.TableType.streak:
                    case NudgeData.TableType.week:
                        totalScore = roundScores[0];
                        break;

                    case NudgeData.TableType.lifetime:
                    case NudgeData.TableType.month:
                        if ((correctAnswers[0] + wrongAnswers[0]) > 0)
                        {
                            totalScore = (correctAnswers[0] * 10000) / (correctAnswers[0] + wrongAnswers[0]);
                        }
                        break;
                }
                return totalScore;
            }
            else if (ComplianceGame.IsMinigameTopic(topicID) && NeedAnswerTimes() && HasAnswerTimes())
            {
                // recalculate minigame scores

                int tmpscore = 0;
                // The time loop scores one slot per answer given. The supplemental value is added
                // as-is. A ninja-seeded entry (counts 0, supplemental minigameUnlocked) therefore
                // totals exactly that marker value, which is why the totals filter it out.
                if (correctAnswers[0] != -1)
                {
                    tmpscore += correctAnswers[0] * ScoreSystem.scoreValues.round[3].correct;
                    tmpscore += wrongAnswers[0] * ScoreSystem.scoreValues.round[3].incorrect;
                    tmpscore += timeOutAnswers[0] * ScoreSystem.scoreValues.round[3].timeout;
                    tmpscore += correctAnswers[1];
                    for (int i = 0; i < (correctAnswers[0] + wrongAnswers[0] + timeOutAnswers[0]); ++i)
                    {
                        if (i < answerTimes.Length)
                        {
                            tmpscore += MinigameQuestionTimeToScore(answerTimes[i]);
                        }
                    }
                }
                totalScore += tmpscore;
                RecalculateMinigameScores();
            }
            else
            {
                //calculate total score from scratch and return.
                for (int round = 0; round < roundScores.Length; ++round)
                {
                    int tmpscore = 0;
                    if (round < correctAnswers.Length)
                    {
                        // Only played rounds count. Without answer times, or with score_version 0,
                        // the stored round score is used.
                        if (correctAnswers[round] != -1)
                        {
                            // if we dont have time data, then just calculate normally
                            if (!HasAnswerTimes())
                            {
                                totalScore += roundScores[round];
                            }
                            else
                            {
                                switch (GameDataJSON_Data.data.score_version)
                                {
                                    // 0 is original score version
                                    case 0:
                                        totalScore += roundScores[round];
                                        break;

                                    // later versions share the same score calculation but different display - see topicscoreview
                                    default:
                                        // 8 correct × 100, 1 wrong × -10 and 1 timeout × -20 give
                                        // 770. Ten answers with time ratio 0.5 and a bonus of 50
                                        // add ceil(25) each, 250 in total, so the round is worth
                                        // 1020.
                                        tmpscore += correctAnswers[round] * ScoreSystem.scoreValues.round[round].correct;
                                        tmpscore += wrongAnswers[round] * ScoreSystem.scoreValues.round[round].incorrect;
                                        tmpscore += timeOutAnswers[round] * ScoreSystem.scoreValues.round[round].timeout;
                                        for (int i = 0; i < QuizQuestionsData.MaxQuestionsPerRound; ++i)
                                        {
                                            int index = round * QuizQuestionsData.MaxQuestionsPerRound + i;
                                            if (index < answerTimes.Length && answerTimes[index] >= 0)
                                            {
                                                tmpscore += Mathf.CeilToInt(answerTimes[index] * ScoreSystem.scoreValues.round[round].timeAddScore[0]);
                                            }
                                        }
                                        totalScore += tmpscore;
                                        break;
                                }
                            }
                        }
                    }
                }
                // recalculate star count if newer version
                if (HasAnswerTimes())
                {
                    QD_Topic topic = QuizQuestionsData.GetTopicFromTopicID(topicID);
                    if (topic != null)
                    {
                        CalculateData(topic.round1PassPercent, topic.round2PassPercent);
                    }
                }
            }

            // Add on Round3 star count
            for (int starCount = 0; starCount < numStars; starCount++)
            {
                if (starCount < ScoreSystem.scoreValues.starValues.Count)
                {
                    totalScore += ScoreSystem.scoreValues.starValues[starCount];
                }
            }

            return totalScore;
        }

        /// <summary>
        /// Only rounds that were played add their time.
        /// </summary>
        public float GetTotalTime()
        {
            float totalTime = 0;
            for (int round = 0; round < roundScores.Length; ++round)
            {
                if (correctAnswers[round] != -1)
                {
                    totalTime += roundTimes[round];
                }
            }
            return totalTime;
        }

        /// <summary>
        /// True once any of the three rounds has results.
        /// </summary>
        public bool HasStartedRound()
        {
            if (correctAnswers[0] != -1 || correctAnswers[1] != -1 || correctAnswers[2] != -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The minigame keeps its counts in round 0 only. Slots 1 and 2 are set to 0 first, or to
        /// the supplemental value for slot 1, so the completion checks see those rounds as played.
        /// Passing minigameUnlocked as supplemental marks the entry unlocked but not completed.
        /// </summary>
        public void ForceRoundData_Minigame(int roundScore, int correctAnswer, int wrongAnswer, int timeOutAnswer, float roundTime, int supplimental = 0)
        {
            int round = 0;
            correctAnswers[0] = 0;
            correctAnswers[1] = supplimental;
            correctAnswers[2] = 0;
            if (round < roundScores.Length)
            {
                roundScores[round] = roundScore;
            }
            if (round < roundScores.Length)
            {
                correctAnswers[round] = correctAnswer;
            }
            if (round < wrongAnswers.Length)
            {
                wrongAnswers[round] = wrongAnswer;
            }
            if (round < timeOutAnswers.Length)
            {
                timeOutAnswers[round] = timeOutAnswer;
            }
            if (round < dontKnowAnswers.Length)
            {
                dontKnowAnswers[round] = 0;
            }
            if (round < roundTimes.Length)
            {
                roundTimes[round] = roundTime;
            }
            this.bTopicCompleted = HasCompletedTopic();
            this.bRound3Played = NeededToPlayRound3();
            RecalculateMinigameScores();
        }

        /// <summary>
        /// With add, score goes into slots 0 and 1, maxScore into slot 2, and one right or wrong
        /// answer is counted. Without add, the scores are overwritten and both counts are zeroed.
        /// The first call turns the -1 left by a reset into 0 before counting.
        /// </summary>
        public void ForceRoundDataNudges(int score, int maxScore, bool correct, bool add = true)
        {
            if (add)
            {
                roundScores[0] += score;
                roundScores[1] += score;
                roundScores[2] += maxScore;
            }
            else
            {
                roundScores[0] = score;
                roundScores[1] = score;
                roundScores[2] = maxScore;
            }
            if (correctAnswers[0] < 0)
            {
                correctAnswers[0] = 0;
            }
            if (add)
            {
                if (correct)
                {
                    correctAnswers[0]++;
                }
                else
                {
                    wrongAnswers[0]++;
                }
            }
            else
            {
                correctAnswers[0] = 0;
                wrongAnswers[0] = 0;
            }
        }

        /// <summary>
        /// Used only for a completed topic. No wrong or timed-out answers: 3 stars. Correct at
        /// least equal to wrong plus timeouts: 2. Otherwise the ratio of correct to wrong plus
        /// timeouts decides; 3 correct against 10 gives 0.3, which is 1 star. Below 0.25 gives 0
        /// stars. Any star counts as passed.
        /// </summary>
        public void RecalculateMinigameScores()
        {
            // initial calculation
            if (bTopicCompleted)
            {
                bTopicPassed = false;
                numStars = 0;
                int totalWrongAnswers = wrongAnswers[0];
                int totalTimeoutAnswers = timeOutAnswers[0];
                int totalCorrectAnswers = correctAnswers[0];

                // recalculate star values

                if (bTopicCompleted)
                {
                    int totalAskedQuestions = totalWrongAnswers + totalTimeoutAnswers;
                    if (totalAskedQuestions == 0)
                    {
                        numStars = 3;
                    }
                    else if (totalCorrectAnswers >= totalAskedQuestions)
                    {
                        numStars = 2;
                    }
                    else
                    {
                        float ratio = (float)totalCorrectAnswers / totalAskedQuestions;
                        if (ratio >= 0.25)
                        {
                            numStars = 1;
                        }
                        else
                        {
                            numStars = 0;
                        }
                    }
                }
                if (numStars > 0)
                {
                    bTopicPassed = true;
                }
            }
        }

        public void RecalculateNudgeScores()
        {
            // we can't actually do this as nuges are calculated progressively - not at the end of the play
            // only difference is if you've reached the leader board yet
        }

        // used when player is wiping progress.
        public void ForceRoundData(QD_Topic topic, int nRound, int roundScore, int correctAnswer, int wrongAnswer, int timeOutAnswer, int dontKnowAnswer, float roundTime)
        {
            // Writes one round's results, then recomputes completion, stars and pass from the
            // topic's thresholds. A round index past the arrays is ignored, and a negative one
            // throws.
            if (nRound < roundScores.Length)
            {
                roundScores[nRound] = roundScore;
            }
            if (nRound < roundScores.Length)
            {
                correctAnswers[nRound] = correctAnswer;
            }
            if (nRound < wrongAnswers.Length)
            {
                wrongAnswers[nRound] = wrongAnswer;
            }

            if (nRound < timeOutAnswers.Length)
            {
                timeOutAnswers[nRound] = timeOutAnswer;
            }

            if (nRound < dontKnowAnswers.Length)
            {
                dontKnowAnswers[nRound] = dontKnowAnswer;
            }

            if (nRound < roundTimes.Length)
            {
                roundTimes[nRound] = roundTime;
            }
            CalculateData(topic.round1PassPercent, topic.round2PassPercent);
        }

        // This function is to fix forgetting to calculation scoring
        public void RecalculateRoundData(QD_Topic topic)
        {
            // A null topic is only logged, and the stored values stay as they are.
            if (topic != null)
            {
                CalculateData(topic.round1PassPercent, topic.round2PassPercent);
            }
            else
            {
                Debug.LogError("RecalculateRoundData topic passed as null");
            }
        }

        // setting up everything after loading
        public void CalculateData(int round1PassPercent, int round2PassPercent)
        {
            // Completion and the round-3 flag are recomputed first, because the star rules below
            // depend on them. Stars and pass reset to 0 and false, and stay there for a topic that
            // is not completed.
            bTopicCompleted = HasCompletedTopic();
            bRound3Played = NeededToPlayRound3();

            numStars = 0;
            bTopicPassed = false;

            if (bTopicCompleted)
            {
                int totalWrongAnswers_r1 = GetFailedAnswersForRound(0);
                int totalWrongAnswers_r2 = GetFailedAnswersForRound(1);
                int totalCorrectAnswers_r1 = correctAnswers[0];
                int totalCorrectAnswers_r2 = correctAnswers[1];

                // Without round-one questions, round 1 counts as 1 right of 1, which is 100%, so
                // only round 2 decides.
                if (QuizQuestionsData.NoRoundOneQuestions())
                {
                    totalWrongAnswers_r1 = 0;
                    totalCorrectAnswers_r1 = 1; // avoid rounding errors
                }

                int totalAskedQuestions_r1 = totalCorrectAnswers_r1 + totalWrongAnswers_r1;
                int totalAskedQuestions_r2 = totalCorrectAnswers_r2 + totalWrongAnswers_r2;

                // Round 3 replays round 2's failures, so each round-3 correct answer moves one
                // round-2 failure to correct. Round 2 with 12 of 20, then 4 fixed in round 3,
                // counts as 16 of 20. If round 3 fixes every failure and round 1 had none, the
                // topic still gets 3 stars.
                if (bRound3Played)
                {
                    // recaluclating answers after round 3
                    int round2AnswersFixedByRound3 = correctAnswers[2];
                    totalWrongAnswers_r2 -= round2AnswersFixedByRound3;
                    totalCorrectAnswers_r2 += round2AnswersFixedByRound3;
                    Debug.Assert(totalCorrectAnswers_r2 + totalWrongAnswers_r2 == totalAskedQuestions_r2);
                }
                if (totalAskedQuestions_r1 == 0)
                {
                    percentage[0] = 0;
                }
                else
                {
                    // Integer percent, rounded down: 7 of 10 gives 70, and 2 of 3 gives 66.
                    percentage[0] = (totalCorrectAnswers_r1 * 100) / totalAskedQuestions_r1;
                }

                if (totalAskedQuestions_r2 == 0)
                {
                    percentage[1] = 0;
                }
                else
                {
                    percentage[1] = (totalCorrectAnswers_r2 * 100) / totalAskedQuestions_r2;
                }

                // Each round's share of the two pass thresholds. With 60 and 80 the shares are
                // 60/140 and 80/140, so 70% and 80% give adjusted values of about 30 and 45.7.
                percentageRatio[0] = (float)round1PassPercent / (round1PassPercent + round2PassPercent);
                percentageRatio[1] = (float)round2PassPercent / (round1PassPercent + round2PassPercent);

                adjustedPercentage[0] = percentage[0] * percentageRatio[0];
                adjustedPercentage[1] = percentage[1] * percentageRatio[1];


                // With thresholds of 60 and 80: no failures at all gives 3 stars. 70 and 80 meet
                // both thresholds, so 2 stars and passed. Meeting only half of each (30 and 40,
                // with integer halves, so 75 gives 37) gives 1 star, not passed.
                if (totalWrongAnswers_r1 == 0 && totalWrongAnswers_r2 == 0)
                {
                    numStars = 3;
                    bTopicPassed = true;
                }
                else if (percentage[0] >= round1PassPercent && percentage[1] >= round2PassPercent)
                {
                    bTopicPassed = true;
                    numStars = 2;
                }
                else if (percentage[0] >= round1PassPercent / 2 && percentage[1] >= round2PassPercent / 2)
                {
                    numStars = 1;
                    bTopicPassed = false;
                }
                else
                {
                    numStars = 0;
                    bTopicPassed = false;
                }
            }
        }

        /// <summary>
        /// -1 for an unplayed round. Otherwise wrong, timed-out and don't-know answers added
        /// together.
        /// </summary>
        public int GetFailedAnswersForRound(int nRound)
        {
            if (correctAnswers[nRound] == -1)
            {
                return -1;
            }

            return wrongAnswers[nRound] + timeOutAnswers[nRound] + dontKnowAnswers[nRound];
        }

        /// <summary>
        /// Like GetFailedAnswersForRound, but don't-know answers are left out.
        /// </summary>
        public void GetWrongAndTimeoutAnswersForRounds(out int[] result)
        {
            result = new int[3];
            for (int i = 0; i < 3; i++)
            {
                if (correctAnswers[i] == -1)
                {
                    result[i] = -1;
                }
                else
                {
                    result[i] = wrongAnswers[i] + timeOutAnswers[i];
                }
            }
        }

        public int GetDontKnowAnswers(int nRound)
        {
            if (correctAnswers[nRound] == -1)
            {
                return -1;
            }
            return dontKnowAnswers[nRound];
        }

        /// <summary>
        /// Unplayed rounds give 0 here, not -1, so the result can be added straight into a score.
        /// </summary>
        public int GetWrongAndTimeoutAnswersForRounds_Scores(int nRound, int scoreForWrong, int scoreForTimeout)
        {
            if (correctAnswers[nRound] == -1)
            {
                return 0;
            }

            return wrongAnswers[nRound] * scoreForWrong + timeOutAnswers[nRound] * scoreForTimeout;
        }

        /// <summary>
        /// Order of checks: a minigame entry with the unlock marker is not completed. Rounds 1
        /// (when the course has it) and 2 must be played. A clean round 2 completes the topic, and
        /// otherwise round 3 must have been played. Round 2 with 3 failures and round 3 at -1 gives
        /// false.
        /// </summary>
        public bool HasCompletedTopic()
        {
            // Check for special Minigame topic
            if (GameDataJSON_Data.data.minigame != null)
            {
                if (topicID == GameDataJSON_Data.data.minigame.topicID)
                {
                    // Have we completed the section already.
                    if (correctAnswers[1] == minigameUnlocked)
                    {
                        return false;
                    }
                }
            }

            if (!QuizQuestionsData.NoRoundOneQuestions())
            {
                //  not completed - failed to load data
                if (correctAnswers[0] == -1)
                {
                    return false;
                }
            }

            // not completed - failed to load data
            if (correctAnswers[1] == -1)
            {
                return false;
            }

            // round2 all correct  and no wrong or don't know
            if (GetFailedAnswersForRound(1) == 0)
            {
                return true;
            }

            // round2 not all correct and  no round3  results
            if (correctAnswers[2] == -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when rounds 1 and 2 are both played and round 2 had at least one failure.
        /// </summary>
        public bool NeededToPlayRound3()
        {
            // If we had no round 1, then don't check round 1
            if (!QuizQuestionsData.NoRoundOneQuestions())
            {
                // round 1 stats not available
                if (correctAnswers[0] == -1)
                {
                    return false;
                }
            }

            // round 2 stats not available
            if (correctAnswers[1] == -1)
            {
                return false;
            }

            // all questions correct so dont play round 3
            if (GetFailedAnswersForRound(1) == 0)
            {
                return false;
            }

            return true;
        }

    }

    /// <summary>
    /// Best attempt per topic, inside savedData. It is replaced whenever savedData is.
    /// </summary>
    private static List<ScoreEntry> ScoresList
    {
        get => savedData.scoresList;
        set => savedData.scoresList = value;
    }

    /// <summary>
    /// Most recent attempt per topic. The round setters write here.
    /// </summary>
    private static List<ScoreEntry> LastPlayedScoresList
    {
        get => savedData.lastPlayedScoresList;
        set => savedData.lastPlayedScoresList = value;
    }


    /// <summary>
    /// Returns the first entry in list order that is not completed, or null when all are.
    /// </summary>
    private static ScoreEntry FindFirstNotCompleted()
    {
        foreach (ScoreEntry scoreEntry in ScoresList)
        {
            if (scoreEntry.HasCompletedTopic() == false)
            {
                return scoreEntry;
            }
        }
        return null;
    }

    /// <summary>
    /// A topic id that is not in the list is logged as an error and reported as not completed.
    /// </summary>
    public static bool IsCompleted(uint topicID)
    {
        if (SalesVersion && SalesVersionAllTopics)
        {
            return true;
        }
        foreach (ScoreEntry scoreEntry in ScoresList)
        {
            if (scoreEntry.topicID == topicID)
            {
                return scoreEntry.HasCompletedTopic();
            }
        }
        Debug.LogError("topic not found - ID:"+topicID);
        return false;
    }


    /// <summary>
    /// An existing entry only gets its title refreshed, a missing one is created, and the whole
    /// list is then validated. Callers therefore see invalid topics removed and minigames moved to
    /// the end on every call.
    /// </summary>
    public static void AddNewScoreIfDoesNotExist(List<ScoreEntry> list, uint topicID, string topic)
    {
        ScoreEntry scoreEntry = list.Find(delegate (ScoreEntry t)
        {
            return (t.topicID == topicID);
        });

        if (scoreEntry == null)
        {
            // Create new one.

            ScoreEntry newEntry = new ScoreEntry(topicID);
            newEntry.topic = topic;
            list.Add(newEntry);
        }
        else
        {
            scoreEntry.topic = topic;
        }
        ValidateScoreList(list);
    }

    // Also forces minigame topics to the end of the list
    public static void ValidateScoreList(List<ScoreEntry> list)
    {
        // A removed entry does not advance the index, because the next entry shifts into the same
        // slot. A kept entry does.
        int index = 0;
        while (index < list.Count)
        {
            ScoreEntry scoreEntry = list[index];
            if (ComplianceGame.IsTopicValid(scoreEntry.topicID) == false)
            {
                // Remove if not in list
                list.Remove(scoreEntry);
            }
            else
            {
                if (ComplianceGame.IsMinigameTopic(scoreEntry.topicID))
                {
                    // Move to end
                    list.Remove(scoreEntry);
                    list.Insert(list.Count, scoreEntry);
                }
                ++index;
            }
        }
    }

    /// <summary>
    /// Does nothing until questions are loaded. Then it makes sure both lists hold an entry for
    /// every topic, then for the minigame when it applies. A ninja player who has completed every
    /// quiz topic gets the minigame seeded with the unlock marker and copied into the best list.
    /// </summary>
    public static void SetupScoreDataFromTopics()
    {
        if (QuizQuestionsData.AreQuestionsLoaded() == false)
        {
            return;
        }

        for (int i = 0; i < QuizQuestionsData.GetTopicCount(); ++i)
        {
            string topic = QuizQuestionsData.GetCurrentTopicHeading(i);
            uint topicID = QuizQuestionsData.GetTopicID(i);
            AddNewScoreIfDoesNotExist(ScoresList, topicID, topic);
            AddNewScoreIfDoesNotExist(LastPlayedScoresList, topicID, topic);
        }

        if (DoWePlayTheMinigame())
        {
            // Worked out before the minigame entry is added, so it is true only when the list
            // holds exactly the quiz topics: five topics and no minigame entry yet.
            bool finishedLastTopic = (ScoreEntry_CountTopics() == GameDataJSON_Data.GetNumberOfTopics());
            uint topicID = GameDataJSON_Data.data.minigame.topicID;
            string topic = translate.instance.ConvertString("Minigame Name");
            AddNewScoreIfDoesNotExist(ScoresList, topicID, topic);
            AddNewScoreIfDoesNotExist(LastPlayedScoresList, topicID, topic);

            if ((IsNinjaMode()) && finishedLastTopic && addNinjaMinigame)
            {
                bool allTopicsCompleted = (ScoreEntry_CountTopicsCompleted() == GameDataJSON_Data.GetNumberOfTopics());
                if (allTopicsCompleted)
                {
                    ScoreEntry_SetStats_Minigame(topicID, 0, 0, 0, 0, 0, minigameUnlocked);
                    ScoreEntry_UpdateToLastIfBetter(topicID);
                }
            }
        }
    }

    /// <summary>
    /// True while the latest minigame entry still holds the unlock marker, in ninja mode with the
    /// ninja minigame enabled.
    /// </summary>
    public static bool NinjaMinigamePassed()
    {
        if (DoWePlayTheMinigame() && GeneralData.IsNinjaMode() && GeneralData.addNinjaMinigame)
        {
            GeneralData.ScoreEntry score = GeneralData.GetLatestScoreEntryFromTopicID(GameDataJSON_Data.data.minigame.topicID);
            if (score.correctAnswers[1] == minigameUnlocked)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// No minigame without question data, without a minigame definition, when the player may not
    /// play it, or in ninja mode with the ninja minigame disabled.
    /// </summary>
    public static bool DoWePlayTheMinigame()
    {
        if (GameDataJSON_Data.data == null)
        {
            return false;
        }
        if (GameDataJSON_Data.data.minigame == null)
        {
            return false;
        }
        if (GameDataJSON_Data.data.minigame.PlayerNotAllowedToPlayMinigame())
        {
            return false;
        }

        if (!addNinjaMinigame && IsNinjaMode())
        {
            return false;
        }
        return true;
   }

    /// <summary>
    /// Clears every round in both lists. The entries themselves stay, so their topic ids and titles
    /// survive.
    /// </summary>
    public static void ScoreEntry_ResetValues()
    {
        // Since we've wiped topic data they don't have any questions answered in the day/round
        for (int i = 0; i < ScoresList.Count; ++i)
        {
            ScoresList[i].ResetValues();
        }
        for (int i = 0; i < LastPlayedScoresList.Count; ++i)
        {
            LastPlayedScoresList[i].ResetValues();
        }
    }

    public static int GetScoreDataEntryLength()
    {
        return ScoresList.Count;
    }

    /// <summary>
    /// An index past the end gives a placeholder title instead of throwing.
    /// </summary>
    public static string GetScoreEntryTopic(int index)
    {
        if (index < ScoresList.Count)
        {
            return ScoresList[index].topic;
        }
        else
        {
            return "Internal Error";
        }
    }

    public static uint ScoreEntry_GetScoreEntryTopicID(int nTopicIndex)
    {
        if (nTopicIndex < ScoresList.Count)
        {
            return ScoresList[nTopicIndex].topicID;
        }
        return 0;
    }

    /// <summary>
    /// -1 signals an index past the end.
    /// </summary>
    public static int ScoreEntry_GetTotalScore(int nTopicIndex)
    {
        if (nTopicIndex < ScoresList.Count)
        {
            return ScoresList[nTopicIndex].GetTotalScore();
        }
        return -1;
    }

    /// <summary>
    /// A missing topic gives a fresh entry from GetScoreEntryFromTopicID, whose unplayed rounds
    /// total 0.
    /// </summary>
    public static int ScoreEntry_GetTotalScoreByTopicID(uint topicID)
    {
        ScoreEntry scoreEntry = GetScoreEntryFromTopicID(topicID);
        if (scoreEntry != null)
        {
            return scoreEntry.GetTotalScore();
        }
        return 0;
    }

    public static int ScoreEntry_GetTotalStarsByTopicID(uint topicID)
    {
        ScoreEntry scoreEntry = GetScoreEntryFromTopicID(topicID);
        if (scoreEntry != null)
        {
            return scoreEntry.GetStars();
        }
        return 0;
    }

    public static int ScoreEntry_CalculateRealTotalScore(uint topicID)
    {
        // Nudge mode uses only the entry whose id matches the table. Quiz mode ignores topicID and
        // adds every entry. Both paths call GetTotalScore, which can recompute stars as it goes.
        int totalScore = 0;
        if (NudgeData.IsNudgeMode())
        {
            for (int i = 0; i < ScoresList.Count; ++i)
            {
                if (ScoresList[i].topicID == topicID)
                {
                    totalScore += ScoresList[i].GetTotalScore();
                    break; // we've only got one injected in a list
                }
            }
        }
        else
        {
            for (int i = 0; i < ScoresList.Count; ++i)
            {
                // A minigame seeded for ninja mode scores the minigameUnlocked sentinel, which
                // ProgressItem shows as unlocked; it adds nothing to the course total.
                int score = ScoresList[i].GetTotalScore();
                totalScore += (score == minigameUnlocked) ? 0 : score;
            }
        }
        return totalScore;
    }

    public static int ScoreEntry_CalculateMaxScore(uint topicID = 0)
    {
        // Same split as CalculateRealTotalScore, but with GetMaxScore, where a topic that is not
        // completed adds 0.
        int maxScore = 0;
        if (NudgeData.IsNudgeMode())
        {
            for (int i = 0; i < ScoresList.Count; ++i)
            {
                if (ScoresList[i].topicID == topicID)
                {
                    maxScore += ScoresList[i].GetMaxScore();
                    break; // we've only got one injected in a list
                }
            }
        }
        else
        {
            for (int i = 0; i < ScoresList.Count; ++i)
            {
                maxScore += ScoresList[i].GetMaxScore();
            }
        }
        return maxScore;
    }
    // this returns the star count
    public static int ScoreEntryTotalStars(uint topicID)
    {
        // Adds GetStars, which is -1 for entries that were reset and not yet recalculated, so
        // unplayed topics lower the sum.
        int totalStars = 0;
        if (NudgeData.IsNudgeMode())
        {
            for (int i = 0; i < ScoresList.Count; ++i)
            {
                if (ScoresList[i].topicID == topicID)
                {
                    totalStars += ScoresList[i].GetStars();
                    break; // we've only got one injected in a list
                }
            }
        }
        else
        {
            for (int i = 0; i < ScoresList.Count; ++i)
            {
                totalStars += ScoresList[i].GetStars();
            }
        }
        return totalStars;
    }

    public static int ScoreEntry_GetTotalScores(uint topicID)
    {
        // Reaches the same totals as ScoreEntry_CalculateRealTotalScore through the index
        // accessors, and skips the minigame marker the same way.
        int totalScore = 0;
        if (NudgeData.IsNudgeMode())
        {
            for (int i = 0; i < GetScoreDataEntryLength(); ++i)
            {
                if (ScoresList[i].topicID == topicID)
                {
                    totalScore += ScoreEntry_GetTotalScore(i);
                    break; // we've only got one injected in a list
                }
            }
        }
        else
        {
            for (int i = 0; i < GetScoreDataEntryLength(); ++i)
            {
                // As in ScoreEntry_CalculateRealTotalScore, a seeded minigame's sentinel is left out.
                int score = ScoreEntry_GetTotalScore(i);
                totalScore += (score == minigameUnlocked) ? 0 : score;
            }
        }
        return totalScore;
    }

    public static float ScoreEntry_GetTotalTime(int nTopicIndex)
    {
        if (nTopicIndex < ScoresList.Count)
        {
            return ScoresList[nTopicIndex].GetTotalTime();
        }
        return -1;
    }

    public static float ScoreEntry_GetTotalTimes(uint topicID)
    {
        // Nudge mode takes one table's time; otherwise every topic's played rounds are added.
        float totalTime = 0;
        if (NudgeData.IsNudgeMode())
        {
            for (int i = 0; i < GetScoreDataEntryLength(); ++i)
            {
                if (ScoresList[i].topicID == topicID)
                {
                    totalTime += ScoreEntry_GetTotalTime(i);
                    break; // we've only got one injected in a list
                }
            }
        }
        else
        {
            for (int i = 0; i < GetScoreDataEntryLength(); ++i)
            {
                totalTime += ScoreEntry_GetTotalTime(i);
            }
        }
        return totalTime;
    }

    public static float ScoreEntry_GetTime(int nTopicIndex)
    {
        if (nTopicIndex < ScoresList.Count)
        {
            return ScoresList[nTopicIndex].GetTotalTime();
        }
        return -1;
    }

    public static float ScoreEntry_GetTotalTimeByTopicID(uint topicID)
    {
        ScoreEntry scoreEntry = GetScoreEntryFromTopicID(topicID);
        if (scoreEntry != null)
        {
            return scoreEntry.GetTotalTime();
        }
        return 0;
    }

    /// <summary>
    /// Resets only the latest attempt. The best entry in ScoresList stays.
    /// </summary>
    public static void ScoreEntry_ResetLatest(uint topicID)
    {
        ScoreEntry latest = GetLatestScoreEntryFromTopicID(topicID);
        latest.ResetValues();
    }


    /// <summary>
    /// Truncates: 12.3456 seconds gives 12345 ms.
    /// </summary>
    public static int ScoreEntry_GetTotalTimeByTopicIDinMilliseconds(uint topicID)
    {
        ScoreEntry scoreEntry = GetScoreEntryFromTopicID(topicID);
        if (scoreEntry != null)
        {
            return (int)(scoreEntry.GetTotalTime()* 1000);
        }
        return 0;
    }


    /// <summary>
    /// Never returns null. A topic that is not listed gets a fresh entry that is not added to the
    /// list, so changes to it are not kept.
    /// </summary>
    public static ScoreEntry GetScoreEntryFromTopicID(uint topicID)
    {
        if (ScoresList == null)
        {
            return new ScoreEntry();
        }

        for (int i = 0; i < ScoresList.Count; ++i)
        {
            if (ScoresList[i].topicID == topicID)
            {
                return ScoresList[i];
            }
        }
        //Return new empty if we're trying to find a type that does not exist
        return new ScoreEntry(topicID);
    }

    /// <summary>
    /// Round-trips through Newtonsoft JSON, so the copy shares no arrays with the source. The best
    /// entry does not change when the latest one does.
    /// </summary>
    public static T DeepCopy<T>(T obj)
    {
        string json = JsonConvert.SerializeObject(obj);
        return JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>
    /// Stores a copy, not the given object. A topic id that is not in the list changes nothing.
    /// </summary>
    private static void SetScoreEntryForTopicID(uint topicID, ScoreEntry newEntry)
    {
        for (int i = 0; i < ScoresList.Count; ++i)
        {
            if (ScoresList[i].topicID == topicID)
            {
                ScoresList[i] = DeepCopy(newEntry);
                return;
            }
        }
    }

    /// <summary>
    /// Like GetScoreEntryFromTopicID, but for the latest list. A missing topic gives a fresh,
    /// unlisted entry.
    /// </summary>
    public static ScoreEntry GetLatestScoreEntryFromTopicID(uint topicID)
    {
        if (LastPlayedScoresList == null)
        {
            return new ScoreEntry(topicID);
        }
        for (int i = 0; i < LastPlayedScoresList.Count; ++i)
        {
            if (LastPlayedScoresList[i].topicID == topicID)
            {
              return LastPlayedScoresList[i];
            }
        }
        // Return new empty if we're trying to find a type that does not exist
        return new ScoreEntry(topicID);
    }

    /// <summary>
    /// The entry is never null, so an unlisted topic returns the fresh entry's -1 stars, not 0.
    /// </summary>
    public static int GetLatestScore_Stars(uint topicID)
    {
        ScoreEntry scoreEntry = GetLatestScoreEntryFromTopicID(topicID);
        if (scoreEntry != null)
        {
            return scoreEntry.numStars;
        }
        return 0;
    }
    public static int GetScoreEntryStars(int index)
    {
        if (index < ScoresList.Count)
        {
            return ScoresList[index].numStars;
        }
        else
        {
            return 0;
        }
    }

    public static bool ScoreEntry_IsPassed(int index)
    {
        if (index < ScoresList.Count)
        {
            return ScoresList[index].bTopicPassed;
        }
        else
        {
            return false;
        }
    }

    public static bool ScoreEntry_IsCompleted(int index)
    {
        if (index < ScoresList.Count)
        {
            return ScoresList[index].bTopicCompleted;
        }
        else
        {
            return false;
        }
    }

    public static bool ScoreEntry_IsPassed_BytopicID(uint topicID)
    {
        ScoreEntry scoreEntry = GetScoreEntryFromTopicID(topicID);
        if (scoreEntry != null)
        {
            return scoreEntry.bTopicPassed;
        }
        return false;
    }

    /// <summary>
    /// Errors, such as the entry constructor failing without question data, are logged and give 0.
    /// </summary>
    public static int GetScoreEntryStars_BytopicID(uint topicID)
    {
        try
        {
            ScoreEntry scoreEntry = GetScoreEntryFromTopicID(topicID);
            if (scoreEntry != null)
            {
                return scoreEntry.numStars;
            }
            return 0;
        }
        catch (Exception ex)
        {
            Debug.LogError("GetScoreEntryStars_BytopicID - " + ex.Message);
        }
        return 0;
    }

    // Used when finished a course and saved to server
    public static string GetExtraTopicDataJSON(uint topicID)
    {
        // JsonUtility writes the best entry's public fields as indented JSON.
        ScoreEntry scoreEntry = GetScoreEntryFromTopicID(topicID);
        return JsonUtility.ToJson(scoreEntry, true);
    }

    public static bool ScoreEntry_HasStarted(int index)
    {
        if (index < ScoresList.Count)
        {
            if (ScoresList[index].HasStartedRound())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts every list entry, the minigame included.
    /// </summary>
    public static int ScoreEntry_CountTopicsPassed()
    {
        int count = 0;
        for (int i = 0; i < ScoresList.Count; ++i)
        {
            if (ScoreEntry_IsPassed(i))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Only offline or sales builds change anything. Rounds 1 and 2 get one correct answer each so
    /// the -1 completion checks pass, and both flags are set to pass.
    /// </summary>
    public static void PassAllTopics(bool pass)
    {
        for (int i = 0; i < ScoresList.Count; ++i)
        {
            /// for testing when all topics are pass.
            if (devVersion_NoInternet || SalesVersion)
            {
                ScoresList[i].bTopicPassed = pass;
                ScoresList[i].bTopicCompleted = pass;
                ScoresList[i].correctAnswers[0] = 1;
                ScoresList[i].correctAnswers[1] = 1;
            }
        }
    }


    /// <summary>
    /// Counts every listed entry, so a minigame entry counts as a topic here and in
    /// ScoreEntry_CountTopics.
    /// </summary>
    public static int ScoreEntry_CountTopicsCompleted()
    {
        int count = 0;
        for (int i = 0; i < ScoresList.Count; ++i)
        {
            if (ScoresList[i].HasCompletedTopic())
            {
                count++;
            }
        }
        return count;
    }

    public static int ScoreEntry_CountTopics()
    {
        return ScoresList.Count;
    }

    /// <summary>
    /// Topics not yet completed are ignored, so an empty or untouched list returns true.
    /// </summary>
    public static bool ScoreEntry_HaveAllPlayedPassed()
    {
        for (int i = 0; i < ScoresList.Count; ++i)
        {
            if (ScoresList[i].HasCompletedTopic())
            {
                if (ScoreEntry_IsPassed(i) == false)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Dispatches on topic kind. Nudge entries keep their values, quiz topics recompute from their
    /// round thresholds, and minigames re-apply their star rules.
    /// </summary>
    public static void ScoreEntry_RecalculateAllValues()
    {
        foreach (ScoreEntry scoreEntry in ScoresList)
        {
            uint topicID = scoreEntry.topicID;
            if (ComplianceGame.IsNudge(topicID))
            {
                scoreEntry.RecalculateNudgeScores();
            }
            else if (ComplianceGame.IsMinigameTopic(topicID) == false)
            {
                QD_Topic topic = QuizQuestionsData.GetTopicFromTopicID(scoreEntry.topicID);
                scoreEntry.RecalculateRoundData(topic);
            }
            else
            {
                scoreEntry.RecalculateMinigameScores();
            }
        }
    }

    /// <summary>
    /// This calculates the score obtained from how fast the player answers menu questions
    /// </summary>
    public static int MinigameQuestionTimeToScore(float timerRatio)
    {
        // Turns a time ratio into a bonus from round 4's settings. 0.1 gives timeAddScore[0], 0.3
        // gives [1], 0.7 gives [2], and 1.0 or more, or a negative ratio, gives 0.
        int result = 0;

        if (timerRatio >= 0)
        {
            if (timerRatio < 0.25f)
            {
                result = ScoreSystem.scoreValues.round[3].timeAddScore[0];
            }
            else if (timerRatio < 0.5f)
            {
                result = ScoreSystem.scoreValues.round[3].timeAddScore[1];
            }
            else if (timerRatio < 1.0f)
            {
                result = ScoreSystem.scoreValues.round[3].timeAddScore[2];

            }
        }
        return result;
    }

    /// <summary>
    /// Writes into the latest entry. Exceptions are logged under the minigame setter's name.
    /// </summary>
    public static void ScoreEntrySetStatsNudge(uint topicID, int score, int maxScore, bool correct, bool add = true)
    {
        try
        {
            ScoreEntry scoreEntry = GetLatestScoreEntryFromTopicID(topicID);
            if (scoreEntry != null)
            {
                scoreEntry.ForceRoundDataNudges(score, maxScore, correct, add);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("ScoreEntry_SetStats_Minigame " + ex.Message);
        }
    }

    /// <summary>
    /// Writes into the latest entry, and errors are logged, not thrown.
    /// </summary>
    public static void ScoreEntry_SetStats_Minigame(uint topicID, int roundScore, int correctAnswers, int wrongAnswers, int timeOutAnswers, float roundTime, int supplimental)
    {
        try
        {
            ScoreEntry scoreEntry = GetLatestScoreEntryFromTopicID(topicID);
            if (scoreEntry != null)
            {
                scoreEntry.ForceRoundData_Minigame(roundScore, correctAnswers, wrongAnswers, timeOutAnswers, roundTime, supplimental);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("ScoreEntry_SetStats_Minigame " + ex.Message);
        }
    }

    /// <summary>
    /// This method takes don't-know before timeout, while ForceRoundData takes timeout before
    /// don't-know; the call below swaps them to match.
    /// </summary>
    public static void ScoreEntry_SetStats(QD_Topic topic, int round, int correctAnswers, int wrongAnswers, int dontKnowAnswers, int timeOutAnswers, int roundScore, float roundTime)
    {
        try
        {
            ScoreEntry scoreEntry = GetLatestScoreEntryFromTopicID(topic.topicID);
            if (scoreEntry != null)
            {
                scoreEntry.ForceRoundData(topic, round, roundScore, correctAnswers, wrongAnswers, timeOutAnswers, dontKnowAnswers, roundTime);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("ScoreEntry_SetStats " + ex.Message);
        }
    }

    /// <summary>
    /// Writing round index 2 with correct -1 marks round 3 unplayed, and stars and completion are
    /// recomputed. A null entry is logged, and the exception that follows is caught below.
    /// </summary>
    public static void ScoreEntry_WipeLatestRound3Scores(QD_Topic topic)
    {
        try
        {
            ScoreEntry latest = GetLatestScoreEntryFromTopicID(topic.topicID);
            if (latest == null)
            {
                Debug.LogError("Ls == null");
            }
            latest.ForceRoundData(topic, 2, 0, -1, 0, 0, 0, 0.0f);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error in ScoreEntry_WipeLatestRound3Scores - " + ex.Message);
        }
    }

    /// <summary>
    /// The latest attempt is copied into the best list when forced, when the best is empty (score 0
    /// and time 0), when it scores more, or when it scores the same in less time. Best 900 in 120 s
    /// and latest 900 in 100 s: the latest is copied. Reading the totals can recompute stars.
    /// </summary>
    public static void ScoreEntry_UpdateToLastIfBetter(uint topicID, bool force = false)
    {
        try
        {
            ScoreEntry latest = GetLatestScoreEntryFromTopicID(topicID);
            ScoreEntry best = GetScoreEntryFromTopicID(topicID);

            int lastScore = latest.GetTotalScore();
            float lastTime = latest.GetTotalTime();
            int bestScore = best.GetTotalScore();
            float bestTime = best.GetTotalTime();

            if (force || (bestScore == 0 && bestTime == 0.0f))
            {
                SetScoreEntryForTopicID(topicID, latest);
            }
            else
            {
                if ((lastScore > bestScore) || (lastScore == bestScore && lastTime < bestTime))
                {
                    SetScoreEntryForTopicID(topicID, latest);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.Log("ScoreEntry_UpdateToLastIfBetter - " + ex.Message);
        }
    }

    /// <summary>
    /// Works in whole hundredths of a second. 3725.5 s is 372550: 1 hour, 2 minutes, 5 seconds and
    /// 50, giving "01:02:05.50". Under an hour, 75.25 s gives "01:15.25".
    /// </summary>
    public static string FormatSeconds(float elapsed)
    {
        int l_centiseconds = (int)(elapsed * 100);
        int hours = l_centiseconds / 360000;
        int minutes = (l_centiseconds / (60 * 100)) % 60;
        int seconds = (l_centiseconds % (60 * 100)) / 100;
        int centiseconds = (l_centiseconds % 100);


        if (hours > 0)
        {
            return string.Format("{0:00}:{1:00}:{2:00}.{3:00}", hours, minutes, seconds, centiseconds);
        }
        else
        {
            return string.Format("{0:00}:{1:00}.{2:00}", minutes, seconds, centiseconds);
        }
    }



    /// <summary>
    /// Hands out the entry's own array. The entry is never null, so the fallback branch is not
    /// reached.
    /// </summary>
    public static void ScoreEntry_GetCalculatedAdjustedPercentages(uint topicID, out float[] adjustedPercentage)
    {
        ScoreEntry scoreEntry = GetScoreEntryFromTopicID(topicID);
        if (scoreEntry != null)
        {
            scoreEntry.GetCalculatedAdjustedPercentages(out adjustedPercentage);
        }
        else
        {
            adjustedPercentage = new float[2];
        }
    }

    // For a given topic - return score for all rounds
    public static float ScoreEntry_GetCalculatedAdjustedPercentages(uint topicID)
    {
        // Adds both rounds' adjusted percentages into one course-weighted percentage, e.g. about
        // 30 + 45.7 = 75.7.
        ScoreEntry scoreEntry = GetScoreEntryFromTopicID(topicID);
        if (scoreEntry != null)
        {
            float[] adjustedPercentage;
            scoreEntry.GetCalculatedAdjustedPercentages(out adjustedPercentage);
            return adjustedPercentage[0] + adjustedPercentage[1];
        }
        return 0;
    }

    /// <summary>
    /// Reads the latest list by index. Past the end it gives three zeros.
    /// </summary>
    public static void ScoreEntry_GetLastRoundScores(int index, out int[] roundScores)
    {
        if (index < LastPlayedScoresList.Count)
        {
            LastPlayedScoresList[index].GetRoundScores(out roundScores);
        }
        else
        {
            roundScores = new int[3];
        }
    }
    /// <summary>
    /// All three rounds added, round 3 included.
    /// </summary>
    public static int ScoreEntry_GetLastRoundScores(int index)
    {
        if (index < LastPlayedScoresList.Count)
        {
            int[] roundScores;
            LastPlayedScoresList[index].GetRoundScores(out roundScores);
            return roundScores[0] + roundScores[1] + roundScores[2];
        }
        return 0;
    }

    /// <summary>
    /// Past the end these give zero arrays, not the -1 markers for unplayed rounds.
    /// </summary>
    public static void ScoreEntry_GetRoundCorrectAnswers(int topicIndex, out int[] correctAnswers)
    {
        if (topicIndex < ScoresList.Count)
        {
            ScoresList[topicIndex].GetRoundCorrectAnswers(out correctAnswers);
        }
        else
        {
            correctAnswers = new int[3];
        }
    }

    public static void ScoreEntry_GetRoundAskedQuestions(int topicIndex, out int[] askedQuestions)
    {
        if (topicIndex < ScoresList.Count)
        {
            ScoresList[topicIndex].GetRoundAskedQuestions(out askedQuestions);
        }
        else
        {
            askedQuestions = new int[3];
        }
    }

    public static void ScoreEntry_GetWrongAndTimeoutAnswersForRound(int topicIndex, out int[] wrondandtimeout)
    {
        if (topicIndex < ScoresList.Count)
        {
            ScoresList[topicIndex].GetWrongAndTimeoutAnswersForRounds(out wrondandtimeout);
        }
        else
        {
            wrondandtimeout = new int[3];
        }
    }

    public static int ScoreEntry_GetWrongAndTimeoutScore(int topicIndex, int nRound, int scoreForWrong, int scoreForTimeout)
    {
        if (topicIndex < ScoresList.Count)
        {
            // Only returning the mitigation (aka wrong and timeout) score for times taken. No dont knows too
            return ScoresList[topicIndex].GetWrongAndTimeoutAnswersForRounds_Scores(nRound, scoreForWrong, scoreForTimeout);
        }
        return -1;
    }

    public static int ScoreEntry_GetDontKnowAnswers(int topicIndex, int nRound)
    {
        if (topicIndex < ScoresList.Count)
        {
            return ScoresList[topicIndex].GetDontKnowAnswers(nRound);
        }
        return -1;
    }



    // Topic answers information
    private static List<List<QuizQuestionsGame.AnswerResult>> singleTopicStats_quiz = null;
    /// <summary>
    /// Nudge mode stores the answer lists in savedData.nudge, so they are saved. Quiz mode keeps
    /// them in a static field for this run only.
    /// </summary>
    public static List<List<QuizQuestionsGame.AnswerResult>> singleTopicStats
    {
        get => (NudgeData.IsNudgeMode()) ? savedData.nudge.singleTopicStats : singleTopicStats_quiz;
        set
        {
            if (NudgeData.IsNudgeMode())
            {
                savedData.nudge.singleTopicStats = value;
            }
            else
            {
                singleTopicStats_quiz = value;
            }
        }
    }

    // if round == 3 then we're adding another day
    public static void ScoreEntry_SetTopicAnswersInfo(List<QuizQuestionsGame.AnswerResult> answersArray, int round, int day)
    {
        // Used for nudge days. Each call adds one list, and round and day do not choose a slot.
        if (singleTopicStats == null)
        {
            singleTopicStats = new List<List<QuizQuestionsGame.AnswerResult>>();
        }
        singleTopicStats.Add(answersArray);
    }

    public static void ScoreEntry_SetTopicAnswersInfo(List<QuizQuestionsGame.AnswerResult> answersArray, int round)
    {
        // Quiz rounds need three slots. A missing list, or one with fewer than three entries, is
        // replaced with three nulls before the round's slot is set.
        if (singleTopicStats == null || singleTopicStats.Count < 3)
        {
            singleTopicStats = new List<List<QuizQuestionsGame.AnswerResult>>();
            for (int i = 0; i < 3; ++i)
            {
                singleTopicStats.Add(null);
            }
        }
        singleTopicStats[round] = answersArray;
    }

    public static List<QuizQuestionsGame.AnswerResult> ScoreEntry_GetTopicAnswersInfo(int round)
    {
        // A round beyond the list gives an empty list. A slot never filled returns null.
        if ((round >= singleTopicStats.Count))
        {
            return new List<QuizQuestionsGame.AnswerResult>(QuizQuestionsData.MaxQuestionsPerRound);
        }
        return singleTopicStats[round];
    }

    public static List<List<QuizQuestionsGame.AnswerResult>> ScoreEntry_GetTopicAnswers()
    {
        return singleTopicStats;
    }

    // Update Handling

    public static bool SendToServer_Error = false;
    /// <summary>
    /// ProcessServerData sets these: the code is -1 when no response came back.
    /// </summary>
    public static int SendToServer_ErrorCode = 0;

    public static string SendToServer_ErrorMessage = string.Empty;

    /// <summary>
    /// Last status from the score send path. UpdateHandler_IsError tests it, and starting a resend
    /// sets it back to OK.
    /// </summary>
    public static int lastErrorCode = Reply_OK;
    public static string lastErrorMessage;

    /// <summary>
    /// One pending send record per topic id. A new send for a topic replaces the previous record.
    /// </summary>
    private static Dictionary<uint, SendData> sentScores = new Dictionary<uint, SendData>();

    /// <summary>
    /// The topic must already be in sentScores, because UpdateHandler_GotResult indexes it
    /// directly; UpdateHandle_SendActualData ensures that. Offline, sales and unreachable cases
    /// mark the record done without sending, so it is not resent. A null Public_id sends nothing
    /// and leaves the record pending.
    /// </summary>
    public static void SendToServer_Leaderboard(uint topicID, SendData sd)
    {
        if (SalesVersion || SalesVersion_Login || devVersion_NoInternet)
        {
            UpdateHandler_GotResult(topicID);
            return;
        }

        if (PingAPI.CannotReachE3Servers())
        {
            UpdateHandler_GotResult(topicID);
            return;
        }

        string url;
        if (NudgeData.IsNudgeMode())
        {
            url = NudgeScore_URL;
            HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Put, ProcessServerData);
            if (request != null)
            {
                if ((serverRegistrationData != null) && (Public_id != null))
                {
                    request.Tag = topicID;
                    request.SetHeader("Content-Type", "application/json; charset=UTF-8");
                    request.AddField("public_id", Public_id);
                    request.AddField("score", sd.nScore.ToString());
                    request.AddField("stars", sd.starCount.ToString());
                    request.AddField("table", topicID.ToString());

                    request.Send();
                }
            }
        }
        else
        {
            // Topic 0 goes to the overall score endpoint, without topic id, stars or topic stats.
            // Other topics go to the topic score endpoint.
            url = (topicID == 0) ? HighScore_URL : TopicScore_URL;

            HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Put, ProcessServerData);
            if (request != null)
            {
                if ((serverRegistrationData != null) && (Public_id != null))
                {
                    request.Tag = topicID;
                    request.SetHeader("Content-Type", "application/json; charset=UTF-8");
                    request.AddField("public_id", Public_id);
                    if (topicID != 0)
                    {
                        request.AddField("topic_id", topicID.ToString());
                    }
                    request.AddField("score", sd.nScore.ToString());
                    request.AddField("app_duration", sd.nTime.ToString());
                    request.AddField("passed", sd.bPassed.ToString());
                    request.AddField("ninja", sd.bNinja.ToString());
                    if (topicID != 0)
                    {
                        request.AddField("star_count", sd.starCount.ToString());
                        request.AddField("topic_stats", sd.extraJSONData);
                    }
                    request.Send();
                }
            }
        }
    }

    private static void ErrorMessage(string error)
    {
        Debug.LogError(error);
    }

    /// <summary>
    /// What a failed request shows: its exception's message, or its state when it carries none, as a
    /// time-out or an abort does.
    /// </summary>
    public static string RequestFailure(HTTPRequest request)
    {
        return request.Exception != null ? request.Exception.Message : request.State.ToString();
    }

    /// <summary>
    /// Any reply marks the record as answered, and only a success also marks it retried. The tag is
    /// the boxed uint topic id, so the (uint) unboxing works. SendToServer_Error ends false only on
    /// success.
    /// </summary>
    static void ProcessServerData(HTTPRequest request, HTTPResponse response)
    {
        SendToServer_ErrorMessage = (request.Exception != null) ? request.Exception.Message : string.Empty;
        if (response != null)
        {
            SendToServer_ErrorCode = response.StatusCode;
        }
        else
        {
            SendToServer_ErrorCode = -1;
        }

        if (request.Tag != null)
        {
            UpdateHandler_GotResult((uint)request.Tag);
        }
        if (response != null)
        {
            UpdateHandler_SentError(response.StatusCode, response.Message);
        }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log("Request Finished Successfully!\n" + response.DataAsText + "\n Response Code: " + response.StatusCode);
                SendToServer_Error = true;
                if (response.IsSuccess)
                {
                    SendToServer_Error = false;
                    if (request.Tag != null)
                    {
                        UpdateHandler_SentOK((uint)request.Tag);
                    }
                }
                else
                {
                    SendToServer_Error = true;
                    // 401, 403 and 450 are logged as signed out; any other failure is logged with
                    // its code and message.
                    if (response.StatusCode == Reply_UNAUTHORIZED || response.StatusCode == 403 || response.StatusCode == 450)
                    {
                        ErrorMessage(translate.instance.ConvertString("You appear not to be logged in. You will be asked to log in again.") + " " + translate.instance.ConvertString("(Code : ") + response.StatusCode + ")");
                    }
                    else
                    {
                        ErrorMessage(translate.instance.ConvertString("An error occured.") + " " + response.Message + " " + translate.instance.ConvertString("Code : ") + " " + response.StatusCode + ")");
                    }
                }
                UpdateHandler_SentError(response.StatusCode, response.Message);
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                SendToServer_Error = true;
                string errorDetails = string.Empty;
                if (request != null && request.Exception != null)
                {
                    if (request.Exception.Message != null)
                    {
                        errorDetails = errorDetails + "Error Message:<" + request.Exception.Message + ">";
                    }
                    if (request.Exception.StackTrace != null)
                    {
                        errorDetails = errorDetails + "Stack Track:<" + request.Exception.StackTrace + ">";
                    }
                }
                Debug.LogError("ProcessServerData Request Finished with Error! " + errorDetails + " State:" + request.State.ToString() + " URI:" + request.Uri);
                UpdateHandler_SentError(SendToServer_ErrorCode, SendToServer_ErrorMessage);
                break;
        }
    }

    /// <summary>
    /// Offline builds count the result as sent. Otherwise the flag is cleared, both error records
    /// are set back to OK, and a POST is sent with the overall score, the play time truncated to
    /// whole seconds, passed and ninja. A failure while building it is recorded as status 300.
    /// </summary>
    public static void PassFailData_SendResult()
    {
        if (DontAccessInternet())
        {
            passFailDataSentOK = true;
            return;
        }

        passFailDataSentOK = false;
        UpdateHandler_SentError(Reply_OK, string.Empty);
        PassFail_SentError(Reply_OK, string.Empty);
        string url = PassFail_URL;

        try
        {
            HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Post, ProcessPassFailResponse);
            if (request != null)
            {
                if ((serverRegistrationData != null) && (Public_id != null))
                {
                    request.AddField("public_id", Public_id);
                }
                request.AddField("score", ScoreEntry_CalculateRealTotalScore(0).ToString());
                request.AddField("app_duration", ((int)(PlayTime_GetTime())).ToString());
                request.AddField("passed", ComplianceGame.HasPlayerPassedAllTopics().ToString());
                if (ComplianceGame.HasPlayerPassedAllTopics())
                {
                    GeneralData.passFail.fromServer.course_passed = true; // HACK until we get the "NEW" score
                }
                request.AddField("ninja", GeneralData.IsNinjaMode().ToString());
                request.Send();
            }
        }
        catch (Exception ex)
        {
            PassFail_SentError(300, ex.Message);
        }
    }

    /// <summary>
    /// The code and message are always stored, but only a code that IsStatusAnError rejects is
    /// logged.
    /// </summary>
    public static void PassFail_SentError(int StatusCode, string errorMessage)
    {
        passFailData_lastError_StatusCode = StatusCode;
        passFailData_lastErrorMessage = errorMessage;
        if (IsStatusAnError(passFailData_lastError_StatusCode))
        {
            Debug.LogError("Status code " + StatusCode + " Msg:" + errorMessage);
        }
    }

    /// <summary>
    /// Only 200 and 304 mark the result as sent. Every other outcome, including an exception here,
    /// leaves it unsent and stores a code, using 300 when there is no response.
    /// </summary>
    static void ProcessPassFailResponse(HTTPRequest request, HTTPResponse response)
    {
        try
        {
            SendToServer_ErrorMessage = (request.Exception != null) ? request.Exception.Message : string.Empty;
            if (response != null)
            {
                SendToServer_ErrorCode = response.StatusCode;
                PassFail_SentError(response.StatusCode, response.Message);
            }
            else
            {
                // A missing response is stored as code 200 with "Unknown error" until the state
                // switch below changes it.
                SendToServer_ErrorCode = Reply_OK;
                PassFail_SentError(SendToServer_ErrorCode, "Unknown error");
            }

            switch (request.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    if (response != null)
                    {
                        if (response.StatusCode == Reply_OK || response.StatusCode == Reply_NO_CHANGE)
                        {
                            passFailDataSentOK = true;
                            PassFail_SentError(response.StatusCode, response.Message);
                        }
                        else
                        {
                            passFailDataSentOK = false;
                            Debug.LogError("Request Error!\n" + response.DataAsText + "\n Response Code: " + response.StatusCode + " Message:" + response.Message);
                            PassFail_SentError(response.StatusCode, response.Message);
                        }

                    }
                    else
                    {
                        passFailDataSentOK = false;
                        PassFail_SentError(300, "Unknown error");
                    }
                    break;

                // Failed to establish a secure connection
                case HTTPRequestStates.Error:
                // Processing the request was aborted.
                case HTTPRequestStates.Aborted:
                // Connecting to the server timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                // Processing the request timed out. - We can't do anything in the response that is a timeout,
                case HTTPRequestStates.TimedOut:
                    passFailDataSentOK = false;
                    if (response != null)
                    {
                        PassFail_SentError(response.StatusCode, response.Message);
                    }
                    else
                    {
                        PassFail_SentError(300, "Unknown error");
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            PassFail_SentError(300, ex.Message);
            passFailDataSentOK = false;
        }
    }

    public static void PassFail_Reset()
    {
        passFailDataSentOK = false;
    }

    /// <summary>
    /// Offline builds always report success.
    /// </summary>
    public static bool PassFail_SentOK()
    {
        if (DontAccessInternet())
        {
            return true;
        }

        return (passFailDataSentOK);
    }

    public static bool PassFail_IsError()
    {
        return IsStatusAnError(passFailData_lastError_StatusCode);
    }

    /// <summary>
    /// Offline builds never report an error. Otherwise any 2xx or 304 is fine: 204 gives false, and
    /// 300 or 404 give true.
    /// </summary>
    public static bool IsStatusAnError(int statusCode)
    {
        if (DontAccessInternet())
        {
            return false;
        }

        if (((statusCode >= 200) && (statusCode <= 299)) || (statusCode == Reply_NO_CHANGE))
        // 200 = OK, 304 - Not Modified
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    /// <summary>
    /// Always returns true. recieved shows whether parsing worked, and a failed parse keeps the
    /// previous fromServer.
    /// </summary>
    public static bool PassFail_DecodeQueryPayload(string jsonString)
    {
        try
        {
            passFail.fromServer = JsonConvert.DeserializeObject<PassFailQuery>(jsonString);
            passFail.recieved = true;
        }
        catch (Exception ex)
        {
            Debug.LogError("PassFail_DecodeQueryPayload " + ex.Message);
            passFail.recieved = false;
        }
        return true;
    }

    /// <summary>
    /// GET of the session for the current public id, with caching disabled. Nothing is sent while
    /// registration data is null.
    /// </summary>
    public static void RequestServerProgressData(OnRequestFinishedDelegate callback)
    {
        UV.Url url = PlayerSessionURL;
        url += "/" + GeneralData.Public_id;

        Debug.Log(url);

        if (GeneralData.serverRegistrationData == null)
        {
            Debug.LogError("Oops - GeneralData.srd is null, GetServerQuestionsData skipped");
            return;
        }

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, callback);
        if (request != null)
        {
            request.DisableCache = true;
            request.Send();
        }
    }

    /// <summary>
    /// Starts a blank record. The Public_id setter is not involved.
    /// </summary>
    public static void ResetPlayerSession()
    {
        savedData = new GeneralData_SavedData("ResetPlayerSession");
    }

    /// <summary>
    /// After merging, a Continue state that was not earned in this run becomes WelcomeBack.
    /// </summary>
    public static void ProcessPlayerSession(string dataAsText)
    {
        ProcessPlayerSessionSave(dataAsText);
        WelcomeBackUnlessATopicWasCompletedThisRun();
    }

    /// <summary>
    /// Merge rules: a device without question data takes the server copy. A server copy without
    /// timestamp is ignored. A local copy without timestamp is replaced. Otherwise the later
    /// timestamp wins, and a tie keeps the local copy. A timestamp that fails to parse keeps the
    /// local copy.
    /// </summary>
    public static void ProcessPlayerSessionSave(string dataAsText)
    {
     GeneralData_SavedData server = new GeneralData_SavedData("ProcessPlayerSession");
        JsonUtility.FromJsonOverwrite(dataAsText, server);
        if (server != null)
        {
            if (savedData.shuffledQuestionsData == null)
            {
                // There is no local data at all regarding questions, so we use it
                GeneralData.savedData = server;
            }
            else
            {
                if (server.dateTimeSaved == string.Empty)
                {
                    Debug.LogError("Server returned old time format data");
                    return;
                }

                if (GeneralData.savedData.dateTimeSaved == string.Empty)
                {
                    if (IsWebGLBuild)
                    {
                        Debug.Log("Using Server saved data for WebGL build");
                    }
                    else
                    {
                        Debug.LogWarning("savedData.dateTimeSaved == empty.  First time on device but played before?");
                    }
                    GeneralData.savedData = server;
                    return;
                }

                // Server has a save record that is newer than us ask them what we should do
                try
                {
                    DateTime serverSaved = System.DateTime.ParseExact(server.dateTimeSaved, "O", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
                    DateTime localSaved = System.DateTime.ParseExact(GeneralData.savedData.dateTimeSaved, "O", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
                    int result = DateTime.Compare(serverSaved, localSaved);
                    // A positive compare means the server copy was saved later than the local one.
                    if (result > 0)  // current time is greater than server time
                    {
                        Debug.LogError("Using server saveData as server time is " + server.dateTimeSaved + " and local is " + GeneralData.savedData.dateTimeSaved);
                        GeneralData.savedData = server;
                    }
                    else
                    {
                        Debug.LogError("Using local saveData as server time is " + server.dateTimeSaved + " and local is " + GeneralData.savedData.dateTimeSaved);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("ProcessPlayerSession Exception :" + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Order: reload score values and push the current total, ensure entries exist, recompute every
    /// entry, move to the next topic, restore the avatar, then repair the high-score row.
    /// </summary>
    public static void RecalculateEverythingFromScoreValues()
    {
        ScoreSystem.scoreValues.InitialiseScores();
        // Reset the total scores
        int totalScore = ScoreEntry_GetTotalScores(0);
        ScoreSystem.ForceScoreAfterLoad(totalScore);

        SetupScoreDataFromTopics();
        ScoreEntry_RecalculateAllValues();
        QuizQuestionsData.CalculateNextTopicIndex();
        ComplianceGame.RecalcualteNextTopicID();
        if (AvatarNameMapping.Instance)
        {
            AvatarSprite_global = AvatarNameMapping.Instance.FindSpriteFromName(GeneralData.savedData.avatarSprite);
        }
        UpdateHighScore();
    }

    /// <summary>
    /// Nudge mode has no overall table. Otherwise, if the player's row in table 0 differs from the
    /// computed total, it is written again with the force flag.
    /// </summary>
    public static void UpdateHighScore()
    {
        if (NudgeData.IsNudgeMode())
        {
            // no high scores.
            return;
        }
        // Possible error checking to see that the high score = max at table 0
        // If its already in the high scores, then this will recorrect the high score.
        // Mostly useful if we've changed the algorithm for how high scores are calculated
        // We have to allow this because of how 'Wipe Progress' works
        // It zero's all the scores for the day/round/topic but leaves the score entry

        // Not sure we need to do this now that everything is ok
        LeaderboardScores scoreTable = Leaderboards.GetLeaderboardFromTopicID(0);
        LeaderboardScores.ScoreEntry myScore = null;
        if (scoreTable != null)
        {
            scoreTable.FindMyScore(GeneralData.Public_id, out myScore);
        }

        if (myScore != null)
        {
            int calculatedscore = GeneralData.ScoreEntry_CalculateRealTotalScore(0);
            if (myScore.score != calculatedscore)
            {
                Debug.LogError("Score mismatch - calculated " + calculatedscore + " high score table " + myScore.score);
                Leaderboards.AddMyGlobalScore(0, calculatedscore, ScoreEntryTotalStars(0), ScoreEntry_GetTotalTimes(0), true);
            }
        }
    }

    /// <summary>
    /// Stamps the current time and serializes savedData with JsonUtility. This is the timestamp
    /// ProcessPlayerSessionSave later compares.
    /// </summary>
    public static string PlayerSessionToString()
    {
        GeneralData.SaveAvatarData();
        savedData.dateTimeSaved = System.DateTime.Now.ToString("O");
        return JsonUtility.ToJson(GeneralData.savedData);
    }

    /// <summary>
    /// Kept in savedData, so it is saved and synced with it and restarts when the record is
    /// replaced.
    /// </summary>
    private static float PlayTime_playtime
    {
        get => savedData.PlayTime_lastPlaytime;
        set => savedData.PlayTime_lastPlaytime = value;
    }

    public static float PlayTime_GetTime()
    {
        return PlayTime_playtime;
    }

    private static float PlayTime_playtime_focused
    {
        get => savedData.PlayTime_lastPlaytime_focused;
        set => savedData.PlayTime_lastPlaytime_focused = value;
    }

    public static float PlayTime_GetTime_focused()
    {
        return PlayTime_playtime_focused;
    }

    /// <summary>
    /// Offline builds and unreachable servers call the callback at once, before this method
    /// returns. Otherwise it runs from OnGotQuestionsVersion.
    /// </summary>
    public static void CheckForVersionOfServerQuestions(NewerVersionCallback callback = null)
    {
        newerVersionCallback = callback;
        if (DontAccessInternet())
        {
            if (newerVersionCallback != null)
            {
                newerVersionCallback();
            }
            return;
        }

        if (PingAPI.CannotReachE3Servers())
        {
            Debug.LogWarning("CheckForVersionOfServerQuestions - no internet");
            if (newerVersionCallback != null)
            {
                newerVersionCallback();

            }
            return;
        }

        string url = QuestionsURL + "/version/" + Public_id;
        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, OnGotQuestionsVersion);
        request.Send();
    }

    /// <summary>
    /// Only a 200 or 304 reply with a body refreshes the server version and re-checks the app
    /// version. The stored callback runs after every outcome.
    /// </summary>
    static void OnGotQuestionsVersion(HTTPRequest originalRequest, HTTPResponse response)
    {
        switch (originalRequest.State)
        {
            case HTTPRequestStates.Finished:
                {
                    if (response == null)
                    {
                        Debug.LogError("response == null");
                    }
                    else if (response.StatusCode == Reply_OK || response.StatusCode == Reply_NO_CHANGE)
                    {
                        if (response.DataAsText != null)
                        {
                            Debug.Log(response.DataAsText);
                            try
                            {
                                serverQuestionDataVersion = new ServerVersionInfo();
                                JsonUtility.FromJsonOverwrite(response.DataAsText, serverQuestionDataVersion);
                                Instance.CheckLatestVersion();
                            }
                            catch (Exception ex)
                            {
                                Debug.LogError("OnGotQuestionsVersion error " + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("OnGotQuestionsVersion state Code " + response.StatusCode);
                    }
                }
                break;

            default:
                if (originalRequest != null)
                {
                    if (originalRequest.Exception != null)
                    {
                        Debug.LogError("originalRequest.State=" + originalRequest.State + "Msg :" + originalRequest.Exception.Message);
                    }
                    else
                    {
                        Debug.LogError("originalRequest.State=" + originalRequest.State + " Msg: is null");
                    }
                }
                else
                {
                    Debug.LogError("originalRequest==null");
                }
                break;
        }
        if (newerVersionCallback != null)
        {
            newerVersionCallback();
        }
    }

    /// <summary>
    /// True only when the server's version number is higher than the loaded one, e.g. 12 locally
    /// and 13 on the server. Offline builds never report newer data.
    /// </summary>
    public static bool IsServerQuestionDataNewer()
    {
        if (GameDataJSON_Data.data == null)
        {
            return false;
        }
        if (serverQuestionDataVersion == null)
        {
            return false;
        }
        if (DontAccessInternet())
        {
            return false;
        }
        if (GameDataJSON_Data.data.version < serverQuestionDataVersion.version)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Newtonsoft populate with Replace, so lists and nested objects in the JSON replace the
    /// existing ones instead of being merged into them.
    /// </summary>
    public static void FromJsonOverwrite_NJ(string serverData, object data)
    {
        JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DefaultValueHandling = DefaultValueHandling.Populate
        };
        JsonConvert.PopulateObject(serverData, data, settings);
    }

    public static void FromJsonOverwrite(string serverData, object data)
    {
        FromJsonOverwrite_NJ(serverData, data);
    }

    /// <summary>
    /// The new data is loaded first, then the app version is checked. When an update is required,
    /// topics are not rebuilt and false is returned.
    /// </summary>
    public static bool DecodeServerJsonToQuestions(string serverData)
    {
        GameDataJSON_Data.DataFromJson(serverData);
        if (Instance.CheckLatestVersion())
        {
            return false;
        }
        CreateTopics(1);
        return true;
    }

    /// <summary>
    /// Replaces the saved shuffle with a new one for the current data, then builds the minigame
    /// question list.
    /// </summary>
    public static void CreateTopics(int miningameShuffleIndex = 1)
    {
        savedData.shuffledQuestionsData = new ShuffledQuestions(GameDataJSON_Data.data);
        GameDataJSON_Data.data.CreateMinigameQuestionsList(miningameShuffleIndex);
    }

    /// <summary>
    /// Returns true once the request is sent, not when it succeeds. The current data version and
    /// public id go in the query so the server can compare them.
    /// </summary>
    public static bool GetServerQuestionsData(OnRequestFinishedDelegate callback)
    {
        if (serverRegistrationData == null)
        {
            Debug.LogError("Oops - GeneralData.srd is null, GetServerQuestionsData skipped");
            return false;
        }

        UV.Url url = QuestionsURL + "/" + Public_id;
        url.AddField("version", GameDataJSON_Data.data.version.ToString());
        url.AddField("public_id", Public_id);
        Debug.Log(url);

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, callback);
        if (request != null)
        {
            request.DisableCache = true;
            request.Send();
        }
        return true;
    }

    /// <summary>
    /// The address is built before the null check. Only the registration data decides whether the
    /// request is sent.
    /// </summary>
    public static bool GetServerNudgesVersionsData(OnRequestFinishedDelegate callback)
    {
        UV.Url url = NudgeVersions_URL + "/" + Public_id;
        if (serverRegistrationData == null)
        {
            Debug.LogError("Oops - GeneralData.srd is null, GetServerNudgesVersionsData skipped");
            return false;
        }
        Debug.Log(url);

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, callback);
        if (request != null)
        {
            request.DisableCache = true;
            request.Send();
        }
        return true;
    }

    /// <summary>
    /// PUTs the current quiz as an inactive question set, with the current local time as its
    /// description.
    /// </summary>
    public static void SendServerQuestionsData(OnRequestFinishedDelegate callback)
    {
        string url = QuestionsURL + "/" + GameDataJSON_Data.data.id + "/" + Public_id;
        Debug.Log(url);
        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Put, callback);
        if (request != null)
        {
            string quiz = QuizQuestionsData.Serialize(GameDataJSON_Data.data.quiz);
            request.AddField("question[id]", GameDataJSON_Data.data.id.ToString());
            request.AddField("question[quiz]", quiz);
            request.AddField("question[active]", "false");
            request.AddField("question[description]", DateTime.Now.ToString());
            request.Send();
        }
    }

    public static void DumpQuestionsData()
    {
        string quiz = QuizQuestionsData.Serialize(GameDataJSON_Data.data.quiz);
        Debug.Log(quiz);
    }

    /// <summary>
    /// Always returns true. A reply without a version field leaves the response at 0, and that 0
    /// becomes the local data version.
    /// </summary>
    public static bool DecodeSendServerJsonResponse(string serverData)
    {
        SendServerDataResponse response = new SendServerDataResponse();
        FromJsonOverwrite(serverData, response);
        GameDataJSON_Data.data.version = response.version;
        return true;
    }

    public static string GetServerDataVersionString()
    {
        return "V: " + serverQuestionDataVersion.version.ToString() + " (" + serverQuestionDataVersion.date + ")";
    }

    public static void SendLoginRequest(OnRequestFinishedDelegate callback, bool forceHubSendEmailRequest = false, bool supressEmailRequest = false)
    {
        SendLoginRequest(callback, CourseMnemonic, forceHubSendEmailRequest, supressEmailRequest);
    }

    /// <summary>
    /// suppress_pin_confirm is sent only when suppression is asked and force is not. Asking both
    /// sends neither field. send_pin_confirm is sent only with force and no suppression. The
    /// request is kept in loginRequest, and device details plus UniqueID go with it.
    /// </summary>
    public static void SendLoginRequest(OnRequestFinishedDelegate callback, string mnemonic, bool forceSendEmailRequest = false, bool supressEmailRequest = false)
    {
        Debug.Log("SendLoginRequest");
        loginRequest = new HTTPRequest(new Uri(FirstTimeLogon_url), HTTPMethods.Post, callback);
        if (supressEmailRequest)
        {
            if (!forceSendEmailRequest)
            {
                loginRequest.AddField("suppress_pin_confirm", "true");
            }
        }
        else if (forceSendEmailRequest)
        {
            loginRequest.AddField("send_pin_confirm", "true");
        }
        loginRequest.AddField("email", UserEmailAddress);
        if (mnemonic != null)
        {
            loginRequest.AddField("course_mnemonic", mnemonic);
        }
        loginRequest.AddField("model", SystemInfo.deviceModel);
        loginRequest.AddField("type", SystemInfo.deviceType.ToString());
        loginRequest.AddField("operating_system", SystemInfo.operatingSystem);
        loginRequest.AddField("uid", UniqueID);
        loginRequest.AddField("processor_count", SystemInfo.processorCount.ToString());
        loginRequest.AddField("processor_frequency", SystemInfo.processorFrequency.ToString());
        loginRequest.AddField("processor_name", SystemInfo.processorType);
        loginRequest.AddField("systemMemorySize", SystemInfo.systemMemorySize.ToString());
        loginRequest.AddField("app_version", Application.version);
        // Graphics details are built into a JSON object by string concatenation and sent as one
        // field.
        string deviceDebugData = "{\"graphicsDeviceName\":\"" + SystemInfo.graphicsDeviceName
            + "\",\"graphicsDeviceID\":\"" + SystemInfo.graphicsDeviceID
            + "\",\"graphicsDeviceVendor\":\"" + SystemInfo.graphicsDeviceVendor
            + "\",\"graphicsDeviceVersion\":\"" + SystemInfo.graphicsDeviceVersion
            + "\",\"graphicsMemorySize\":\"" + SystemInfo.graphicsMemorySize
            + "\",\"graphicsShaderLevel\":\"" + SystemInfo.graphicsShaderLevel
            + "\",\"graphicsDeviceType\":\"" + SystemInfo.graphicsDeviceType + "\"}";
        loginRequest.AddField("device_debug_data", deviceDebugData);
        loginRequest.DisableCache = true;
        loginRequest.Send();
    }

    /// <summary>
    /// Setting Public_id resets savedData when the account differs. A missing or unparseable expiry
    /// becomes 180 days from now, and the rapid response code is cleared. Any parse error returns
    /// false.
    /// </summary>
    public static bool DecodeLoginRequest(string responseString)
    {
        try
        {
            FirstTimeLoginData loginData = JsonConvert.DeserializeObject<FirstTimeLoginData>(responseString);
            serverRegistrationData.licenseExpiryDate = ConvertStringToDateTime(loginData.licence_expiry);
            serverRegistrationData.licence_code = loginData.player_registration.licence_code;
            serverRegistrationData.rapid_response_code = string.Empty;
            Public_id = loginData.player_registration.public_id;
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError("DecodeLoginRequest " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Negative once the start time has passed.
    /// </summary>
    public static TimeSpan TimeSpanToCourseStart()
    {
        return courseStartDate - DateTime.Now;
    }

    public static double TimeUntilCanStartCourse()
    {
        if (cantStartCourseData != null)
        {
            return cantStartCourseData.course_starts_in;
        }
        return -1;
    }

    /// <summary>
    /// course_starts_in is in minutes: 90 means a start one and a half hours from now. On a parse
    /// error the default object with -1 is stored and false is returned.
    /// </summary>
    public static bool DecodeLoginRequest_CantStart(string responseString)
    {
        try
        {
            cantStartCourseData = JsonConvert.DeserializeObject<FirstTimeLoginData_CantStart>(responseString);
            courseStartDate = DateTime.Now + TimeSpan.FromMinutes(cantStartCourseData.course_starts_in);
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError("DecodeLoginRequest_CantStart " + ex.Message);
            cantStartCourseData = new FirstTimeLoginData_CantStart();
            return false;
        }
    }

    /// <summary>
    /// PUT to the registration for the current public id, sending the PIN the user typed.
    /// </summary>
    public static void SendPinCode(OnRequestFinishedDelegate callback)
    {
        string url = FirstTimeLogon_url + "/" + Public_id;
        Debug.Log(url);
        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Put, callback);
        Debug.Log("Sending Pin");
        request.AddField("confirmation_code_response", UserEnteredPin);
        request.AddField("public_id", Public_id);
        request.DisableCache = true;
        request.Send();
    }

    /// <summary>
    /// Uses JsonUtility, and has no catch, so a malformed reply throws to the caller. LoggedIn is
    /// set before the fields are read. A changed public id resets savedData before the identity is
    /// saved.
    /// </summary>
    public static bool DecodePinCodeResponse(string responseText)
    {
        FirstTimeLoginData loginData = JsonUtility.FromJson<FirstTimeLoginData>(responseText);
        LoggedIn = true;
        serverRegistrationData.licence_code = loginData.player_registration.licence_code;
        Public_id = loginData.player_registration.public_id;
        serverRegistrationData.rapid_response_code = loginData.player_registration.rapid_response_code;
        UserName = loginData.player_name;
        Debug.Log("public_id=" + Public_id);
        Debug.Log("UserEmailAddress=" + UserEmailAddress);
        serverRegistrationData.completionDate = ConvertStringToDateTime(loginData.player_registration.target_completed_at);
        WriteServerResponseData();
        return true;
    }

    /// <summary>
    /// Saves first. Nudge mode always copies the latest table entry; quiz mode copies only a better
    /// attempt. The local board gets a row for nudge tables and for topic 0, and every topic's
    /// score is queued for the server.
    /// </summary>
    public static void UpdateLeaderboardsAndScore(uint table = 0)
    {
        try
        {
            WriteAndSavePlayerPrefs("UpdateLeaderboardsAndScore");
            uint topicID;
            if (NudgeData.IsNudgeMode())
            {
                topicID = table;
                ScoreEntry_UpdateToLastIfBetter(topicID, true);
            }
            else
            {
                topicID = ComplianceGame.GetCurrentTopicID();
                ScoreEntry_UpdateToLastIfBetter(topicID, false);
            }
            Leaderboards.GetLeaderboardFromTopicID(topicID);
            int score = ScoreEntry_GetTotalScoreByTopicID(topicID);
            float time = ScoreEntry_GetTotalTimeByTopicID(topicID);
            if (NudgeData.IsNudgeMode())
            {
                Leaderboards.AddMyScore(topicID, score, ScoreEntry_GetTotalStarsByTopicID(topicID), time, false);
            }
            else if (topicID == 0)
            {
                Leaderboards.AddMyScore(topicID, score, ScoreEntry_GetTotalStarsByTopicID(topicID), time, false);
            }
            ServerDataSender.Add_Leaderboard(topicID, score, time);
        }
        catch (Exception ex)
        {
            Debug.LogError("UpdateLeaderboardsAndScore - " + ex.Message);
        }
    }

    /// <summary>
    /// Serializes the stats as indented JSON and queues them through ServerDataSender. The callback
    /// is not called here.
    /// </summary>
    public static void SendToServer_MinigameStats(Minigame_AML.MinigameServerStats questionStats, OnRequestFinishedDelegate callback)
    {
        string json = JsonUtility.ToJson(questionStats, true);
        ServerDataSender.AddMinigameStats(json);
    }

    public static void UpdateHandler_WipeRetriedFlag()
    {
        List<SendData> scores = new List<SendData>(sentScores.Values);
        foreach (SendData data in scores)
        {
            data.bRetried = false;
        }
    }

    /// <summary>
    /// True when every record has been answered or retried. An empty dictionary gives true.
    /// </summary>
    public static bool UpdateHandler_HaveAllRetried()
    {
        List<SendData> scores = new List<SendData>(sentScores.Values);
        foreach (SendData data in scores)
        {
            if (data.bSent || data.bRetried)
            {
                continue;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Indexes directly, so the topic must already have a record.
    /// </summary>
    public static void UpdateHandler_GotResult(uint uTopicID)
    {
        sentScores[uTopicID].bSent = true;
    }

    /// <summary>
    /// Stores the record under its topic, clears both flags, then sends. An offline path may set
    /// bSent again before this returns.
    /// </summary>
    private static void UpdateHandle_SendActualData(SendData data)
    {
        sentScores[data.uTopicID] = data;
        sentScores[data.uTopicID].bSent = false;
        sentScores[data.uTopicID].bRetried = false;
        SendToServer_Leaderboard(data.uTopicID, sentScores[data.uTopicID]);
    }

    /// <summary>
    /// A confirmed success counts as both sent and retried.
    /// </summary>
    public static void UpdateHandler_SentOK(uint uTopicID)
    {
        sentScores[uTopicID].bSent = true;
        sentScores[uTopicID].bRetried = true;
    }

    public static void UpdateHandler_SentError(int errorCode, string errorMessage)
    {
        lastErrorCode = errorCode;
        lastErrorMessage = errorMessage;
    }

    public static void UpdateHandler_Save()
    {
        playerPrefsLoadSave.Save<Dictionary<uint, SendData>>("sentScores", sentScores, false);
    }

    public static void Delete_UpdateHandler_Save()
    {
        playerPrefsLoadSave.DeleteKey("sentScores");
    }

    public static void UpdateHandler_Load()
    {
        sentScores = playerPrefsLoadSave.Load<Dictionary<uint, SendData>>("sentScores", false, false);
        if (sentScores == null)
        {
            sentScores = new Dictionary<uint, SendData>();
        }
    }

    /// <summary>
    /// Offline builds never report unsent data.
    /// </summary>
    public static bool UpdateHandler_IsThereUnsentData()
    {
        if (DontAccessInternet())
        {
            return false;
        }
        foreach (KeyValuePair<uint, SendData> entry in sentScores)
        {
            if (entry.Value.IsSentOk())
            {
                continue;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unsent records are collected before any resend, because each resend writes into sentScores
    /// and the dictionary must not change while it is being enumerated.
    /// </summary>
    public static void UpdateHandler_SendUnsentData()
    {
        UpdateHandler_SentError(Reply_OK, string.Empty);
        List<SendData> unsent = new List<SendData>();
        foreach (KeyValuePair<uint, SendData> entry in sentScores)
        {
            if (entry.Value.IsSentOk())
            {
                continue;
            }
            unsent.Add(entry.Value);
        }
        foreach (SendData data in unsent)
        {
            UpdateHandle_SendActualData(data);
        }
    }

    public static bool UpdateHandler_IsError()
    {
        return IsStatusAnError(lastErrorCode);
    }

    /// <summary>
    /// Clears the font's cached glyph data on the first call only, then asks Unity to add the
    /// text's characters at this size and style to the font texture.
    /// </summary>
    public static void WebGL_FixFont(ref Text uiTextItem, ref bool firstTime)
    {
        if (firstTime)
        {
            firstTime = false;
            uiTextItem.font.characterInfo = null;
        }
        uiTextItem.font.RequestCharactersInTexture(uiTextItem.text, uiTextItem.fontSize, uiTextItem.fontStyle);
    }

    /// <summary>
    /// Clears the glyph data on every call, then requests the characters.
    /// </summary>
    public static void WebGL_FixFont_InOnEnable(ref Text uiTextItem)
    {
        uiTextItem.font.characterInfo = null;
        uiTextItem.font.RequestCharactersInTexture(uiTextItem.text, uiTextItem.fontSize, uiTextItem.fontStyle);
    }

    /// <summary>
    /// Only requests the characters, without clearing.
    /// </summary>
    public static void WebGL_FixFont2(ref Text uiTextItem)
    {
        uiTextItem.font.RequestCharactersInTexture(uiTextItem.text, uiTextItem.fontSize, uiTextItem.fontStyle);
    }
}
