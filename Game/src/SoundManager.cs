using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound clips from Resources by path (file ending dropped), and the kept sound switch.
/// </summary>
public class SoundManager {

    public static readonly SoundManager Instance = new SoundManager();

    static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    static readonly Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();
    static GameObject player;

    public static bool SoundState {
        get { return PlayerPrefs.GetInt("SoundState", 1) == 1; }
        set { PlayerPrefs.SetInt("SoundState", value ? 1 : 0); }
    }

    public static float SoundValue {
        get { return SoundState ? 1 : 0; }
    }

    public void Init() {
        clips.Clear();
    }

    public static AudioClip Load(string path) {
        AudioClip clip;
        if (!clips.TryGetValue(path, out clip)) {
            clips[path] = clip = Resources.Load<AudioClip>(System.IO.Path.ChangeExtension(path, null));
        }
        return clip;
    }

    /// <summary>
    /// Silent while sound is off. Each path has its own source on one player object.
    /// </summary>
    public static void Play(string path, float volume = 1) {
        if (!SoundState) return;
        if (player == null) {
            player = new GameObject("SoundManager");
            sources.Clear();
        }
        AudioSource source;
        if (!sources.TryGetValue(path, out source)) {
            sources[path] = source = player.AddComponent<AudioSource>();
        }
        source.clip = Load(path);
        source.volume = volume;
        source.Play();
    }
}
