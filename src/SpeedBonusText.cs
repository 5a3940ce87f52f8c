/*
 * Blinks a "Speed Bonus" label and its background on and off every half second while shown, using
 * a coroutine that show starts and stops. The static instance is set in Start, not Awake, so it
 * stays unset until this object's Start has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpeedBonusText : MonoBehaviour
{
    public Image background;
    private Text text;
    private bool status;
    /// <summary>
    /// Loop condition for blinkText; clearing it ends the loop at the coroutine's next wake.
    /// </summary>
    private bool blink;
    private bool visible;
    private Coroutine blinkRoutine;

    public static SpeedBonusText ins;

    void Start()
    {
        ins = this;
        text = GetComponent<Text>();
        status = false;
        blink = false;
        visible = false;
        text.text = string.Empty;
        background.gameObject.SetActive(false);
    }
    void Update()
    {

    }
    private IEnumerator blinkText()
    {
        while(blink)
        {
            visible = !visible;
            if (visible)
            {
                text.text = "Speed Bonus";
                background.gameObject.SetActive(true);
            }
            else
            {
                text.text = string.Empty;
                background.gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(0.5f);
        }
        status = false;
        text.text = string.Empty;
        background.gameObject.SetActive(false);
    }

    public void show(bool bshow)
    {
        if(status == bshow)
        {
            return;
        }
        status = bshow;
        // The !blink check keeps a second blinking coroutine from being started.
        if(bshow && !blink)
        {
            blink = true;
            blinkRoutine = StartCoroutine(blinkText());
        }
        else if(!bshow && blink)
        {
            // Clears the display here because the stopped coroutine never reaches its own cleanup
            // after the loop.
            text.text = string.Empty;
            background.gameObject.SetActive(false);
            blink = false;
            if (blinkRoutine != null)
            {
                StopCoroutine(blinkRoutine);
                blinkRoutine = null;
            }
        }
    }
}
