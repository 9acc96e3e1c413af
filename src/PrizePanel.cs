/*
 * This panel runs a loot box that costs coins. OpenPrizeCrate starts a spin: it checks that the
 * player has enough coins, blocks input with the ray blockers, hides the join prompt and starts
 * the ratchet loop. DoPrizeCrate then charges the coins, saves, refreshes the UI and opens
 * lootBox. A spin started by OpenPrizeCrate ends only when DoPrizeCrate runs. UpdateUI shows how
 * many boxes can be bought and how close the player is to the next one.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrizePanel : MonoBehaviour
{
    [SerializeField]
    private LootBoxMenuController lootBox;
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private GameObject[] rayBlockers;
    [SerializeField]
    private Image fill;
    [SerializeField]
    private Text coinNum;
    [SerializeField]
    private GameObject alert;
    [SerializeField]
    private Text alertNum;
    [SerializeField]
    private Image button;
    [SerializeField]
    private Color readyColor;

    /// <summary>
    /// Price of one box. It is also the unit for the progress fill and for the count of affordable
    /// boxes.
    /// </summary>
    private const int boxCost = 100;
    private bool doingSpin = false;
    private int prizeType = 0;
    private Color originalColor;

    public void OpenPrizeCrate()
    {
        // Repeat presses are ignored while a spin is running. doingSpin is cleared only in
        // DoPrizeCrate.
        if(doingSpin) { return; }
        if (GameController.numCoins < boxCost)
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
            return;
        }
        // The ray blockers stay on for the whole spin and are turned off again in DoPrizeCrate.
        foreach(GameObject ray in rayBlockers)
        {
            ray.SetActive(true);
        }

        doingSpin = true;
        JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.OFF);
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
        SoundManager.PlayLoop2D(GameSound.PerkSelect_Ratchet, 1f);
        // prizeType is always reset to 0 here, and that value is what lootBox.Open receives.
        prizeType = 0;
        MenuCharacter.Instance().CheckCoins();
    }

    public void DoPrizeCrate()
    {
        // Coins are checked again here because this is the method that actually spends them.
        if (GameController.numCoins < boxCost)
        {
            InfoAnimController.Instance().ShowInfo(string.Format("Collect {0} coins to get a loot box", boxCost));
            return;
        }
        SoundManager.PlaySound2D(GameSound.Menu_gunLoad, 1f);
        // The coins are deducted and saved, and both the currency display and this panel are
        // refreshed before the box opens.
        GameController.GetCoins(-boxCost);
        GameController.Save();
        CurrencyUI.Instance().UpdateUI();
        UpdateUI();
        SoundManager.StopSound2D();

        lootBox.gameObject.SetActive(true);
        lootBox.Open(prizeType, true);
        doingSpin = false;
        foreach (GameObject ray in rayBlockers)
        {
            ray.SetActive(false);
        }
    }

    public void SpinStop()
    {
        SoundManager.PlaySound2D(GameSound.PerkSelect_Other, 1f);
    }

    private void Awake()
    {
        // The colour is captured once so that UpdateUI can restore it when coins drop below the
        // price.
        originalColor = button.color;
    }

    void OnEnable()
    {
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (GameController.numCoins >= boxCost)
        {
            alert.SetActive(true);
            // Number of whole boxes the player can afford. For example, 250 coins gives 2.
            alertNum.text = (GameController.numCoins / boxCost).ToString();
            button.color = readyColor;
            anim.Play();
        } else
        {
            alert.SetActive(false);
            button.color = originalColor;
            anim.Rewind();
            anim.Stop();
        }
        // Progress toward the next box is the remainder. For example, 250 coins gives 50, a fill
        // of 0.5 and the label "50". An exact multiple such as 200 shows an empty bar.
        fill.fillAmount = (float)(GameController.numCoins%boxCost)/boxCost;
        coinNum.text = (GameController.numCoins % boxCost).ToString();
    }
}
