// Stand-in for PathologicalGames PoolManager: named spawn pools, each an object whose children
// are the instances of its prefabs. Spawn reuses a despawned instance or instantiates a new one;
// Despawn deactivates it for reuse. A prefab pool keeps its preload, limit and cull settings:
// preloading instantiates, a limited pool refuses (or with FIFO recycles its oldest instance)
// past its limit, and culling destroys despawned instances above the count after the delay.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();

        static PoolManager() { Engine.ResetHook += Pools.Clear; }
    }

    public class SpawnPoolsDict
    {
        private readonly Dictionary<string, SpawnPool> _pools = new Dictionary<string, SpawnPool>();

        /// <summary>Makes a pool object named "[poolName]Pool"; an existing live pool of that name is
        /// kept and returned.</summary>
        public SpawnPool Create(string poolName)
        {
            if (ContainsKey(poolName))
            {
                Debug.LogError("A pool with the name '" + poolName + "' already exists.");
                return _pools[poolName];
            }
            var pool = new GameObject(poolName + "Pool").AddComponent<SpawnPool>();
            pool.poolName = poolName;
            _pools[poolName] = pool;
            return pool;
        }

        public bool Destroy(string poolName)
        {
            SpawnPool pool;
            if (!_pools.TryGetValue(poolName, out pool) || pool == null)
            {
                Debug.LogError("No pool with the name '" + poolName + "' to destroy.");
                return false;
            }
            _pools.Remove(poolName);
            Object.Destroy(pool.gameObject);
            return true;
        }

        public bool ContainsKey(string poolName)
        {
            SpawnPool pool;
            return poolName != null && _pools.TryGetValue(poolName, out pool) && pool != null;
        }

        public SpawnPool this[string poolName]
        {
            get
            {
                if (!ContainsKey(poolName)) throw new KeyNotFoundException("No pool with the name '" + poolName + "'.");
                return _pools[poolName];
            }
        }

        internal void Forget(SpawnPool pool)
        {
            SpawnPool known;
            if (pool.poolName != null && _pools.TryGetValue(pool.poolName, out known) && ReferenceEquals(known, pool)) _pools.Remove(pool.poolName);
        }

        internal void Clear() { _pools.Clear(); }
    }

    /// <summary>The prefabs of a pool by name.</summary>
    public class PrefabsDict
    {
        private readonly Dictionary<string, Transform> _prefabs = new Dictionary<string, Transform>();

        public Transform this[string prefabName]
        {
            get
            {
                Transform prefab;
                if (!_prefabs.TryGetValue(prefabName, out prefab)) throw new KeyNotFoundException("No prefab with the name '" + prefabName + "' in the pool.");
                return prefab;
            }
        }

        internal void Add(Transform prefab) { _prefabs[prefab.name] = prefab; }
    }

    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";

        // Read-only, so Instantiate gives a copy lists of its own.
        public readonly PrefabsDict prefabs = new PrefabsDict();
        private readonly List<PrefabPool> _prefabPools = new List<PrefabPool>();

        /// <summary>The parent of the pool's instances.</summary>
        public Transform group { get { return transform; } }

        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            if (PoolOfPrefab(prefabPool.prefab) != null)
            {
                Debug.LogWarning("The pool '" + poolName + "' already has a prefab pool for '" + prefabPool.prefab.name + "'.");
                return;
            }
            prefabPool.spawnPool = this;
            _prefabPools.Add(prefabPool);
            prefabs.Add(prefabPool.prefab);
            prefabPool.Preload();
        }

        public Transform Spawn(Transform prefab) { return Spawn(prefab, prefab.position, prefab.rotation); }

        public Transform Spawn(GameObject prefab, Vector3 position, Quaternion rotation) { return Spawn(prefab.transform, position, rotation); }

        /// <summary>A despawned instance or a new one, placed and active; null when the prefab's pool
        /// is at its limit.</summary>
        public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
        {
            var pool = PoolOfPrefab(prefab);
            if (pool == null)
            {
                pool = new PrefabPool(prefab);
                CreatePrefabPool(pool);
            }
            var instance = pool.Take();
            if (instance == null) return null;
            instance.position = position;
            instance.rotation = rotation;
            // No OnSpawned message is sent to the instance here, whereas PoolManager broadcasts
            // OnSpawned to each instance it spawns, so code that resets itself in that handler is
            // not run by this stub.
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Despawn(Transform instance)
        {
            var pool = PoolOfInstance(instance);
            if (pool == null)
            {
                Debug.LogError("'" + (instance == null ? "null" : instance.name) + "' was not spawned by the pool '" + poolName + "'.");
                return;
            }
            pool.Return(instance);
        }

        public void Despawn(Transform instance, float seconds) { StartCoroutine(DespawnLater(instance, seconds)); }

        private IEnumerator DespawnLater(Transform instance, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (instance != null && PoolOfInstance(instance) != null && instance.gameObject.activeSelf) Despawn(instance);
        }

        /// <summary>The prefab that the instance was made from, or null when this pool did not
        /// make it.</summary>
        public Transform GetPrefab(GameObject instance)
        {
            var pool = instance == null ? null : PoolOfInstance(instance.transform);
            return pool == null ? null : pool.prefab;
        }

        private PrefabPool PoolOfPrefab(Transform prefab) { return _prefabPools.Find(p => p.prefab == prefab); }

        private PrefabPool PoolOfInstance(Transform instance) { return instance == null ? null : _prefabPools.Find(p => p.Has(instance)); }

        private void Update() { foreach (var p in _prefabPools) p.Cull(); }

        private void OnDestroy() { PoolManager.Pools.Forget(this); }
    }

    public class PrefabPool
    {
        internal readonly Transform prefab;
        internal SpawnPool spawnPool;
        private readonly List<Transform> _spawned = new List<Transform>();
        private readonly List<Transform> _despawned = new List<Transform>();
        private float _cullAt = -1f;

        public int preloadAmount = 1;
        public bool cullDespawned;
        public int cullAbove = 50;
        public int cullDelay = 60;
        public bool limitInstances;
        public int limitAmount = 100;
        public bool limitFIFO;

        public PrefabPool(Transform prefab) { this.prefab = prefab; }

        internal bool Has(Transform instance) { return _spawned.Contains(instance) || _despawned.Contains(instance); }

        internal void Preload()
        {
            for (int i = Count(); i < preloadAmount && (!limitInstances || i < limitAmount); i++)
            {
                var t = Make();
                t.gameObject.SetActive(false);
                _despawned.Add(t);
            }
        }

        internal Transform Take()
        {
            Count();
            Transform t;
            if (_despawned.Count > 0)
            {
                t = _despawned[0];
                _despawned.RemoveAt(0);
            }
            else if (limitInstances && _spawned.Count >= limitAmount)
            {
                if (!limitFIFO || _spawned.Count == 0) return null;
                t = _spawned[0];
                _spawned.RemoveAt(0);
                t.gameObject.SetActive(false);
            }
            else t = Make();
            _spawned.Add(t);
            return t;
        }

        internal void Return(Transform instance)
        {
            _spawned.Remove(instance);
            if (!_despawned.Contains(instance)) _despawned.Add(instance);
            if (instance.parent != spawnPool.group) instance.SetParent(spawnPool.group, false);
            // No OnDespawned message is sent either; PoolManager broadcasts OnDespawned to an
            // instance when it goes back into its pool.
            instance.gameObject.SetActive(false);
        }

        internal void Cull()
        {
            Count();
            if (!cullDespawned || _despawned.Count <= cullAbove) { _cullAt = -1f; return; }
            if (_cullAt < 0f) { _cullAt = Time.time + cullDelay; return; }
            if (Time.time < _cullAt) return;
            _cullAt = -1f;
            // Every despawned instance above cullAbove is destroyed in one pass here, while
            // PoolManager destroys at most cullMaxPerPass of them on each pass.
            while (_despawned.Count > cullAbove)
            {
                Object.Destroy(_despawned[0].gameObject);
                _despawned.RemoveAt(0);
            }
        }

        /// <summary>The live instances, after dropping the destroyed ones.</summary>
        private int Count()
        {
            _spawned.RemoveAll(t => t == null);
            _despawned.RemoveAll(t => t == null);
            return _spawned.Count + _despawned.Count;
        }

        private Transform Make()
        {
            var t = Object.Instantiate(prefab.gameObject, spawnPool.group).transform;
            t.name = prefab.name + (Count() + 1).ToString("000");
            return t;
        }
    }
}
