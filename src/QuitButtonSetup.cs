/*
 * Each time this is enabled, shows the assigned quit/sign-out button only while
 * GeneralData.LoggedIn is true and hides it otherwise.
 */
using UnityEngine;

public class QuitButtonSetup : MonoBehaviour
{
    public GameObject quitSignOutButton;

    void OnEnable()
    {
        if (quitSignOutButton)
        {
            if (GeneralData.LoggedIn)
            {
                quitSignOutButton.SetActive(true);
            }
            else
            {
                quitSignOutButton.SetActive(false);
            }
        }
    }
}
