/*
 * Fills one end-of-run panel in three layouts: level completed, crashed, and a score run, reading
 * money, XP, damage, time and distance from GameManager. The three show methods share one status
 * flag and return early when it already matches the requested state. Showing success also changes
 * GameManager's money and XP by the damage cost and the time bonus. Each show call with true ends
 * with saveStats. showLoading and the two bonus-button hiders each switch a single element.
 */
using UnityEngine;
using UnityEngine.UI;

public class SuccessWindow : MonoBehaviour
{
    public Image windowBackground;
    public Text windowText;
    public Button nextButton;
    public Button restartButton;
    public Button backButton;
    public Button oneHourPlayBonusButton;
    public Button twentyMinutePlayBonusButton;
    public Button rateButton;
    public Text titleText;
    public Text detailText;
    public Text totalMoneyText;
    public Text totalXPText;
    public Text timeBonusText;
    public Text moneyFeeText;
    public Text xpFeeText;
    public Text damageCostText;
    public Text balanceText;
    public Image loadingImage;

    /// <summary>
    /// One flag for all three layouts, so a show call with true while another layout is showing
    /// returns without changing the panel.
    /// </summary>
    bool status;

    // Standard singleton implementation
    public static SuccessWindow ins;


    void Awake()
    {
        ins = this;
    }

    // Use this for initialization
    void Start()
    {
        status = false;

        windowBackground.gameObject.SetActive(false);
        loadingImage.gameObject.SetActive(false);

        // The bonus buttons start hidden, and showSuccess hides them again each time it runs.
        oneHourPlayBonusButton.gameObject.SetActive(false);
        twentyMinutePlayBonusButton.gameObject.SetActive(false);
    }

    public void hideOneHourBonusButton()
    {
        oneHourPlayBonusButton.gameObject.SetActive(false);
    }

    public void hideTwentyMinuteBonusButton()
    {
        twentyMinutePlayBonusButton.gameObject.SetActive(false);
    }

    public void showSuccess(bool bshow)
    {
        if (status == bshow)
            return;

        // The rate button is hidden on levels 1 to 3.
        if (GameManager.ins.getCurrentLevel() < 4)
            rateButton.gameObject.SetActive(false);

        loadingImage.gameObject.SetActive(false);
        oneHourPlayBonusButton.gameObject.SetActive(false);
        twentyMinutePlayBonusButton.gameObject.SetActive(false);

        titleText.color = new Color(0, 1, 0);
        titleText.text = "LEVEL COMPLETED!";
        detailText.text = string.Empty;

        // The earned lines add the traffic violation amounts to money and xp, and the fines line
        // shows the same amounts on their own.
        totalMoneyText.text = "Money earned: $" + (GameManager.ins.money + GameManager.ins.trafficViolationMoney);
        totalXPText.text = "XP earned: " + (GameManager.ins.xp + GameManager.ins.trafficViolationXP);
        // The time bonus is the time left divided by 3 for money and by 2 for XP, with the
        // fraction dropped. For example, 95 seconds gives $31 and XP 47.
        timeBonusText.text = "Time bonus: $" + (int)(GameManager.ins.getTimeLeft() / 3) + ", XP " + (int)(GameManager.ins.getTimeLeft() / 2);
        moneyFeeText.text = "Traffic violation fines: $" + (GameManager.ins.trafficViolationMoney) + ", XP " + (GameManager.ins.trafficViolationXP);
        xpFeeText.text = string.Empty;
        damageCostText.text = "Damage cost: $" + ((int)GameManager.ins.damage * 1);

        // The damage cost and time bonus are applied after the earned lines are built, so those
        // lines leave them out. They come before the balance line, which includes them. They are
        // applied only when the window is shown.
        if (bshow)
        {
            // Damage is cast to int before it is subtracted, so 12.8 damage costs $12.
            GameManager.ins.money -= ((int)GameManager.ins.damage * 1);
            // Here the cast comes before the integer division. For non-negative time this gives
            // the same whole number as the time bonus line, so 95.9 gives $31 either way.
            GameManager.ins.money += (int)GameManager.ins.getTimeLeft() / 3;
            GameManager.ins.xp += (int)GameManager.ins.getTimeLeft() / 2;
        }

        balanceText.text = "Balance: $" + (GameManager.ins.savedMoney + GameManager.ins.money)
                            + ", XP " + (GameManager.ins.savedXP + GameManager.ins.xp);

        
        restartButton.gameObject.SetActive(false);
        // The next button appears only below the last level. With 10 levels, level 10 hides it.
        if(GameManager.ins.getCurrentLevel() < LevelManager.ins.levelCount)
        {
            nextButton.gameObject.SetActive(true);
        }
        else
        {
            nextButton.gameObject.SetActive(false);
        }

        windowBackground.gameObject.SetActive(bshow);
        if (bshow == true)
            GameManager.ins.saveStats();

        status = bshow;
    }

    /// <summary>
    /// Crash layout. Unlike showSuccess, it applies no time bonus or damage cost and shows the
    /// restart button.
    /// </summary>
    public void showFail(bool bshow)
    {
        if (status == bshow)
            return;

        loadingImage.gameObject.SetActive(false);

        rateButton.gameObject.SetActive(false);

        titleText.color = new Color(1, 0, 0);
        titleText.text = "CRASHED!";
        detailText.text = string.Empty;

        totalMoneyText.text = "Money earned: $" + (GameManager.ins.money + GameManager.ins.trafficViolationMoney);
        totalXPText.text = "XP earned: " + (GameManager.ins.xp + GameManager.ins.trafficViolationXP);
        timeBonusText.text = string.Empty;
        moneyFeeText.text = string.Empty;
        xpFeeText.text = string.Empty;
        damageCostText.text = string.Empty;

        // The total is saved money plus this run's money, taken as it is with no adjustments.
        balanceText.text = "Total: $" + (GameManager.ins.savedMoney + GameManager.ins.money)
                            + ", XP " + (GameManager.ins.savedXP + GameManager.ins.xp);

        restartButton.gameObject.SetActive(true);
        nextButton.gameObject.SetActive(false);

        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
        if (bshow == true)
            GameManager.ins.saveStats();
    }

    /// <summary>
    /// The title uses the score argument, while the top-score note compares GameManager's score
    /// with topScore.
    /// </summary>
    public void showFailWithScore(bool bshow, int score)
    {
        if (status == bshow)
            return;

        loadingImage.gameObject.SetActive(false);

        float totalDistanceTraveled = PlayerPrefs.GetFloat("totalDistanceTraveled", 0);
        // The stored distance defaults to 0 when the key is missing, so the rate button stays
        // hidden until at least 20 has been recorded.
        if (totalDistanceTraveled < 20)
            rateButton.gameObject.SetActive(false);

        titleText.color = new Color(0, 1, 0);
        titleText.text = "Score: " + score.ToString();
        detailText.text = string.Empty;
        if (GameManager.ins.score > GameManager.ins.topScore)
            detailText.text = "New Top Score!";

        totalMoneyText.text = "Money: $" + (GameManager.ins.money);
        totalXPText.text = string.Empty;
        timeBonusText.text = "Distance: " + GameManager.ins.getDistanceStringKM() + " km";
        // The note is appended only when this run's distance beats the stored top distance.
        if (GameManager.ins.travelDistance > GameManager.ins.topTravelDistance)
        {
            timeBonusText.text += " - NEW TOP DISTANCE!";
        }
        moneyFeeText.text = string.Empty;
        xpFeeText.text = string.Empty;
        damageCostText.text = string.Empty;

        balanceText.text = "Total Money: $" + (GameManager.ins.savedMoney + GameManager.ins.money);

        restartButton.gameObject.SetActive(true);
        nextButton.gameObject.SetActive(false);

        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
        if (bshow == true)
            GameManager.ins.saveStats();
    }

    /// <summary>
    /// Only turns the loading image on; each show method turns it off again.
    /// </summary>
    public void showLoading()
    {
        loadingImage.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
