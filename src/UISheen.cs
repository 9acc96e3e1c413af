using UnityEngine;
using System.Collections;

public class UISheen : MonoBehaviour 
{
	float firstDelay;

	[SerializeField]
	private Animator anim;

	/// <summary>
	/// The first sheen is delayed by 2 to 6 seconds. Later ones wait 1 to 3 seconds once firstDelay
	/// is cleared.
	/// </summary>
	void OnEnable()
	{
		firstDelay = Random.Range(1f,3f);
		StartCoroutine(WaitTimer());
	}
	
	void Update ()
	{
		// While Swipe is true, a new coroutine starts each frame, and each one first clears Swipe.
		if(anim.GetBool("Swipe"))
			StartCoroutine(WaitTimer());
	}

	IEnumerator WaitTimer()
	{
		anim.SetBool("Swipe",false);
		yield return new WaitForSecondsRealtime(Random.Range(1f + firstDelay,3f + firstDelay));
		firstDelay = 0;
		anim.SetBool("Swipe",true);
	}
}
