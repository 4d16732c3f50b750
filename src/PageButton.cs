/*
 * Shows or hides the on object and raises the matching activate or deactivate event.
 */
using UnityEngine;
using UnityEngine.Events;


public class PageButton : MonoBehaviour 
{
  public GameObject on;
  public UnityEvent onActivate;
  public UnityEvent onDeactivate;

  public void On()
  {
    on.SetActive(true);
    onActivate.Invoke();
  }

  public void Off()
  {
    on.SetActive(false);
    onDeactivate.Invoke();
  }
}
