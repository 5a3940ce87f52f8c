using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// On the bus's body_main/Doors: its door children are shown while the doors are open and hidden
/// while closed. Opening asks GameManager to start loading passengers.
/// </summary>
public class BusDoors : MonoBehaviour {

	public void openCloseDoors(bool open){
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild (i).gameObject.SetActive (open);
		}

		if (open) {
			GameManager.ins.startLoadingPassengers ();
		}
	}
}
