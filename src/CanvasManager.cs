using UnityEngine;

/// <summary>
/// Sits on the canvas that holds the app's panels. Reset sends the app back to its first panel
/// (the sign-in), closing every other panel of the canvas except the server panels.
/// </summary>
public class CanvasManager : MonoBehaviour
{
    public static CanvasManager Instance;

    [Header("The panel the app starts on; it must be the sign-in panel")]
    public GameObject firstPanel;

    void Awake()
    {
        Instance = this;
    }

    public void Reset()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject panel = transform.GetChild(i).gameObject;
            if (panel != firstPanel && panel.GetComponent<ServerPanel>() == null)
                panel.SetActive(false);
        }

        // Off then on, so the first panel's OnEnable runs again even if it was showing.
        firstPanel.SetActive(false);
        firstPanel.SetActive(true);
    }
}
