using UnityEngine;
using UnityEngine.UI;

public class MoneyText : MonoBehaviour {

	public static MoneyText ins;

	Text text;

	int money;

	void Awake(){
		ins = this;
		text = GetComponent<Text> ();
		money = 0;
	}

	// Use this for initialization
	void Start () {
		
	}

	/// <summary>
	/// Shows the value given; it does not add to a running total.
	/// </summary>
	public void updateMoney(int amount){
		money = amount;
		text.text = money.ToString ();
	}

	
	// Update is called once per frame
	void Update () {
		
	}
}
