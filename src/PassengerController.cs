/*
 * Drives a pedestrian's walk animation and facing through the Animator Speed parameter. Passengers
 * start idle or slow-walking at random unless startWalking is set, and walkers turn around every
 * 60 to 180 seconds. Other code can steer a passenger toward a target, send it off sideways after
 * unloading or stop it, while sleep and wake switch its physics body.
 */
using UnityEngine;

public class PassengerController : MonoBehaviour {

	Animator anim;

	public bool startWalking;

	float turnTime;

	public Transform rigidBodyTransform;

	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator> ();

		turnTime = Time.time + Random.Range (60.0f, 180.0f);

		// Integer Random.Range excludes the maximum, so r is 1 (stand, Speed 0) or 2 (slow walk,
		// Speed 0.5), each half the time.
		int r = Random.Range (1, 3);

		if (startWalking) {
			anim.SetFloat("Speed", 1.0f);
		} else if (r == 1) {
			anim.SetFloat ("Speed", 0.0f);
		} else if (r == 2) {
			anim.SetFloat ("Speed", 0.5f);
		}

	}
	
	// Update is called once per frame
	void Update () {

		// Only walkers turn. Each turn flips the heading 180 degrees and schedules the next turn.
		if (startWalking && turnTime < Time.time) {
			transform.eulerAngles += new Vector3 (0.0f, 180.0f, 0.0f);
			turnTime = Time.time + Random.Range (60.0f, 180.0f);
			anim.SetFloat("Speed", 1.0f);
		}
	}

	public void Walk(){
		anim.SetFloat ("Speed", 1.0f);
	}

	/// <summary>
	/// Each call turns the passenger part way toward the target. At 60 frames per second the Slerp
	/// factor is 30/60 = 0.5, so each frame covers half the remaining angle.
	/// </summary>
	public void walkToTarget(Transform target){

		Vector3 direction = target.position - this.transform.position;
		// The height difference is dropped, so the passenger turns in the ground plane.
		direction = new Vector3 (direction.x, 0.0f, direction.z);
		direction.Normalize ();

		float smooth = 30.0f;
		direction = Vector3.Slerp (this.transform.forward, direction, Time.deltaTime * smooth);
		direction += this.transform.position;
		this.transform.LookAt (direction);
		
		this.transform.eulerAngles = new Vector3 (0.0f, this.transform.eulerAngles.y, 0.0f);

		anim.SetFloat ("Speed", 1.0f);
	}

	public void walkAfterUnload(){
		// Fetched again because this can run before Start has assigned anim.
		anim = GetComponent<Animator> ();

		int side;
		// r is -2, -1, 0 or 1, so left and right each come up half the time.
		int r = Random.Range (-2, 2);
		if (r < 0) {
			side = -1;		
		} else {
			side = 1;
		}
		Vector3 target = this.transform.position + this.transform.right * 1000.0f * side;

		Vector3 direction = target - this.transform.position;
		direction = new Vector3 (direction.x, this.transform.position.y, direction.z);
		direction.Normalize ();
		
		// At 60 frames per second the factor is 3; Slerp clamps it to 1, so the passenger faces
		// the chosen side at once.
		float smooth = 180.0f;
		direction = Vector3.Slerp (this.transform.forward, direction, Time.deltaTime * smooth);
		direction += this.transform.position;
		this.transform.LookAt (direction);
		
		this.transform.eulerAngles = new Vector3 (0.0f, this.transform.eulerAngles.y, 0.0f);

		anim.SetFloat ("Speed", 1.0f);

		// Setting startWalking lets Update turn the passenger around later.
		startWalking = true;

	}

	public void Idle(){
		anim = GetComponent<Animator> ();
		anim.SetFloat ("Speed", 0.0f);
	}

	public void sleep(){
		rigidBodyTransform.collider.enabled = false;
		rigidBodyTransform.rigidbody.isKinematic = false;
	}

	public void wake(){
		rigidBodyTransform.collider.enabled = true;
		rigidBodyTransform.rigidbody.isKinematic = true;
	}
}
