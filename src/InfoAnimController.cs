/*
 * Shows a message by setting a text label and playing an Animation, reachable through a static
 * reference set in Awake.
 */
using UnityEngine;

public class InfoAnimController : MonoBehaviour
{
	[SerializeField] private Animation anim;
	[SerializeField] private UnityEngine.UI.Text text;

	static InfoAnimController infoAnimController;


	public static InfoAnimController Instance()
	{
		return infoAnimController;
	}

	void Awake()
	{
		infoAnimController = this;
	}

	public void ShowInfo(string s)
	{
		text.text = s;
		anim.Play();
	}

}
