using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps the font on this object's legacy Text for a chosen font and fixed size.
/// </summary>
public class WebGLFix : MonoBehaviour {
    public Font replacementFont;
    public int fontSize;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
    public void HacktheFont()
    {
        Text text = this.GetComponent<Text>();
        if(text)
        {
            text.font = replacementFont;
            text.fontSize = fontSize;
            // Best fit would override the fixed size set above.
            text.resizeTextForBestFit = false;
        }
    }
}
