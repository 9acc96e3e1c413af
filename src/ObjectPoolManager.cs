using System.Collections.Generic;
using UnityEngine;

// Reuses instances of prefabs: DestroyPooled parks an instance inactive, CreatePooled hands it out
// again. Objects that did not come from the pool are destroyed instead.
public static class ObjectPoolManager
{
	static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();
	static readonly Dictionary<GameObject, Stack<GameObject>> idle = new Dictionary<GameObject, Stack<GameObject>>();

	public static GameObject CreatePooled(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (prefab == null)
			return null;
		Stack<GameObject> stack;
		GameObject instance = null;
		if (idle.TryGetValue(prefab, out stack))
			while (instance == null && stack.Count > 0)
				instance = stack.Pop(); // skips instances destroyed meanwhile (e.g. by a scene load)
		if (instance == null)
		{
			instance = Object.Instantiate(prefab, position, rotation);
			prefabOf[instance] = prefab;
			return instance;
		}
		instance.transform.position = position;
		instance.transform.rotation = rotation;
		instance.SetActive(true);
		return instance;
	}

	public static void DestroyPooled(GameObject instance)
	{
		GameObject prefab;
		if (instance == null)
			return;
		if (!prefabOf.TryGetValue(instance, out prefab))
		{
			Object.Destroy(instance);
			return;
		}
		Stack<GameObject> stack;
		if (!idle.TryGetValue(prefab, out stack))
			idle[prefab] = stack = new Stack<GameObject>();
		if (stack.Contains(instance))
			return;
		instance.transform.SetParent(null);
		instance.SetActive(false);
		stack.Push(instance);
	}
}
