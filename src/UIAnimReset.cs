using UnityEngine;

public class UIAnimReset : MonoBehaviour
{
    private EMOpenCloseMotion emocm = null;

    private void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        // in case UI elements are open when the locale is changed
        emocm = GetComponent<EMOpenCloseMotion>();
        if (emocm != null)
        {
            emocm.Open(false);
        }
    }

    private void OnEnable()
    {
        if(emocm != null)
        {
            //this is to make sure we fix the dimensions of UI elements when the locale changes
            emocm.Open(true);
        }
    }
}
