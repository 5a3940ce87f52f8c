/*
 * Reports to GameManager when the main body of the player bus enters, stays in or leaves a parking
 * spot trigger.
 */
using UnityEngine;

public class ParkingSpotDedector : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnTriggerEnter(Collider other) {

		if(other.gameObject.CompareTag("PlayerBus") && other.gameObject.name.Equals("bodyMain")){
			// The BusStopManager sits two levels up the hierarchy. The spot's own transform is
			// passed along as well.
			GameManager.ins.busStopEnter(this.transform.parent.parent.GetComponent<BusStopManager>(), this.transform);
		}
	}

	void OnTriggerExit(Collider other){
		if(other.gameObject.CompareTag("PlayerBus") && other.gameObject.name.Equals("bodyMain")){
			// Exit passes only the spot, not its BusStopManager.
			GameManager.ins.busStopExit(this.transform);
		}
	}

	void OnTriggerStay(Collider other){
		if(other.gameObject.CompareTag("PlayerBus") && other.gameObject.name.Equals("bodyMain")){
			GameManager.ins.busStopStay(this.transform.parent.parent.GetComponent<BusStopManager>(), this.transform);
		}
	}
}
