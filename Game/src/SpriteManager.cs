using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprites from Resources by path; the file ending in the path is dropped.
/// </summary>
public class SpriteManager {

    public static readonly SpriteManager Instance = new SpriteManager();

    static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public void Init() {
        sprites.Clear();
    }

    public static Sprite Load(string path) {
        Sprite sprite;
        if (!sprites.TryGetValue(path, out sprite)) {
            sprites[path] = sprite = Resources.Load<Sprite>(System.IO.Path.ChangeExtension(path, null));
        }
        return sprite;
    }
}
