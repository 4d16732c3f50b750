using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// garbage java script from internet to stop input
// firing when another window is in front.
// Attach to a GUI panel and it will disable ALL other GUI input whilst it is visible.

public class InputGobbler : MonoBehaviour
{
    public List<UnityEngine.UI.Selectable> selectables = new List<UnityEngine.UI.Selectable>();

    void OnEnable()
    {
        // The list is built only when empty, so a list filled in the inspector is used as it
        // stands.
        if (selectables.Count == 0 && GeneralData.Instance)
        {
            UnityEngine.UI.Selectable[] list = GeneralData.Instance.GetComponentsInChildren<UnityEngine.UI.Selectable>();
            foreach(UnityEngine.UI.Selectable s in list)
            {
                if (s.enabled == true)
                {
                    InputGobbler ig = s.GetComponentInParent<InputGobbler>();
                    // Skips selectables under this panel so its own controls stay usable.
                    if (!ig || ig.gameObject != gameObject)
                    {
                        selectables.Add(s);
                    }
                }
            }
        }

        Enable(false);
    }

    void OnDisable()
    {
        Enable(true);
        // Clearing here makes the next OnEnable rebuild the list from what is enabled at that
        // moment.
        selectables.Clear();
    }

    void Enable(bool enable)
    {
        // Disable input on buttons.
        foreach (var item in selectables)
        {
            if (item != null) 
            {
                item.enabled = enable;
                ColourPingPongImage cppi = item.GetComponent<ColourPingPongImage>();
                if (cppi)
                {
                    // Pauses the colour pulse while disabled and resumes it when input is
                    // restored.
                    cppi.StopLerp(!enable);
                }
            }
        }
    }
}
