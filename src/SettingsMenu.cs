/*
 * Drives the settings panel. Start sets toggle animations to the off position for options saved as
 * off, and Toggle opens the panel after refreshing the no-ads button. Dismiss steps back one
 * level. The other methods play menu sounds, restore purchases or open the policy pages.
 */
using UnityEngine;
using VoxelBusters.NativePlugins.Internal;

public class SettingsMenu : MonoBehaviour
{
    [SerializeField] private GameObject settingsBG;

    [SerializeField] private GameObject info;
    [SerializeField] private GameObject help;
    [SerializeField] private GameObject mainFrame;

    [SerializeField] private Animation soundToggleAnim;
    [SerializeField] private Animation aimAssistToggleAnim;
    [SerializeField] private Animation inviteToggleAnim;

    [SerializeField] private GameObject noAdButton;

    private void Start()
    {
        // Sound is read from the PlayerPrefs key sound, defaulting to 1; only off states play an
        // animation here.
        if (PlayerPrefs.GetInt("sound", 1) == 0)
        {
            soundToggleAnim.Play("toggleSlideOff");
        }
        if (!GameController.aimAssist)
        {
            aimAssistToggleAnim.Play("toggleSlideOff");
        }
        if (!GameController.gameInvites)
        {
            inviteToggleAnim.Play("toggleSlideOff");
        }
    }

    public void Toggle()
    {
        CheckNoAds();

        settingsBG.SetActive(true);
        SoundManager.PlaySound2D(GameSound.Menu_gunLoad);
    }

    /// <summary>
    /// An open info or help subpanel closes back to mainFrame first; only when neither is open does
    /// the whole panel close. Every path plays the back sound.
    /// </summary>
    public void Dismiss()
    {
        if (info.activeSelf)
        {
            info.SetActive(false);
            mainFrame.SetActive(true);
            SoundManager.PlaySound2D(GameSound.Menu_Back);
        }
        else if (help.activeSelf)
        {
            help.SetActive(false);
            mainFrame.SetActive(true);
            SoundManager.PlaySound2D(GameSound.Menu_Back);
        }
        else
        {
            settingsBG.SetActive(false);
            SoundManager.PlaySound2D(GameSound.Menu_Back);
        }
    }

    public void MenuForward()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Forward);
    }

    public void MenuBack()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Back);
    }

    public void RestorePurchases()
    {
        Purchaser.Instance().RestorePurchases();
    }

    /// <summary>
    /// Hides the no-ads button only when AdController.noAds equals 1; any other value shows it.
    /// </summary>
    public void CheckNoAds()
    {
        if (AdController.noAds == 1)
        {
            noAdButton.SetActive(false);
        }
        else
        {
            noAdButton.SetActive(true);
        }
    }

    public void ShowPrivacyPolicy()
    {
        Application.OpenURL("https://www.games.example/privacy");
    }

    public void ShowTOS()
    {
        Application.OpenURL("https://www.games.example/termsofservice");
    }
}
