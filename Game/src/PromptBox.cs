using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A tip bubble over the views; one at a time. It pops in, and goes out by itself after a few
/// seconds, or by DoOut (GameControl calls it on the next touch when touchClose is set).
/// </summary>
public class PromptBox : EXMonoBehaviour {

    const float showTime = 3;

    public static PromptBox Instance;

    public Image bgImage;
    public Text titleText;
    public Text contentText;
    public bool touchClose;

    public override void EXAwake() {
        base.EXAwake();
        Instance = this;
    }

    /// <summary>
    /// pos is a world position; title may be null (no title line); spritePath is the bubble's
    /// background; scale is the size it pops to.
    /// </summary>
    public static PromptBox Create(Vector3 pos, string text, string title, string spritePath, float scale) {
        if (Instance != null) Destroy(Instance.gameObject);
        PrefabManager.New("PromptBox");
        var box = Instance;
        box.transform.SetParent(ViewRoot.Main.transform, false);
        box.transform.position = pos;
        box.bgImage.sprite = SpriteManager.Load(spritePath);
        box.titleText.gameObject.SetActive(title != null);
        box.titleText.text = title;
        box.contentText.text = text;
        box.transform.localScale = Vector3.zero;
        box.transform.DOScale(Vector3.one * scale, 0.2f);
        Timer.DelayToDo(box, box.DoOut, showTime);
        return box;
    }

    public void DoOut() {
        touchClose = false;
        transform.DOKill();
        transform.DOScale(Vector3.zero, 0.2f).OnComplete(() => Destroy(gameObject));
    }
}
