using UnityEngine;

// Props and particles of an emote, rigged onto a body; the emote lasts duration seconds.
public class EmoteEffect : MonoBehaviour
{
	public float duration = 1f;

	public void Play()
	{
		Animation anim = GetComponent<Animation>();
		if (anim != null)
		{
			anim.Rewind();
			anim.Play();
		}
		foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
			p.Play();
	}
}
