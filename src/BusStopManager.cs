using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// On each bus stop: walks its waiting passengers onto the bus and places passengers who get off.
/// GameManager runs these coroutines once the bus is parked with its doors open.
/// </summary>
public class BusStopManager : MonoBehaviour {

	public Transform[] passengers;
	public Transform passengerPrefab;
	public float walkSpeed = 4f;

	Transform getDoors(){
		return GameManager.ins.getBus ().FindChild ("body_main").FindChild ("Doors");
	}

	public IEnumerator loadSinglePassenger(){
		Transform doors = getDoors ();
		for (int i = 0; i < passengers.Length; i++) {
			Transform p = passengers[i];
			if (p == null)
				continue;

			PassengerController pc = p.GetComponent<PassengerController> ();
			Vector3 target = new Vector3 (doors.position.x, p.position.y, doors.position.z);
			while ((target - p.position).magnitude > 0.5f) {
				if (pc != null)
					pc.walkToTarget (doors);
				p.position = Vector3.MoveTowards (p.position, target, walkSpeed * Time.deltaTime);
				yield return null;
				target = new Vector3 (doors.position.x, p.position.y, doors.position.z);
			}

			passengers[i] = null;
			GameManager.ins.OnSinglePassengerLoaded (p);
			yield return new WaitForSeconds (0.5f);
		}
		// Even with nobody waiting, loading ends on a later frame, once GameManager has marked it begun.
		yield return null;
		GameManager.ins.OnPassengersLoaded ();
	}

	public IEnumerator unloadRandomPassenger(int count){
		for (int i = 0; i < count; i++) {
			yield return new WaitForSeconds (0.5f);
			dropPassenger ();
		}
	}

	public IEnumerator unLoadSinglePassenger(int count){
		for (int i = 0; i < count; i++) {
			yield return new WaitForSeconds (0.5f);
			dropPassenger ();
		}
		GameManager.ins.OnPassengersUnLoaded ();
	}

	void dropPassenger(){
		GameManager.ins.OnSinglePassengerUnLoaded ();
		if (passengerPrefab == null)
			return;

		Transform doors = getDoors ();
		Vector3 pos = new Vector3 (doors.position.x, transform.position.y, doors.position.z);
		Transform p = Instantiate (passengerPrefab, pos, transform.rotation) as Transform;
		p.GetComponent<PassengerController> ().walkAfterUnload ();
		Destroy (p.gameObject, 30f);
	}
}
