/*
 * Hides the renderer during the first 0.2 s of every 1.5 s.
 */
using UnityEngine;

public class BlinkText : MonoBehaviour {
	void FixedUpdate () {
	
		if (Time.time % 1.5 < 0.2) {
			GetComponent<Renderer> ().enabled = false; 
		} else {
			GetComponent<Renderer>().enabled = true;
		}
	}
}
