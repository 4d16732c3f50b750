/*
 * A MonoBehaviour whose LoadExampleLevel loads the scene with the given name through
 * Application.LoadLevel.
 */
using UnityEngine;

public class LoadExample : MonoBehaviour {
	
	public LoadExample()
    {
	
	}
	
	public void LoadExampleLevel(string name)
    {
		Application.LoadLevel(name);
	}
}
