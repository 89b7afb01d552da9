using UnityEngine;

public class GFXQualitySelector_Android : GFXQualitySelector
{
    /// <summary>
    /// By the screen's shorter side: 1080 and up High, 720 Middle, 480 Low, less VeryLow. Effects
    /// go one level lower on very dense screens (400 dpi and up).
    /// </summary>
    public override void Initialize()
    {
        int side = Mathf.Min(Screen.width, Screen.height);
        if (side >= 1080)
            InitQuality = GFXQuality.EQualityLevel.QL_High;
        else if (side >= 720)
            InitQuality = GFXQuality.EQualityLevel.QL_Middle;
        else if (side >= 480)
            InitQuality = GFXQuality.EQualityLevel.QL_Low;
        else
            InitQuality = GFXQuality.EQualityLevel.QL_VeryLow;

        InitCorrentQuality = InitQuality;
        if (Screen.dpi >= 400 && InitQuality < GFXQuality.EQualityLevel.QL_VeryLow)
            InitCorrentQuality = InitQuality + 1;
    }
}
