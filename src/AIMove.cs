/*
 * Drives one AI traffic car by steering toward a far-off lane target point, built from its own
 * position, and moving to it. Each frame Update runs moveForward while the game is running. That
 * path may pick a new lane target, then turns and moves toward it. It brakes or accelerates
 * depending on what InfiniteRoadManager reports ahead of the car and the player bus. It then keeps
 * the car inside the road band x in [-10, 30] and sets its target speed from that band. rePosition
 * runs in every game state and hands cars that fall far behind the bus back to
 * InfiniteRoadManager, while other objects stop, restart or force lane changes through the public
 * methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AIMove : MonoBehaviour
{
		/// <summary>
		/// Read only for its length: Start picks a random index into it, and nextWayPoint wraps
		/// currentWayPoint over it.
		/// </summary>
		public Transform[] wayPoints;
		/// <summary>
		/// When set, nextWayPoint steps currentWayPoint backwards instead of forwards.
		/// </summary>
		public bool reverse;
		/// <summary>
		/// Current speed in units per second; Start sets it to 0 and smoothAccel raises it toward
		/// realSpeed.
		/// </summary>
		public float speed;
	/// <summary>
	/// While set, nextWayPoint only brakes; set by the stop methods and cleared by startMove.
	/// </summary>
	bool bStop;
	Vector3 targetLookAtPoint;
	float moveTime;
	float collisionTime;

		int currentWayPoint;

		/// <summary>
		/// Point the car turns and moves toward; every assignment copies wp, wpLeft or wpRight into
		/// it, so equality tests against those tell which lane move is active.
		/// </summary>
		Vector3 targetLane;
	float turnSpeed = 2f;

	/// <summary>
	/// Set through setTrafficLightsCounter.
	/// </summary>
	float trafficLightsCounter;
	bool collision;

	float busLaneTime;
	float nextBusLaneTime;
	float laneChangeTime;
	/// <summary>
	/// Target speed. In moveForward the x-band assignment at the end of the call replaces any
	/// change made earlier in the same call, such as selectLane's ±5.
	/// </summary>
	float realSpeed;
	float wayPointRotateTime;
	float wayPointStartTime;
	Transform playerBus;
	AICollision aiCol;
	float cloneTime;
	bool started;
	Vector3 wp;
	Vector3 wpLeft;
	Vector3 wpRight;
	/// <summary>
	/// Identifier passed to InfiniteRoadManager.removeCar.
	/// </summary>
	int index;
	float checkRemoveTime;
	/// <summary>
	/// Throttles the collider queries in moveForward to one every 0.1 s.
	/// </summary>
	float checkCollisionTime;
	/// <summary>
	/// Last query results, kept between queries so braking continues until the next query clears
	/// them.
	/// </summary>
	Transform other;
	Transform playerBusCol;
	bool closeDrive;
	float rePositionTime;
	/// <summary>
	/// Cooldown of 5–10 s between forced lane changes.
	/// </summary>
	float forceSelectLaneTime;
	/// <summary>
	/// Zero means no forced change is pending; otherwise the earliest time one may run.
	/// </summary>
	float forceSelectLaneStartTime;

	void Start ()
	{
		started = true;
		bStop = false;
		// Uses the int overload, so the result is in [0, wayPoints.Length).
		currentWayPoint = UnityEngine.Random.Range (0, wayPoints.Length);
		realSpeed = UnityEngine.Random.Range (50f, 55f);

		// The car starts from rest and smoothAccel brings it up to realSpeed.
		speed = 0;

		initPlayerBus ();

		placeCar ();
		moveTime = 0;
		collisionTime = 0;
		trafficLightsCounter = 0;
		collision = false;

		busLaneTime = 0;
		nextBusLaneTime = 0;
		laneChangeTime = 0;
		wayPointRotateTime = 0;
		// Range(0f, 0f) returns 0, so this equals Time.time.
		wayPointStartTime = Time.time + UnityEngine.Random.Range (0f, 0f);
		// Initial targets lie 5000 units ahead, with the side targets 200 units to either side;
		// the car starts heading straight.
		wp = transform.position + transform.forward * 5000;
		wpLeft = transform.position + transform.forward * 5000 + transform.right * -200f;
		wpRight = transform.position + transform.forward * 5000 + transform.right * 200f;
		targetLane = wp;
		checkRemoveTime = 0;
		checkCollisionTime = 0;
		closeDrive = false;
		rePositionTime = 0;
		forceSelectLaneTime = 0;
		forceSelectLaneStartTime = 0;

		aiCol = transform.GetComponent<AICollision> ();
	}

	public void setCurrentWayPoint(int wayPoint){
		currentWayPoint = wayPoint;
	}

	public void setCloneTime(float cTime){
		cloneTime = cTime;
	}

	public void setIndex(int i){
		index = i;
	}

	public bool isCloseDrive(){
		return closeDrive;
	}

	public void setCloseDrive(bool bclose){
		closeDrive = bclose;
	}

	/// <summary>
	/// Only non-clones spawn more traffic. If the car is below half its target speed, the coroutine
	/// waits 1 s first. It then makes four clones (n = 1..4), one every 2 s, parked at y = 1000.
	/// Each clone gets the current waypoint index and a clone time 30 s ahead.
	/// </summary>
	IEnumerator initTrafficDensity(){
		if (transform.name == "Clone")
			yield break;

		if (speed < realSpeed * 0.5f) {
			yield return new WaitForSeconds (1f);
		}

		int n = 1;
		while (n < 5) {
			Transform clone = Instantiate (transform, transform.position, transform.rotation) as Transform;
			clone.position = new Vector3(transform.position.x, 1000, transform.position.z);
			clone.name = "Clone";
			clone.GetComponent<AIMove> ().setCloneTime (Time.time + 30f);
			clone.GetComponent<AIMove> ().setCurrentWayPoint (currentWayPoint);
			yield return new WaitForSeconds (1f + UnityEngine.Random.Range (1f, 1f));
			n += 1;
		}
	}

	void initPlayerBus(){
		playerBus = GameManager.ins.getBus ();
	}

	void placeCar(){
		transform.position = new Vector3 (transform.position.x, 1.3f, transform.position.z);
	}

	public float getRealSpeed(){
		return realSpeed;
	}

	public void setRealSpeed(float speed){
		realSpeed = speed;
	}

	public float getSpeed(){
		return speed;
	}

	public void stopSlowly(){
		bStop = true;
	}

	/// <summary>
	/// Sets the stop flag and, above 60% of realSpeed, cuts speed by 40%. Example: realSpeed 50,
	/// speed 40 → 24; speed 25 is left alone.
	/// </summary>
	public void stop(){
		bStop = true;

		if (speed > realSpeed * 0.6f) {
			speed *= 0.6f;
		}
	}

	public void stopAtRedLight(){
		bStop = true;
	}

	public void startMove(){
		bStop = false;
	}

	/// <summary>
	/// Acts only when stopped and no earlier delay is pending. It clears bStop but sets moveTime,
	/// and nextWayPoint keeps braking until moveTime passes.
	/// </summary>
	public void startMoveInTime(float mt){
		if (!bStop)
			return;

		if (moveTime > Time.time)
			return;

		moveTime = Time.time + mt;
		startMove ();
	}

	public float getCollisionTime(){
		return collisionTime;
	}

	public void setCollisionTime(float ct){
		collisionTime = ct;
	}

	/// <summary>
	/// Slerps the current forward toward the target direction by deltaTime·2 each call, so heading
	/// changes gradually. It looks at that point, then zeroes pitch and roll so only yaw remains.
	/// </summary>
	void turnToWayPoint(){
		targetLookAtPoint = targetLane - transform.position;
		targetLookAtPoint = new Vector3 (targetLookAtPoint.x, transform.position.y, targetLookAtPoint.z);
		targetLookAtPoint.Normalize ();
		turnSpeed = 2f;
		targetLookAtPoint = Vector3.Slerp (transform.forward, targetLookAtPoint, Time.deltaTime * turnSpeed);
		targetLookAtPoint = targetLookAtPoint + transform.position;
		transform.LookAt (targetLookAtPoint);
		transform.eulerAngles =
			new Vector3 (0f, transform.eulerAngles.y, 0f);
	}

	public void setTrafficLightsCounter(float counter){
		trafficLightsCounter = counter;
		// Values of 2 or less become 28. Example: 1.5 → 28, 5 → 5.
		if (trafficLightsCounter <= 2f)
			trafficLightsCounter = 28f;
	}

	/// <summary>
	/// Scales per call, not per second. Example: 50 → 49 after one call.
	/// </summary>
	void smoothBrake(){
		speed *= 0.98f;
	}

	/// <summary>
	/// Adds 30 units/s² · deltaTime while below realSpeed. The last step can overshoot slightly,
	/// which moveForward trims by braking when speed exceeds realSpeed.
	/// </summary>
	void smoothAccel(){
		if (speed < realSpeed) {
			float accel = 60f;
			speed += accel * Time.deltaTime * 0.5f; 
		}
	}

	void checkCollision(){
		collision = aiCol.checkCollision ();
	}

	/// <summary>
	/// Nudges yaw toward 0 by deltaTime degrees from whichever side it lies within 60° of. It makes
	/// one step per coroutine start, since the wait follows the change.
	/// </summary>
	IEnumerator faceForward(){
		if (transform.eulerAngles.y > 300) {
			if (transform.eulerAngles.y < 359.001f) {
				transform.eulerAngles += new Vector3 (0, Time.deltaTime * 1f, 0);
				yield return new WaitForSeconds (0.1f);
				yield break;
			}
		}

		if (transform.eulerAngles.y > 0.001f) {
			if (transform.eulerAngles.y < 60) {
				transform.eulerAngles -= new Vector3 (0, Time.deltaTime * 1f, 0);
				yield return new WaitForSeconds (0.1f);
			}
		}
	}

	/// <summary>
	/// Yaw is zeroed only while computing the target, so the straight target lies along the road
	/// direction whatever the car's heading; the original angles are restored before returning.
	/// </summary>
	void forceForward(){
		Vector3 ea = transform.eulerAngles;
		transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
		wp = transform.position + transform.forward * 5000;
		transform.eulerAngles = ea;
		targetLane = wp;
		StartCoroutine (faceForward ());
	}

	public void setForceSelectLaneStartTime(){
		// The pending time is picked up by moveForward 0.1–1 s later.
		forceSelectLaneStartTime = Time.time + UnityEngine.Random.Range (0.1f, 1f);
	}

	public void forceSelectLane(){
		// A car past an edge and still heading outward is sent straight and snapped back onto the
		// edge; this runs before the timing checks, on every call.
		if (transform.position.x > 30f) {
			if (targetLane == wpRight) {
				forceForward ();
				transform.position = new Vector3 (30f, transform.position.y, transform.position.z);
			}
		} else if (transform.position.x < -10f) {
			if(targetLane == wpLeft){
				forceForward ();
				transform.position = new Vector3 (-10f, transform.position.y, transform.position.z);
			}
		}

		if (forceSelectLaneStartTime > Time.time)
			return;

		if (forceSelectLaneTime > Time.time)
			return;

		// Reset to 0 so moveForward stops calling this until setForceSelectLaneStartTime runs
		// again.
		forceSelectLaneStartTime = 0;
		busLaneTime = Time.time + UnityEngine.Random.Range (10f, 30f);
		// The int overload gives r in {2, 3}: 2 steers right, 3 left. Past x > 20 a right turn
		// becomes left, and below x < 0 a left turn becomes right.
		int r = UnityEngine.Random.Range (2, 4);
		if (transform.position.x > 20f && r == 2)
			r = 3;
		else if (transform.position.x < 0f && r == 3)
			r = 2;

		if (r == 2) {
			Vector3 ea = transform.eulerAngles;
			transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
			// Forced changes use a 300–600 sideways offset, wider than selectLane's 100–300.
			wpRight = transform.position + transform.forward * 5000 + transform.right * UnityEngine.Random.Range (300f, 600f);
			transform.eulerAngles = ea;
			targetLane = wpRight;

			realSpeed -= 5;
		} else if (r == 3) {
			Vector3 ea = transform.eulerAngles;
			transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
			wpLeft = transform.position + transform.forward * 5000 + transform.right * UnityEngine.Random.Range (300f, 600f) * -1f;
			transform.eulerAngles = ea;
			targetLane = wpLeft;

			realSpeed += 5;
		}

		nextBusLaneTime = Time.time + UnityEngine.Random.Range (5f, 10f);
		forceSelectLaneTime = Time.time + UnityEngine.Random.Range (5f, 10f);
	}

	void selectLane(){

		if (transform.position.x > 30f) {
			if (targetLane == wpRight) {
				forceForward ();
				transform.position = new Vector3 (30f, transform.position.y, transform.position.z);
			}
		} else if (transform.position.x < -10f) {
			if(targetLane == wpLeft){
				forceForward ();
				transform.position = new Vector3 (-10f, transform.position.y, transform.position.z);
			}
		}

		// Runs at most every 3–9 s. It waits while a forced change is still pending and defers
		// when within 40 units of the player bus.
		if (nextBusLaneTime > Time.time)
			return;

		if (forceSelectLaneStartTime > Time.time)
			return;

		if ((playerBus.position - transform.position).magnitude < 40f) {
			if (targetLane != wp) {
				nextBusLaneTime = Time.time + UnityEngine.Random.Range (3f, 6f);
			} else {
				nextBusLaneTime = Time.time + UnityEngine.Random.Range (3f, 9f);
			}
			return;
		}

		int k = UnityEngine.Random.Range (0, 10);
		// k > 0 holds for 9 of the 10 values 0–9, so a lane is picked 90% of the time.
		if (k > 0) {
			busLaneTime = Time.time + UnityEngine.Random.Range (10f, 30f);

			int r = UnityEngine.Random.Range (1, 4);
			if (transform.position.x > 20f && r == 2)
				r = 3;
			else if (transform.position.x < 0f && r == 3)
				r = 2;
			
			// A car already drifting sideways always straightens next, so two side moves are never
			// chained.
			if (targetLane != wp) {
				r = 1;
			}

			if (r == 1) {
				Vector3 ea = transform.eulerAngles;
				transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
				wp = transform.position + transform.forward * 5000;
				transform.eulerAngles = ea;
				targetLane = wp;


			} else if (r == 2) {
				Vector3 ea = transform.eulerAngles;
				transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
				wpRight = transform.position + transform.forward * 5000 + transform.right * UnityEngine.Random.Range (100f, 300f); 
				transform.eulerAngles = ea;
				targetLane = wpRight;

				realSpeed -= 5;
				// Floors realSpeed at 10 after slowing for a right move.
				if (realSpeed < 10)
					realSpeed = 10;
			} else if (r == 3) {
				Vector3 ea = transform.eulerAngles;
				transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
				wpLeft = transform.position + transform.forward * 5000 + transform.right * UnityEngine.Random.Range (100f, 300f) * -1f;
				transform.eulerAngles = ea;
				targetLane = wpLeft;

				realSpeed += 5;
			}
		}

		// Checks again sooner (3–6 s) while off the straight target, so sideways drifts stay
		// short.
		if (targetLane != wp) {
			nextBusLaneTime = Time.time + UnityEngine.Random.Range (3f, 6f);
		} else {
			nextBusLaneTime = Time.time + UnityEngine.Random.Range (3f, 9f);
		}
	}

	public void changeLane(){
		// Runs at most every 10 s. If a bus-lane timer is still pending, the call only cancels it;
		// otherwise it picks straight, right or left with a fixed 300 offset, and a side move
		// toward an edge beyond the road band becomes straight.
		if (laneChangeTime > Time.time)
			return;

		if (busLaneTime > Time.time) {
			busLaneTime = 0;
			nextBusLaneTime = Time.time + UnityEngine.Random.Range (5f, 10f);
		} else {
			busLaneTime = Time.time + UnityEngine.Random.Range (10f, 30f);
			nextBusLaneTime = Time.time + UnityEngine.Random.Range (5f, 10f);

			int r = UnityEngine.Random.Range (1, 4);
			if (transform.position.x > 30f && r == 2)
				r = 1;
			else if (transform.position.x < -10f && r == 3)
				r = 1;

			if (r == 1) {
				Vector3 ea = transform.eulerAngles;
				transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
				wp = transform.position + transform.forward * 5000;
				transform.eulerAngles = ea;
				targetLane = wp;
			} else if (r == 2) {
				Vector3 ea = transform.eulerAngles;
				transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
				wpRight = transform.position + transform.forward * 5000 + transform.right * 300; 
				transform.eulerAngles = ea;
				targetLane = wpRight;
			} else if (r == 3) {
				Vector3 ea = transform.eulerAngles;
				transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
				wpLeft = transform.position + transform.forward * 5000 + transform.right * -300;
				transform.eulerAngles = ea;
				targetLane = wpLeft;
			}
		} 
		laneChangeTime = Time.time + 10;
	}

	float getPlayerBusDistance(){
		if (playerBus == null)
			initPlayerBus ();
		return (playerBus.position - transform.position).magnitude;
	}

	public float getWayPointStartTime(){
		return wayPointStartTime;
	}


	/// <summary>
	/// Besides picking lanes and moving toward targetLane, this counts collisionTime while the car
	/// is blocked and almost stopped, and brakes when stopped, delayed by moveTime or blocked. It
	/// also advances currentWayPoint once the target is within one frame's travel.
	/// </summary>
	void nextWayPoint ()
	{
		if(playerBus == null)
			initPlayerBus();
		
		selectLane ();

		checkCollision ();

		if (speed < 1 && collision) {
			collisionTime += Time.deltaTime;
		} 

		if (!collision) {
			startMove ();
		}

		if (bStop) {
			smoothBrake ();
			return;
		} else {
			if (moveTime > Time.time) {
				smoothBrake ();
				return;
			}

			if (collision) {
				smoothBrake ();
				return;
			}

			smoothAccel ();
		}


		if (Vector3.Distance (targetLane, transform.position) < Time.deltaTime * speed) {
			if (reverse) {
				currentWayPoint--;
			} else {
				currentWayPoint++;
			}

			// Wraps in both directions. Example: length 4, 3 + 1 → 0 and 0 − 1 → 3.
			if (currentWayPoint == wayPoints.Length) {
				currentWayPoint = 0;
			} else if (currentWayPoint == -1) {
				currentWayPoint = wayPoints.Length - 1;
			}
		}

		turnToWayPoint ();

		var moveStep = speed * Time.deltaTime;
		// The car moves only once wayPointRotateTime has passed; moving resets collisionTime.
		if (wayPointRotateTime < Time.time) {
			transform.position = Vector3.MoveTowards (transform.position, targetLane, moveStep);
			collisionTime = 0;
		}

		transform.position = new Vector3 (transform.position.x, 1.3f, transform.position.z);
		if (transform.position.x > 30f) {
			transform.position = new Vector3 (30f, transform.position.y, transform.position.z);
		} else if (transform.position.x < -10f) {
			transform.position = new Vector3 (-10f, transform.position.y, transform.position.z);
		}
	}

	void Update ()
	{
		if (GameManager.ins.state == GameManager.State.Running) {
			moveForward ();
		} else if (GameManager.ins.state == GameManager.State.StartupWindow) {
			// Holds the car still during the startup window.
			speed = 0;
		}

		// Runs in every game state, not only while running.
		rePosition ();
	}

	void moveForward(){
		if (playerBus == null) {
			initPlayerBus ();
		}

		if (speed > realSpeed) {
			smoothBrake ();
		}

		selectLane ();

		// Zero means no forced change is pending.
		if (forceSelectLaneStartTime > 0) {
			if (forceSelectLaneStartTime < Time.time) {
				forceSelectLane ();
			}
		}

		turnToWayPoint ();

		var moveStep = speed * Time.deltaTime;
		transform.position = Vector3.MoveTowards (transform.position, targetLane, moveStep);

		// Queries InfiniteRoadManager ten times per second.
		if (checkCollisionTime < Time.time) {
			other = InfiniteRoadManager.ins.getCollider (transform);
			playerBusCol = InfiniteRoadManager.ins.getColliderPlayerBus (transform);
			checkCollisionTime = Time.time + 0.1f;
		}

		if (other != null) {
			smoothBrake ();
		} 

		if (playerBusCol != null) {
			smoothBrake ();
		}

		// Either blocker brakes, and the car accelerates only when both are clear.
		if (other == null && playerBusCol == null) {
			smoothAccel ();
		}

		transform.position = new Vector3 (transform.position.x, InfiniteRoadManager.ins.getRoadHeight() + 1f, transform.position.z);

		if (transform.position.x > 30f) {
			transform.position = new Vector3 (30f, transform.position.y, transform.position.z);
		} else if (transform.position.x < -10f) {
			transform.position = new Vector3 (-10f, transform.position.y, transform.position.z);
		}

		// Target speed by x band. Example: x = -5 → 65, x = 25 → 40; the clamp above keeps x
		// within the bands.
		if (transform.position.x >= -10f && transform.position.x < 0f) {//-10 0
			realSpeed = 65f;
		} else if (transform.position.x >= 0f && transform.position.x < 10f) { //0 10
			realSpeed = 55f;
		} else if (transform.position.x >= 10f && transform.position.x < 20f) { //10 20
			realSpeed = 50f;
		} else if (transform.position.x >= 20f && transform.position.x <= 30f) { //20 30
			realSpeed = 40f;
		}
	}

	/// <summary>
	/// Same pattern as the lane picks, with a fixed 300 offset to the left.
	/// </summary>
	void moveLeft(){
		Vector3 ea = transform.eulerAngles;
		transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
		wpLeft = transform.position + transform.forward * 5000 + transform.right * -300;
		transform.eulerAngles = ea;
		targetLane = wpLeft;
	}

	/// <summary>
	/// Same pattern, 300 to the right.
	/// </summary>
	void moveRight(){
		Vector3 ea = transform.eulerAngles;
		transform.eulerAngles = new Vector3 (transform.eulerAngles.x, 0, transform.eulerAngles.z);
		wpRight = transform.position + transform.forward * 5000 + transform.right * 300;
		transform.eulerAngles = ea;
		targetLane = wpRight;
	}

	/// <summary>
	/// Checks every 0.5 s. A car more than 80 units behind the bus is removed by index; one nearer
	/// behind it is slowed by 5%.
	/// </summary>
	void checkRemove(){
		if (checkRemoveTime > Time.time)
			return;
		
		if (playerBus.position.z > transform.position.z) {
			if (playerBus.position.z - transform.position.z > 80f) {
				InfiniteRoadManager.ins.removeCar (index);
			} else if (playerBus.position.z - transform.position.z <= 80f) {
				realSpeed = realSpeed * 0.95f;
			}
		}

		checkRemoveTime = Time.time + 0.5f;
	}

	/// <summary>
	/// Checks every 0.5–1 s. More than 100 units behind the bus, the car is handed to
	/// InfiniteRoadManager and given a new speed of 50–55. At 80 or less behind, it slows 5%;
	/// between 80 and 100 nothing happens, and cars ahead of the bus are untouched.
	/// </summary>
	void rePosition(){
		if (rePositionTime > Time.time)
			return;

		if (playerBus.position.z > transform.position.z) {
			if (playerBus.position.z - transform.position.z > 100f) {
				InfiniteRoadManager.ins.rePositionCar (transform);
				realSpeed = UnityEngine.Random.Range (50f, 55f);
			} else if (playerBus.position.z - transform.position.z <= 80f) {
				realSpeed = realSpeed * 0.95f;
			}
		}

		rePositionTime = Time.time + UnityEngine.Random.Range (0.5f, 1f);
	}
}
