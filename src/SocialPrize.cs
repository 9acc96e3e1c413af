/*
 * Opens social and store pages from buttons. When a prize variant sent the player away, it unlocks
 * the given clothing entry once the app resumes. The prize methods record the entry and set a
 * pressed flag, and OnApplicationPause(false) then shows a confirmation and unlocks that entry.
 * The parameterless variants only open links and grant nothing. The most recently awakened
 * instance is reachable through the static accessor.
 */
using System.Collections;
using UnityEngine;

public class SocialPrize : MonoBehaviour {

    [SerializeField]
    private string idFacebook;
    [SerializeField]
    private string urlTwitter;
    [SerializeField]
    private string urlYoutube;
    [SerializeField]
    private string urlDiscord;
    [SerializeField]
    private string urlReddit;
    [SerializeField]
    private string urlInstagram;

    private bool gotPressed;
    
    private ClothingPanelEntry entry;

    public static SocialPrize socialPrize;

    private bool leftApp = false;

    void Awake() {
        socialPrize = this;
    }
    public static SocialPrize Instance() {
        return socialPrize;
    }

    public void OpenFacebook(ClothingPanelEntry e)
    {
        entry = e;
        gotPressed = true;
        StartCoroutine(OpenFacebookPage());
    }
    public void OpenTwitter(ClothingPanelEntry e)
    {
        entry = e;
        Application.OpenURL(urlTwitter);
        gotPressed = true;
    }
    public void OpenYoutube(ClothingPanelEntry e)
    {
        entry = e;
        Application.OpenURL(urlYoutube);
        gotPressed = true;
    }

    public void OpenRateUs(ClothingPanelEntry e)
    {
        entry = e;
        string rateUsLink = "https://play.google.com/store/apps/details?id=com.garsarel.dinosbattleroyale";
        // Records the rating visit in player prefs so that it persists across sessions.
        PlayerPrefs.SetInt("DidRateUs", 1);
        gotPressed = true;
        Application.OpenURL(rateUsLink);
    }
    void OnApplicationPause(bool pauseStatus)
    {
        
        // Resuming (pauseStatus false) after leaving for a link is taken as the page having been
        // visited. The flag is cleared first so that one press unlocks only once.
        if (!pauseStatus)
        {
           
            if (gotPressed == true)
            {
                gotPressed = false;

                ConfirmationWindow.Instance().Open("Prize Unlocked!");
                entry.Unlock();
                leftApp = true;
                
            }
        }
    }

    private IEnumerator OpenFacebookPage()
    {
        // Waits a hundredth of a second before opening the page. The address is built from the
        // configured id.
        yield return new WaitForSeconds(0.01f);
        Application.OpenURL("https://www.facebook.com/" + idFacebook);
    }

    // Panel entries
    public void OpenFacebook()
    {
        StartCoroutine(OpenFacebookPage());
    }
    public void OpenTwitter()
    {
        Application.OpenURL(urlTwitter);
    }
    public void OpenYoutube()
    {
        Application.OpenURL(urlYoutube);
    }
    public void OpenDiscord()
    {
        Application.OpenURL(urlDiscord);
    }
    public void OpenReddit()
    {
        Application.OpenURL(urlReddit);
    }
    public void OpenInstagram()
    {
        
        Application.OpenURL(urlInstagram);
    }
}
