/*
 * Watches the player bus front as it passes a traffic light. When the bus moves against the
 * light's Front marker, it asks the parent TrafficLightsEU to check for a red light.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LightViolation : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnTriggerEnter(Collider other) {
	}

	void OnTriggerStay(Collider other){
		if(other.gameObject.CompareTag("PlayerBus") && other.gameObject.name.Equals("bodyFront")){

			
			Transform tForward = transform.FindChild("Front");
			
			// Only a bus rotated more than 90 degrees from the Front marker counts, that is, a bus
			// heading the opposite way to it.
			float angleDiff = getAngleDiff(tForward, other.gameObject.transform);
			if(angleDiff <= 90)
				return;
			
			Vector3 v = other.gameObject.transform.position - tForward.position;
			v = v.normalized;
			float dot = Vector3.Dot(v, tForward.forward);
			
			// A dot product between -0.1 and -0.4 places the bus behind the marker, at about 96 to
			// 114 degrees from its forward axis.
			if(dot < -0.1f && dot > -0.4f) {
				transform.parent.GetComponent<TrafficLightsEU>().checkRedLight();
			}
		}
	}

	float getAngleDiff(Transform t1, Transform t2){
		return Quaternion.Angle (t1.rotation, t2.rotation);
	}
}
