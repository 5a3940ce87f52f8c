/*
 * Drives the level select screen. On start it marks the first three level slots unlocked and reads
 * saved money, unlock flags and top scores from PlayerPrefs onto the Level_N buttons. Each button
 * handler writes the chosen level, play mode and weather flags to PlayerPrefs and then loads the
 * Level1 scene. The loading field guards the three level-loading handlers so that a second tap
 * cannot start another load.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectManager : MonoBehaviour {

	public Image loadingImage;
	public Button randomMissionButton;
	public Text moneyText;

	int money;

	/// <summary>
	/// Set by the first accepted load request and reset only in Start, so later taps return early
	/// until the scene changes.
	/// </summary>
	bool loading = false;

	int[] levelUnlocked;

	// Use this for initialization
	void Start () {

		// Ten slots, indexed by level number; index 0 is set here but never read back from
		// PlayerPrefs, because the loop below starts at 1.
		levelUnlocked = new int[10];

		levelUnlocked [0] = 1;
		levelUnlocked [1] = 1;
		levelUnlocked [2] = 1;

		money = PlayerPrefs.GetInt ("money", 0);
		moneyText.text = money.ToString ();

		// The in-memory flags are mirrored to PlayerPrefs so slots 0 to 2 count as unlocked on
		// every visit, even after MainMenuManager.resetGame has cleared them.
		PlayerPrefs.SetInt("levelUnlocked0", 1);
		PlayerPrefs.Save ();

		PlayerPrefs.SetInt("levelUnlocked1", 1);
		PlayerPrefs.Save ();

		PlayerPrefs.SetInt("levelUnlocked2", 1);
		PlayerPrefs.Save ();


		int topScore = PlayerPrefs.GetInt ("topScore1", 0);
		int topScore2 = PlayerPrefs.GetInt ("topScore2", 0);
		int topScore3 = PlayerPrefs.GetInt ("topScore3", 0);
		int topScore4 = PlayerPrefs.GetInt ("topScore4", 0);
		// Buttons are found by the name Level_ plus the index. A flag of 0 locks a button and 1
		// unlocks it; any other value leaves the button as it is.
		for (int i = 1; i < levelUnlocked.Length; i++) {


			levelUnlocked [i] = PlayerPrefs.GetInt ("levelUnlocked" + i, 0);
			GameObject g = GameObject.Find ("Level_" + i);
			if (g != null && levelUnlocked [i] == 0) {
				g.GetComponent<LevelButton>().setLocked();
			}
			else if(g != null && levelUnlocked [i] == 1){
				g.GetComponent<LevelButton>().setUnLocked();
			}

			// Only levels 1 to 4 have a saved top score, and it replaces the button's label text.
			if(i == 1){
				g.GetComponent<LevelButton>().text.text = topScore.ToString();
			}else if(i == 2){
				g.GetComponent<LevelButton>().text.text = topScore2.ToString();
			}else if(i == 3){
				g.GetComponent<LevelButton>().text.text = topScore3.ToString();
			}else if(i == 4){
				g.GetComponent<LevelButton>().text.text = topScore4.ToString();
			}
		}


		loadingImage.gameObject.SetActive (false);
		loading = false;
	}
	
	void OnDestroy(){

	}

	// Update is called once per frame
	void Update () {
		if (Input.GetKey(KeyCode.Escape)) {
			Application.LoadLevel("VehicleSelect");
		}
	}

	/// <summary>
	/// Levels 3 and 4 cost 15000 the first time. With money 20000 and level 3 locked, the flag is
	/// saved, money drops to 5000 and the level loads. With 12000 the call returns and nothing
	/// loads.
	/// </summary>
	public void loadMap1Level(int i){

		if (loading)
			return;


		if (i == 3 && levelUnlocked [i] != 1 && money < 15000) {
			return;
		}
		if (i == 4 && levelUnlocked [i] != 1 && money < 15000) {
			return;
		}

		if (i == 3 || i == 4) {
			if (levelUnlocked [i] != 1 && money >= 15000) {
				PlayerPrefs.SetInt ("levelUnlocked" + i, 1);
				PlayerPrefs.Save ();

				money -= 15000;
				PlayerPrefs.SetInt ("money", money);
				PlayerPrefs.Save ();
				moneyText.text = money.ToString ();
			}
		}


		// Both weather flags are cleared first so that an earlier choice does not carry over; then
		// level 3 turns on snow and level 4 turns on rain.
		PlayerPrefs.SetInt("rainEnabled", 0);
		PlayerPrefs.Save();
		PlayerPrefs.SetInt("snowEnabled", 0);
		PlayerPrefs.Save();

		if(i == 3){
			PlayerPrefs.SetInt("snowEnabled", 1);
			PlayerPrefs.Save();
		}
		if(i == 4){
			PlayerPrefs.SetInt("rainEnabled", 1);
			PlayerPrefs.Save();
		}

		loadingImage.gameObject.SetActive (true);
		loading = true;
		// All modes share the Level1 scene, and currentLevel, randomMission and freeDriving tell
		// it which one to set up, so each loader writes all three.
		PlayerPrefs.SetInt ("currentLevel", i);
		PlayerPrefs.Save ();

		PlayerPrefs.SetInt ("randomMission", 0);
		PlayerPrefs.Save ();
		PlayerPrefs.SetInt ("freeDriving", 0);
		PlayerPrefs.Save ();
		Application.LoadLevel ("Level1");
	}

	public void loadRandomMission(){

		if (loading)
			return;

		loadingImage.gameObject.SetActive (true);
		loading = true;
		// Random missions run as level 0.
		PlayerPrefs.SetInt ("currentLevel", 0);
		PlayerPrefs.Save ();

		PlayerPrefs.SetInt ("randomMission", 1);
		PlayerPrefs.Save ();
		PlayerPrefs.SetInt ("freeDriving", 0);
		PlayerPrefs.Save ();
		Application.LoadLevel ("Level1");
	}

	public void loadFreeDriving(){

		if (loading)
			return;
		
		
		loadingImage.gameObject.SetActive (true);
		loading = true;
		// Free driving runs as level 1 with only the freeDriving flag set.
		PlayerPrefs.SetInt ("currentLevel", 1);
		PlayerPrefs.Save ();
		
		PlayerPrefs.SetInt ("randomMission", 0);
		PlayerPrefs.Save ();
		PlayerPrefs.SetInt ("freeDriving", 1);
		PlayerPrefs.Save ();
		Application.LoadLevel ("Level1");
	}

	public void loadVehicleSelect(){


		Application.LoadLevel ("VehicleSelect");
	}

	public void openInAppWindow(){
		PlayerPrefs.SetInt ("openInAppWindow", 1);
		PlayerPrefs.Save ();

		Application.LoadLevel ("VehicleSelect");
	}
}
