/*
 * Drives the header bar at the top of a panel. On wake it sets each assigned logout button to what
 * LogoutActive returns, which is false. On start it tints the header image with the loaded
 * course's header colour. On each enable it shows or hides the debug buttons according to
 * GeneralData.ShowDebugButton. BrandingLoaded is called from outside with a downloaded texture; it
 * turns the texture into the logo sprite and shows the branding object.
 */
using UnityEngine;
using UnityEngine.UI;

//---------------------------------------------------------------------
// PanelHeader
//---------------------------------------------------------------------
public class PanelHeader : MonoBehaviour
{
	public GameObject debugButton;
	public GameObject nudgeDebugButton;
	public GameObject[] logoutButtons;
	public GameObject versionNumber;
	public Image header;
	public Branding brandingTest=new Branding ();
	public GameObject brandingObject;
	public Image brandingLogo;
	public LayoutElement brandingHeader;
	public GameObject score;

	void Awake()
	{
		bool logout_Active = LogoutActive ();
		// Null slots in logoutButtons are skipped, so the array may have gaps.
		for(int i = 0; i < logoutButtons.Length; i++)
		{
			if (logoutButtons [i] != null)
				logoutButtons [i].SetActive (logout_Active);
		}
	}

	bool LogoutActive()
	{
		return false; // keep off by default
	}

	void Start() {
		UV.CourseData courseData=GeneralData.Instance.courseDataLoader.courseData;
		// The bool test on courseData skips tinting when no course data is loaded. A header colour
		// of Color.clear means no colour is set, so the header keeps its own colour.
		if(courseData&&courseData.headerColor!=Color.clear)
			header.color=courseData.headerColor;
	}
	
	public void BrandingLoaded(bool loaded, Texture2D texture)
	{
		if (loaded)
		{
			// A pivot of (0,1) anchors the sprite at its top-left corner. With 1 pixel per unit,
			// one texture pixel equals one unit.
			brandingLogo.sprite = Sprite.Create(texture,new Rect(0, 0, texture.width, texture.height),new Vector2(0, 1f),1.0f);
			brandingObject.SetActive(true);
			
			// for logout
			if (logoutButtons[0] && !LogoutActive() )
			{
				// The logo pivot moves to the middle of its left edge when a first logout button
				// is assigned and logout stays off. logoutButtons needs at least one slot here, or
				// the index throws.
				brandingLogo.GetComponent<RectTransform>().pivot = new Vector2(0,0.5f);
			}
		} 
	}

	//-----------------------------------------------------------------
	protected void OnEnable()
	{
		if(debugButton != null)
		{
			if(GeneralData.ShowDebugButton == true)
			{
				debugButton.SetActive(true);
			}
			else
			{
				debugButton.SetActive(false);
			}
		}
        
        // The nudge debug button is changed only in nudge mode. Outside that mode its active state
        // is left as it was.
        if (nudgeDebugButton != null && NudgeData.IsNudgeMode())
        {
            if (GeneralData.ShowDebugButton == true)
            {
                nudgeDebugButton.SetActive(true);
            }
            else
            {
                nudgeDebugButton.SetActive(false);
            }
        }
	}
	
	//-----------------------------------------------------------------
	private void Update()
	{
	
	}

	public void TurnOnLogoutButton(bool turnOn)
	{
		for(int i = 0; i < logoutButtons.Length; i++)
		{
			if (logoutButtons [i] != null)
				logoutButtons [i].SetActive (false);
		}
	}

}
//---------------------------------------------------------------------
