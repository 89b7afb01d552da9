/*
 * Holds the queue of beads waiting to be fired, with beads[0] as the next shot, laid out in a
 * shrinking row to its left. Every change to the queue calls CheckState, which restarts the
 * CheckPosition coroutine and clears ready until that layout tween ends. Beads from GetBead start
 * 300 units below their slot. Shot hands the front bead to GameControl's transform and fires it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Cannon : EXMonoBehaviour
{
    public static Cannon Instance = null;
    private Coroutine posCoroutine;
    private const float posAnimTime = 0.5f;
    public List<Bead> beads = new List<Bead>();

    /// <summary>
    /// False while a shot flies or the queue moves; CheckState's move sets it back when done.
    /// </summary>
    public bool ready;

    private BeadType lastBeadType;

    /// <summary>
    /// The queue length FillDepot tops up to; Init replaces it with the level's value.
    /// </summary>
    private int punishmentUpperLimit = 6;

    /// <summary>
    /// Spacing between slots before CheckPosition's squeeze.
    /// </summary>
    private float posOffset = 44;

    /// <summary>
    /// Beads made since the last layout; CheckPosition starts each one 300 units below its slot,
    /// then clears the list.
    /// </summary>
    private List<Bead> newBeads = new List<Bead>();

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    /// <summary>
    /// A level's starting bubbles are queued in order, cast to BeadType, and FillDepot is skipped;
    /// otherwise the queue is filled to punishmentUpperLimit.
    /// </summary>
    public void Init(LevelData ld)
    {
        punishmentUpperLimit = ld.punishmentUpperLimit;
        if (ld.startingNewBubbles.Count > 0)
        {
            foreach (int v in ld.startingNewBubbles)
            {
                Load(-1, (BeadType) v);
            }
        }
        else
        {
            //填充炮台
            FillDepot();
        }
        CheckState();
    }

    //填充炮台
    public void FillDepot()
    {
        // Adds punishmentUpperLimit minus the current count, which is nothing if the queue is
        // already that long.
        for (int i = punishmentUpperLimit - beads.Count; i > 0; i --)
        {
            // Colours still on the wheel; before the wheel's first check any of the six, which
            // GameControl.CheckState swaps for ones on the wheel.
            beads.Add(GetBead(BeadWheel.Instance.existNormalTypes.Count > 0 ? BeadWheel.Instance.RandomExistNormalTypes : (BeadType)(1 + Random.Range(0, 6))));
        }
        CheckState();
    }

    public void CheckState()
    {
        // With an empty queue, ready stays false, because only CheckPosition sets it back.
        ready = false;
        if (beads.Count > 0)
        {
            if (posCoroutine != null)
            {
                StopCoroutine(posCoroutine);
            }
            // Killing the old tweens stops them competing with the new ones.
            StopMove();
            //开始修正泡泡的位置
            posCoroutine = StartCoroutine(CheckPosition());
        }

        //检查是否为泡泡上有效果
        CheckTopEffect();
    }

    IEnumerator CheckPosition()
    {
        Vector3[] pos = new Vector3[beads.Count];
        if (beads.Count > 1)
        {
            for (int i = 0; i < beads.Count; i ++)
            {
                // Slot i sits i × 44 units left, squeezed by 0.325 / (max(6, n) - 1) per slot:
                // with 6 beads, slot 1 is 41.1 left and slot 5 is 148.5.
                pos[i] = Vector3.left * i * posOffset * (1f - 0.325f / (Mathf.Max(6, beads.Count) - 1) * i);
            }
        }
        else
        {
            pos[0] = Vector3.zero;
        }
        foreach (var bd in newBeads)
        {
            if (beads.Contains(bd))
            {
                bd.transform.localPosition = pos[beads.IndexOf(bd)] + Vector3.down * 300;
            }
        }
        newBeads.Clear();
        if (beads.Count > 1)
        {
            for (int i = 0; i < beads.Count; i ++)
            {
                // Scale drops by 0.65 / (max(6, n) - 1) per slot, so with 6 beads slot 5 ends at
                // 0.35.
                beads[i].transform.DOScale(Vector3.one * (1f - (0.65f / (Mathf.Max(6, beads.Count) - 1)) * i), posAnimTime);
                beads[i].transform.DOLocalMove(pos[i], posAnimTime);
            }
        }
        else
        {
            beads[0].transform.DOScale(Vector3.one, posAnimTime);
            beads[0].transform.DOLocalMove(pos[0], posAnimTime);
        }
        yield return new WaitForSeconds(posAnimTime);
        posCoroutine = null;
        ready = true;
    }

    public void StopMove()
    {
        foreach (Bead b in beads)
        {
            b.transform.DOKill();
        }
    }

    public Bead GetBead(BeadType bt)
    {
        if (bt == BeadType.None)
        {
            // BeadType.None repeats the previously created type (the reload after a clear).
            bt = lastBeadType;
        }
        Bead go = Bead.Create(bt);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = Vector3.down * 300;
        newBeads.Add(go);
        // Records the created bead's type, which a later None request repeats.
        lastBeadType = go.beadType;
        go.isBeadGround = true;
        return go;
    }

    void CheckTopEffect()
    {
        for (int i = 0; i < beads.Count; i ++)
        {
            // Only a rangeClear bead at the front shows its effect image; the others have it
            // turned off.
            beads[i].CheckEffectImage(i == 0 && beads[i].beadType == BeadType.rangeClear);
        }
    }

    /// <summary>
    /// A negative pos appends; any other value inserts there and pushes later beads back.
    /// </summary>
    public void Load(int pos, BeadType bt)
    {
        if (pos < 0)
        {
            beads.Add(GetBead(bt));
        }
        else
        {
            beads.Insert(pos, GetBead(bt));
        }
        CheckState();
    }

    /// <summary>
    /// Takes the bead out without destroying it or laying out the queue again.
    /// </summary>
    public void Remove(int pos)
    {
        beads.RemoveAt(pos);
    }

    public void Shot(Vector2 dir)
    {
        Bead target = beads[0];
        beads.RemoveAt(0);
        const float v0 = 9f;
        // The tween is killed before reparenting so it cannot move the bead in flight; SetParent
        // keeps its world position.
        target.transform.DOKill();
        target.transform.SetParent(GameControl.Instance.transform);
        GameControl.Instance.isShot = true;
        target.Shot(dir.normalized * v0);
        target.CheckEffectImage(false);
        CheckState();
    }

    public void ChangeTop()
    {
        // Needs at least two beads; it swaps the front two and lays out the queue again.
        if (beads.Count < 2) return;
        Bead b = beads[0];
        beads[0] = beads[1];
        beads[1] = b;
        CheckState();
    }
}
