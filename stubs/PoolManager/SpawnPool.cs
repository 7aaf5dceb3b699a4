// Stand-in for PathologicalGames' SpawnPool: clones prefab templates on Spawn, and keeps despawned instances (inactive, under the pool) for reuse.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public class SpawnPool : MonoBehaviour
    {
        // Registered under this name (the object's name when empty).
        public string poolName = "";
        // Templates besides the pool's own children (which are templates too, kept inactive).
        public List<Transform> templates = new List<Transform>();
        public readonly PrefabsDict prefabs = new PrefabsDict();

        readonly Dictionary<Transform, Stack<Transform>> despawned = new Dictionary<Transform, Stack<Transform>>();
        readonly Dictionary<Transform, Transform> spawned = new Dictionary<Transform, Transform>();
        readonly Dictionary<Transform, int> spawnCount = new Dictionary<Transform, int>();

        void Awake()
        {
            if (string.IsNullOrEmpty(poolName)) poolName = gameObject.name;
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform t = transform.GetChild(i);
                t.gameObject.SetActive(false);
                prefabs.Set(t);
            }
            foreach (Transform t in templates) if (t != null) prefabs.Set(t);
            PoolManager.Pools.Add(this);
        }

        void OnDestroy() { PoolManager.Pools.Remove(this); }

        // Despawned instances left idle longer than this many seconds are destroyed; 0 keeps them.
        public float IdleTimeout;
        readonly Dictionary<Transform, float> despawnedAt = new Dictionary<Transform, float>();

        void Update()
        {
            if (IdleTimeout <= 0f) return;
            foreach (var prefab in new List<Transform>(despawned.Keys))
            {
                var kept = new List<Transform>();
                foreach (var inst in despawned[prefab])
                {
                    if (inst != null && Time.time - despawnedAt[inst] > IdleTimeout) { despawnedAt.Remove(inst); Destroy(inst.gameObject); }
                    else if (inst != null) kept.Add(inst);
                }
                kept.Reverse();
                despawned[prefab] = new Stack<Transform>(kept);
            }
        }

        public Transform Spawn(Transform prefab) { return Spawn(prefab, prefab.position, prefab.rotation, transform); }
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot) { return Spawn(prefab, pos, rot, transform); }

        // Reuses a despawned instance of prefab, or clones it; the instance is placed under parent and activated.
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            if (prefab == null) return null;
            prefabs.Set(prefab);
            Stack<Transform> free;
            Transform inst = null;
            if (despawned.TryGetValue(prefab, out free))
                while (free.Count > 0 && inst == null) inst = free.Pop();
            if (inst == null)
            {
                inst = ((GameObject)Object.Instantiate(prefab.gameObject)).transform;
                inst.name = prefab.name;
            }
            inst.parent = parent;
            inst.position = pos;
            inst.rotation = rot;
            spawned[inst] = prefab;
            int n;
            spawnCount[inst] = spawnCount.TryGetValue(inst, out n) ? n + 1 : 1;
            inst.gameObject.SetActive(true);
            return inst;
        }

        public ParticleSystem Spawn(ParticleSystem prefab, Vector3 pos, Quaternion rot)
        {
            if (prefab == null) return null;
            ParticleSystem ps = Spawn(prefab.transform, pos, rot).GetComponent<ParticleSystem>();
            ps.Play();
            StartCoroutine(DespawnWhenDone(ps, spawnCount[ps.transform]));
            return ps;
        }

        // A spawned particle system goes back to the pool once none of its systems plays any more
        // (unless it was despawned, or despawned and spawned again, meanwhile).
        IEnumerator DespawnWhenDone(ParticleSystem ps, int spawnNumber)
        {
            do yield return null;
            while (ps != null && System.Array.Exists(ps.GetComponentsInChildren<ParticleSystem>(true), p => p.isPlaying));
            if (ps != null && spawned.ContainsKey(ps.transform) && spawnCount[ps.transform] == spawnNumber) Despawn(ps.transform);
        }

        // Deactivates an instance this pool spawned and keeps it for the next Spawn of its prefab.
        public void Despawn(Transform instance)
        {
            Transform prefab;
            if (instance == null || !spawned.TryGetValue(instance, out prefab))
            {
                Debug.LogError("SpawnPool " + poolName + ": " + (instance != null ? instance.name : "null") + " was not spawned by this pool");
                return;
            }
            spawned.Remove(instance);
            instance.gameObject.SetActive(false);
            instance.parent = transform;
            Stack<Transform> free;
            if (!despawned.TryGetValue(prefab, out free)) despawned[prefab] = free = new Stack<Transform>();
            free.Push(instance);
            despawnedAt[instance] = Time.time;
        }
    }

    // The pool's prefabs by name.
    public class PrefabsDict
    {
        readonly Dictionary<string, Transform> byName = new Dictionary<string, Transform>();

        public bool TryGetValue(string name, out Transform prefab) { return byName.TryGetValue(name, out prefab); }
        internal void Set(Transform prefab) { byName[prefab.name] = prefab; }
    }
}
