using TMPro;
using UnityEngine;

/// <summary>
/// Sign-in help panel for a blocked connection. It shows the error of the current firewall test.
/// </summary>
public class Firewall : MonoBehaviour
{
    public TextMeshProUGUI errorText;

    void OnEnable()
    {
        if (SignIn.instance && SignIn.instance.FirewallTestCurrent != null)
        {
            errorText.text = SignIn.instance.FirewallTestCurrent.errorText;
        }
    }
}
