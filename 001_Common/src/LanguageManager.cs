using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Texts of the current language by their English text. The table is the JSON object in
/// Resources "Language"; without it (English) every key is its own text.
/// </summary>
public static class LanguageManager {

    static Dictionary<string, string> texts;

    public static string Get(string key) {
        if (texts == null) {
            var asset = Resources.Load<TextAsset>("Language");
            texts = asset != null ? JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text) : new Dictionary<string, string>();
        }
        string text;
        return texts.TryGetValue(key, out text) ? text : key;
    }
}
