/*
 * On Awake, activates every object in forceOn and deactivates every object in forceOff. It logs an
 * error with this object's name for each empty slot.
 */
using UnityEngine;

public class ObjectInitialState : MonoBehaviour {
  public GameObject[] forceOn;
  public GameObject[] forceOff;

  void Awake() {
    foreach (GameObject obj in forceOn)
      if (obj == null)
        Debug.LogError("ObjectInitialState missing: "+name);
      else
        obj.SetActive(true);

    foreach (GameObject obj in forceOff)
      if (obj == null)
        Debug.LogError("ObjectInitialState missing: "+name);
      else
        obj.SetActive(false);
  }
}
