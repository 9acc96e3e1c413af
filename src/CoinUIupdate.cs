/*
 * Plays the menu coin-earn sound when UpdateCoinUI is called.
 */
using UnityEngine;

public class CoinUIupdate : MonoBehaviour {
    
    public void UpdateCoinUI()
    {
        SoundManager.PlaySound2D(GameSound.Menu_CoinEarn);
    }

}
