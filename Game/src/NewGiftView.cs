/// <summary>
/// New-player pack opened from the map: the bubble pack's props at its price, bought once.
/// </summary>
public class NewGiftView : View<NewGiftView>
{
    public void Buy()
    {
        ProtectImage.Add(true);
        TJSDKBase.Instance.PayAndroid("8", "泡泡礼包", "泡泡礼包", (ok) =>
        {
            ProtectImage.Sub();
            if (ok)
            {
                // As in the shop, any successful purchase turns ads off.
                GameData.NoAds = true;
                Prop.ChangeCount(PropType.刷新顺序, 5);
                Prop.ChangeCount(PropType.震荡消除, 5);
                Prop.ChangeCount(PropType.炸弹消除, 5);
                Prop.ChangeCount(PropType.Laser, 5);
                GameData.NewGiftFlag = true;
                TJAPP.ShowMessage("泡泡礼包购买成功");
                Close();
                View<SelectLevelView>.Current.Refresh();
            }
            else
            {
                TJAPP.ShowMessage("购买失败");
            }
        });
    }

    public void Close()
    {
        ViewRoot.Main.RemoveCurrentView();
    }

    public override void OnCurrentViewESC()
    {
        Close();
    }
}
