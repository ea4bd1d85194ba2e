/*
 * Creates each configured pool's copies up front in Start, inactive and queued under the pool's
 * tag. Spawning dequeues and activates a copy; returning deactivates and enqueues it. Pools never
 * grow, so an empty or unknown pool makes SpawnFromPool log a warning and return null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooler : MonoBehaviour
{
    [System.Serializable]
    public class Pool
    {
        public string tag;
        public GameObject prefab;
        public int size;
        public Transform parent;
    }

    public static ObjectPooler Instance;
    public List<Pool> pools;
    private Dictionary<string, Queue<GameObject>> poolDictionary;

    void Awake()
    {
        // Each Awake overwrites the static field, so the last pooler to wake is Instance; World
        // uses its own serialized reference instead.
        Instance = this;
    }

    void Start()
    {
        // Built in Start, so spawning and returning need this Start to have run first.
        poolDictionary = new Dictionary<string, Queue<GameObject>>();

        foreach (Pool pool in pools)
        {
            Queue<GameObject> objectPool = new Queue<GameObject>();

            for (int i = 0; i < pool.size; i++)
            {
                // worldPositionStays true keeps the prefab's world transform when it is parented.
                GameObject obj = Instantiate(pool.prefab, pool.parent, true);
                obj.SetActive(false);
                objectPool.Enqueue(obj);
            }

            // Add throws if two pools share a tag.
            poolDictionary.Add(pool.tag, objectPool);
        }
    }

    public GameObject SpawnFromPool(string tag, Vector3 position, Quaternion rotation)
    {
        if (!poolDictionary.TryGetValue(tag, out var poolQueue))
        {
            Debug.LogWarning("Pool with tag " + tag + " doesn't exist.");
            return null;
        }

        if (poolQueue.Count == 0)
        {
            Debug.LogWarning("No object with tag " + tag + " available in the pool.");
            return null;
        }

        GameObject objectToSpawn = poolDictionary[tag].Dequeue();

        // The object is activated before it is moved, so its OnEnable code runs at its old
        // position.
        objectToSpawn.SetActive(true);
        objectToSpawn.transform.position = position;
        objectToSpawn.transform.rotation = rotation;

        return objectToSpawn;
    }

    public void ReturnToPool(string tag, GameObject obj)
    {
        obj.SetActive(false);
        // An unknown tag throws here, while SpawnFromPool only warns.
        poolDictionary[tag].Enqueue(obj);
    }
}
