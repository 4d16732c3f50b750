using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Keeps the keyboard/controller selection: the selected object of the EventSystem when there is
/// one, else the one last set here.
/// </summary>
public class SelectableHandler : MonoBehaviour
{
    GameObject selected;

    public void SetSelectable(Selectable selectable)
    {
        selected = selectable ? selectable.gameObject : null;
        if (EventSystem.current)
            EventSystem.current.SetSelectedGameObject(selected);
    }

    public GameObject GetSelectable()
    {
        if (EventSystem.current)
            return EventSystem.current.currentSelectedGameObject;
        return selected;
    }
}
