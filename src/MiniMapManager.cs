/*
 * Keeps a mini map in step with the player bus, at most once per second and only while the game
 * state is Running. Each update turns the map image to the bus heading, places the bus marker over
 * the bus and the stop marker near the current stop, and pulses the stop marker. The map starts
 * hidden and is switched by toggleMiniMap, which saves the choice in PlayerPrefs. Any transform
 * that has gone null is looked up again before use.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniMapManager : MonoBehaviour {

	public static MiniMapManager ins;

	public RawImage miniMapImage;


	/// <summary>
	/// Earliest Time.time at which the next map update may run.
	/// </summary>
	float updateTime;

	Transform bus;
	Transform miniMapBus;
	Transform miniMapBusStop;

	Vector3 miniBusStopScale;
	Vector3 miniBusScale;

	/// <summary>
	/// Pulse phases: 0 draws the marker at 1.2 times its size and 1 at normal size. Each pulse call
	/// flips the phase.
	/// </summary>
	int scaleDirBus;
	int scaleDirBusStop;

	bool miniMapEnabled;

	void Awake(){
		ins = this;
	}

	// Use this for initialization
	void Start () {
		updateTime = 0.0f;

		scaleDirBus = 0;
		// Because the phase starts at 1, the stop marker's first pulse is at normal size.
		scaleDirBusStop = 1;

		initMiniMap ();
		initBus ();
		initMiniMapBus ();
		initMiniMapBusStop ();
	}

	void initMiniMap(){
		miniMapEnabled = false;
		miniMapImage.gameObject.SetActive (miniMapEnabled);
	}

	void initBus(){
		bus = GameManager.ins.getBus ();
	}

	void initMiniMapBus(){
		miniMapBus = GameObject.Find ("MiniMapPlayerBus").transform;

		miniBusScale = miniMapBus.localScale;
	}

	void initMiniMapBusStop(){
		miniMapBusStop = GameObject.Find ("MiniMapBusStop").transform;

		miniBusStopScale = miniMapBusStop.localScale;
	}

	void flashBusStop(){

		if(GameManager.ins.state != GameManager.State.Running){
			return;
		}

		// In free driving there is no stop to show, so the marker is hidden instead of pulsed.
		if(GameManager.ins.freeDriving){
			if(miniMapBusStop.gameObject.activeSelf){
				miniMapBusStop.gameObject.SetActive(false);
			}
			return;
		}

		// Called once per map update, so the stop marker alternates each second between 1.2 times
		// and its normal scale.
		if (scaleDirBusStop == 0) {
			miniMapBusStop.localScale = miniBusStopScale * 1.2f;
		} else {
			miniMapBusStop.localScale = miniBusStopScale;
		}

		scaleDirBusStop++;
		if (scaleDirBusStop > 1)
			scaleDirBusStop = 0;

	}

	void flashBus(){

		if(GameManager.ins.state != GameManager.State.Running){
			return;
		}

		if (scaleDirBus == 0) {
			miniMapBus.localScale = miniBusScale * 1.2f;
		} else {
			miniMapBus.localScale = miniBusScale;
		}
		
		scaleDirBus++;
		if (scaleDirBus > 1)
			scaleDirBus = 0;

	}

	void updateMap(){
		if (!miniMapEnabled)
			return;

		// Skips until one second after the last full update, because updateTime advances only at
		// the end of a full update.
		if (updateTime > Time.time)
			return;

		if(GameManager.ins.state != GameManager.State.Running){
			return;
		}

		if (bus == null) {
			initBus ();
		}

		if (miniMapBus == null)
			initMiniMapBus ();

		if (miniMapBusStop == null)
			initMiniMapBusStop ();


		//rotate minimap
		miniMapImage.rectTransform.eulerAngles = new Vector3 (miniMapImage.rectTransform.eulerAngles.x,
		                                                      miniMapImage.rectTransform.eulerAngles.y,
		                                                      bus.eulerAngles.y * 1.0f);


		Transform tBusStop = GameManager.ins.getCurrentBusStop ();

		flashBusStop ();
		//update minimap bus
		miniMapBus.position = new Vector3 (bus.position.x, 825.0f, bus.position.z);

		//update minimap busstop
		if(tBusStop != null){
			// The marker is placed at a fixed height over the stop, then moved 40 units against
			// the stop's forward direction.
			miniMapBusStop.position = new Vector3 (tBusStop.position.x, 820.0f, tBusStop.position.z);
			miniMapBusStop.position += tBusStop.transform.forward * -40.0f;
		}



		updateTime = Time.time + 1.0f;
	}

	public void toggleMiniMap(){

		miniMapEnabled = !miniMapEnabled;

		miniMapImage.gameObject.SetActive (miniMapEnabled);
		// Stored as the text of the bool, True or False.
		PlayerPrefs.SetString ("showMiniMap", miniMapEnabled.ToString());
		PlayerPrefs.Save ();	
	}


	// Update is called once per frame
	void Update () {
		updateMap ();	
	}
}
