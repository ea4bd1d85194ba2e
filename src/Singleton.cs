/*
 * Gives global access to one component of type T. Instance returns the cached component, or else
 * finds one in the scene, or else creates a new GameObject carrying T. Awake registers the first
 * instance that wakes when none is cached.
 */
using UnityEngine;

public partial class Singleton<T> : MonoBehaviour where T : Component
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // FindObjectOfType only returns active objects.
                instance = FindObjectOfType<T>();

                if (instance == null)
                {
                    GameObject singleton = new GameObject();
                    singleton.name = typeof(T).Name;
                    instance = singleton.AddComponent<T>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Registers this component as the instance when none is registered yet.
    /// </summary>
    protected void Awake()
    {
        if (instance == null)
        {
            // A later duplicate is neither registered nor destroyed; the first one stays as
            // Instance.
            instance = this as T;
        }
    }
}
