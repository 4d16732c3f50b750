using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class HUB_DownloadError : MonoBehaviour
{
    public TextMeshProUGUI errorText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Overwrites the message; errorText must be assigned in the inspector.
    /// </summary>
    public void SetErrorMessageText(string textMessage)
    {
        errorText.text = textMessage;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
