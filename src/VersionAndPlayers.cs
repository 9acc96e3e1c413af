/*
 * Alternates one text label between the game version and the online player count. A step counter
 * in Update drives it, advancing once conditions are met. The steps fade the label in, hold it,
 * fade it out, swap the text and repeat. The count appears only after Photon reports a connected,
 * online session with at least ten players. Awake captures the authored colour as the fade target
 * and starts the label fully transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionAndPlayers : MonoBehaviour {

    [SerializeField] private Text text;
    private Job cycleJob;
    private Color textOpaqueColor;
    private Color textClearColor;
    private int step = 0;
    private float timeout = 0;
    private int playerCount = 0;
    private float lastDebug = 0;


    /// <summary>
    /// The transparent colour keeps the authored RGB, so fades change only alpha.
    /// </summary>
    void Awake() {
        textOpaqueColor = text.color;
        textClearColor = new Color(text.color.r, text.color.g, text.color.b, 0);

        text.color = textClearColor;
    }

    void Update()
    {

        switch (step)
        {
            // Fills the localized template with the network manager's version string, with every
            // dr removed.
            case 0:
                {
                    text.text = Localizer.String("gr_17", true, NetworkManagerTorrinex.Instance().GameVersion().Replace("dr", string.Empty));
                    step++;
                    break;
                }
            case 1:
                {
                    // Lerp at 5*deltaTime closes a fraction of the gap each frame. The fade-in
                    // ends once Unity's Color comparison treats the colour as equal to the target,
                    // after which the text holds for five seconds.
                    if (text.color != textOpaqueColor)
                    {
                        text.color = Color.Lerp(text.color, textOpaqueColor, 5f * Time.deltaTime);
                    }
                    else
                    {
                        timeout = Time.time + 5;
                        step++;
                    }
                    break;
                }
            case 2:
                {
                    // Polls every five seconds. While disconnected, offline, or below ten players,
                    // the version label stays up indefinitely.
                    if (Time.time >= timeout)
                    {
                        playerCount = PhotonNetwork.countOfPlayers;
                        if (PhotonNetwork.connectedAndReady && NetworkManagerTorrinex.IsInOfflineMode() == false && playerCount >= 10)
                        {
                            step++;
                        }
                        else
                        {
                            timeout = Time.time + 5;
                        }
                    }
                    break;
                }
            case 3:
                {
                    // Fade-out stops at alpha 0.05 and snaps to fully clear, because the Lerp only
                    // approaches zero.
                    if (text.color.a > 0.05f)
                    {
                        text.color = Color.Lerp(text.color, textClearColor, 5f * Time.deltaTime);
                    }
                    else
                    {
                        text.color = textClearColor;
                        step++;
                    }
                    break;
                }
            case 4:
                {
                    // Pluralizes the label: 1 gives 1 PLAYER ONLINE, while 12 gives 12 PLAYERS
                    // ONLINE.
                    text.text = string.Format("{0} PLAYER{1} ONLINE", playerCount, playerCount == 1 ? string.Empty : "S");
                    step++;
                    break;
                }
            case 5:
                {
                    if (text.color != textOpaqueColor)
                    {
                        text.color = Color.Lerp(text.color, textOpaqueColor, 5f * Time.deltaTime);
                    }
                    else
                    {
                        timeout = Time.time + 5;
                        step++;
                    }
                    break;
                }
            case 6:
                {
                    // Holds the count for five seconds, with no further network check.
                    if (Time.time >= timeout)
                    {
                        step++;
                    }
                    break;
                }
            case 7:
                {
                    if (text.color.a > 0.05f)
                    {
                        text.color = Color.Lerp(text.color, textClearColor, 5f * Time.deltaTime);
                    }
                    else
                    {
                        text.color = textClearColor;
                        step++;
                    }
                    break;
                }
            case 8:
                {
                    // Returns to step 0, which rebuilds the version text before fading it in
                    // again.
                    step = 0;
                    break;
                }
        }

    }
}
