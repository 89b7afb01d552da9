using UnityEngine;

/// <summary>
/// Menu bar that the map and the level add; its shop tip shows until the shop was visited and the
/// daily pack bought.
/// </summary>
public class MenuPlate : EXMonoBehaviour
{
    public static MenuPlate Instance;

    public GameObject shopTip;

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    public override void EXStart()
    {
        base.EXStart();
        RefreshTip();
    }

    /// <summary>
    /// The map's plate outlives the level's one; the plate on show answers Instance.
    /// </summary>
    public override void EXUpdate()
    {
        base.EXUpdate();
        Instance = this;
    }

    public void RefreshTip()
    {
        shopTip.SetActive(!(GameData.EnterShopFlag && GameData.NewGoodFlag));
    }

    public void Shop()
    {
        if (GameData.ShopLocked)
        {
            PromptBox.Create(transform.position + (Vector3.up * 90 + Vector3.right * 165) / ViewRoot.WorldScale, string.Format(LanguageManager.Get("Collect {0} more stars\nto unlock"), 9 - GameData.StarCount), "<color=#FF6767>" + LanguageManager.Get("Store") + "</color>", "hlddd/未标题-2-恢复的_0006_图层-35.png", 1).touchClose = true;
        }
        else
        {
            ViewRoot.Main.OpenView(View<ShopView>.Info);
        }
    }
}
