using UnityEngine;
using UnityEngine.UI;

public class DistanceText : MonoBehaviour {
    private Text text;
    public static DistanceText ins;
    // Use this for initialization
    private void Awake() {
        // Set in Awake so other scripts can call it from Start.
        ins = this;
        text = GetComponent<Text>();
    }

    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void updateDistance(string distance) {
        text.text = distance + " km";
    }
}
