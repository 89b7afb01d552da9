using UnityEngine;

/// <summary>
/// Prefabs from Resources "Prefab/", by name with or without the ".prefab" ending; Init keeps
/// them all for the warm-up.
/// </summary>
public class PrefabManager {

    public static readonly PrefabManager Instance = new PrefabManager();

    static GameObject[] prefabs;

    public void Init() {
        prefabs = Resources.LoadAll<GameObject>("Prefab");
    }

    public static GameObject[] GetAll() {
        return prefabs;
    }

    public static GameObject New(string name) {
        return Object.Instantiate(Resources.Load<GameObject>("Prefab/" + System.IO.Path.ChangeExtension(name, null)));
    }
}
