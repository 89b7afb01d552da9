/// <summary>
/// Texts of the current language by their English text; only English ships, so every key is its
/// own text.
/// </summary>
public static class LanguageManager {

    public static string Get(string key) {
        return key;
    }
}
