using UnityEngine;

// Returns its pooled object to the pool lifetime seconds after each activation.
public class DestroyAfter : MonoBehaviour
{
	[SerializeField] float lifetime = 2f;
	float destroyTime = -1f;

	// Resets per-use state before the object goes back to the pool.
	protected virtual void PreDestroy()
	{
		foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
			p.Stop();
	}

	void Update()
	{
		if (destroyTime < 0f)
		{
			destroyTime = Time.time + lifetime;
		}
		else if (Time.time >= destroyTime)
		{
			destroyTime = -1f;
			PreDestroy();
			ObjectPoolManager.DestroyPooled(gameObject);
		}
	}
}
