using UnityEngine;

public class DummyScene : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Loads the scene named "Setup" as soon as this object starts, so this scene never stays
		// on screen.
		Application.LoadLevel("Setup");
	}
	
}
