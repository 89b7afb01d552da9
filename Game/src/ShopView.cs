/*
 * Shop overlay. On start it fades the backdrop from clear to 75% black over 0.6 s, sets
 * GameData.EnterShopFlag, redraws MenuPlate's tip, and shows the daily gift tip while NewGoodFlag
 * is unset. ESC or Close removes it.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

public class ShopView : View<ShopView>
{
    public Image bgImage;
    public GameObject buttonGO;
    public GameObject dailyGiftTip;

    public override void EXStart()
    {
        base.EXStart();
        StartCoroutine(MoveIn());
        GameData.EnterShopFlag = true;
        MenuPlate.Instance.RefreshTip();
        Refresh();
    }

    public override void OnCurrentViewESC()
    {
        ViewRoot.Main.RemoveCurrentView();
    }

    IEnumerator MoveIn()
    {
        bgImage.color = Color.clear;
        // Waits one frame before the fade begins.
        yield return 1;
        bgImage.DOColor(new Color(0, 0, 0, 0.75f), 0.6f);
    }
    public void Close()
    {
        ViewRoot.Main.RemoveCurrentView();
    }

    public override void Refresh()
    {
        base.Refresh();
        if(!GameData.NewGoodFlag)
        {
            dailyGiftTip.SetActive(true);
        }
        else
        {
            dailyGiftTip.SetActive(false);
        }
    }
}
