/*
 * Handles a shop item click. It maps purchaseType to a fixed price string and pay-point name,
 * blocks input with ProtectImage, and starts an Android payment through TJSDKBase. The callback
 * releases the block on either outcome. On success it grants the pack's props, shows a message and
 * reports analytics and the payment; on failure it shows a failure message.
 */
using UnityEngine;

public class ShopProductItem : EXMonoBehaviour
{
    public TJIAP.PurchaseType purchaseType;

    public void OnClick()
    {
        string betKey = null;
        // Balanced by one ProtectImage.Sub on each branch of the payment callback.
        ProtectImage.Add(true);
        string PayMoney = string.Empty;
        string PayName = string.Empty;
        // Each type sets a whole-unit price as a string and uses its own enum name as the
        // pay-point name. A type matched by none of these checks leaves both strings empty.
        if (purchaseType == TJIAP.PurchaseType.豪华礼包)
        {
            PayMoney = "25";
            PayName = "豪华礼包";
        }
        if (purchaseType == TJIAP.PurchaseType.超级礼包)
        {
            PayMoney = "12";
            PayName = "超级礼包";
        }
        if (purchaseType == TJIAP.PurchaseType.泡泡礼包)
        {
            PayMoney = "8";
            PayName = "泡泡礼包";
        }
        if (purchaseType == TJIAP.PurchaseType.每日礼包)
        {
            PayMoney = "3";
            PayName = "每日礼包";
        }
        if (purchaseType == TJIAP.PurchaseType._5个震荡消除)
        {
            PayMoney = "3";
            PayName = "_5个震荡消除";
        }
        if (purchaseType == TJIAP.PurchaseType._5个更换弹夹)
        {
            PayMoney = "3";
            PayName = "_5个更换弹夹";
        }
        if (purchaseType == TJIAP.PurchaseType._5个炸弹消除)
        {
            PayMoney = "3";
            PayName = "_5个炸弹消除";
        }
        if (purchaseType == TJIAP.PurchaseType._5个引导线)
        {
            PayMoney = "3";
            PayName = "_5个引导线";
        }
        if (purchaseType == TJIAP.PurchaseType._5个超级旋风)
        {
            PayMoney = "5";
            PayName = "_5个超级旋风";
        }

        //付费点名，付费点id 和 计费金额要保持一致，否则会导致运营后台的付费统计数据不准确
        TJSDKBase.Instance.PayAndroid(PayMoney, PayName, PayName, (ok) =>
        {
            if (ok)//此处为付费成功后，在购买成功后回调的代码段
            {
                // Set by every successful purchase, before the pack-specific grants.
                GameData.NoAds = true;
                ProtectImage.Sub();
                Debug.Log("购买类型:" + purchaseType);
                // The bundle packs grant equal counts of 刷新顺序, 震荡消除, 炸弹消除 and Laser: 25 for 豪华礼包,
                // 10 for 超级礼包, 5 for 泡泡礼包 and 2 for 每日礼包.
                if (purchaseType == TJIAP.PurchaseType.豪华礼包)
                {
                    Prop.ChangeCount(PropType.刷新顺序, 25);
                    Prop.ChangeCount(PropType.震荡消除, 25);
                    Prop.ChangeCount(PropType.炸弹消除, 25);
                    Prop.ChangeCount(PropType.Laser, 25);

                    TJGA.Event("Deluxe_Pack");
                    Debug.Log("豪华礼包购买成功");
                    TJAPP.ShowMessage("豪华礼包购买成功");
                    TJSDKBase.Instance.AnalyzeEvent("LB_hh");
                    TJSDKBase.Instance.AnalyzeEvent("gift_hh");
                }
                if (purchaseType == TJIAP.PurchaseType.超级礼包)
                {
                    Prop.ChangeCount(PropType.刷新顺序, 10);
                    Prop.ChangeCount(PropType.震荡消除, 10);
                    Prop.ChangeCount(PropType.炸弹消除, 10);
                    Prop.ChangeCount(PropType.Laser, 10);
                    TJAPP.ShowMessage("超级礼包购买成功");
                    TJSDKBase.Instance.AnalyzeEvent("LB_cj");
                    TJSDKBase.Instance.AnalyzeEvent("gift_cj");
                }
                if (purchaseType == TJIAP.PurchaseType.泡泡礼包)
                {
                    Prop.ChangeCount(PropType.刷新顺序, 5);
                    Prop.ChangeCount(PropType.震荡消除, 5);
                    Prop.ChangeCount(PropType.炸弹消除, 5);
                    Prop.ChangeCount(PropType.Laser, 5);
                    TJGA.Event("Bubble_Pack");
                    TJAPP.ShowMessage("泡泡礼包购买成功");
                    TJSDKBase.Instance.AnalyzeEvent("LB_pp");
                    TJSDKBase.Instance.AnalyzeEvent("gift_pp");
                }
                if (purchaseType == TJIAP.PurchaseType.每日礼包)
                {
                    Prop.ChangeCount(PropType.刷新顺序, 2);
                    Prop.ChangeCount(PropType.震荡消除, 2);
                    Prop.ChangeCount(PropType.炸弹消除, 2);
                    Prop.ChangeCount(PropType.Laser, 2);
                    // NewGoodFlag makes ShopView hide its daily gift tip, and MenuPlate's tip is
                    // redrawn to match.
                    GameData.NewGoodFlag = true;
                    MenuPlate.Instance.RefreshTip();
                    TJAPP.ShowMessage("每日礼包购买成功");
                    TJSDKBase.Instance.AnalyzeEvent("LB_mr");
                    TJSDKBase.Instance.AnalyzeEvent("gift_mr");
                }

                // Single-item packs add 5 of one prop. Note that _5个更换弹夹 grants 刷新顺序 and _5个超级旋风
                // grants Spin.
                if (purchaseType == TJIAP.PurchaseType._5个震荡消除)
                {
                    Prop.ChangeCount(PropType.震荡消除, 5);
                    TJAPP.ShowMessage("5个震荡消除购买成功");
                    TJSDKBase.Instance.AnalyzeEvent("ZDXC");
                    TJSDKBase.Instance.AnalyzeEvent("3_yuan_ZDXC");
                }
                if (purchaseType == TJIAP.PurchaseType._5个更换弹夹)
                {
                    Prop.ChangeCount(PropType.刷新顺序, 5);
                    TJAPP.ShowMessage("5个更换弹夹购买成功");
                    TJSDKBase.Instance.AnalyzeEvent("GHDJ");
                    TJSDKBase.Instance.AnalyzeEvent("3_yuan_GHDJ");
                }
                if (purchaseType == TJIAP.PurchaseType._5个炸弹消除)
                {
                    Prop.ChangeCount(PropType.炸弹消除, 5);
                    TJAPP.ShowMessage("5个炸弹消除购买成功");
                    TJSDKBase.Instance.AnalyzeEvent("XCZD");
                    TJSDKBase.Instance.AnalyzeEvent("3_yuan_XCZD");
                }
                if (purchaseType == TJIAP.PurchaseType._5个引导线)
                {
                    Prop.ChangeCount(PropType.Laser, 5);
                    TJAPP.ShowMessage("5个引导线购买成功");
                    TJSDKBase.Instance.AnalyzeEvent("YDX");
                    TJSDKBase.Instance.AnalyzeEvent("3_yuan_YDX");
                }
                if (purchaseType == TJIAP.PurchaseType._5个超级旋风)
                {
                    Prop.ChangeCount(PropType.Spin, 5);
                    TJAPP.ShowMessage("5个超级旋风购买成功");
                    TJSDKBase.Instance.AnalyzeEvent("CJXZ");
                    TJSDKBase.Instance.AnalyzeEvent("3_yuan_CJXZ");
                }
                // Reports the payment with the same money and name strings that were sent to
                // PayAndroid.
                TJSDKBase.Instance.AnalyzePay(PayMoney, PayName, null);
            }
            else
            {
                ProtectImage.Sub();
                TJAPP.ShowMessage("购买失败");
            }
        });


        //GA / TD数据
        TJGA.T0D(betKey, TJIAP.GetPrice(purchaseType));
    }
}
