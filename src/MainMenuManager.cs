/*
 * Handles the main menu. It keeps the screen awake, quits on Escape, and goes to vehicle select
 * behind a loading image. It also wipes saved progress and opens external pages.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuManager : MonoBehaviour {

	public Image loadingImage;

	bool loading = false;

	public static MainMenuManager ins;

	void Awake(){
		ins = this;
	}

	// Use this for initialization
	void Start () {

		// Stops the device screen from dimming or sleeping while the game runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		loadingImage.gameObject.SetActive (false);
		loading = false;
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKey(KeyCode.Escape)) {
			Application.Quit();
		}
	} 

	public void levelSelect(){
		// Ignores repeat taps once a load has started.
		if (loading)
			return;

		loadingImage.gameObject.SetActive (true);
		loading = true;
		Application.LoadLevel ("VehicleSelect");
	}

	/// <summary>
	/// Zeroes money, xp and the progress counters, and sets currentLevel back to 1 in PlayerPrefs.
	/// </summary>
	public void resetGame(){

		PlayerPrefs.SetInt ("money", 0);
		PlayerPrefs.Save ();

		PlayerPrefs.SetInt("xp", 0);
		PlayerPrefs.Save();

		PlayerPrefs.SetInt("randomMissionActivated", 0);
		PlayerPrefs.Save();

		PlayerPrefs.SetInt("totalPassengersLoaded", 0);
		PlayerPrefs.Save();
		
		PlayerPrefs.SetInt("totalBusStopsCompleted", 0);
		PlayerPrefs.Save();
		
		PlayerPrefs.SetInt("randomMission", 0);
		PlayerPrefs.Save();
		
		PlayerPrefs.SetInt("currentLevel", 1);
		PlayerPrefs.Save();


		// Clears the unlock flags for levels 1 to 99 and vehicles 1 to 19. levelUnlocked0 is not
		// touched, and LevelSelectManager marks levels 0 to 2 unlocked again on its next start.
		for (int i =1; i <100; i++) {
			PlayerPrefs.SetInt ("levelUnlocked"+(i), 0);
			PlayerPrefs.Save();
		}
		
		for (int i =1; i <20; i++) {
			PlayerPrefs.SetInt ("vehicleUnlocked"+(i), 0);
			PlayerPrefs.Save();
		}
	}

	public void rateGame(){
		Application.OpenURL ("market://details?id=com.example.citybusdriver");
	}

	public void facebookLike(){
		Application.OpenURL ("fb://profile/000000000000000");
	}
}
