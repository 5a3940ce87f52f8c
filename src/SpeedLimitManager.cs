/*
 * Checks the player bus speed against maxSpeed when the bus enters the zone, and again while it
 * stays inside.
 */
using UnityEngine;

public class SpeedLimitManager : MonoBehaviour {

	public int maxSpeed;
	float checkTime;

	// Use this for initialization
	void Start () {
		checkTime = 0.0f;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnTriggerEnter(Collider other) {

		if(other.gameObject.CompareTag("PlayerBus")){
			GameManager.ins.checkSpeedViolation(maxSpeed);
			checkTime = Time.time + 1.0f;
		}
	}

	void OnTriggerStay(Collider other){
		// For example, a bus entering at 10 s is checked at once, then again at 11, 16, 21 s and
		// so on.
		if (checkTime > Time.time)
			return;

		if(other.gameObject.CompareTag("PlayerBus")){
			GameManager.ins.checkSpeedViolation(maxSpeed);
			checkTime = Time.time + 5.0f;
		}
	}

}
