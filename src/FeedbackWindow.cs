/*
 * A panel reached through ins and hidden in Start; show writes the message before the status
 * check, so showing while already open still replaces the text, and repeated show or hide calls
 * skip SetActive.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A message window; its close button calls show(false, "").
/// </summary>
public class FeedbackWindow : MonoBehaviour {

	public Image windowBackground;
	public Text windowText;

	bool status;

	public static FeedbackWindow ins;

	void Awake(){
		ins = this;
	}

	void Start () {
		status = false;
		windowBackground.gameObject.SetActive (false);
	}

	public void show(bool bshow, string message){
		if (bshow)
			windowText.text = message;

		if (status == bshow)
			return;

		windowBackground.gameObject.SetActive (bshow);
		status = bshow;
	}
}
