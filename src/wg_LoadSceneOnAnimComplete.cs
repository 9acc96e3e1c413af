/*
 * Plays a named legacy animation at a chosen speed, then opens the start menu and destroys itself
 * three seconds after the animation ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class wg_LoadSceneOnAnimComplete : MonoBehaviour 
{
	public float m_AnimationTimeMulti = 1.0f;
	public string m_AnimName = "Default Take";

	void Start()
	{	
		Animation _Anim = GetComponent<Animation>();

		_Anim[m_AnimName].speed = m_AnimationTimeMulti;
		_Anim.Play(m_AnimName);
		// Playback time is the clip length divided by the speed. For example, a 6 s clip at 2x
		// ends after 3 s, so Trigger fires at 6 s.
		Invoke("Trigger", (_Anim[m_AnimName].length / m_AnimationTimeMulti) + 3);
	}

	public void Trigger()
	{
		MenusManager.Instance().OpenMenu(MenuType.START);
		Destroy(gameObject);
	}
}
