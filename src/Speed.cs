/*
 * Sets the conveyor speed from triggers tagged "speed", reading the value from the object's name.
 */
using UnityEngine;
using System.Globalization;

public class Speed : MonoBehaviour {
	GameObject conveyorController;
	void Start () {
		conveyorController = GameObject.Find("ConveyorController");	
	}
	void Update () {
	}
	void OnTriggerEnter(Collider col) {
		float speedf;
		// Invariant parsing reads "1.5" as 1.5 and "1,000" as 1000 on any locale.
		if(col.gameObject.tag == "speed" && float.TryParse(col.gameObject.name , NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out speedf)) {
            conveyorController.GetComponent<Distances>().Speed = speedf;
		}
	}
}
