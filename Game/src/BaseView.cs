/*
 * Base behaviour for views. The last view to awake is stored in Instance, going back or removal is
 * passed to ViewRoot.Main, and Show and Hide only switch the GameObject on or off.
 */
using UnityEngine;

public class BaseView : EXMonoBehaviour {

    public static BaseView Instance;

    public override void EXAwake()
    {
        base.EXAwake();

        // Each awake overwrites Instance, so it always points at the most recently awakened view.
        Instance = this;
    }

    public virtual void ReturnLastView()
    {
        ViewTransition.Cover(() =>
        {
            ViewRoot.Main.ReturnLastView(1);
        }, 0f);
    }

    public virtual void Remove()
    {
        ViewRoot.Main.RemoveCurrentView();
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    public virtual void Refresh()
    {
    }

    //当界面是激活状态时按下了ESC按键
    public virtual void OnCurrentViewESC()
    {

    }

}
