/*
 * Runs an upgrade shop for four stats: speed, armor, ammo and coin multiplier. Their levels and
 * the gem balance are static values on GameController. UpdateUI redraws everything from those
 * values: the filled stars, the next price or a blank once a stat is maxed, the buy buttons, and
 * an indicator of whether the next level is affordable. Each Upgrade...Pressed handler checks the
 * cap and the gem balance, passes the negated price to GetGems, raises the level, then calls
 * UpgradeSuccess, which saves, redraws and plays a sound. The view is rebuilt on every enable, so
 * it reflects changes made while it was hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeBar : MonoBehaviour {
    /// <summary>
    /// Each stat has two star rows that always show the same fill. Every star array needs at least
    /// five entries because UpdateUI indexes them 0 to 4.
    /// </summary>
    [SerializeField] private Image[] speedStars1;
    [SerializeField] private Image[] speedStars2;

    [SerializeField] private Image[] armorStars1;
    [SerializeField] private Image[] armorStars2;

    [SerializeField] private Image[] ammoStars1;
    [SerializeField] private Image[] ammoStars2;

    [SerializeField] private Image[] coinsStars1;
    [SerializeField] private Image[] coinsStars2;

    /// <summary>
    /// Indexed by the current level, so the entry at index n is the cost of going from level n to
    /// n+1. It needs at least five entries for levels 0 to 4.
    /// </summary>
    [SerializeField] public int[] price;

    [SerializeField] private Text speedCost;
    [SerializeField] private Text armorCost;
    [SerializeField] private Text ammoCost;
    [SerializeField] private Text coinsCost;
    [SerializeField] private Text gemsText;

    [SerializeField] private GameObject speedPanel;
    [SerializeField] private GameObject armorPanel;
    [SerializeField] private GameObject ammoPanel;
    [SerializeField] private GameObject coinsPanel;

    [SerializeField] private GameObject speedButton;
    [SerializeField] private GameObject armorButton;
    [SerializeField] private GameObject ammoButton;
    [SerializeField] private GameObject coinsButton;

    /// <summary>
    /// These indicators are shown only while the next level of that stat is affordable, and hidden
    /// at the cap or when gems fall short.
    /// </summary>
    [SerializeField] private GameObject speedEnabled;
    [SerializeField] private GameObject armorEnabled;
    [SerializeField] private GameObject ammoEnabled;
    [SerializeField] private GameObject coinMultEnabled;

    private void OnEnable()
    {
        UpdateUI();
    }

    public void UpdateUI()
    {
        // Star i is lit when the level is at least i+1. For example, speedLevel 2 lights stars 0
        // and 1 and leaves stars 2 to 4 off.
        for (int i = 0; i < 5; i++)
        {
            speedStars1[i].enabled = GameController.speedLevel >= i + 1;
            speedStars2[i].enabled = GameController.speedLevel >= i + 1;

            armorStars1[i].enabled = GameController.armorLevel >= i + 1;
            armorStars2[i].enabled = GameController.armorLevel >= i + 1;

            ammoStars1[i].enabled = GameController.ammoLevel >= i + 1;
            ammoStars2[i].enabled = GameController.ammoLevel >= i + 1;

            coinsStars1[i].enabled = GameController.coinMultLevel >= i + 1;
            coinsStars2[i].enabled = GameController.coinMultLevel >= i + 1;

        }
        // At level 5 or above there is no next price, so the cost text is cleared and the button
        // hidden. The check must come before price[level] is read.
        if (GameController.speedLevel >= 5)
        {
            speedCost.text = string.Empty;
            speedButton.SetActive(false);
        }
        else
        {
            speedCost.text = price[GameController.speedLevel].ToString();
            speedButton.SetActive(true);
        }

        if (GameController.armorLevel >= 5)
        {
            armorCost.text = string.Empty;
            armorButton.SetActive(false);
        }
        else
        {
            armorCost.text = price[GameController.armorLevel].ToString();
            armorButton.SetActive(true);
        }

        if (GameController.ammoLevel >= 5)
        {
            ammoCost.text = string.Empty;
            ammoButton.SetActive(false);
        }
        else
        {
            ammoCost.text = price[GameController.ammoLevel].ToString();
            ammoButton.SetActive(true);
        }

        if (GameController.coinMultLevel >= 5)
        {
            coinsCost.text = string.Empty;
            coinsButton.SetActive(false);
        }
        else
        {
            coinsCost.text = price[GameController.coinMultLevel].ToString();
            coinsButton.SetActive(true);
        }

        // The level < 5 test short-circuits before price is indexed, so a maxed stat never reads
        // past the fifth price. Example: with 300 gems, armorLevel 1 and a price[1] of 250, the
        // indicator turns on.
        if(GameController.speedLevel < 5 && GameController.numGems >= price[GameController.speedLevel])
        {
            speedEnabled.SetActive(true);
        }
        else
        {
            speedEnabled.SetActive(false);
        }

        if (GameController.armorLevel < 5 && GameController.numGems >= price[GameController.armorLevel])
        {
            armorEnabled.SetActive(true);
        }
        else
        {
            armorEnabled.SetActive(false);
        }

        if (GameController.ammoLevel < 5 && GameController.numGems >= price[GameController.ammoLevel])
        {
            ammoEnabled.SetActive(true);
        }
        else
        {
            ammoEnabled.SetActive(false);
        }
        if (GameController.coinMultLevel < 5 && GameController.numGems >= price[GameController.coinMultLevel])
        {
            coinMultEnabled.SetActive(true);
        }
        else
        {
            coinMultEnabled.SetActive(false);
        }
        // The gem count is refreshed last. UpdateUI also runs after every purchase, so this shows
        // the balance after the deduction.
        gemsText.text = GameController.numGems.ToString();
        
    }

    public void UpgradeSpeedPressed()
    {
        // A maxed stat does nothing here, not even the error sound.
        if (GameController.speedLevel >= 5)
            return;

        // The price is read before UpgradeSpeed changes the level, so the charge is the cost of
        // the level being bought. Swapping the two calls would charge the following level's price.
        if (GameController.numGems >= price[GameController.speedLevel])
        {
            GameController.GetGems(price[GameController.speedLevel] * -1);
            GameController.UpgradeSpeed();
            UpgradeSuccess();
        }
        else
        {
            // With too few gems, only an error sound plays and no state changes.
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
        }
    }

    public void UpgradeArmorPressed()
    {
        if (GameController.armorLevel >= 5)
            return;

        if (GameController.numGems >= price[GameController.armorLevel])
        {
            GameController.GetGems(price[GameController.armorLevel] * -1);
            GameController.UpgradeArmor();
            UpgradeSuccess();
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
        }
    }

    public void UpgradeAmmoPressed()
    {
        if (GameController.ammoLevel >= 5)
            return;

        if (GameController.numGems >= price[GameController.ammoLevel])
        {
            GameController.GetGems(price[GameController.ammoLevel] * -1);
            GameController.UpgradeAmmo();
            UpgradeSuccess();
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
        }
    }
    public void UpgradeCoinPressed()
    {
        if (GameController.coinMultLevel >= 5)
            return;

        if (GameController.numGems >= price[GameController.coinMultLevel])
        {
            GameController.GetGems(price[GameController.coinMultLevel] * -1);
            GameController.UpgradeCoinMult();
            UpgradeSuccess();
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
        }
    }

    /// <summary>
    /// This is the shared tail of every successful purchase. It persists the new state, then
    /// redraws stars, prices and affordability for the new level and balance, then plays the
    /// purchase sound.
    /// </summary>
    private void UpgradeSuccess()
    {
        GameController.Save();
        UpdateUI();
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1);
    }

    /// <summary>
    /// The panel opens for any level below 6, so a stat at the level-5 cap still opens its panel.
    /// </summary>
    public void OpenSpeedPanel()
    {
        if (GameController.speedLevel < 6)
        {
            speedPanel.SetActive(true);
        }
    }

    public void OpenArmorPanel()
    {
        if (GameController.armorLevel < 6)
        {
            armorPanel.SetActive(true);
        }
    }

    public void OpenAmmoPanel()
    {
        if (GameController.ammoLevel < 6)
        {
            ammoPanel.SetActive(true);
        }
    }

    public void OpenCoinsPanel()
    {
        if (GameController.coinMultLevel < 6)
        {
            coinsPanel.SetActive(true);
        }
    }
}
