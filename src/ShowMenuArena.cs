/*
 * On every enable, shows the menu arena if its instance exists.
 */
using UnityEngine;

public class ShowMenuArena : MonoBehaviour
{
	void OnEnable ()
	{
	    if (MenuArena.Instance() != null)
	    {
	        MenuArena.Instance().Show();
	    }
	}
}
