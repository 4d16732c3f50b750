/*
 * Switches from this panel to nextPanel after closing the EMOpenCloseMotion components found in
 * Awake. GetComponentsInChildren is called without true, so only active ones are found.
 * HandleCloseAnimations starts every close, and a coroutine waits up to 2 seconds in total for all
 * of them to read Closed. GotoNextPanel then activates nextPanel and hides this panel. With no
 * motions, the switch happens at once.
 */
using System.Collections;
using UnityEngine;

public class SimplePanel : MonoBehaviour
{
	public GameObject nextPanel;
	private EMOpenCloseMotion[] ocmList = new EMOpenCloseMotion[0];

	protected void Awake()
	{
		ocmList = GetComponentsInChildren<EMOpenCloseMotion>();
	}
	
	//-----------------------------------------------------------------
	protected void GotoNextPanel()
	{
		// nextPanel must be set here. It is activated before this panel is hidden.
		nextPanel.SetActive(true);
		gameObject.SetActive(false);		
	}

	public virtual void PanelButtonPressed()
	{
		HandleCloseAnimations();
	}

	private IEnumerator CheckForClosedState()
	{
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

				if (Time.time > errorTime)
				{
					Debug.LogError("CheckForClosedState timeout!");
					Debug.LogError("Item:" + item);
					break;
				}
			}
		}

		GotoNextPanel();
	}


    protected void HandleCloseAnimations(GameObject overridePanel=null)
    {
		if (ocmList.Length == 0)
		{
			GotoNextPanel();
			return;
		}

		foreach (EMOpenCloseMotion item in ocmList)
		{
			item.Close(true);
		}
		
		StartCoroutine(CheckForClosedState());
    }

	public bool AllAnimationsOpen() 
	{
		foreach(EMOpenCloseMotion item in ocmList)
		{
			if (item.motionState != EMBaseMotion.MotionState.Open)
			{
				return false;
			}
		}
		return true;
	}

}
