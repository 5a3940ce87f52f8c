using UnityEngine;
using UnityEngine.UI;

public class WarningTextManager : MonoBehaviour {

	private Text text;				//	This class is for displaying information related to the  race progress

	public static WarningTextManager ins;
	private float displayTime = 5; //Message display time
	private float eraseTime;
	private string prevMsg;

	void Start () {

		ins = this;								//	Static instance initialised	
		text = GetComponent<Text>();           //	Text component taken from attached game object
		prevMsg = "";

	}
	
	void Update () {


		//Fade out:
		if(eraseTime-Time.time<=1 && eraseTime > Time.time){
			
			// In the last second before eraseTime, alpha drops by 2 a second, so full opacity
			// reaches zero after half a second.
			text.color = new Color(text.color.r, text.color.g,text.color.b, text.color.a-2*Time.deltaTime);
			
		}
		
		
		//Clear the text if passed display time
		if(eraseTime < Time.time){
			text.text = "";
		}

	}


	/// <summary>
	/// Prints message on warning text
	/// </summary>
	/// <param name="msg">Message.</param>
	public void printMessage(string msg){

		//Reset alpha.
		text.color = new Color(1,0,0);
		
		// A new message is appended on its own line while text is showing. Repeating the last
		// message replaces the whole text instead of stacking.
		if (text.text != "" && !prevMsg.Equals(msg))
		{
			text.text = text.text +"\n"+ msg;
		}
		else
		{
			text.text = msg;
		}
		prevMsg=msg;
		
		//Set time.
		eraseTime = Time.time + displayTime;
	}


	/// <summary>
	/// Prints message on feedback text
	/// </summary>
	/// <param name="msg">Message.</param>
	public void printFeedback(string msg, bool erase, float dur){


		// This persists, so later printMessage calls use this duration too.
		displayTime = dur;
		//Reset alpha.
		text.color = new Color(1.0f, 0.43f, 0f);
		
		if(erase){
			
			text.text = msg;		
		}
		else if (text.text != ""){
			
			text.text = text.text + "\n" + msg;
		}
		else{
			
			text.text = msg;
		}
		eraseTime = Time.time + displayTime;
	}

}
