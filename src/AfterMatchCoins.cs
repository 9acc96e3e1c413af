/*
 * Hands over collected coins to the parent match-over menu whenever enabled.
 */
using UnityEngine;

public class AfterMatchCoins: MonoBehaviour
{
    void OnEnable()
    {
        MenuMatchOverMP mp = GetComponentInParent<MenuMatchOverMP>();
        if (mp != null)
        {
            mp.GiveCollectedCoins();
        }
    }
}
