/*
 * Controls a panel that opens its child motions when enabled. On a button press it activates the
 * next panel, closes those motions and disables itself once they have finished. The next panel is
 * chosen in this order: a return panel set by a caller, the sales-version panel in sales builds,
 * then nextObject. Motions flagged triggeredAnimation are left out of opening, closing and the
 * state checks.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class IntroPanel : MonoBehaviour
{
	public GameObject   nextObject;
    public GameObject   SalesVersionNextPanel;

	/// <summary>
	/// Filled in Awake with inactive children included. Each motion is set not to open at start and
	/// not to disable itself after closing, so this panel drives them.
	/// </summary>
	protected EMOpenCloseMotion[] ocmList = new EMOpenCloseMotion[0];

    bool bClosing = false;

    protected GameObject returnPanel;

    public virtual void Awake()
    {
        ocmList = GetComponentsInChildren<EMOpenCloseMotion>(true);
        foreach (var ocm in ocmList)
        {
            ocm.OpenAtStart = false;
            ocm.disableAfterClose = false;
        }
    }

    /// <summary>
    /// Clears the closing flag and opens each motion again every time the panel is shown.
    /// </summary>
    protected void OnEnable()
	{
        bClosing = false;
		
        foreach (var ocm in ocmList)
		{
            if (ocm.triggeredAnimation)
            {
                continue;
            }
			ocm.Open(true);
		}
	}

    protected void OnDisable()
    {
        // The return panel applies only until the panel is next disabled, so a later showing falls
        // back to the normal next panel.
        returnPanel = null;
    }

    GameObject GetNextPanel()
    {
        if (returnPanel != null)
        {
            return returnPanel;
        }

        if (GeneralData.SalesVersion == true && SalesVersionNextPanel != null)
        {
            return SalesVersionNextPanel;
        }

        return nextObject;
    }

    void ActivateNextPanel()
    {
        GetNextPanel().SetActive(true);
    }

    /// <summary>
    /// Activates the next panel if it is inactive again by now, then disables this one.
    /// </summary>
    void GotoNextPanel()
    {
        if (GetNextPanel() && GetNextPanel().activeSelf == false)
        {
            Debug.Log("Return panel inactive so activating! - panel we are activating is "+GetNextPanel().name);
            GetNextPanel().SetActive(true);
        }
        
        gameObject.SetActive(false);
    }

    // Button press event.
    public virtual void PanelButtonPressed()
    {
        // The close only starts when nextObject is set. For example, with a return panel set but
        // nextObject null, the press does nothing.
        if (nextObject != null)
        {
            HandleCloseAnimations();
        }
    }

    public void NeutralSound()
    {
        ButtonAudio.instance.Neutral();
    }

    /// <summary>
    /// Waits frame by frame for each motion in turn to reach Closed; a motion whose object has
    /// become inactive counts as done.
    /// </summary>
    System.Collections.IEnumerator CheckForClosedState()
    {
        foreach (var item in ocmList)
        {
            if (item.triggeredAnimation)
            {
                continue;
            }

            while (true)
            {
                if (item.gameObject.activeInHierarchy == true)
                {
                    if (item.motionState != EMBaseMotion.MotionState.Closed)
                    {
                        yield return null;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        GotoNextPanel();
    }

    public bool AreAllOpen()
    {
        foreach (var item in ocmList)
        {
            if (item.triggeredAnimation)
            {
                continue;
            }

            if (item.gameObject.activeInHierarchy == true)
            {
                if (item.motionState != EMBaseMotion.MotionState.Open)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool IsClosing()
    {
        return bClosing;
    }

    /// <summary>
    /// The next panel is activated before the close starts, so both panels are active during the
    /// animation. With no motions the switch happens at once.
    /// </summary>
    void HandleCloseAnimations()
    {
        bClosing = true;

        ActivateNextPanel();

        if (ocmList.Length == 0)
        {
            GotoNextPanel();
        }
        else
        {
            foreach (var ocm in ocmList)
            {
                if (ocm.triggeredAnimation)
                {
                    continue;
                }
                ocm.Close(true);
            }

            StartCoroutine(CheckForClosedState());
        }
    }

    public void SetReturnPanel(GameObject panelToReturnTo)
    {
        returnPanel = panelToReturnTo;
    }
}
