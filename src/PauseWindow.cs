/*
 * A single pause panel that starts hidden and is shown or hidden through show.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseWindow : MonoBehaviour {

	public Image windowBackground;
	public Text windowText;

	public Button resumeButton;
	public Button restartButton;
	public Button backButton;

	public Text titleText;
	public Text detailText;

	bool status;

	public static PauseWindow ins;
	
	void Awake(){
		ins = this;
	}

	// Use this for initialization
	void Start () {
		status = false;
		windowBackground.gameObject.SetActive (false);
	}

	public void show(bool bshow){
		// A repeat call with the current state does nothing; status tracks whether the panel is
		// active.
		if (status == bshow)
			return;
		
		windowBackground.gameObject.SetActive (bshow);
		status = bshow;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
