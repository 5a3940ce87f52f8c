using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Shows the bus stop progress as "current/count".
/// </summary>
public class BusStopsText : MonoBehaviour {

	public static BusStopsText ins;

	Text text;

	void Awake(){
		ins = this;
		text = GetComponent<Text> ();
	}

	public void updateBusStops(int current, int count){
		text.text = current.ToString () + "/" + count.ToString ();
	}
}
