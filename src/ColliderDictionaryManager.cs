/*
 * Maps colliders to objects, with a separate table for each registered type, so one collider can
 * resolve to different objects by type. Lookups use the T given at the call, not the object's
 * runtime type, so TryGet<T> finds only entries registered with the same T. All tables are cleared
 * when a scene named "Empty" loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

public class ColliderDictionaryManager : MonoBehaviour {
	private static ColliderDictionaryManager instance;

    private Dictionary<Type, Dictionary<Collider, UnityEngine.Object>> dict = new Dictionary<Type, Dictionary<Collider, UnityEngine.Object>>();

	/// <summary>
	/// Found lazily on first use and then cached; it is null if no instance is in the scene.
	/// </summary>
	public static ColliderDictionaryManager Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<ColliderDictionaryManager>();
			}

			return instance;
		}
	}

    public void Register<T>(Collider col, T obj) where T: UnityEngine.Object {
		if (col == null || obj == null) { return; }

        Type t = typeof(T);

        if (!dict.ContainsKey(t)) {
            dict.Add(t, new Dictionary<Collider, UnityEngine.Object>());
        }

        Dictionary<Collider, UnityEngine.Object> subDict = dict[t];
        
        // A collider already registered for this type keeps its first object; later registrations
        // are ignored.
        if (!subDict.ContainsKey(col)) {
            subDict.Add(col, obj);
        } else {
            return;
        }
    }

    public void Deregister<T>(Collider col) {
		if (col == null) { return; }

        Type t = typeof(T);

        if (!dict.ContainsKey(t)) {
            return;
        }

        Dictionary<Collider, UnityEngine.Object> subDict = dict[t];

        if (!subDict.ContainsKey(col)) {
            return;
        }

        subDict.Remove(col);
    }

    public bool TryGet<T>(Collider col, out T obj) where T: UnityEngine.Object {
        Type t = typeof(T);

        obj = null;

        if (!dict.ContainsKey(t)) {
            return false;
        }

        Dictionary<Collider, UnityEngine.Object> subDict = dict[t];

        if (!subDict.ContainsKey(col)) {
            return false;
        }

        UnityEngine.Object registered = subDict[col];

        // The != null check uses Unity's object null check, so an object destroyed after
        // registration reports false.
        if (registered is T && registered != null) {
            obj = registered as T;
            return true;
        }
		
        return false;
    }

	public void Purge() {
		foreach(Type key in dict.Keys) {
			dict[key].Clear();
		}

		dict.Clear();
	}

	void OnEnable() {
		SceneManager.sceneLoaded += OnLevelFinishedLoading;
	}
 
	void OnDisable() {
		SceneManager.sceneLoaded -= OnLevelFinishedLoading;
	}
 
	void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
		if (string.Equals(scene.name, "Empty")) {
			Purge();
			Arena.PurgeColliderDictionaries();
		}
	}
}
