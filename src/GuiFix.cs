/*
 * Draws a single-space label through the immediate-mode GUI on every OnGUI call.
 */
using UnityEngine;

public class GuiFix : MonoBehaviour {

	void OnGUI()
	{
		GUILayout.Label(" ");
	}
}
