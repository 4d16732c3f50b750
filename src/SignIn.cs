/*
 * Drives the sign-in panels. On enable it clears the avatar data, reads the launch arguments once,
 * and closes every panel except the email entry. It may hand over to the already-logged-in panel
 * or start a silent login at once. Clicking sign-in stores the email and opens the connecting
 * panel; its contactingServer component then calls back into ShowEnterPinScreen,
 * ShowCountdownScreen or OnPinOK, and the PIN step either asks that panel to verify or opens it.
 * Login state is shared through GeneralData statics and the static instance, and Update hides the
 * object once all its panels have stayed closed long enough.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class SignIn : MonoBehaviour
{

    #region Inspector

    /// <summary>
    /// Set in Awake so other scripts, such as serverError, can reach the panels; a second SignIn
    /// would replace it.
    /// </summary>
    public static SignIn instance;

    public GameObject AlreadyLoggedInPanel;

    public OpenClose signIn;
    public OpenClose enterPin;
    public OpenClose contact;

    public OpenClose panelCountdownToStart;
    public TextMeshProUGUI countdownText;
    public OpenClose serverErrorScreen;
    public OpenClose panelConnecting;

    public GameObject enterPinLoggedIn;

    public GameObject panelNewPlayer;
    public Firewall   firewallPanel;

    public InputField email;

    public InputField userEnteredPin;

    #endregion

    #region Non Inspector

    /// <summary>
    /// Panel that GotoPanel_NewPlayer shows once instead of panelNewPlayer; set by SetReturnPanel
    /// and cleared after use.
    /// </summary>
    GameObject panelToReturnTo;

    /// <summary>
    /// Consecutive Update frames in which all six watched panels were inactive; reset to 0 whenever
    /// any of them is active.
    /// </summary>
    int framesClosed = 0;
    /// <summary>
    /// Limits ProcessCommandLineParamaters to the first OnEnable, so re-enabling this object does
    /// not reread the arguments or set SilentLogin from them again.
    /// </summary>
    bool firstRun = true;

    public ContactUs ContactUs { get; private set; }

    #endregion

    public FirewallTest FirewallTestCurrent { get; set; }

    #region Default Unity Methods

    void Awake()
    {
        Debug.Log("GeneralData.UniqueID " + GeneralData.UniqueID + "\n");
        instance = this;
    }

    void OnEnable()
    {
        GeneralData.AvatarSprite_global = null;
        GeneralData.savedData.avatarSprite = string.Empty;

        // Runs before the panels and the email field are set up, because it can fill
        // UserEmailAddress and UserEnteredPin and set SilentLogin, all of which are read further
        // down.
        ProcessCommandLineParamaters();

        if (panelCountdownToStart != null) panelCountdownToStart.Close(true);

        if (signIn != null)
            signIn.Open(true);

        if (enterPin != null)  
            enterPin.Close(true);

        if (panelConnecting)
            panelConnecting.Close(true);
            
        if(serverErrorScreen != null)
            serverErrorScreen.Close(true);

        if(firewallPanel)
            firewallPanel.gameObject.SetActive(false);

        if (contact != null)
        {
            ContactUs = contact.GetComponentInChildren<ContactUs>(true);
            Debug.Assert(ContactUs != null, "ContactUs is null");
            contact.Close(true);
        }

        SetUsernameAndEmail();

        if (userEnteredPin != null && userEnteredPin.text != null && GeneralData.UserEnteredPin != null)
            userEnteredPin.text = GeneralData.UserEnteredPin;

        // Sales builds start logged out whatever state was stored.
        if (GeneralData.SalesVersion || GeneralData.SalesVersion_Login)
        {
            GeneralData.LoggedIn = false;
            GeneralData.SetupDataForFailure();
        }

        // A logged-in player is sent to the already-logged-in panel, unless a pass/fail result is
        // still pending with a gameOver object, in which case sign-in carries on.
        if (GeneralData.LoggedIn && AlreadyLoggedInPanel != null)
		{
			if ((GeneralData.NeedToDoPassFailPanel() && GeneralData.Instance.gameOver != null))
			{
				// If we logged in and already passed or failed we do NOT deal with teams stuff because it is possible
				// the team was deleted by the teacher.
				// We still need to tell the teacher that we passed or failed.
			}
			else 
			{
				if (AlreadyLoggedInPanel != null)
				{
					AlreadyLoggedInPanel.SetActive(true);
					// The rest of OnEnable still runs after this, so a silent login below can
					// still start.
					gameObject.SetActive(false);
				}
			}
		}

        // Silent login skips the email panel and uses the email that SetUsernameAndEmail has just
        // put in the field.
        if (GeneralData.SilentLogin)
        {
            signIn.Close(true);
            DoClickSignin();
        }

    }

    #endregion
    /// <summary>
    /// True only when --PinNumber was followed by a value on the command line.
    /// </summary>
    public bool PinFound { get; private set; } 

    void ProcessCommandLineParamaters()
    {
        if (!firstRun)
            return;

        firstRun = false;
        PinFound = false;
        bool foundUsername = false;

        string line = System.Environment.CommandLine;
        Debug.Log("Comamnd line is:" + line);

        StudentPreferences.GetAvatar();

        string[] args = System.Environment.GetCommandLineArgs();

        // Flags that take a value advance k past it, so the value is never read as a flag; when
        // such a flag is the last argument, nothing is set. Example: {"app","--PinNumber","1234"}
        // stores "1234" and ends the loop.
        for (int k = 0; k < args.Length; k++)
        {
            Debug.Log("Comamnd line is:" + args[k]);

            if (args[k] == "--LaunchedFromHub")
            {
                GeneralData.LaunchedFromHub = true;
            }

            if (args[k] == "--UserName")
            {
                k++;
                if (k < args.Length)
                {
                    GeneralData.UserEmailAddress = args[k];
                    foundUsername = true;
                }
            }
            else if (args[k] == "--PinNumber")
            {
                k++;
                if (k < args.Length)
                {
                    GeneralData.UserEnteredPin = args[k];
                    PinFound = true;
                }
            }
            else if (args[k] == "--CourseMnemonic")
            {
                k++;
                if (k < args.Length)
                {
                    GeneralData.Instance.courseDataLoader.courseData.CourseMnemonic = args[k];
                }
            }
        }

        // With both email and PIN given on the command line, login runs silently as a fresh
        // session.
        if (PinFound && foundUsername)
        {
            GeneralData.SilentLogin = true;
            GeneralData.LoggedIn = false;
        }

        // If the user is stored in the registry, use it!
		if (!PinFound || !foundUsername)
		{
			// Otherwise stored credentials allow a silent login, but only if KeepLoggedIn is set
			// and both values are non-empty.
			if (GeneralData.KeepLoggedIn && GeneralData.UserEmailAddress != string.Empty && GeneralData.UserEnteredPin != string.Empty)
				GeneralData.SilentLogin = true;
		}

		Debug.Log("SilentLogin = " + GeneralData.SilentLogin);
	}

	#region Public Methods

	/// <summary>
	/// Called from OnEnable after the arguments are parsed, so a --UserName value appears in the
	/// field.
	/// </summary>
	public void SetUsernameAndEmail()
    {
        if (GeneralData.UserEmailAddress != string.Empty)
            email.text = GeneralData.UserEmailAddress;
        else
            email.text = string.Empty;
    }
    #endregion

    #region UI Handlers


    /// <summary>
    /// Manual sign-in clears the saved avatar name, then follows the same path as silent login.
    /// </summary>
    public void OnClickSignin()
    {
        GeneralData.savedData.avatarSprite = string.Empty;
        DoClickSignin();
    }

    /// <summary>
    /// firstTimeLogin = true marks the email step; serverError reads the same flag to choose where
    /// to send the player after an error.
    /// </summary>
    public void DoClickSignin()
    {
        GeneralData.justSigningIn = true;

        GeneralData.UserEmailAddress = email.text;

        signIn.Close();

        panelConnecting.GetComponent<contactingServer>().firstTimeLogin = true;

        panelConnecting.Open();
    }

    public  void ShowCountdownScreen()
    {
        panelConnecting.Close();
        System.TimeSpan toStart = GeneralData.TimeSpanToCourseStart();
        // The format string is translated before the values are inserted. Example: 2 days, 5 hours
        // and 7 minutes gives "2 days 05:07".
        countdownText.text = string.Format(translate.instance.ConvertString("The course starts in {0} days {1:00}:{2:00}"), toStart.Days, toStart.Hours, toStart.Minutes);
        panelCountdownToStart.Open();
    }

    public void OnClick_Countdown_TryAgain()
    {
        panelCountdownToStart.Close();
        signIn.Open();
    }

    public void ShowEnterPinScreen()
    {
        // The PIN panel is skipped, but the stored PIN is copied into the field because
        // OnClick_Pin_Next reads it from there.
        if (GeneralData.SilentLogin)
        {
            userEnteredPin.text = GeneralData.UserEnteredPin;
            OnClick_Pin_Next();
        }
        else
        {
            panelConnecting.Close();

            // The keep-logged-in toggle is shown only on desktop, preset from KeepLoggedIn.
            if (GeneralData.IsDesktop())
            {
                if (enterPinLoggedIn != null)
                {
                    enterPinLoggedIn.SetActive(true);
                    var toggle = enterPinLoggedIn.GetComponentInChildren<Toggle>();
                    if (toggle)
                        toggle.isOn = GeneralData.KeepLoggedIn;
                }
            }
            else
            {
                if (enterPinLoggedIn != null)
                    enterPinLoggedIn.SetActive(false);
            }

            enterPin.Open();
        }
    }

    public void OnClick_Pin_Back()
    {
        enterPin.Close();

        signIn.Open();
    }

    /// <summary>
    /// Reached after the PIN step, or when an error is skipped; it stores the toggle choice, saving
    /// it locally only on desktop, then leaves the sign-in panels.
    /// </summary>
    public void OnPinOK(string from)
    {
        if (enterPinLoggedIn && enterPinLoggedIn.activeSelf)
        {
            var toggle = enterPinLoggedIn.GetComponentInChildren<Toggle>();
            if (toggle)
            {
                GeneralData.KeepLoggedIn = toggle.isOn;
                if (GeneralData.IsDesktop())
                {
                    GeneralData.SaveLocalOnlyData();
                }
            }
                
        }

        panelConnecting.Close();

        GotoPanel_NewPlayer();

    }

    public void OnClick_Pin_Next()
    {
        GeneralData.UserEnteredPin = userEnteredPin.text;

        // A PIN equal to dummyDebugPin turns on the debug button.
        if (GeneralData.UserEnteredPin == GeneralData.dummyDebugPin)
            GeneralData.ShowDebugButton = true;

        enterPin.Close();

        // false marks the PIN step. If the connecting panel is still active, as on the silent
        // path, verification is requested directly; otherwise the panel is opened, but only
        // outside a silent login.
        panelConnecting.GetComponent<contactingServer>().firstTimeLogin = false;
        if (panelConnecting.gameObject.activeInHierarchy)
            panelConnecting.GetComponent<contactingServer>().SendVerifyPin();
        else if (!GeneralData.SilentLogin) 
            panelConnecting.Open();

        GeneralData.SilentLogin = false; // "--PinNumber" may have set this true
    }

    public void SetReturnPanel(GameObject go)
    {
        this.panelToReturnTo = go;
    }

    /// <summary>
    /// Shows the return panel or the new-player panel, then closes the three sign-in panels
    /// immediately.
    /// </summary>
    public void GotoPanel_NewPlayer()
    {
        // check if explicitly told to return to a certain panel
        if (panelToReturnTo != null)
        {
            panelToReturnTo.SetActive(true);
            panelToReturnTo = null;
        }
        else
        {
            // else default to 'newPlayerScreen'
            panelNewPlayer.SetActive(true);  
        }

        signIn.Close(true);
        enterPin.Close(true);
        panelConnecting.Close(true);

    }

    #endregion

    void Update()
    {
        Debug.Assert(panelCountdownToStart != null);
        Debug.Assert(serverErrorScreen != null);
        Debug.Assert(panelConnecting != null);
        Debug.Assert(contact != null);

        // these should never be null
        Debug.Assert(enterPin != null);
        Debug.Assert(signIn != null);

        // On the 100th consecutive frame with all six panels inactive, this object deactivates
        // itself.
        if (!signIn.gameObject.activeSelf && !enterPin.gameObject.activeSelf & !contact.gameObject.activeSelf &&
            !panelConnecting.gameObject.activeSelf && !serverErrorScreen.gameObject.activeSelf && !panelCountdownToStart.gameObject.activeSelf)
        {
            ++framesClosed;
            if (framesClosed > 99)
                this.gameObject.SetActive(false);
        }
        else
            framesClosed = 0;
    }

}

/// <summary>
/// Serializable holder for a retry count and the last error code; both start at 0.
/// </summary>
[System.Serializable]

public class DataListObject
{
    public int lastError { get; set; }
    public int retryAttempts { get; set; }

    public void IncreaseRetryAttempts()
    {
        retryAttempts++;
    }

    public void SetLastError(int error)
    {
        lastError = error;
    }
}
