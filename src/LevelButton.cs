/*
 * Tracks whether a level button is locked and shows or hides its lock overlay to match; callers
 * set the state through the two setters and read it with isLocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
    public Image lockedImage;
    public Image image;
    public Text text;
    bool locked;

    void Awake()
    {
        // Starts unlocked, but leaves the overlay as the scene set it until a setter runs.
        locked = false;
    }

    void Update()
    {
        
    }

    public void setLocked()
    {
        lockedImage.gameObject.SetActive(true);
        locked = true;
    }

    public void setUnLocked()
    {
        lockedImage.gameObject.SetActive(false);
        locked = false;

    }
    public bool isLocked()
    {
        return locked;
    }
}
