/*
 * Holds a single setMinimumWidth flag, off by default, and no logic.
 */
using UnityEngine;

public class PanelSizer : MonoBehaviour {
  public bool setMinimumWidth = false;
}
