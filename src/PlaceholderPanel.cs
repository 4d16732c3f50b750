/*
 * Moves the UI from this panel to a following panel, first playing the close motions of the
 * EMOpenCloseMotion components below it. Awake collects those motions and OnEnable opens them
 * unless openOnEnable is off. HandleCloseAnimations starts every close and then takes one of three
 * paths. With simultaneous set, it shows the next panel at once without hiding this one. With
 * AsyncAnimations set, it shows the next panel at once and hides this one when the closes end.
 * Otherwise it waits for the closes and then switches through GotoNextPanel.
 */
using System.Collections;
using UnityEngine;

public class PlaceholderPanel : MonoBehaviour
{
	public GameObject nextObject;
	/// <summary>
	/// When true, the close motions are skipped and the next panel is shown straight away.
	/// </summary>
	public bool IgnoreAniamtionsOnNextPanel = false;
    public bool AsyncAnimations= false;
    public bool simultaneous = false;
	/// <summary>
	/// Starts empty so the Length check and the loops work even before Awake fills the array.
	/// </summary>
	private EMOpenCloseMotion[] ocmList = new EMOpenCloseMotion[0];
    public GameObject DemoOnlyNextObject;
    public GameObject SalesVersionNextPanel;
    public bool openOnEnable = true;

	protected void Awake()
	{
		// Passing true also collects motions under inactive children, so those are opened and
		// closed too.
		ocmList = GetComponentsInChildren<EMOpenCloseMotion>(true);
	}
	
	//-----------------------------------------------------------------
	protected void OnEnable()
	{
		if(openOnEnable == true)
		{
			foreach(EMOpenCloseMotion motion in ocmList)
			{
				motion.Open(true);
			}
		}
	}

	//-----------------------------------------------------------------
	protected void GotoNextPanel(GameObject overridePanel = null)
	{
        // Order of preference is the sales panel, then an override panel, then the demo panel, then
        // nextObject; nextObject must be set when none of the others applies.
        if ((GeneralData.SalesVersion || GeneralData.SalesVersion_Login) && SalesVersionNextPanel != null)
        {
            SalesVersionNextPanel.SetActive(true);
        }
        else if (overridePanel != null)
        {
            overridePanel.SetActive(true);
        }
        else if (DemoOnlyNextObject != null)
        {
            DemoOnlyNextObject.SetActive(true);
        }
        else
        {
            nextObject.SetActive(true);
        }
		gameObject.SetActive(false);		
	}

	public void SetNextPanel( GameObject nextObject)
	{
		this.nextObject = nextObject;
	}

	public GameObject GetNextPanel()
	{
		return nextObject;
	}

	public virtual void PanelButtonPressed()
	{
		// Without a nextObject the press does nothing, even when a sales or demo panel would have
		// been chosen.
		if(nextObject!=null)
			HandleCloseAnimations();
	}

	public virtual void PanelButtonPressedWithAudio()
	{
		if(nextObject!=null)
		{
			// The neutral click sound plays only when the press is acted on.
			PanelButtonPressed();
			ButtonAudio.instance.Neutral();
		}
	}

	private IEnumerator CheckForClosedStateAsync(GameObject overridePanel=null)
    {
		// The next panel is activated before the wait, so it opens while this panel's motions are
		// still closing.
		if((GeneralData.SalesVersion || GeneralData.SalesVersion_Login) && SalesVersionNextPanel!=null)
		{
			SalesVersionNextPanel.SetActive(true);
		}
		else if (overridePanel != null)
		{
			overridePanel.SetActive(true);
		}
		else if(DemoOnlyNextObject!=null)
			DemoOnlyNextObject.SetActive(true);
		else
			nextObject.SetActive(true);
        // The 2 second limit covers all motions together, not each one. Once it has passed, each
        // remaining motion gets at most one more frame before the loop moves on.
        float errorTime = Time.time + 2.0f;
		foreach(EMOpenCloseMotion item in ocmList)
        {
            while (true)
		    {
			    if (item.motionState == EMBaseMotion.MotionState.Closed)
			    {
                    break;
			    }

			    yield return null;

                if(Time.time > errorTime)
                {
                    Debug.LogError("CheckForClosedState timeout!");
                    Debug.LogError("Item:" + item);
                    break;
                }
		    }
        }
		gameObject.SetActive(false);
    }

    private IEnumerator CheckForClosedState(GameObject overridePanel = null)
    {
        // A stuck motion delays the switch by about 2 seconds at most. It cannot block the switch.
        float errorTime = Time.time + 2.0f;
        foreach (EMOpenCloseMotion item in ocmList)
        {
            while (true)
            {
                if (item.motionState == EMBaseMotion.MotionState.Closed)
                {
                    break;
                }

                yield return null;

                if (Time.time > errorTime)
                {
                    Debug.LogError("CheckForClosedState timeout! Item : " + item);
                    break;
                }
            }
        }
        GotoNextPanel(overridePanel);
    }


    public void HandleCloseAnimations(GameObject overridePanel= null)
    {
        if(ocmList.Length == 0 || IgnoreAniamtionsOnNextPanel==true)
        {
			// The override is written into nextObject, so later presses also go to that panel.
			if(overridePanel)
				nextObject=overridePanel;
            GotoNextPanel(overridePanel);
            return;
        }

        foreach (EMOpenCloseMotion item in ocmList)
        {
            // Close(true) starts each motion closing. The coroutines below then poll motionState
            // until it reads Closed.
            item.Close(true);
        }

        if (simultaneous)
        {
			// An override panel, when given, is shown in place of nextObject. This panel is not
			// deactivated on this path.
			if(overridePanel)
				overridePanel.SetActive(true);
			else
				nextObject.SetActive(true);
             StartCoroutine(CloseWhenAllClosed());
        }
        else if (AsyncAnimations)
        {
            StartCoroutine(CheckForClosedStateAsync(overridePanel));
        }
        else
        {
            StartCoroutine(CheckForClosedState(overridePanel));
        }
    }

    private IEnumerator CloseWhenAllClosed()
    {
        foreach (EMOpenCloseMotion item in ocmList)
        {
            while (true)
            {
                if (item.motionState == EMBaseMotion.MotionState.Closed)
                {
                    break;
                }

                yield return null;
            }
        }
        yield return null;
    }

    public bool AllAnimationsOpen()
    {
        foreach (EMOpenCloseMotion item in ocmList)
        {
            // Motions on inactive objects are ignored. A closed, active motion is told to open
            // again, but this call still returns false. A caller that keeps polling sees true only
            // once every active motion reports Open.
            if (item.motionState != EMBaseMotion.MotionState.Open && item.gameObject.activeInHierarchy == true)
            {
                if (item.motionState == EMBaseMotion.MotionState.Closed)
                    item.Open();
                return false;
            }
        }
        return true;
    }

}
