/*
 * Button callbacks that leave the start menu through the menus manager and play the switch sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartMenuTransitionButton : MonoBehaviour {
    
    public void DoTransition() {
        MenusManager.Instance().TransitionFromStartMenu();
    }

    public void SwitchSound()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Switch);
    }
}
