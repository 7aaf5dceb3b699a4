/*
 * Spawns pooled prefabs by name: the name is looked up in the pool's prefabs table and the found
 * Transform is spawned at the given pose.
 */
using UnityEngine;

using PathologicalGames;

namespace Melvezo
{
    public static class SpawnPoolExtMethod
    {
        public static Transform Spawn(this SpawnPool pool, string name)
        {
            // Places the instance at the world origin with no rotation.
            return pool.Spawn(name, Vector3.zero, Quaternion.identity);
        }

        public static Transform Spawn(this SpawnPool pool, string name, Vector3 position, Quaternion rotation)
        {
            Transform prefab;
            if (!pool.prefabs.TryGetValue(name, out prefab))
            {
				Debug.Log("SpawnPoolExtMethod.Spawn(): Can't fine the name: " + name);
                // An unknown name is logged and yields null, so callers must check the result.
                return null;
            }

            return pool.Spawn(prefab, position, rotation);
        }
    }
} // namespace Melvezo
