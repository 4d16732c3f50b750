/*
 * Appends each message on a new line after the text already in the box, so messages build up over
 * time.
 */
using UnityEngine;
using TMPro;

public class internalError : MonoBehaviour {

    public TextMeshProUGUI errorMessageBox;

	// Use this for initialization
	void Start () {
	
	}
	
    public void AddText(string errorMessage)
    {
        string internalMessage = errorMessageBox.text;
        internalMessage += "\n" + errorMessage;
        errorMessageBox.text = internalMessage;
    }

}
