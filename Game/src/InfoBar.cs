/*
 * Label showing one of three counts. Each instance adds itself to a static list on awake and
 * removes itself on destroy, so RefreshAll can update every live bar after a count changes. Laser
 * and spin bars hide themselves while their feature is locked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InfoBar : EXMonoBehaviour
{
    public enum BarType
    {
        star, laser, spin
    }

    public BarType barType;

    /// <summary>
    /// Shared by every instance; the removal in EXOnDestroy keeps destroyed bars out of RefreshAll.
    /// </summary>
    static List<InfoBar> Bars = new List<InfoBar>();

    public Text numText;

    public override void EXOnDestroy()
    {
        base.EXOnDestroy();
        Bars.Remove(this);
    }

    public override void EXAwake()
    {
        base.EXAwake();
        Bars.Add(this);
    }

    public override void EXStart()
    {
        base.EXStart();
        Refresh();
    }

    public void Refresh()
    {
        switch (barType)
        {
            case BarType.star:
                numText.text = GameData.StarCount.ToString();
                break;
            case BarType.laser:
                numText.text = string.Empty + Prop.GetCount(PropType.Laser);
                // Refresh never sets the bar active again, so once hidden it stays hidden through
                // later refreshes, though RefreshAll still reaches it while it remains in the
                // list.
                if (GameData.LaserLocked)
                {
                    gameObject.SetActive(false);
                }
                break;
            case BarType.spin:
                numText.text = string.Empty + Prop.GetCount(PropType.Spin);
                if (GameData.SpinLocked)
                {
                    gameObject.SetActive(false);
                }
                break;
        }
    }

    public void OnClick()
    {
        switch (barType)
        {
            case BarType.star:
                break;
        }
    }

    public static void RefreshAll()
    {
        foreach (var bar in Bars)
        {
            bar.Refresh();
        }
    }
}
