/*
 * Component holding a reference to a UI text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsText : MonoBehaviour
{
    [SerializeField]
    private Text text;
    

    void OnEnable()
    {

    }

    
}
