/*
 * Drives the course hub screen: it builds a sorted, filterable grid of course cards from the
 * server's registration list, starts each course as a separate executable, and re-enables a card's
 * button once that process exits. Registrations in GeneralData.HubCourseData are matched against
 * the static catalogue in HUB_panelDataLookup, and InitializeList clears and rebuilds the whole
 * grid on enable, on a filter change and after a poll reports new data. Work from outside the
 * frame loop only sets state: process exits enqueue a flag change on the dispatcher, and the
 * static poll callback swaps the stored data and raises a static flag. Update then applies both
 * each frame, repolls the course list every 60 seconds and manages runInBackground while the
 * window is unfocused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Profiling;
using UnityEngine.UI;
using Process = System.Diagnostics.Process;
using DataReceivedEventArgs = System.Diagnostics.DataReceivedEventArgs;
using Debug = UnityEngine.Debug;
using BestHTTP;

public class HUB_Main : IntroPanel
{
    /// <summary>
    /// Captured in Start so MultithreadDebug can tell whether it is running on Unity's main thread.
    /// </summary>
    private Thread mainThread;

    /// <summary>
    /// Ties one server registration to its catalogue entry and, once InitializeNewItem has built
    /// it, to the card that displays it.
    /// </summary>
    private class HUB_InfoPair
    {
        public HUB_PanelDataItem panelDataItem;
        public HUB_CourseWrapper playerCourseData;
        public HUB_CoreItemCard card;
    }

    /// <summary>
    /// Labels shared with the cards: InitializeNewItem passes CheckingText, UnavailableText and
    /// DownloadText, and LaunchApp shows RunningText while a course process runs.
    /// </summary>
    public const string ContinueText = "Continue";
    public const string StartText = "Start";
    public const string UnavailableText = "Unavailable";
    public const string RunningText = "RUNNING";
    public const string DownloadText = "Download";
    public const string CheckingText = "Checking";
    public const string PassedText = "PASSED";
    public const string DoneText = "Done";
    public const string ViewText = "View";
    public const string PlayMoreText = "Play More";
    /// <summary>
    /// Set in Awake; if more than one hub wakes, the last one wins.
    /// </summary>
    public static HUB_Main Instance = null;
    public GridLayoutGroup gridLayout;
    public GameObject itemPrefab;
    public ScrollRect scrollRect;

    public GameObject needUpdatePanel;
    public GameObject downloadCoursePanel;
    
    /// <summary>
    /// Mnemonics already placed in the current grid, used to skip duplicate registrations; replaced
    /// with a fresh set on every rebuild.
    /// </summary>
    private HashSet<string> mnemonicList = new HashSet<string>();

    /// <summary>
    /// Every tile cloned by InitializeNewItem, including clones without a card, so that
    /// ClearOldElement can destroy them.
    /// </summary>
    private List<GameObject> gridObjectList = new List<GameObject>();
    /// <summary>
    /// Registrations that passed the filter, sorted by course title; rebuilt by each
    /// InitializeList.
    /// </summary>
    private List<HUB_InfoPair> sortedList = new List<HUB_InfoPair>();

    public enum CourseFilter
    {
        All,
        Primer,
        Core,
        Nudges,
        Pulse
    };

    /// <summary>
    /// All has no case in InitializeList's switch, so under All every catalogued course passes.
    /// </summary>
    CourseFilter displayCoursefilter = CourseFilter.All;
    public GameObject avatarImageObject;
    public GameObject avatarPanel;

    const float TimeToNextUpdatePoll = 60; // every minute
    /// <summary>
    /// Negative until the first Update, which only schedules a poll one interval ahead instead of
    /// polling at once.
    /// </summary>
    private float nextPolltime = -1;
    /// <summary>
    /// Static because the static OnPollCourseList sets it; Update consumes it and rebuilds the
    /// grid.
    /// </summary>
    static bool updateList = false;

    /// <summary>
    /// Negative means no eco deadline is set yet; OnApplicationFocus(false) resets it and the next
    /// unfocused Update sets it 5 seconds ahead.
    /// </summary>
    private float nextSleeptime = -1;
    /// <summary>
    /// Held at 5 while any HTTP connection is open, then decremented once per unfocused frame.
    /// </summary>
    private int sleepcount;

    /// <summary>
    /// Last value reported to OnApplicationFocus; starts false, so the unfocused branch of Update
    /// runs until focus is first reported.
    /// </summary>
    private bool focus = false;

    void Awake()
    {
        base.Awake();
        Instance = this;
    }

    void Start()
    {
        mainThread = Thread.CurrentThread;

        // Created before any course can be launched, because ExitProcessEventHandler and
        // MultithreadDebug enqueue onto this dispatcher.
        EMSingleton<UnityMainThreadDispatcher>.instance.CreateInstance();

        needUpdatePanel.SetActive(false);
        downloadCoursePanel.SetActive(false);
        if (itemPrefab)
        {
            // Keeps the template inactive; each clone is activated individually in
            // InitializeNewItem.
            itemPrefab.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys every tile under the grid and every tracked tile, then starts new mnemonic and
    /// sorted lists so the next build sees no duplicates from the last one. Destroy is deferred to
    /// the end of the frame, so childCount does not shrink during the loop.
    /// </summary>
    private void ClearOldElement()
    {
        for (int i = 0; i < gridLayout.transform.childCount; i++)
        {
            Destroy(gridLayout.transform.GetChild(i).gameObject);
        }

        mnemonicList = new HashSet<string>();
        sortedList = new List<HUB_InfoPair>();

        if (gridObjectList != null)
        {
            for (int i = 0; i < gridObjectList.Count; i++)
            {
                Destroy(gridObjectList[i]);
                gridObjectList[i] = null;
            }
            gridObjectList.Clear();
        }
    }
    
    /// <summary>
    /// Returns true when the course executable is missing, after creating its folder if needed;
    /// returns false when the file exists. A failure to create the folder is logged and the method
    /// still returns true.
    /// </summary>
    public static bool CheckFileAndCreateDirectoryIfNotPresent(BuildInfo buildInfo)
    {
        string exePath = ConvertBuildInfoIntoExePath(buildInfo);

        if (File.Exists(exePath) == false)
        {
            Debug.Log("Could not find file " + exePath);
            string directory = Path.GetDirectoryName(exePath);

            try
            {
                if (Directory.Exists(directory) == false)
                {
                    Directory.CreateDirectory(directory);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Clones the template for one pair, fills its card and parents it under the grid; returns null
    /// only when the template is missing or the clone fails. The tile is tracked before the card
    /// check, so even a card-less clone is removed on the next rebuild.
    /// </summary>
    GameObject InitializeNewItem(HUB_InfoPair infoPair)
    {

        var courseData = infoPair.panelDataItem;
        if (itemPrefab != null)
        {
            GameObject tileObject = Instantiate(itemPrefab);

            if (tileObject)
            {
                var cardScript = tileObject.GetComponentInChildren<HUB_CoreItemCard>();
                gridObjectList.Add(tileObject);
                if (cardScript)
                {
                    cardScript.Initialise();
                    infoPair.card = cardScript;
                    cardScript.SetCourseType(courseData.type);
                    cardScript.SetCourseText(courseData.courseText, courseData.courseExplanation);

                    var buildInfo = BuildInfoHelper.FindFromType(courseData.type, courseData.productCodeCode);
                    cardScript.SetBuildInfo(buildInfo, courseData, infoPair.playerCourseData.public_id);

                    // A missing executable leaves the button disabled on the Checking label;
                    // CheckServer receives the labels for the unavailable and downloadable
                    // outcomes.
                    bool fileMissing = CheckFileAndCreateDirectoryIfNotPresent(buildInfo);

                    if (fileMissing)
                    {
                        cardScript.Disablebutton(true);
                        cardScript.SetButtonText(CheckingText);
                        cardScript.CheckServer(UnavailableText, DownloadText);
                    }

                    cardScript.panelDataItem = infoPair.panelDataItem;
                }

                // Named by mnemonic, which is unique within one build because InitializeList drops
                // duplicates.
                tileObject.name = courseData.mnemonic;
                // Passing false keeps the clone's local transform values so the GridLayoutGroup
                // positions it.
                tileObject.transform.SetParent(gridLayout.transform, false);
                tileObject.transform.localScale = Vector3.one;
                tileObject.SetActive(true);

                return tileObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the grid from GeneralData.HubCourseData: clears old tiles, keeps catalogued
    /// registrations that match the filter, drops repeated mnemonics, sorts by title and creates
    /// one tile each. With no data or no registrations it returns right after clearing, leaving an
    /// empty grid.
    /// </summary>
    void InitializeList()
    {
        ClearOldElement();

        HUB_CourseList courseList = GeneralData.HubCourseData;
        if (courseList == null)
        {
            return;
        }

        if (courseList.player_registrations == null)
        {
            return;
        }
                
        // step1: find valid courses and add them to the sorted list
        foreach (HUB_CourseWrapper playerCourseData in courseList.player_registrations)
        {
            // A mnemonic the catalogue lacks is logged and skipped, so that course never gets a
            // tile.
            HUB_PanelDataItem courseData = HUB_panelDataLookup.Lookup(playerCourseData.course.mnemonic);
            if (courseData != null)
            {
                switch(displayCoursefilter)
                {
                    case CourseFilter.Core:
                        if (courseData.type != APPTYPE.CORE)
                        {
                            // continue skips this registration in the foreach; break only leaves
                            // the switch and lets the entry through.
                            continue;
                        }
                        break;
                    case CourseFilter.Nudges:
                        if (courseData.type != APPTYPE.NUDGE)
                        {
                            continue;
                        }
                        break;
                    case CourseFilter.Primer:
                        if (courseData.type != APPTYPE.PRIMER)
                        {
                            continue;
                        }
                        break;
                    case CourseFilter.Pulse:
                        if (courseData.type != APPTYPE.PULSE_SURVEY)
                        {
                            continue;
                        }
                        break;
                }
                
                // The first registration for a mnemonic wins; later ones are logged as errors and
                // dropped.
                if(mnemonicList.Contains(courseData.mnemonic))
                {
                    Debug.LogError("Mnemonic "+ playerCourseData.course.mnemonic + " is already in the list!");
                    continue;
                }
                mnemonicList.Add(courseData.mnemonic);

                HUB_InfoPair pair = new HUB_InfoPair();
                pair.panelDataItem = courseData;
                pair.playerCourseData = playerCourseData;

                sortedList.Add(pair);
            }
            else
            {
                Debug.LogError("Mnemonic " + playerCourseData.course.mnemonic + " is missing!");
            }
        }

        // string.CompareTo is culture-sensitive and List.Sort is not stable, so equal titles (the
        // core GDPR course and the GDPR primers are all titled GDPR) may come out in any order
        // among themselves.
        sortedList.Sort
        (
            (x, y) =>
            {
                return x.panelDataItem.courseText.CompareTo(y.panelDataItem.courseText);
            }
        );

        // step2: generate the courses!
        foreach (var pair in sortedList)
        {
            InitializeNewItem(pair);
        }

        StudentPreferences.GetAvatar();
    }

    private void OnEnable()
    {
        base.OnEnable();

        // runInBackground is only changed when the frame-rate cap is above 30; at 30 or below it
        // is left as it is.
        if (Application.targetFrameRate > 30)
        {
            Application.runInBackground = false;
        }

        Physics.autoSimulation = false;
        itemPrefab.SetActive(false);
        // Rebuilt on every enable, so the grid reflects the latest course data each time the hub
        // is shown again, for example after OnClickAvatar hid it.
        InitializeList();

        if (avatarImageObject != null)
        {
            avatarImageObject.SetActive(true);
        }

        Image avatarImageComponent = avatarImageObject.GetComponent<Image>();
        if (avatarImageComponent)
        {
            avatarImageComponent.sprite = GeneralData.AvatarSprite_global;
            avatarImageComponent.color = Color.white;
        }
    }

    /// <summary>
    /// Does nothing without an avatar panel or while it is already open; otherwise opens it and
    /// hides the hub, whose OnEnable rebuilds the grid when it returns.
    /// </summary>
    public void OnClickAvatar()
    {
        if (!avatarPanel)
        {
            return;
        }

        if (avatarPanel.activeSelf)
        {
            return;
        }

        avatarPanel.SetActive(true);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// A toggle group reports both the toggle switched off and the one switched on; returning when
    /// isOn is false makes each filter change rebuild only once. The other filter handlers follow
    /// the same pattern.
    /// </summary>
    public void OnClickAll(Toggle thisToggle)
    {
        if (!thisToggle.isOn)
        {
            return;
        }

        displayCoursefilter = CourseFilter.All;
        InitializeList();
    }

    public void OnClickCore(Toggle thisToggle)
    {
        if (!thisToggle.isOn)
        {
            return;
        }

        displayCoursefilter = CourseFilter.Core;
        InitializeList();
    }

    public void OnClickNudges(Toggle thisToggle)
    {
        if (!thisToggle.isOn)
        {
            return;
        }

        displayCoursefilter = CourseFilter.Nudges;
        InitializeList();
    }

    public void OnClickPrimer(Toggle thisToggle)
    {
        if (!thisToggle.isOn)
        {
            return;
        }

        displayCoursefilter = CourseFilter.Primer;
        InitializeList();
    }

    public void OnClickPulse(Toggle thisToggle)
    {
        if (!thisToggle.isOn)
        {
            return;
        }

        displayCoursefilter = CourseFilter.Pulse;
        InitializeList();
    }

    /// <summary>
    /// Running courses whose buttons are disabled, keyed by executable path plus argument string;
    /// LaunchApp adds entries, ExitProcessEventHandler marks them and VerifyDisabledButtonList
    /// removes them on the main thread.
    /// </summary>
    public Dictionary<string, ButtonChangeInfo> disabledButtonList = new Dictionary<string, ButtonChangeInfo>();
    /// <summary>
    /// remove becomes true once the process has exited; the entry then waits for the next
    /// VerifyDisabledButtonList.
    /// </summary>
    public class ButtonChangeInfo
    {
        public Button button;
        public HUB_CoreItemCard cardItem;
        public bool remove;
    }

    /// <summary>
    /// Each Process that LaunchApp started without an exception; CheckAnyExists reads it.
    /// </summary>
    List<Process> activeApps = new List<Process>();
    /// <summary>
    /// Process.Exited is raised off the main thread, so this only queues the lookup and the flag
    /// change to the dispatcher instead of touching the button list or Unity objects.
    /// </summary>
    public void ExitProcessEventHandler(object sender, System.EventArgs e)
    {
        ButtonChangeInfo bci;

        Process p = sender as Process;

        // LaunchApp set FileName to the exe path, so this rebuilds the exact key the button was
        // registered under.
        string id = p.StartInfo.FileName + p.StartInfo.Arguments;
        Debug.Log("Trying to find process " + p.StartInfo.FileName);
        EMSingleton<UnityMainThreadDispatcher>.instance.Enqueue
        (
            () =>
            {
                if (disabledButtonList.TryGetValue(id, out bci))
                {
                    bci.remove = true;
                    Debug.Log("Set button intractable");
                }
            }
        );
        Debug.Log("Done!");
    }

    /// <summary>
    /// Runs every frame from Update: for each entry whose process has exited it re-enables the
    /// button, removes the entry and calls the card's feedback PostRun; null entries are logged and
    /// removed. Keys are collected first because changing a Dictionary while enumerating it throws.
    /// </summary>
    public void VerifyDisabledButtonList()
    {
        Dictionary<string, ButtonChangeInfo> removeList = new Dictionary<string, ButtonChangeInfo>();
        foreach (var pair in disabledButtonList)
        {
            var bci = pair.Value;
            if (bci == null)
            {
                Debug.LogError("bci==null for " + pair.Key);
                removeList.Add(pair.Key, null);
                continue;
            }

            if (!bci.remove)
            {
                continue;
            }

            UnityEngine.UI.Button button = bci.button;
            if (button)
            {
                button.interactable = true;
            }

            removeList.Add(pair.Key, bci);
        }

        if (removeList != null && removeList.Count > 0)
        {
            foreach (var pair in removeList)
            {
                disabledButtonList.Remove(pair.Key);

                ButtonChangeInfo bci = pair.Value;
                if (bci != null)
                {
                    if (bci.remove)
                    {
                        // Save ran when this entry was added, so each registered run pairs one
                        // Save with one PostRun.
                        bci.cardItem.feedback.PostRun();
                    }
                }
            }
        }
    }

    public void ErrorEventHandler(object sender, DataReceivedEventArgs e)
    {
        Debug.Log("Error!" + e.ToString());
    }

    // https://answers.unity.com/questions/1231750/running-another-unity-project-from-an-executable.html

    public static string ConvertBuildInfoIntoExePath(BuildInfo bi, string folderOverride = null)
    {
        // get the base parent path for pathOfExe program
        string pathOfExecutable = Application.dataPath;
        // Application.dataPath is the player's data folder; appending .. and resolving with
        // GetFullPath gives its parent folder.
        pathOfExecutable = pathOfExecutable + "/..";

        string folderName = string.Empty;
        try
        {
            // A non-null override names the folder; otherwise the build's productCodeCode does,
            // and an exception while reading it is logged, leaving the name empty.
            if (folderOverride != null && folderOverride != null)
            {
                folderName = folderOverride;
            }
            else
            {
                folderName = bi.productCodeCode;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

        // Example: dataPath D:/Hub/Hub_Data, folder amll and productName Course give
        // D:\Hub\amll\Course.exe.
        pathOfExecutable = pathOfExecutable + "/" + folderName + "/" + bi.productName + ".exe";
        pathOfExecutable = Path.GetFullPath(pathOfExecutable);

        return pathOfExecutable;
    }

    /// <summary>
    /// A card that reports it still needs its course downloaded opens the download panel; any other
    /// card starts its executable.
    /// </summary>
    public void OnClickLaunchButton(HUB_CoreItemCard triggeredItem)
    {
        if (triggeredItem.NeedToDownloadCourse())
        {
            DownloadApp(triggeredItem);
        }
        else
        {
            LaunchApp(triggeredItem);
        }       
    }

    /// <summary>
    /// Only shows the download panel; the card argument is not used here.
    /// </summary>
    private void DownloadApp(HUB_CoreItemCard triggeredItem)
    {
        if (downloadCoursePanel)
        {
            downloadCoursePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Logs the id of each tracked process that has exited; nothing is removed from activeApps.
    /// </summary>
    void CheckAnyExists()
    {
        if (activeApps == null)
        {
            return;
        }

        // clean up dead apps and try to find running apps
        foreach(var app in activeApps)
        {
            if (app.HasExited)
            {
                Debug.Log("Process exited " + app.Id);
            }
        }

    }

    /// <summary>
    /// Strips embedded quotes and trailing backslashes before wrapping in quotes, because under
    /// Windows argument parsing a quote would end the argument early and a trailing backslash would
    /// escape the closing quote. null becomes an empty quoted string.
    /// </summary>
    private static string QuoteArgument(string value)
    {
        string cleaned = (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\');
        return "\"" + cleaned + "\"";
    }

    /// <summary>
    /// Starts the card's executable with hub arguments, then disables the card's button under the
    /// RUNNING label and registers it so the exit handler can restore it. A false return from Start
    /// is logged but still disables the button; an exception is logged and skips both the button
    /// change and tracking.
    /// </summary>
    private void LaunchApp(HUB_CoreItemCard triggeredItem)
    {
        var buildInfo = triggeredItem.GetBuildInfo();
        HUB_PanelDataItem courseData = triggeredItem.panelDataItem;

        Debug.Assert(courseData != null);

        StudentPreferences.PutAvatar();

        string parameters = string.Empty;
        // Example with user name user, PIN 1234 and a primer entry: --LaunchedFromHub --UserName
        // "user" --PinNumber "1234" --CourseMnemonic gdpr_primer. Catalogue parameters are
        // appended unquoted, so one entry can carry several switches.
        parameters += " --LaunchedFromHub";

        if (GeneralData.UserEmailAddress != string.Empty)
        {
            var userNameEncoded = QuoteArgument(GeneralData.UserEmailAddress);
            parameters = parameters + " --UserName " + userNameEncoded;
        }

        if (GeneralData.UserEnteredPin != string.Empty)
        {
            var pinNumberEncoded = QuoteArgument(GeneralData.UserEnteredPin);
            parameters = parameters + " --PinNumber " + pinNumberEncoded;
        }

        if (courseData.commandLineParameters != null)
        {
            parameters = parameters + " " + courseData.commandLineParameters;
        }

        string exePath = ConvertBuildInfoIntoExePath(buildInfo);

        Process proc = new Process();
        proc.StartInfo.FileName = exePath;
        proc.StartInfo.Arguments = parameters;
        // Exited is only raised when EnableRaisingEvents is set before the process starts.
        proc.EnableRaisingEvents = true;
        proc.Exited += new EventHandler(ExitProcessEventHandler);
        Debug.Log("launching " + exePath);

        try
        {
            proc.ErrorDataReceived += new DataReceivedEventHandler(ErrorEventHandler);
            if (!proc.Start())
            {
                Debug.LogError("error launching " + exePath);
            }

            Button button = triggeredItem.gameObject.GetComponentInChildren<Button>();

            if (button)
            {
                triggeredItem.Disablebutton(true);
                triggeredItem.SetTempButtonText(RunningText);

                // Launching the same course with the same arguments while it still runs finds the
                // key present: the button is disabled again, but no second entry or feedback Save
                // is made.
                string id = exePath + proc.StartInfo.Arguments;
                if (!disabledButtonList.ContainsKey(id))
                {
                    triggeredItem.feedback.Save();
                    disabledButtonList.Add(id, new ButtonChangeInfo() { button = button, cardItem = triggeredItem, remove = false });
                }
                else
                {
                    Debug.Log("Key for process already exists " + exePath);
                }
            }
            
            activeApps.Add(proc);
        }
        catch (System.Exception e)
        {
            Debug.LogError("error launching " + exePath + " Exception " + e.Message);
        }
    }

    /// <summary>
    /// Sends a fresh login request whose response OnPollCourseList decodes as the course list.
    /// </summary>
    public static void PollCourseList()
    {
        GeneralData.SendLoginRequest(OnPollCourseList, false);
    }

    /// <summary>
    /// Order each frame: schedule or fire the 60-second poll, rebuild the grid if a poll flagged a
    /// change, restore buttons of exited courses, then, while unfocused, run the sleepcount
    /// countdown.
    /// </summary>
    void Update()
    { // update is called every frame
        if (nextPolltime < 0)
        {
            // The first frame only schedules, so the first poll comes about 60 seconds later
            // unless focus arrives sooner.
            nextPolltime = Time.realtimeSinceStartup + TimeToNextUpdatePoll;
        }

        // Example: focus regained at t=100 sets nextPolltime to 100, so the frame at t=100.02
        // polls and schedules the next poll for t=160.02.
        if (nextPolltime < Time.realtimeSinceStartup)
        {
            nextPolltime = Time.realtimeSinceStartup + TimeToNextUpdatePoll;
            PollCourseList();
        }

        if (updateList)
        {
            InitializeList();
            updateList = false;
        }

        VerifyDisabledButtonList();

        if (!focus)
        { // go into eco mode if there is no user input
            if (nextSleeptime < 0)
            {
                nextSleeptime = Time.realtimeSinceStartup + 5.0f;
            }
             
            // Open HTTP connections hold sleepcount at 5; once none are open it drops by one per
            // frame, reaching 0 five frames later.
            if (HTTPManager.GetGeneralStatistics(BestHTTP.Statistics.StatisticsQueryFlags.All).ActiveConnections > 0)
            {
                sleepcount = 5;
            }
            else
            {
                sleepcount--;
            }

            // Both branches turn runInBackground off when the cap is above 30 fps: the first once
            // the count is spent, the second while it is positive and the 5-second deadline has
            // not yet passed.
            if (sleepcount <= 0)
            {
                if (Application.targetFrameRate > 30)
                {
                    Application.runInBackground = false;
                }
            }
            else if (nextSleeptime > Time.realtimeSinceStartup)
            {
                if (Application.targetFrameRate > 30)
                {
                    Application.runInBackground = false;
                }
            }
        }
    }

    /// <summary>
    /// Regaining focus re-enables background running (cap above 30 fps) and makes the next Update
    /// poll at once; losing focus clears the eco deadline so Update sets a new one 5 seconds out.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        this.focus = focus;

        if (focus)
        {
            if (Application.targetFrameRate > 30)
            {
                Application.runInBackground = true;
            }
            nextPolltime = Time.realtimeSinceStartup;
        }
        else
        {
            nextSleeptime = -1.0f;
        }
    }

    /// <summary>
    /// On 200 or 201 it decodes the body into a new course list and, when that differs from the
    /// stored one, stores it and raises the static flag so Update rebuilds the grid. 202 is
    /// ignored, other codes and failed request states are reported through GAWrapper.Fail, and any
    /// exception, including a decode failure, is caught and logged.
    /// </summary>
    public static void OnPollCourseList(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        Debug.Log("OnPollCourseList");
        try
        {
            switch (request.State)
            {
                // The request finished without any problem.
                case BestHTTP.HTTPRequestStates.Finished:
                    Debug.Log("Finished " + response.StatusCode);

                    if (response.StatusCode == GeneralData.Reply_OK || response.StatusCode == GeneralData.Reply_CREATED)
                    {
                        HUB_CourseList newCourseList = new HUB_CourseList();
                        newCourseList.Decode(response.DataAsText);
                        // Trimmed as the sign-in trims it, so an unchanged list compares equal.
                        newCourseList.hub_download_url = newCourseList.hub_download_url.TrimEnd('/');

                        // This local shadows the static field, which is why the flag is set below
                        // as HUB_Main.updateList.
                        bool updateList = false;
                        if (newCourseList != GeneralData.HubCourseData)
                        {
                            updateList = true;
                        }

                        if (updateList)
                        {
                            var oldJSON = GeneralData.HubCourseData;
                            Debug.Log("Courses changed \n"+response.DataAsText+"\n"+(oldJSON != null ? oldJSON.Encode() : "none"));
                            GeneralData.HubCourseData = newCourseList;
                            HUB_Main.updateList = true;
                        }
                    }
                    else if (response.StatusCode == 202)
                    {
                        break;
                    }
                    else
                    {                        
                        Debug.LogError("Unknown response " + response.StatusCode);

                        GAWrapper.Fail("Poll Courses", "Server Response:" + response.StatusCode.ToString());
                    }
                    break;

                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case BestHTTP.HTTPRequestStates.Error:
                    GAWrapper.Fail("Poll Courses", " HTTPRequestStates.Error");
                    break;

                // The request aborted, initiated by the user.
                case BestHTTP.HTTPRequestStates.Aborted:
                    GAWrapper.Fail("Poll Courses", " HTTPRequestStates.Aborted");
                    break;

                // Connecting to the server is timed out.
                case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
                    GAWrapper.Fail("Poll Courses", " HTTPRequestStates.ConnectionTimedOut");
                    break;

                // The request didn't finished in the given time.
                case BestHTTP.HTTPRequestStates.TimedOut:
                    GAWrapper.Fail("Poll Courses", " HTTPRequestStates.TimedOut");
                    break;
            }

        }
        catch (Exception e)
        {
            Debug.LogError("Poll Courses" + e.Message);
        }
    }

    /// <summary>
    /// Logs on Unity's main thread: from another thread the log call is enqueued on the dispatcher,
    /// otherwise it runs directly. Before Start has recorded mainThread, every call takes the
    /// enqueue path.
    /// </summary>
    void MultithreadDebug( Exception e)
    {
        try
        {
            if (mainThread != Thread.CurrentThread)
            {
                EMSingleton<UnityMainThreadDispatcher>.instance.Enqueue
                (
                    () =>
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                );
            }
            else
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        catch (System.Exception e2)
        {
            Debug.LogException(e2);
        }
    }

    /// <summary>
    /// Same routing as the exception overload, for plain messages.
    /// </summary>
    void MultithreadDebug( string message)
    {
        try
        {
            if (mainThread != Thread.CurrentThread)
            {
                EMSingleton<UnityMainThreadDispatcher>.instance.Enqueue
                (
                    () =>
                    {
                        UnityEngine.Debug.Log(message);
                    }
                );
            }
            else
            {
                UnityEngine.Debug.Log(message);
            }
        }
        catch (System.Exception e2)
        {
            Debug.LogException(e2);
        }
    }

    /// <summary>
    /// Logs the main module path of every process on the machine; an InvalidOperationException
    /// while reading it, as for a process that has exited, is logged and that process skipped.
    /// </summary>
    void FindRunningInstances()
    {
        System.Diagnostics.Process[] processList = Process.GetProcesses();

        foreach (Process process in processList)
        {
            try
            {
                string mainModuleFileName = process.MainModule.FileName;
                Debug.Log(mainModuleFileName);
            }
            catch (InvalidOperationException)
            {
                UnityEngine.Debug.Log("***** InvalidOperationException was caught!");
            }
        }

    }
}
