// Stand-in for PoolManager (PathologicalGames): named pools, made on first use, that spawn the
// prefab Resources hands out for the name the code passes (null when there is none) under the
// pool's transform, and keep despawned instances for reuse.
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

        public SpawnPool this[string poolName]
        {
            get
            {
                if (!pools.TryGetValue(poolName, out SpawnPool p) || p == null)
                    pools[poolName] = p = new GameObject(poolName).AddComponent<SpawnPool>();
                return p;
            }
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        readonly List<Transform> despawned = new List<Transform>();

        public Transform Spawn(string prefabName)
        {
            despawned.RemoveAll(t => t == null);
            Transform inst = despawned.Find(t => t.name == prefabName);
            if (inst != null)
            {
                despawned.Remove(inst);
            }
            else
            {
                GameObject prefab = Resources.Load<GameObject>(prefabName);
                if (prefab == null) return null;
                inst = Instantiate(prefab).transform;
                inst.name = prefabName;
            }
            inst.SetParent(transform, false);
            inst.gameObject.SetActive(true);
            return inst;
        }

        public void Despawn(Transform instance)
        {
            instance.gameObject.SetActive(false);
            instance.SetParent(transform, false);
            despawned.Add(instance);
        }
    }
}
