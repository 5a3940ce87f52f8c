/*
 * Keeps one popup reachable through ins, set in Awake; show toggles its background panel, skipping
 * repeat calls by comparing against status, and the two-argument overload sets the text only when
 * showing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The one-time welcome bonus window; its button calls GameManager.getOneTimeBonus.
/// </summary>
public class BonusWindow : MonoBehaviour {

	public Image windowBackground;
	public Text windowText;

	bool status;

	public static BonusWindow ins;

	void Awake(){
		ins = this;
	}

	void Start () {
		status = false;
		windowBackground.gameObject.SetActive (false);
	}

	public void show(bool bshow){
		if (status == bshow)
			return;

		windowBackground.gameObject.SetActive (bshow);
		status = bshow;
	}

	public void show(bool bshow, string message){
		if (bshow)
			windowText.text = message;
		show (bshow);
	}
}
