/*
 * Shows a level intro panel with the current level's text and image, read from LevelManager
 * arrays. show switches the panel and returns early when it is already in the requested state. In
 * free driving, or when the level has no intro text, show hides the panel and moves GameManager to
 * the Started state.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartupWindow : MonoBehaviour
{
    public Image windowBackground;
    public Image levelImage;
    public Text levelText;
    public Text titleText;
    public Button acceptButton;

    // Standard singleton implementation
    public static StartupWindow ins;

    /// <summary>
    /// Whether the panel is currently shown, so repeated show calls with the same value do nothing.
    /// </summary>
    bool status;

    void Awake()
    {
        ins = this;
    }

    // Use this for initialization
    void Start()
    {
        status = false;
        windowBackground.gameObject.SetActive(false);

    }

    public void show(bool bshow)
    {
        if (status == bshow)
            return;

        if (GameManager.ins.freeDriving == true)
        {
            windowBackground.gameObject.SetActive(false);
            status = false;
            GameManager.ins.setState(GameManager.State.Started);
            return;
        }

        if (bshow == true)
        {
            // Levels count from 1 but the arrays from 0, so level 3 reads index 2; a level of 0
            // gives -1, which is clamped to 0.
            int level = GameManager.ins.getCurrentLevel() - 1;
            if (level < 0)
                level = 0;
            titleText.text = string.Empty;
            levelText.text = LevelManager.ins.levelStrings[level];
            levelImage.sprite = LevelManager.ins.levelImages[level];

            if (levelImage.sprite == null)
                levelImage.gameObject.SetActive(false);

            // An empty level string means there is no intro, so the panel stays hidden and play
            // starts at once.
            if (levelText.text == string.Empty)
            {
                bshow = false;
                GameManager.ins.setState(GameManager.State.Started); // No freeDriving, but starting anyways
            }
        }
        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
