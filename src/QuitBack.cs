/*
 * Makes the back action on this screen close the application through Application.Quit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//the back button for when you quit the game from within the app
public class QuitBack : BackButton
{
    override public void Press()
    {
        Application.Quit();
    }

}
