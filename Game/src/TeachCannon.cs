/*
 * Keeps a queue of beads for a teaching cannon. Init either loads the level's starting bead types
 * or fills the queue with random beads up to the level's limit, and Shot fires the front bead.
 * Every change to the queue goes through CheckState, which restarts a coroutine that tweens the
 * beads into a shrinking row to the left and shows the rangeClear effect only on the front bead.
 * GetBead records each new bead in newBeads, so the next layout pass starts it 300 units below its
 * slot before it animates in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TeachCannon : EXMonoBehaviour
{
    /// <summary>
    /// Set in EXAwake; the last cannon to awake is the one reachable through it.
    /// </summary>
    public static TeachCannon Instance = null;
    private Coroutine posCoroutine;
    private const float posAnimTime = 0.5f;
    public List<TeachBead> beads = new List<TeachBead>();

    private BeadType lastBeadType;

    /// <summary>
    /// Queue size at which isFull becomes true; Init overwrites it from the level data.
    /// </summary>
    private int punishmentUpperLimit = 6;

    /// <summary>
    /// Horizontal spacing unit between bead slots, before the per-slot compression.
    /// </summary>
    private float posOffset = 44;

    /// <summary>
    /// Beads created since the last layout pass; CheckPosition moves them below their slot, then
    /// clears the list.
    /// </summary>
    private List<TeachBead> newBeads = new List<TeachBead>();

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    public bool isFull
    {
        get { return beads.Count >= punishmentUpperLimit; }
    }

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
        // Adds only the missing count; Random.Range with int bounds 0 to 6 returns 0 to 5, giving
        // types 1 to 6.
        for (int i = punishmentUpperLimit - beads.Count; i > 0; i --)
        {
            beads.Add(GetBead((BeadType)(1 + UnityEngine.Random.Range(0, 6))));
        }
        CheckState();
    }

    public void CheckState()
    {
        if (beads.Count > 0)
        {
            // Stopping the earlier pass and killing its tweens keeps two layouts from driving the
            // same transforms.
            if (posCoroutine != null)
            {
                StopCoroutine(posCoroutine);
            }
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
                // Spacing compresses with index; with 6 beads and offset 44, slot 5 sits at
                // 5*44*(1-0.325) = 148.5 to the left instead of 220.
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
                // Scale falls linearly, reaching 1-0.65 = 0.35 at the sixth slot when there are at
                // most six beads.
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
    }

    public void StopMove()
    {
        foreach (TeachBead b in beads)
        {
            b.transform.DOKill();
        }
    }

    public TeachBead GetBead(BeadType bt)
    {
        // None repeats the previous bead's type.
        if (bt == BeadType.None)
        {
            bt = lastBeadType;
        }
        TeachBead go = TeachBead.Create(bt);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = Vector3.down * 300;
        newBeads.Add(go);
        lastBeadType = go.beadType;
        go.isBeadGround = true;
        return go;
    }

    void CheckTopEffect()
    {
        for(int i = 0; i < beads.Count; i ++)
        {
            if (i == 0 && beads[i].beadType == BeadType.rangeClear)
            {
                beads[i].CheckEffectImage(true);
            }
            else
            {
                beads[i].CheckEffectImage(false);
            }
        }
    }

    public void Load(int pos, BeadType bt)
    {
        // A negative position appends at the back; otherwise the bead is inserted there and later
        // beads shift back.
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

    public void Remove(int pos)
    {
        // Does not call CheckState, so the layout stays unchanged until the next queue change.
        beads.RemoveAt(pos);
    }

    public void Shot(Vector2 dir)
    {
        TeachBead target = beads[0];
        beads.RemoveAt(0);
        // Launch speed; the direction is normalized, so only this value sets the magnitude.
        const float v0 = 9f * 0.7f;
        // Reparenting takes the flying bead out of the cannon's layout and into the game
        // controller's space.
        target.transform.SetParent(TeachGameControl.Instance.transform);
        target.Shot(dir.normalized * v0);
        target.CheckEffectImage(false);
        CheckState();
    }
}
