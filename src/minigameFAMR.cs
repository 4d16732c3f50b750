/*
 * Declares an FAMR minigame component whose Start and Update hooks hold no statements.
 */
using UnityEngine;
using UnityEngine.UI;

public class minigameFAMR : MonoBehaviour {

    void Start () {
		
	}
	
	void Update () {
		
	}
}
