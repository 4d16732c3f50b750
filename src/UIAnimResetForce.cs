using UnityEngine;

public class UIAnimResetForce : MonoBehaviour
{
    private EMOpenCloseMotion[] emocms;

    private void Awake()
    {
        // Includes this object but skips children inactive at Awake time.
        emocms = GetComponentsInChildren<EMOpenCloseMotion>();
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    private void OnEnable()
    {
        // Awake runs before the first OnEnable, so the first enable also reopens them.
        if(emocms != null)
        {
            foreach(EMOpenCloseMotion emocm in emocms)
            {
                //this is to make sure we fix the dimensions of UI elements when the locale changes
                emocm.Open(true);
            }
        }
    }
}
