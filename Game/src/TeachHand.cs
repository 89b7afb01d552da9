/*
 * Animates a tutorial hand forever. The hand slides from (96,-112) to (48,-64) in 0.7 s. A touch
 * marker then grows and shrinks over 0.3 s each, and the hand returns, giving a 2 s cycle.
 */
using DG.Tweening;
using UnityEngine;

public class TeachHand : EXMonoBehaviour {

    public GameObject handGO;
    public GameObject touchGO;

    float angle;

    float delta;

    int num;

    public override void EXStart()
    {
        base.EXStart();

        Vector2 start = new Vector2(96, -112);  
        Vector2 end = new Vector2(48, -64);
        handGO.transform.localPosition = start;
        handGO.transform.rotation = Quaternion.Euler(0, 0, angle);
        touchGO.transform.localScale = Vector3.zero;

        Sequence s = DOTween.Sequence();
        s.Append(handGO.transform.DOLocalMove(end, 0.7f));
        s.Append(touchGO.transform.DOScale(Vector3.one, 0.3f));
        s.Append(touchGO.transform.DOScale(Vector3.zero, 0.3f));
        s.Append(handGO.transform.DOLocalMove(start, 0.7f));
        // A loop count of -1 makes the sequence repeat with no end.
        s.SetLoops(-1);
    }
}
