using UnityEngine;

/// <summary>
/// Prop counts, kept in PlayerPrefs, and their icons.
/// </summary>
public static class Prop
{
    public static int GetCount(PropType type)
    {
        return PlayerPrefs.GetInt("Prop" + type, 0);
    }

    public static void ChangeCount(PropType type, int n)
    {
        PlayerPrefs.SetInt("Prop" + type, GetCount(type) + n);
    }

    /// <summary>
    /// A prop is locked until the level that teaches it (GameControl.CheckTeaching) is unlocked.
    /// </summary>
    public static bool IsLocked(PropType type)
    {
        int level = type switch
        {
            PropType.Spin => 5,
            PropType.刷新顺序 => 7,
            PropType.Laser or PropType.ADLaser => 9,
            PropType.炸弹消除 => 12,
            PropType.震荡消除 => 15,
            _ => 0,
        };
        return level > 0 && GameData.IsLevelLocked(level);
    }

    public static string NormalIconPath(PropType type)
    {
        return "prop/" + type + ".png";
    }

    public static string ADIconPath(PropType type)
    {
        return "prop/" + type + "_ad.png";
    }
}
