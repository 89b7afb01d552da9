/*
 * Shows an animated hand that moves to a point, pulses a touch mark, moves back, repeats, and then
 * destroys itself. Create instantiates the prefab (EXAwake sets Instance) and sets the parent,
 * position, angle, distance and loop count, all before EXStart reads them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HandTip : EXMonoBehaviour
{
    public static HandTip Instance;

    public GameObject handGO;
    public GameObject touchGO;

    float angle;
    float delta;
    int loops;

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    /// <summary>
    /// Runs after Create has set angle, delta and loops. For example, the defaults 296 and 120 start
    /// the hand 120 units away along a 296 degree direction.
    /// </summary>
    public override void EXStart()
    {
        base.EXStart();
        // With angle 90 and delta 120 this gives (0, 120), a start point straight above the tap
        // point.
        Vector2 target = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * delta;
        handGO.transform.localPosition = target;
        handGO.transform.rotation = Quaternion.Euler(0, 0, angle);
        touchGO.transform.localScale = Vector3.zero;

        // One cycle lasts 0.7 + 0.3 + 0.3 + 0.7 = 2 seconds, so the default 3 loops end after 6
        // seconds. In DOTween, loops of -1 repeats forever, and OnComplete never fires.
        Sequence q = DOTween.Sequence();
        q.Append(handGO.transform.DOLocalMove(Vector2.zero, 0.7f))
            .Append(touchGO.transform.DOScale(Vector3.one, 0.3f))
            .Append(touchGO.transform.DOScale(Vector3.zero, 0.3f))
            .Append(handGO.transform.DOLocalMove(target, 0.7f))
            .SetLoops(loops)
            .OnComplete(delegate ()
            {
                Destroy(this.gameObject);
            });
    }

    public static HandTip Create(Vector2 pos, float angle = 296, float delta = 120, int loops = 3)
    {
        PrefabManager.New("HandTip");
        // The hand is attached to whichever view is current when Create is called.
        Instance.transform.SetParent(ViewRoot.Main.CurrentView.transform, false);
        Instance.transform.position = pos;
        Instance.angle = angle;
        Instance.delta = delta;
        Instance.loops = loops;
        return Instance;
    }
}
