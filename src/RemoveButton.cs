/*
 * Provides an OnPressed button handler whose body does nothing when called.
 */
using UnityEngine;

public class RemoveButton : MonoBehaviour 
{
    public void OnPressed()
    {
	}
}
