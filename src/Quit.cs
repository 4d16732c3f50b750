/*
 * Hides the sign-out object each time this quit panel is enabled and, when a message label is
 * assigned, shows it the translated confirmation question.
 */
using UnityEngine;
using TMPro;

public class Quit : MonoBehaviour
{
    public static Quit instance;
    public GameObject signout;
    public TextMeshProUGUI standaloneMessage;

    private void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        if (signout)
        {
            signout.SetActive(false);
        }

        if (standaloneMessage)
        {
            standaloneMessage.text = translate.instance.ConvertString("Are you sure?");
        }
    }
}
