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
        switch (type)
        {
            case PropType.Spin:
                return GameData.IsLevelLocked(5);
            case PropType.刷新顺序:
                return GameData.IsLevelLocked(7);
            case PropType.Laser:
            case PropType.ADLaser:
                return GameData.IsLevelLocked(9);
            case PropType.炸弹消除:
                return GameData.IsLevelLocked(12);
            case PropType.震荡消除:
                return GameData.IsLevelLocked(15);
            default:
                return false;
        }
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
