using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A traffic light that starts green and alternates green and red on a timer. The bus is fined
/// once per pass through a red light.
/// </summary>
public class TrafficLightsEU : MonoBehaviour {

	public float greenTime = 10f;
	public float redTime = 10f;

	bool red;
	float switchTime;
	int phase;
	int finedPhase = -1;
	float lastCheckTime = -10f;

	void Start () {
		red = false;
		phase = 0;
		switchTime = Time.time + greenTime;
	}

	void Update () {
		if (Time.time < switchTime)
			return;

		red = !red;
		phase++;
		switchTime = Time.time + (red ? redTime : greenTime);
	}

	/// <summary>
	/// Called every frame the bus is in the trigger band. A call after more than 1 s without one,
	/// or in a new red phase, starts a new pass.
	/// </summary>
	public void checkRedLight(){
		bool newPass = Time.time - lastCheckTime > 1f;
		lastCheckTime = Time.time;
		if (!red)
			return;

		if (newPass || finedPhase != phase) {
			finedPhase = phase;
			GameManager.ins.redLightViolation ();
		}
	}
}
