/*
 * Generic base for components that have one shared instance, which is found lazily in the scene
 * and can optionally be kept alive across scene loads.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                // Searches the loaded scene on first access, and again whenever the cached
                // reference is null or its object has been destroyed.
                _instance = FindObjectOfType<T>();
            }

            return _instance;
        }
    }

    [SerializeField]
    private bool dontDestroyOnLoad;

    protected virtual void Awake()
    {
        if (dontDestroyOnLoad)
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }
}
