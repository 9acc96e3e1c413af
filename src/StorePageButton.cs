/*
 * Opens a fixed store page address when clicked.
 */
using UnityEngine;

public class StorePageButton : MonoBehaviour {

    public void OnClick()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.garsarel.dinosbattleroyale");
    }
}
