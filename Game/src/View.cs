using UnityEngine;

public class View<T> : BaseView where T : View<T> {

    /// <summary>
    /// The view's prefab is Resources "View/" + the class name; its create callback puts a copy
    /// under ViewRoot.
    /// </summary>
    public static readonly ViewInfo Info = new ViewInfo("View/" + typeof(T).Name, Create);

    public static T Current;

    static void Create() {
        var go = Instantiate(Resources.Load<GameObject>(Info.Path));
        go.transform.SetParent(ViewRoot.Main.transform, false);
    }

    public override void EXAwake() {
        base.EXAwake();
        Current = (T)this;
    }

    public override void EXOnDestroy() {
        base.EXOnDestroy();
        // A rebuilt view awakes before the old one is destroyed, so only clear our own entry.
        if (Current == this) Current = null;
    }
}
