using UnityEngine;
using System.Diagnostics;


public class LauncherTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Starts a fixed executable path and fails when that file does not exist on the machine.
    /// </summary>
    public void OnButtonClicked()
    {
        Process.Start("C:\\Users\\devuser\\OneDrive\\Documents\\solrolor\\trunk\\aml_game\\Builds\\PC\\LANVITOR Hub\\AML\\aml.exe");
    }

}
