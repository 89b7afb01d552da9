/*
 * Bursts shard objects out from a point and removes itself after 5 seconds. Create instantiates
 * the prefab, whose EXAwake sets the static Instance, and then moves that instance into place.
 * EXStart then starts the burst and the fade.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GlassPiece : EXMonoBehaviour
{
    public static GlassPiece Instance;

    public CanvasGroup canvasGroup;

    public GameObject[] types;

    public override void EXAwake()
    {
        base.EXAwake();
        // Each new piece overwrites Instance; Create depends on this running during
        // PrefabManager.New.
        Instance = this;
    }

    public override void EXStart()
    {
        base.EXStart();
        StartCoroutine(DoAnimation());
    }

    IEnumerator DoAnimation()
    {
        // The 5-second fade matches the wait before Destroy below.
        canvasGroup.DOFade(0, 5);
        foreach (var type in types)
        {
            // The integer Random.Range excludes 12, so each template gives 9, 10 or 11 copies.
            for (int i = Random.Range(9, 12); i > 0; i--)
            {
                GameObject go = Instantiate(type);
                go.transform.SetParent(transform, false);
                go.transform.localPosition = Vector3.zero;
                Rigidbody2D rigidbody = go.GetComponent<Rigidbody2D>();
                // A random velocity of radius up to 2.1, shifted up by 0.8 so the shards tend to
                // go upward.
                rigidbody.velocity = Random.insideUnitCircle * 2.1f + Vector2.up * 0.8f;
            }
            // The template is hidden only after it has been cloned, so the copies stay active and
            // only they fly.
            type.SetActive(false);
        }
        yield return new WaitForSeconds(5);
        Destroy(gameObject);
    }

    public static void Create(Vector2 pos)
    {
        PrefabManager.New("GlassPiece");
        Instance.transform.SetParent(GameControl.Instance.transform, false);
        Instance.transform.position = pos;
    }
}
