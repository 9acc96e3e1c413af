/*
 * Toggles the leaderboard panel from a button and plays a forward or back sound to match.
 */
using UnityEngine;

public class ScoresButton : MonoBehaviour
{
    [SerializeField]
    private GameObject scoresList;

    [SerializeField]
    private GameObject inputManager;

    //when the button is pressed it toggles the leaderboards into view
    public void OnPressed()
    {
        scoresList.SetActive(!scoresList.activeSelf);
        // The input manager is set to the opposite of the list's new state, so it is off while the
        // scores are visible.
        inputManager.SetActive(!scoresList.activeSelf);

        if (scoresList.activeSelf)
        {
            SoundManager.PlaySound2D(GameSound.Menu_Forward);
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Back);
        }
    }
}
