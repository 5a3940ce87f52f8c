/*
 * A single overlay for loading and unloading passengers; it is hidden at start and later shown or
 * hidden with one of two messages.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingText : MonoBehaviour {

	Image image;
	Text text;

	public static LoadingText ins;

	void Awake(){
		ins = this;
	}

	// Use this for initialization
	void Start () {
		image = GetComponent<Image> ();
		text = transform.FindChild("Text").GetComponent<Text> ();

		image.enabled = false;
		text.enabled = false;
	}

	/// <summary>
	/// Image and text always switch together, and the message is set even when hiding.
	/// </summary>
	public void showLoading(bool bshow){
		image.enabled = bshow;
		text.enabled = bshow;

		text.text = "Loading Passengers...";
	}

	public void showUnloading(bool bshow){
		image.enabled = bshow;
		text.enabled = bshow;

		text.text = "Last stop.\nUnloading Passengers...";
	}

	// Update is called once per frame
	void Update () {
	
	}
}
