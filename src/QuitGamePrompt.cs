/*
 * Each time it is enabled, the Text on this object gets one localized message for LAN games and
 * another for every other game type.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class QuitGamePrompt : MonoBehaviour
{
    //activates correct text field when promoted
    void OnEnable()
    {
        if (MatchManager.Instance().gameType == GameType.LAN)
            GetComponent<Text>().text = Localizer.String("gr_173", false);
        else
            GetComponent<Text>().text = Localizer.String("gr_314", false);
    }
}
