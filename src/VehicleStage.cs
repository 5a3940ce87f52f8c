using UnityEngine;

public class VehicleStage : MonoBehaviour {

	// Use this for initialization
	void Start () {



	}
	
	// Update is called once per frame
	void Update () {
		// One degree per frame, so 60 fps turns 60 degrees a second.
		transform.Rotate(new Vector3(0, 1, 0));
	}
}
