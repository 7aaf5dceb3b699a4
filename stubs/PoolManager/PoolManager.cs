// Stand-in for PathologicalGames' PoolManager: the SpawnPools of the loaded views, by name.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict
    {
        readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        // An unknown (or destroyed) pool is logged and gives null, as the library does.
        public SpawnPool this[string key]
        {
            get
            {
                SpawnPool pool;
                if (pools.TryGetValue(key, out pool) && pool != null) return pool;
                Debug.LogError("PoolManager: no SpawnPool named '" + key + "'");
                return null;
            }
        }


        internal void Add(SpawnPool pool) { pools[pool.poolName] = pool; }
        internal void Remove(SpawnPool pool) { SpawnPool p; if (pools.TryGetValue(pool.poolName, out p) && ReferenceEquals(p, pool)) pools.Remove(pool.poolName); }
    }
}
