using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hub's sign-in panel: e-mail, connecting, PIN, connecting again, then the hub's course grid
/// (hubPanel). panelConnecting carries the contactingServer_Hub, which sends on each enable: the
/// e-mail request when its firstTimeLogin is set, else the hub login and PIN verification.
/// </summary>
public class SignIn_Hub : MonoBehaviour
{
    public GameObject panelSignin;
    public OpenClose panelEnterPin;
    public OpenClose panelConnecting;
    public OpenClose panelCountdownToStart;
    public OpenClose serverErrorScreen;
    public GameObject contactPanel;
    public ContactUs contactUs;

    public InputField email;
    public InputField userEnteredPin;

    [Header("Shown once the PIN is accepted")]
    public GameObject hubPanel;

    /// <summary>
    /// The current connection attempt; contactingServer_Hub writes its error here.
    /// </summary>
    public FirewallTest firewallTestCurrent { get; set; }

    void OnEnable()
    {
        SetUsernameAndEmail();
        Show_MainEmailPanel();
    }

    public void SetUsernameAndEmail()
    {
        email.text = GeneralData.UserEmailAddress ?? string.Empty;
    }

    public void Show_MainEmailPanel()
    {
        panelEnterPin.Close(true);
        panelConnecting.Close(true);
        panelCountdownToStart.Close(true);
        serverErrorScreen.Close(true);
        contactPanel.SetActive(false);
        panelSignin.SetActive(true);
    }

    public void OnClickSignin()
    {
        GeneralData.UserEmailAddress = email.text;
        panelSignin.SetActive(false);
        Connect(true);
    }

    public void ShowEnterPinScreen()
    {
        panelConnecting.Close();
        if (userEnteredPin.text == string.Empty && GeneralData.UserEnteredPin != null)
            userEnteredPin.text = GeneralData.UserEnteredPin;
        panelEnterPin.Open();
    }

    public void OnClick_Pin_Back()
    {
        panelEnterPin.Close();
        panelSignin.SetActive(true);
    }

    public void OnClick_Pin_Next()
    {
        GeneralData.UserEnteredPin = userEnteredPin.text;
        panelEnterPin.Close();
        Connect(false);
    }

    public void ShowCountdownScreen()
    {
        panelConnecting.Close();
        panelCountdownToStart.Open();
    }

    public void OnClick_Countdown_TryAgain()
    {
        panelCountdownToStart.Close();
        panelSignin.SetActive(true);
    }

    public void OnPinOK(string from)
    {
        Debug.Log("SignIn_Hub.OnPinOK from " + from);
        panelConnecting.Close(true);
        panelEnterPin.Close(true);
        gameObject.SetActive(false);
        // Off then on, so the hub rebuilds its course grid from the list this sign-in fetched.
        hubPanel.SetActive(false);
        hubPanel.SetActive(true);
    }

    /// <summary>
    /// The connecting panel sends from OnEnable; if it is still showing (fading out), the hub login
    /// is started directly.
    /// </summary>
    void Connect(bool emailStep)
    {
        firewallTestCurrent = new FirewallTest();
        contactingServer_Hub contacting = panelConnecting.GetComponent<contactingServer_Hub>();
        contacting.firstTimeLogin = emailStep;
        if (panelConnecting.gameObject.activeSelf && !emailStep)
            contacting.HubLoginAttempt();
        panelConnecting.Open();
    }
}
