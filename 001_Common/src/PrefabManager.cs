using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prefabs from Resources "Prefab/", by name with or without the ".prefab" ending.
/// </summary>
public class PrefabManager {

    public static readonly PrefabManager Instance = new PrefabManager();

    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    public void Init() {
        prefabs.Clear();
        foreach (var prefab in Resources.LoadAll<GameObject>("Prefab")) {
            prefabs[prefab.name] = prefab;
        }
    }

    public static GameObject[] GetAll() {
        var all = new GameObject[prefabs.Count];
        prefabs.Values.CopyTo(all, 0);
        return all;
    }

    public static GameObject New(string name) {
        name = System.IO.Path.ChangeExtension(name, null);
        GameObject prefab;
        if (!prefabs.TryGetValue(name, out prefab) || prefab == null) {
            prefabs[name] = prefab = Resources.Load<GameObject>("Prefab/" + name);
        }
        return Object.Instantiate(prefab);
    }
}
