/*
 * Keeps a name-keyed registry of ObjectPools and forwards Acquire and Return calls to them.
 * Initialize collects pools from direct children by GameObject name, and CreatePool builds new
 * ones under this transform. Lookups use the dictionary indexer, so an unknown name throws
 * KeyNotFoundException; HasPool tests first. Stop empties the idle items of each pool.
 */
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
    public class ObjectPoolService : ServiceBehaviour, IObjectPoolService
    {

        public Dictionary<string, ObjectPool> pools;

        public void Initialize(Conductor conductor)
        {
            pools = new Dictionary<string, ObjectPool>();
            for (int i = 0; i < transform.childCount; i++)
            {
                ObjectPool childPool = transform.GetChild(i).GetComponent<ObjectPool>();
                if (childPool != null)
                {
                    // A later child with the same name replaces the earlier entry.
                    pools[childPool.name] = childPool;
                }
            }
        }

        public Deferred Stop()
        {
            pools.ToList().ForEach((kv) =>
            {
                kv.Value.Stop();
            });
            return null;
        }

        public ObjectPool GetPool(string name)
        {
            return pools[name];
        }
        public bool HasPool(string name)
        {
            return pools.ContainsKey(name);
        }
        public ObjectPool CreatePool(string name, GameObject prefab, int minPoolSize, int maxPoolSize)
        {
            // Passing the type to the GameObject constructor adds the ObjectPool component,
            // fetched on the next line.
            GameObject poolObj = new GameObject(name, typeof(ObjectPool));
            ObjectPool newPool = poolObj.GetComponent<ObjectPool>();
            poolObj.transform.parent = transform;
            newPool.prefab = prefab;
            newPool.minimumPoolSize = minPoolSize;
            newPool.maximumPoolSize = maxPoolSize;
            // An existing pool with this name is replaced in the registry but its GameObject is
            // not destroyed.
            pools[name] = newPool;
            return newPool;
        }
        public void DestroyPool(string name)
        {
            // Stop already destroys every idle item, so the extra Destroy only matters if items
            // were returned in between. The pool GameObject itself is then removed from the scene.
            pools[name].Stop();
            pools[name].Destroy();
            UnityEngine.Object.Destroy(pools[name].gameObject);
            pools.Remove(name);
        }

        public GameObject Acquire(string name, Transform newTransformParent, CATContext binding = null)
        {
            return pools[name].Acquire(newTransformParent, binding);
        }
        public List<GameObject> Acquire(string name, int count, Transform newTransformParent, CATContext binding = null)
        {
            return pools[name].Acquire(count, newTransformParent, binding);
        }
        public void Return(string name, GameObject item)
        {
            pools[name].Return(item);
        }
        public void Return(string name, List<GameObject> items)
        {
            pools[name].Return(items);
        }
    }
}
