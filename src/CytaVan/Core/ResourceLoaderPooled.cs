/*
 * Creates instances of prefabs registered by name in the base ResourceLoader. Names marked as
 * pooled go through a PoolManager SpawnPool, and the rest use plain Instantiate and Destroy. The
 * pool is created by name in the constructor, while each prefab's own PrefabPool is created only
 * on that prefab's first Create. Delete chooses despawn or destroy by asking the pool whether it
 * knows the instance. Clear rebuilds the pool under the same name and resets the pooled flags
 * before clearing the base registry.
 */
using PathologicalGames;
using UnityEngine;
using System.Collections.Generic;

namespace CytaVan.Core
{
    /// <summary>
    /// Загрузщик префабов из файлов с использованием пуллинга из плагина PoolManager
    /// </summary>
    public class ResourceLoaderPooled : ResourceLoader<GameObject>
    {
        #region Fields
        private SpawnPool _pool;
        /// <summary>
        /// A name present here is pooled, and its value says whether its PrefabPool has been
        /// created yet. Names not present are instantiated directly.
        /// </summary>
        private Dictionary<string, bool> _pooled = new Dictionary<string, bool>();
        #endregion

        public ResourceLoaderPooled(string poolName)
        {
            _pool = PoolManager.Pools.Create(poolName);
        }

        public void Add(string name, string path, bool pooled)
        {
            Add(name, path);
            if (pooled == true)
            {
                // Stored as false so the PrefabPool is built on first Create, not at registration.
                // Calling with pooled false leaves any earlier entry for the name unchanged.
                _pooled[name] = false;
            }
        }

        public GameObject Create(string name, Vector3 position, Quaternion rotation)
        {
            var prefab = GetObjectByName(name);

            Transform result = null;
            // If no prefab is found for the name, result stays null and Create returns null.
            if (prefab != null)
            {
                bool pooled;
                if (_pooled.TryGetValue(name, out pooled) == true)
                {
                    if (pooled == false)
                    {
                        // Runs before Spawn so the pool has a PrefabPool for this prefab. The flag
                        // then stops it from being created again.
                        CreatePrefabPool(prefab);
                        _pooled[name] = true;
                    }

                    result = _pool.Spawn(prefab, position, rotation);
                }
                else
                {
                    var instance = Object.Instantiate(prefab, position, rotation) as GameObject;
                    if (instance != null)
                    {
                        result = instance.transform;
                    }
                }
            }

            return result != null ? result.gameObject : null;
        }

        public void Delete(GameObject instance, float time = 0f)
        {
            if (instance != null)
            {
                // Negative delays clamp to zero; for example, -2 becomes 0 and removes the
                // instance immediately.
                time = Mathf.Clamp(time, 0f, float.PositiveInfinity);
                // Instances the pool recognizes are despawned back into it. Anything else,
                // including objects from the Instantiate branch, is destroyed.
                if (_pool.GetPrefab(instance) != null)
                {
                    if (time != 0f)
                    {
                        _pool.Despawn(instance.transform, time);
                    }
                    else
                    {
                        _pool.Despawn(instance.transform);
                    }
                }
                else
                {
                    if (time != 0f)
                    {
                        Object.Destroy(instance, time);
                    }
                    else
                    {
                        Object.Destroy(instance);
                    }
                }
            }
        }

        private void CreatePrefabPool(GameObject prefab)
        {
            PrefabPool prefabPool = new PrefabPool(prefab.transform);
            // A zero preload means no instances are created when the prefab pool is added.
            prefabPool.preloadAmount = 0;
            _pool.CreatePrefabPool(prefabPool);
        }

        public override void Clear()
        {
            if (_pool != null)
            {
                // The name is kept so the rebuilt pool is registered under the same name.
                var poolName = _pool.poolName;
                PoolManager.Pools.Destroy(poolName);
                _pool = PoolManager.Pools.Create(poolName);
            }
            // Without this reset, names still marked true would skip CreatePrefabPool on the fresh
            // pool.
            _pooled.Clear();
            base.Clear();
        }
    }
}
