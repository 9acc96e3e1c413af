/*
 * Counts game launches in PlayerPrefs and shows a rating prompt on some launches, until the player
 * chooses to rate.
 */
using UnityEngine;

//asks you if you want to rate the game after a certain amount of matches played
public class RateUsPrompt : MonoBehaviour
{
    /// <summary>
    /// Starts at 1, so the value stored at Start already includes the current launch.
    /// </summary>
    private int gameLaunchesRateUs = 1;
    
    //platform indexes
    [SerializeField] private string appStoreLinkAnd;
    [SerializeField] private string appStoreLinkIos;
    [SerializeField] private string appStoreLinkAmazon;

    [SerializeField] private GameObject prompt;
    private string link;

    void Start()
    {
        //every time the game launches it increments
        if (PlayerPrefs.HasKey("gameLaunchesRateUs"))
        {
            gameLaunchesRateUs += PlayerPrefs.GetInt("gameLaunchesRateUs");
        }

        PlayerPrefs.SetInt("gameLaunchesRateUs", gameLaunchesRateUs);

        //set to the correct platform app store link
        link = Application.platform == RuntimePlatform.IPhonePlayer ? appStoreLinkIos : appStoreLinkAnd;

        //shows the prompt at a certain number of launches based on an interger
        if (gameLaunchesRateUs > 2 && (gameLaunchesRateUs + 1) % 5 == 0 && !PlayerPrefs.HasKey("DidRateUs"))
        {
            // The prompt shows at launch counts 4, 9, 14 and so on, because (n + 1) % 5 == 0 needs
            // n to end in 4 or 9. The DidRateUs key is set only by PressedYes and stops the prompt
            // for good. PressedNo just hides it.
            prompt.SetActive(true);
        }
    }

    //method for button to rate the game
    public void PressedYes()
    {
        prompt.SetActive(false);

        PlayerPrefs.SetInt("DidRateUs", 1);
        PlayerPrefs.Save();

        // Opens the link chosen in Start: the iOS one on iPhone players and the Android one
        // everywhere else.
        Application.OpenURL(link);
    }

    //method to not rate the game and dismiss the prompt
    public void PressedNo()
    {
        prompt.SetActive(false);
    }
}
