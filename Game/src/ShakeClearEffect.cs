/*
 * Plays a burst effect. A coroutine spawns a copy of prefab every 0.1 s, and each copy scales to
 * 5x over 0.6 s and is destroyed, while CG fades in over 0.9 s. Spawning then stops, CG fades out
 * over 0.6 s, and the whole object is destroyed.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class ShakeClearEffect : EXMonoBehaviour
{
    public CanvasGroup CG;
    public GameObject prefab;

    public override void EXStart()
    {
        base.EXStart();
        var coroutine = StartCoroutine(DoAnimation());
        CG.DOFade(1, 0.9f).OnComplete(() =>
        {
            StopCoroutine(coroutine);
            CG.DOFade(0, 0.6f).OnComplete(() =>
            {
                Destroy(this.gameObject);
            });
        });

    }
    IEnumerator DoAnimation()
    {
        while (true)
        {
            var go = Instantiate(prefab);
            go.transform.SetParent(this.transform, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.DOScale(Vector3.one * 5, 0.6f).OnComplete(() =>
            {
                Destroy(go);
            });
            yield return new WaitForSeconds(0.1f);
        }
    }
}
