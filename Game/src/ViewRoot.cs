using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI root: a stack of views, the top one current. Views are parented to this transform.
/// </summary>
public class ViewRoot : MonoBehaviour {

    public static ViewRoot Main;

    public static readonly Vector2 GameResolution = new Vector2(720, 1280);

    /// <summary>
    /// UI units per world unit.
    /// </summary>
    public const float WorldScale = 100;

    readonly List<ViewInfo> infos = new List<ViewInfo>();
    readonly List<BaseView> views = new List<BaseView>();

    public BaseView CurrentView {
        get { return views.Count > 0 ? views[views.Count - 1] : null; }
    }

    void Awake() {
        Main = this;
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape) && CurrentView != null) {
            CurrentView.OnCurrentViewESC();
        }
    }

    /// <summary>
    /// Goes forward: the current view is hidden under the new one.
    /// </summary>
    public void IntoView(ViewInfo info) {
        if (CurrentView != null) CurrentView.Hide();
        OpenView(info);
    }

    /// <summary>
    /// Opens the view over the current one, which stays shown.
    /// </summary>
    public void OpenView(ViewInfo info) {
        // The create callback instantiates the prefab; its EXAwake makes it BaseView.Instance.
        info.GetInstance();
        infos.Add(info);
        views.Add(BaseView.Instance);
    }

    public void RemoveCurrentView() {
        ReturnLastView(1);
    }

    /// <summary>
    /// Goes back n views. A view that IntoView left (hidden) is built again from its info, so its
    /// EXStart runs; one that OpenView only covered is shown again as it was.
    /// </summary>
    public void ReturnLastView(int n) {
        for (int i = 0; i < n; i++) {
            Pop();
        }
        if (!CurrentView.gameObject.activeSelf) RefreshCurrentView();
    }

    /// <summary>
    /// Goes back to the latest view opened from info.
    /// </summary>
    public void ReturnTo(ViewInfo info) {
        ReturnLastView(views.Count - 1 - infos.LastIndexOf(info));
    }

    public void RefreshCurrentView() {
        var info = infos[infos.Count - 1];
        Pop();
        OpenView(info);
    }

    void Pop() {
        int last = views.Count - 1;
        Destroy(views[last].gameObject);
        views.RemoveAt(last);
        infos.RemoveAt(last);
    }
}
