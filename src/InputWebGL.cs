/*
 * Adds keyboard handling and event hooks to a UI object. While this object is the EventSystem's
 * selection, Enter fires onEnter and Tab fires the onTab events or moves to the next Selectable.
 * LateUpdate records the selection each frame, so Update acts on the previous frame's selection.
 * Helper methods select input fields, press buttons, tint avatar masks and forward pointer clicks
 * to an equality minigame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class InputWebGL : MonoBehaviour , ISelectHandler, IDeselectHandler, IPointerClickHandler
{
	/// <summary>
	/// Copy of the EventSystem selection taken in LateUpdate; Update clears it after Tab handling
	/// when useTab is on.
	/// </summary>
	GameObject currentSelectedGameObject;

	public UnityEvent onEnable;
	public UnityEvent[] onTab;
    public bool useTab = true;
    public UnityEvent onEnter;
    public UnityEvent onSelect;
	public UnityEvent onDeselect;
	public UnityEvent onPointerClick;

    BaseEventData eventData;
    PointerEventData pointerEventData;

    void OnEnable()
	{
		if (onEnable != null)
		{
			onEnable.Invoke();
		}
	}

    void Update()
    {
        // Key handling also needs onEnable to be assigned, not only this object being selected.
        if (currentSelectedGameObject == gameObject && onEnable != null)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                onEnter.Invoke();
            }

            if (useTab == true)
            {
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    // Shift+Tab uses onTab[1] and returns at once when there are at least two
                    // entries. With one entry it falls through, so Shift+Tab then invokes
                    // onTab[0].
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        if (onTab.Length > 1)
                        {
                            onTab[1].Invoke();
                            currentSelectedGameObject = null;
                            return;
                        }
                    }

                    // With no onTab entries, Tab selects the Selectable found below the current
                    // selection, and Shift+Tab the one found above, using Unity's navigation
                    // links.
                    if (onTab.Length > 0)
                    {
                        onTab[0].Invoke();
                    }
                    else
                    {
                        // SEARCH NORMAL SELECTABLES.
                        UnityEngine.UI.Selectable sel;
                        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                        {
                            sel = EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Selectable>().FindSelectableOnUp();
                        }
                        else
                        {
                            sel = EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Selectable>().FindSelectableOnDown();
                        }
                        if (sel != null)
                        {
                            EventSystem.current.SetSelectedGameObject(sel.gameObject, new BaseEventData(EventSystem.current));
                        }
                    }
                }

                currentSelectedGameObject = null;
            }
		}
	}

	void LateUpdate()
	{
		currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
	}

	/// <summary>
	/// Selecting alone does not put an InputField into editing; the simulated pointer click
	/// activates it.
	/// </summary>
	public void SetCurrent(GameObject go)
	{
		UnityEngine.UI.InputField input = go.GetComponent<UnityEngine.UI.InputField>();

		EventSystem.current.SetSelectedGameObject(go, new BaseEventData(EventSystem.current));
		// only vaild for usual input fields want to set cusor etc at the end.
		if (input != null)
		{
			input.OnPointerClick(new PointerEventData(EventSystem.current));
		}
	}

	/// <summary>
	/// Clicks the given button, or, when none is given, sends a select event to the Button on this
	/// object.
	/// </summary>
	public void Button(Button button)
	{
        if (button)
        {
            button.OnPointerClick(new PointerEventData(EventSystem.current));
        }
        else
        {
            GetComponent<Button>().OnSelect(new PointerEventData(EventSystem.current));
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
    }

    public void OnDeselect(BaseEventData eventData)
	{
    }

	/// <summary>
	/// Tints the parent Mask's image grey and notifies ChooseAvatar; SetMaskDeselected sets the
	/// tint back to white.
	/// </summary>
	public void SetMaskSelected()
	{
		GetComponentInParent<ChooseAvatar>().OnSelect(eventData);
		GetComponentInParent<Mask>().gameObject.GetComponent<Image>().color = Color.grey;
	}
	public void SetMaskDeselected()
	{
		GetComponentInParent<Mask>().gameObject.GetComponent<Image>().color = Color.white;
	}

    /// <summary>
    /// Keeps the click event so that OnEqualityPointerClick can later use the object that was
    /// pressed.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (onPointerClick != null)
        {
            pointerEventData = eventData;
            if (pointerEventData != null)
            {
                onPointerClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Selects the object pressed in the last stored click and scrolls the parent equality minigame
    /// to it; it does nothing until a click has been stored.
    /// </summary>
    public void OnEqualityPointerClick()
    {
        if (pointerEventData != null)
        {
            EventSystem.current.SetSelectedGameObject(pointerEventData.pointerPress);
            var script = gameObject.GetComponentInParent<Minigame_Equality>();
            if (script != null)
            {
                script.ScrollToObject(pointerEventData.pointerPress);
            }
        }
    }
}
