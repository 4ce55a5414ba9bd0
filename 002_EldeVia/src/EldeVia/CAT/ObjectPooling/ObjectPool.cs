/*
 * Keeps inactive instances of a prefab as children of its own transform. Update creates one
 * instance per frame while fewer than minimumPoolSize exist. It destroys one per frame while the
 * idle list is longer than maximumPoolSize, where zero means no cap. Acquire takes the front item,
 * reparents, optionally rebinds and activates it. Return deactivates items and appends them to the
 * idle list.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{

    public class ObjectPool : MonoBehaviour
    {

        public List<GameObject> pool;
        public GameObject prefab;
        public int minimumPoolSize;
        public int maximumPoolSize;
        /// <summary>
        /// Instances created minus destroyed, including ones currently handed out, whereas pool
        /// holds only idle ones.
        /// </summary>
        private int spawnCount;

        void Update()
        {
            // Example: with minimumPoolSize 3 the pool fills over three frames. Acquiring items
            // does not lower spawnCount, so handing them out never triggers a refill.
            if (spawnCount < minimumPoolSize)
            {
                Spawn();
            }
            else if (maximumPoolSize > 0 && pool.Count > maximumPoolSize)
            {
                Destroy();
            }
        }

        /// <summary>
        /// Destroys only idle items; items currently acquired are left alone.
        /// </summary>
        public void Stop()
        {
            Destroy(pool.Count);
        }

        public void Spawn(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                GameObject newObj = GameObject.Instantiate(prefab, transform);
                newObj.SetActive(false);
                pool.Add(newObj);
                spawnCount++;
            }
        }
        public void Destroy(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                if (pool.Count == 0)
                {
                    return;
                }
                // Removes from the front, where Acquire also takes from.
                GameObject.Destroy(pool[0]);
                pool.RemoveAt(0);
                spawnCount--;
            }
        }

        public GameObject Acquire(Transform newTransformParent, CATContext binding = null)
        {
            // An empty pool grows on demand, so acquired items can outnumber minimumPoolSize.
            if (pool.Count == 0)
            {
                Spawn();
            }
            GameObject returnMe = pool[0];
            returnMe.transform.SetParent(newTransformParent);
            // SetParent keeps world scale by default, which would change localScale under a scaled
            // parent; it is reset to 1 here.
            returnMe.transform.localScale = new Vector3(1, 1, 1);
            if (binding != null)
            {
                // Binding events are reset before the new context is set.
                DataBindingEvents[] evts = returnMe.GetComponentsInChildren<DataBindingEvents>();
                for (int i = 0; i < evts.Length; i++)
                {
                    evts[i].Reset();
                }
                // The context goes to a DataBindBase on the root, or else to one on each direct
                // child; deeper descendants are not searched.
                DataBindBase dataBind = returnMe.GetComponent<DataBindBase>();
                if (dataBind != null)
                {
                    dataBind.SetContext(binding);
                }
                else
                {
                    for (int i = 0; i < returnMe.transform.childCount; i++)
                    {
                        dataBind = returnMe.transform.GetChild(i).GetComponent<DataBindBase>();
                        if (dataBind != null)
                        {
                            dataBind.SetContext(binding);
                        }
                    }
                }
            }
            returnMe.SetActive(true);
            pool.RemoveAt(0);
            return returnMe;
        }

        public List<GameObject> Acquire(int count, Transform newTransformParent, CATContext binding = null)
        {
            List<GameObject> returnMe = new List<GameObject>();
            for(int i = 0; i < count; i++)
            {
                returnMe.Add(Acquire(newTransformParent, binding));
            }
            return returnMe;
        }

        public void Return(GameObject item)
        {
            pool.Add(item);
            // Returned items keep their scale and are not counted in spawnCount again.
            item.transform.SetParent(transform);
            item.SetActive(false);
        }
        public void Return(List<GameObject> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].transform.parent = transform;
                items[i].SetActive(false);
            }
            pool.AddRange(items);
        }
    }
}
