using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// On each bus prefab root: accelerates and brakes along the gear, steers with the wheel and
/// switches the bus cameras. GameManager drives it through SendMessage.
/// </summary>
public class BusController : MonoBehaviour {

	public float maxSpeed;
	public Camera[] cameras;

	public float acceleration = 20f;
	public float brake = 40f;
	public float rolling = 10f;

	float wheelSideFactor = 0.12f;

	int steeringControl;
	float steer;
	bool bAccel;
	bool bBrake;
	int gear = 1;
	int currentCamera;

	void Start () {
		GameManager.ins.setMaxSpeed (maxSpeed);

		currentCamera = 0;
		for (int i = 0; i < cameras.Length; i++) {
			cameras[i].enabled = (i == 0);
		}
		if (cameras.Length > 0) {
			GameManager.ins.setCamera (cameras[0]);
		}
	}

	void Update () {
		// Braking, or rolling with neither pedal, slows the bus to rest in every direction; a running
		// game keeps it at cruise speed or more and sets its sideways speed itself.
		Vector3 v = rigidbody.velocity;
		if (bAccel) {
			v.z += acceleration * gear * Time.deltaTime;
		} else {
			float rate = (bBrake ? brake : rolling) * Time.deltaTime;
			v.x = Mathf.MoveTowards (v.x, 0f, rate);
			v.z = Mathf.MoveTowards (v.z, 0f, rate);
		}
		rigidbody.velocity = v;

		if (steeringControl == 2 && (GameManager.ins.bSteerLeftWheel || GameManager.ins.bSteerRightWheel)) {
			steerWithWheel ();
		}
	}

	/// <summary>
	/// Like GameManager.steerLeft/steerRight: sideways only between x -11 and 31, and at an edge a
	/// move outward is stopped and the heading straightened.
	/// </summary>
	void steerWithWheel(){
		float z = rigidbody.velocity.z;
		if ((steer > 0f && transform.position.x >= 31f) || (steer < 0f && transform.position.x <= -11f)) {
			rigidbody.velocity = new Vector3 (0f, 0f, z);
			transform.eulerAngles = new Vector3 (0f, 0f, 0f);
			return;
		}
		float x = steer * wheelSideFactor * GameManager.ins.getSpeed ();
		rigidbody.velocity = new Vector3 (x, 0f, z);
		transform.eulerAngles = new Vector3 (0f, 360f + steer * 10f, 0f);
	}

	public void setSteeringControl(int sc){
		steeringControl = sc;
	}

	/// <summary>
	/// GameManager sends this when the setting changes; the wheel applies the sensitivity itself.
	/// </summary>
	public void updateSteeringSensitivity(){
	}

	public void setButtonSteer(float s){
		steer = s;
	}

	public void startAccel(){
		bAccel = true;
		bBrake = false;
	}

	public void stopAccel(){
		bAccel = false;
	}

	public void startBrake(){
		bBrake = true;
		bAccel = false;
	}

	public void stopBrake(){
		bBrake = false;
	}

	public void setGear(int g){
		gear = g;
	}

	public void Next(){
		if (cameras.Length == 0)
			return;

		cameras[currentCamera].enabled = false;
		currentCamera = (currentCamera + 1) % cameras.Length;
		cameras[currentCamera].enabled = true;
		GameManager.ins.setCamera (cameras[currentCamera]);
	}

	void OnCollisionEnter(Collision collision){
		GameManager.ins.setCollider (collision.collider);
		GameManager.ins.giveDamage (35f);
	}

	void OnCollisionExit(Collision collision){
		GameManager.ins.resetCollider ();
	}
}
