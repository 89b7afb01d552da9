using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A prop's button in the level: shows how many are left and uses one on click.
/// </summary>
public class PropButton : EXMonoBehaviour
{
    /// <summary>
    /// The laser button, where LaserLead points its hint.
    /// </summary>
    public static PropButton LaserInstance;

    public PropType propType;
    public Image iconImage;
    public Text countText;
    public GameObject lockGO;

    bool locked
    {
        get { return Prop.IsLocked(propType); }
    }

    public override void EXStart()
    {
        base.EXStart();
        // propType is set by the creator after New, so it is read here, not in EXAwake.
        iconImage.sprite = SpriteManager.Load(propType == PropType.ADLaser ? Prop.ADIconPath(propType) : Prop.NormalIconPath(propType));
        if (propType == PropType.Laser)
        {
            LaserInstance = this;
            // The hint is shown until the laser was used a few times.
            if (GameData.LaserLeadCount < 3 && Prop.GetCount(PropType.Laser) > 0)
            {
                LaserLead.Create();
            }
        }
        Refresh();
    }

    public override void EXOnDestroy()
    {
        base.EXOnDestroy();
        if (LaserInstance == this)
        {
            // The hint lives under the view root, so it goes with its button.
            if (LaserLead.Instance != null)
            {
                Destroy(LaserLead.Instance.gameObject);
            }
        }
    }

    public void Refresh()
    {
        lockGO.SetActive(locked);
        countText.text = locked || propType == PropType.ADLaser ? string.Empty : string.Empty + Prop.GetCount(propType);
    }

    public void OnClick()
    {
        if (locked || GameControl.Instance.gameOver) return;
        if (propType == PropType.ADLaser)
        {
            GameControl.Instance.ADLaserMode();
            return;
        }
        if (Prop.GetCount(propType) < 1) return;
        bool used = true;
        switch (propType)
        {
            case PropType.Spin:
                used = GameControl.Instance.DoSpin();
                break;
            case PropType.刷新顺序:
                GameControl.Instance.ReloadCannon();
                break;
            case PropType.Laser:
                used = GameControl.Instance.OpenLaserMode();
                if (used)
                {
                    LaserLead.Pass();
                }
                break;
            case PropType.炸弹消除:
                GameControl.Instance.AddRangeClearBead();
                break;
            case PropType.震荡消除:
                GameControl.Instance.ShakeClear();
                break;
        }
        if (used)
        {
            Prop.ChangeCount(propType, -1);
            Refresh();
        }
    }
}
