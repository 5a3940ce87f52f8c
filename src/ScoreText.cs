/*
 * Displays a score on the attached UI Text through a static instance set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreText : MonoBehaviour
{
    private Text text;
    public static ScoreText ins;
    int score;

    void Awake()
    {
        ins = this;
        text = GetComponent<Text>();
        score = 0;
    }
    void Start()
    {
    }

    public void updateScore(int amount)
    {
        // The amount replaces the stored score rather than adding to it.
        score = amount;
        text.text = score.ToString();
    }

    void Update()
    {

    }
}
