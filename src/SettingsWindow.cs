/*
 * Settings window for steering control mode and steering sensitivity, both stored in PlayerPrefs.
 * Start loads the saved values into three toggles and a slider, then hides the window, and Update
 * keeps the sensitivity field and label in step with the slider. applySettings saves both values,
 * passes them to GameManager.ins, hides the window and asks GameManager to restore its previous
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : MonoBehaviour
{
    public Image windowBackground;
    public Text windowText;
    public Button acceptButton;
    public Toggle tiltToggle;
    public Toggle buttonToggle;
    public Toggle steeringWheelToggle;
    public Text steeringSensitivityText;
    public Slider steeringSensitivitySlider;
    /// <summary>
    /// Tracks whether the window is shown; Start sets it true first so that its showSettings(false)
    /// call is not skipped and really hides the window.
    /// </summary>
    bool status;
    float steeringSensitivity;

    public static SettingsWindow ins;

    void Awake()
    {
        ins = this;
    }

    // Use this for initialization
    void Start()
    {
        // 0 means tilt, 1 buttons, 2 steering wheel; any other stored value leaves the toggles as
        // set in the scene.
        int steeringControl = PlayerPrefs.GetInt("SteeringControl", 0);
        steeringSensitivity = PlayerPrefs.GetFloat("SteeringSensitivity", 1.0f);
        if(steeringControl == 0)
        {
            tiltToggle.isOn = true;
            buttonToggle.isOn = false;
            steeringWheelToggle.isOn = false;
        }
        else if(steeringControl == 1)
        {
            tiltToggle.isOn = false;
            buttonToggle.isOn = true;
            steeringWheelToggle.isOn = false;
        }
        else if(steeringControl == 2)
        {
            tiltToggle.isOn = false;
            buttonToggle.isOn = false;
            steeringWheelToggle.isOn = true;
        }
        steeringSensitivitySlider.value = steeringSensitivity;
        steeringSensitivityText.text = "Steering Sensitivity: " + steeringSensitivity.ToString("0.0");
        status = true;
        showSettings(false);
    }

    void updateSteeringSensitivityText()
    {
        steeringSensitivityText.text = "Steering Sensitivity: " + steeringSensitivity.ToString("0.0");
    }

    public void resetSteeringSensitivity()
    {
        steeringSensitivity = 1f;
        steeringSensitivitySlider.value = steeringSensitivity;
        updateSteeringSensitivityText();
    }

    public void showSettings(bool bshow)
    {
        // Repeat calls with the current state return early; the state comes from status, not from
        // the background's active flag.
        if(status == bshow)
        {
            return;
        }
        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
    }

    public void applySettings()
    {
        // Sensitivity is written and flushed before GameManager.ins is notified of the change.
        PlayerPrefs.SetFloat("SteeringSensitivity", steeringSensitivity);
        PlayerPrefs.Save();
        GameManager.ins.updateSteeringSensitivity();
        // Toggles are checked in the order tilt, button, wheel; if none is on, the stored control
        // mode and GameManager are left unchanged.
        if (tiltToggle.isOn)
        {
            PlayerPrefs.SetInt("SteeringControl", 0);
            GameManager.ins.setSteeringControl(0);
        }
        else if(buttonToggle.isOn)
        {
            PlayerPrefs.SetInt("SteeringControl", 1);
            GameManager.ins.setSteeringControl(1);
        }
        else if(steeringWheelToggle.isOn)
        {
            PlayerPrefs.SetInt("SteeringControl", 2);
            GameManager.ins.setSteeringControl(2);
        }
        PlayerPrefs.Save();
        showSettings(false);
        GameManager.ins.restorePreviousState();
    }

    // Update is called once per frame
    void Update()
    {
        // Polls the slider each frame instead of using a change event; after
        // resetSteeringSensitivity both values are already 1, so nothing changes here.
        if (steeringSensitivitySlider.value != steeringSensitivity)
        {
            steeringSensitivity = steeringSensitivitySlider.value;
            updateSteeringSensitivityText();
        }
    }
}
