using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The on-screen steering wheel: turns with the pointer and sends the turn to GameManager.
/// </summary>
public class SteeringWheelManager : MonoBehaviour {

	public static SteeringWheelManager ins;

	public Image wheel;

	float sensitivity = 1f;
	float angle;
	float prevPointerAngle;

	void Awake(){
		ins = this;
	}

	public void show(){
		wheel.gameObject.SetActive (true);
	}

	public void hide(){
		wheel.gameObject.SetActive (false);
	}

	public void updateSteeringSensitivity(){
		sensitivity = PlayerPrefs.GetFloat ("SteeringSensitivity", 1f);
	}

	/// <summary>
	/// The pointer's angle about the wheel centre, from straight up, clockwise positive.
	/// </summary>
	float pointerAngle(){
		Vector3 d = Input.mousePosition - wheel.transform.position;
		return Mathf.Atan2 (d.x, d.y) * Mathf.Rad2Deg;
	}

	public void onStartSteer(){
		angle = 0f;
		prevPointerAngle = pointerAngle ();
	}

	public void onSteer(){
		float a = pointerAngle ();
		float delta = a - prevPointerAngle;
		if (delta > 180f)
			delta -= 360f;
		else if (delta < -180f)
			delta += 360f;
		prevPointerAngle = a;

		angle = Mathf.Clamp (angle + delta, -180f, 180f);
		wheel.transform.eulerAngles = new Vector3 (0f, 0f, -angle);

		float steer = Mathf.Clamp (angle / 180f * sensitivity, -1f, 1f);
		if (steer < 0f) {
			GameManager.ins.steerLeftWheel (steer);
		} else {
			GameManager.ins.steerRightWheel (steer);
		}
	}

	public void onEndSteer(){
		angle = 0f;
		wheel.transform.eulerAngles = new Vector3 (0f, 0f, 0f);
		GameManager.ins.stopSteerWheel ();
	}
}
