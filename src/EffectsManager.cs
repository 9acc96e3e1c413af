/*
 * Both public methods go through Create, which returns null for NONE or an unmapped type, so
 * callers must handle null; effects get their ImpactEffect's parent set, projectiles are
 * initialised with shooter, damage and colliders to ignore.
 */
using UnityEngine;

// Creates pooled effects and projectiles; prefabs is indexed by E_EFFECTTYPE (NONE creates nothing).
public class EffectsManager : Singleton<EffectsManager>
{
	[SerializeField] GameObject[] prefabs = new GameObject[0];

	GameObject Create(E_EFFECTTYPE type, Vector3 position, Quaternion rotation)
	{
		int i = (int)type;
		// A type past the array's end, such as EXPLOSION (5) with five prefabs, returns null
		// instead of throwing.
		if (type == E_EFFECTTYPE.NONE || i < 0 || i >= prefabs.Length)
			return null;
		return ObjectPoolManager.CreatePooled(prefabs[i], position, rotation);
	}

	public GameObject CreateEffect(E_EFFECTTYPE type, Vector3 position, Quaternion rotation, NetworkedPlayer player = null)
	{
		GameObject effect = Create(type, position, rotation);
		ImpactEffect impact = effect != null ? effect.GetComponent<ImpactEffect>() : null;
		if (impact != null)
			impact.parent = player;
		return effect;
	}

	public GameObject CreateProjectile(E_EFFECTTYPE type, Vector3 position, Quaternion rotation, bool isAuthority, NetworkedPlayer shooter, float damage, Collider[] ignoreColliders)
	{
		GameObject go = Create(type, position, rotation);
		Projectile projectile = go != null ? go.GetComponent<Projectile>() : null;
		if (projectile != null)
			projectile.Init(isAuthority, shooter, damage, ignoreColliders ?? new Collider[0]);
		return go;
	}
}
