/*
 * Keeps a hexagonal wheel of beads in a dictionary keyed by each Point's key string, with their
 * objects parented under beadContent, whose spin rotateAnimation drives. Beads enter through
 * AddBead, from a level layout or RandomLoad rings, or through AppendBead when a shot lands.
 * ShotAppend snaps the landing point with Pos2Point and FindLastEmpty and turns the hit angle into
 * spin. Matches come from FindSame, whose ice record BreakNearIce then uses. Each clear takes its
 * beads off the map first and animates their drop in a coroutine that ends by calling
 * TeachGameControl.Instance.OnClearEnd, while CheckChip and CheckState pull off clusters with no
 * height-2 bead and rebuild the lists of types present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class TeachBeadWheel : EXMonoBehaviour
{
    /// <summary>
    /// Set in EXAwake; the other classes reach the wheel only through this field, so the last wheel
    /// to wake is the one they use.
    /// </summary>
    public static TeachBeadWheel Instance = null;
    public RectTransform beadContent;
    public RotateAnimation rotateAnimation;

    /// <summary>
    /// Maps Point.key to the bead in that cell; a bead taken out of this map is ignored by every
    /// search here, even while its object is still falling.
    /// </summary>
    private Dictionary<string, TeachBead> beads = new Dictionary<string, TeachBead>();

    /// <summary>
    /// existTypes holds trulyType values and existNormalTypes holds beadType values of beads with a
    /// normal type; only CheckState rebuilds them, so they lag behind changes until it runs.
    /// </summary>
    public List<BeadType> existTypes = new List<BeadType>();
    public List<BeadType> existNormalTypes = new List<BeadType>();

    private List<Point> nearIce = new List<Point>();

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    /// <summary>
    /// Wraps MonoBehaviour.enabled; turning it off also stops the spin at once, and ShotAppend
    /// attaches nothing while it is off.
    /// </summary>
    public bool enable
    {
        get { return enabled; }
        set
        {
            enabled = value;
            if (enabled) {}
            else
            {
                rotateAnimation.angularVelocity = 0;
            }
        }
    }

    /// <summary>
    /// Fills rings 2 to size in doubled coordinates, where x steps by 2 along a row and
    /// neighbouring rows are offset by 1, so the centre and ring 1 stay empty. For i = 2 the while
    /// loop adds (±4,0) and (±3,±1), then the last loop adds (-2,±2), (0,±2) and (2,±2), twelve
    /// beads in all.
    /// </summary>
    public void RandomLoad(int size)
    {
        for (int i = 2; i < size + 1; i ++)
        {
            int lMin = 0;
            int lMax = i * 2;
            // Walks the side edges: lMin counts up from 0 while lMax counts down from 2i, so each
            // step moves one row out and one unit in.
            while (lMin < i)
            {
                int wayMax = 1;
                if (lMax != 0)
                {
                    wayMax = 2;
                }
                for (int j = 0; j < wayMax; j ++)
                {
                    // When lMin is 0, negating it gives the same cell, so a single pass keeps it
                    // from being added twice, which AddBead would reject with an error.
                    int wayMin = 1;
                    if (lMin != 0)
                    {
                        wayMin = 2;
                    }
                    for (int k = 0; k < wayMin; k ++)
                    {
                        int x = lMax;
                        int y = lMin;
                        AddBead(x, y, BeadType.bubble_1);
                        lMin = -lMin;
                    }
                    lMin = Mathf.Abs(lMin);
                    lMax = -lMax;
                }
                lMax = Mathf.Abs(lMax);
                lMin ++;
                lMax --;
            }
            // Adds the top and bottom rows y = ±i, with x running from -i to i in steps of 2.
            for (int k = 0; k < i + 1; k ++)
            {
                int wayMax = 1;
                if (i != 0)
                {
                    wayMax = 2;
                }
                for (int j = 0; j < wayMax; j ++)
                {
                    int x = k * 2 - Mathf.Abs(i);
                    int y = i;
                    AddBead(x, y, BeadType.bubble_1);
                    // The loop counter i is negated here to reach the mirrored row and restored by
                    // Mathf.Abs after the pass; the outer for loop needs it positive again.
                    i = -i;
                }
                i = Mathf.Abs(i);
            }
        }
    }

    public int beadCount
    {
        get { return beads.Count; }
    }

    public bool HasBead(Point p)
    {
        return beads.ContainsKey(p.key);
    }

    /// <summary>
    /// An empty cell gives null after a log line rather than an exception.
    /// </summary>
    public TeachBead GetBead(Point p)
    {
        if (HasBead(p))
        {
            return beads[p.key];
        }
        Debug.Log("p = " + p.key);
        return null;
    }

    /// <summary>
    /// The bead is looked up before removal because RemoveBead takes it out of the map; an empty
    /// cell returns null and removes nothing.
    /// </summary>
    public TeachBead GetBeadAndRemove(Point p)
    {
        TeachBead bead = GetBead(p);
        RemoveBead(p);
        return bead;
    }

    /// <summary>
    /// Creates a bead only in an empty cell and places it at the cell's position from
    /// BeadWheel.Key2Pos; SetParent with false keeps local values, so that position is in
    /// beadContent's space. A taken cell logs an error and returns null without creating anything.
    /// </summary>
    public TeachBead AddBead(Point p, BeadType bt)
    {
        if (!HasBead(p))
        {
            TeachBead go = TeachBead.Create(bt);
            go.transform.SetParent(beadContent, false);
            go.point = p;
            go.transform.localPosition = BeadWheel.Key2Pos(go.point.key);
            beads[p.key] = go;
            go.InstallIn();
            return go;
        }
        else
        {
            Debug.LogError("Add Bead Error = " + p);
        }
        return null;
    }

    public TeachBead AddBead(int x, int y, BeadType bt)
    {
        return AddBead(new Point(x, y), bt);
    }

    /// <summary>
    /// Only unregisters the bead and turns its image back on; the object stays in the scene, so
    /// callers drop it or hand it on.
    /// </summary>
    public void RemoveBead(Point point)
    {
        if (HasBead(point))
        {
            var bead = GetBead(point);
            beads.Remove(point.key);
            bead.beadImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The bead leaves the map before DropOut, so later searches no longer find the falling bead.
    /// </summary>
    public void RemoveAndDrop(Point point)
    {
        if (HasBead(point))
        {
            TeachBead b = GetBead(point);
            RemoveBead(point);
            b.DropOut();
        }
    }

    /// <summary>
    /// Points with no bead are skipped, so the result can be shorter than ps; with remove set, each
    /// returned bead also leaves the map, which CheckChip uses.
    /// </summary>
    public List<TeachBead> Points2Beads(List<Point> ps, bool remove = false)
    {
        List<TeachBead> result = new List<TeachBead>();
        foreach (Point p in ps)
        {
            if (HasBead(p))
            {
                if (remove)
                {
                    result.Add(GetBeadAndRemove(p));
                }
                else
                {
                    result.Add(GetBead(p));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Converts a cell to world space by placing a throwaway child of beadContent at the cell's
    /// local position and reading its world position, so beadContent's current rotation and scale
    /// are included; Destroy removes the helper only at the end of the frame.
    /// </summary>
    public Vector3 Point2Pos(Point p)
    {
        GameObject go = new GameObject();
        go.transform.SetParent(beadContent.transform, false);
        go.transform.localPosition = BeadWheel.Key2Pos(p.key);
        Vector3 result = go.transform.position;
        Destroy(go);
        return result;
    }

    /// <summary>
    /// The reverse of Point2Pos: the world position is read back in beadContent's local space and
    /// snapped to a key by BeadWheel.Pos2Key.
    /// </summary>
    public Point Pos2Point(Vector3 pos)
    {
        GameObject go = new GameObject();
        go.transform.SetParent(beadContent.transform, false);
        go.transform.position = pos;
        Point result = new Point(BeadWheel.Pos2Key(go.transform.localPosition));
        Destroy(go);
        return result;
    }

    //发射时会出现穿模，即将发射的泡泡在指定位置放不下
    //这里修正最后获得的位置
    private Point FindLastEmpty(Point p0)
    {
        // Breadth-first search from the snapped cell: a taken cell is expanded into its
        // neighbours, so the first free cell dequeued is the one the fewest steps away.
        Queue<Point> nextCheck = new Queue<Point>();
        List<Point> hasChecked = new List<Point>();
        nextCheck.Enqueue(p0);
        while (nextCheck.Count > 0)
        {
            Point p = nextCheck.Dequeue();
            if (!hasChecked.Contains(p))
            {
                hasChecked.Add(p);
                // Heights below 2 are treated as unusable, so the centre area is never returned as
                // a landing cell.
                if (HasBead(p) || p.height < 2)
                {
                    BeadWheel.GetAllDir(p, (Point po) =>
                    {
                        nextCheck.Enqueue(po);
                    });
                }
                else
                {
                    return p;
                }
            }
        }
        // When the queue runs dry, the original cell is returned even though it was found taken.
        return p0;
    }

    public Point Pos2PointByLast(Vector3 pos)
    {
        return FindLastEmpty(Pos2Point(pos));
    }

    /// <summary>
    /// Rotates the cell's offset by beadContent's world z angle only, giving where the cell sits
    /// after the wheel has turned, without scale or translation.
    /// </summary>
    public Vector3 Point2TrulyLocalPos(Point p)
    {
        return Quaternion.Euler(new Vector3(0, 0, beadContent.transform.eulerAngles.z)) * BeadWheel.Key2Pos(p.key);
    }

    private static float VectorAngle(Vector2 from, Vector2 to)
    {
        // A Vector2.one argument short-circuits to zero, which leaves the wheel's spin unchanged
        // on that append.
        if (from == Vector2.one || to == Vector2.one)
        {
            return 0;
        }
        float angle = Vector2.Angle(from, to);
        // The sign of the cross product's z gives the turn direction, so the result runs from -180
        // to 180 rather than 0 to 180.
        float s = Vector3.Cross(from, to).z;
        return s > 0 ? angle : -angle;
    }

    /// <summary>
    /// The landing cell is picked before the enable check, but nothing is attached or spun while
    /// the wheel is off. The angle is measured from the bead's last velocity to the direction from
    /// the bead to the wheel centre.
    /// </summary>
    public void ShotAppend(TeachBead go)
    {
        Point p = Pos2PointByLast(go.transform.position);
        float offsetAngle = VectorAngle(go.lastVelocity, transform.position - go.transform.position);
        if (enable)
        {
            // Spin is added only when the bead was placed. For example, a hit 30° off centre on a
            // 100-bead wheel adds sin 30° × 86 ≈ 43, and the sign of the angle sets the direction.
            if (AppendBead(go, p))
            {
                // The spin power falls as the wheel fills but is never below 1. At 100 beads it is
                // (3735 - 1500) / 26 ≈ 86, and from 184 beads on it stays at 1.
                float power0 = Mathf.Max(1f, (3735 - 15 * beads.Count) / 26f);
                // The sine of the offset angle means a shot straight at the centre adds no spin,
                // while a tangential hit adds the full power.
                rotateAnimation.angularVelocity += Mathf.Sin(offsetAngle * Mathf.Deg2Rad) * power0;
            }
        }
    }

    /// <summary>
    /// Unlike AddBead, this registers an existing shot bead and does not call InstallIn;
    /// TeachGameControl does that when no match follows. Zeroing the rigidbody velocity stops the
    /// bead where it is.
    /// </summary>
    public bool AppendBead(TeachBead go, Point p)
    {
        if (!HasBead(p))
        {
            // The world position is kept across the reparent so the bead stays where it collided
            // instead of jumping to its cell position.
            Vector2 tmp = go.transform.position;
            go.transform.SetParent(beadContent.transform, false);
            go.transform.position = tmp;
            go.point = p;
            beads[go.point.key] = go;
            go.rb2d.velocity = Vector2.zero;
            return true;
        }
        else
        {
            Debug.LogError("Append Bead Error = " + p);
            return false;
        }
    }

    //暂时使用这种随机方式
    public BeadType RandomExistNormalTypes
    {
        // This throws when existNormalTypes is empty, so callers check its Count first.
        get { return existNormalTypes[Random.Range(0, existNormalTypes.Count)]; }
    }

    /// <summary>
    /// The order matters: the drop check runs first, so beads it drops are already off the map when
    /// the type lists are rebuilt. On an empty wheel both counts are 0, nothing drops and both
    /// lists end empty.
    /// </summary>
    public void CheckState()
    {
        //如果只剩一种特殊泡泡就移除（移除时会掉落）
        List<Point> otherPs = new List<Point>();
        // Points are collected first and removed afterwards, because removing from a Dictionary
        // during its own foreach throws.
        foreach (var bead in beads)
        {
            if (!bead.Value.hasNormalType)
            {
                otherPs.Add(bead.Value.point);
            }
        }
        // Drop-out happens only when every bead left lacks a normal type; a single normal bead
        // keeps them all in place.
        if (beads.Count == otherPs.Count)
        {
            foreach (Point otherP in otherPs)
            {
                RemoveAndDrop(otherP);
            }
        }
        //调整泡泡转盘转速
        const float baseDrag = 0.75f;
        // Every call resets the drag to 0.75, replacing other values such as the 0.5 that
        // TeachGameControl.DoSpin sets shortly before its own CheckState.
        rotateAnimation.angularDrag = baseDrag;
        //更新场上有哪些种类
        existTypes.Clear();
        existNormalTypes.Clear();
        foreach (var bead in beads)
        {
            // existTypes records trulyType while existNormalTypes records beadType, so one bead
            // can add different values to the two lists.
            if (!existTypes.Contains(bead.Value.trulyType))
            {
                existTypes.Add(bead.Value.trulyType);
            }
            if (bead.Value.hasNormalType && !existNormalTypes.Contains(bead.Value.beadType))
            {
                existNormalTypes.Add(bead.Value.beadType);
            }
        }
    }

    /// <summary>
    /// Splits the wheel into connected clusters by flood fill and returns every cluster with no
    /// bead at height 2, already removed from the map but not dropped; ClearChip drops them later.
    /// For example, if a pop removes the only height-2 bead holding three outer beads, those three
    /// come back as one list.
    /// </summary>
    public List<List<TeachBead>> CheckChip()
    {
        List<List<TeachBead>> chips = new List<List<TeachBead>>();
        List<Point> restBeads = new List<Point>();
        foreach (var bead in beads)
        {
            restBeads.Add(bead.Value.point);
        }
        while (restBeads.Count > 0)
        {
            List<Point> chipBeads = new List<Point>();
            FindChip(chipBeads, restBeads[0]);
            bool willDrop = true;
            foreach (Point p in chipBeads)
            {
                restBeads.Remove(p);
                if (p.height == 2)
                {
                    willDrop = false;
                }
            }
            if (willDrop)
            {
                chips.Add(Points2Beads(chipBeads, true));
            }
        }
        return chips;
    }

    /// <summary>
    /// Depth-first and recursive, so the recursion goes as deep as the cluster is large; bs doubles
    /// as the visited set, so each bead is added once.
    /// </summary>
    private void FindChip(List<Point> bs, Point point)
    {
        if (HasBead(point) && !bs.Contains(point))
        {
            bs.Add(point);
            BeadWheel.GetAllDir(point, (Point p) => { FindChip(bs, p); });
        }
    }

    /// <summary>
    /// Picks every bead whose Point difference from p is at most 2, gathering them in a list first
    /// because the map cannot change while it is enumerated.
    /// </summary>
    public void RangeClear(Point p)
    {
        List<TeachBead> clears = new List<TeachBead>();
        foreach (var bead in beads)
        {
            if (bead.Value.point - p <= 2)
            {
                clears.Add(bead.Value);
            }
        }
        // The beads are taken off the map now, but their drop is delayed one frame by the
        // coroutine.
        foreach (TeachBead b in clears)
        {
            RemoveBead(b.point);
        }
        StartCoroutine(DoRangeClear(clears));
    }

    IEnumerator DoRangeClear(List<TeachBead> clears)
    {
        // Yielding 1 waits a single frame, the same as yielding null.
        yield return 1;
        foreach (TeachBead b in clears)
        {
            b.DropOut();
        }
        // RangeClear has returned before this runs, so the cluster drop that OnBeadCollideWheel's
        // CheckState queues on onClearEnd is already in place and fires here.
        TeachGameControl.Instance.OnClearEnd();
    }

    /// <summary>
    /// Picks one type on the wheel, preferring types after bubble_6 in the enum, and clears every
    /// bead of it, grouped by height. existTypes must be rebuilt first and non-empty, because
    /// Random.Range(0, 0) returns 0 and indexing an empty list throws.
    /// </summary>
    public void ShakeClear()
    {
        GameObject effect = PrefabManager.New("ShakeClearEffect");
        effect.transform.SetParent(TeachGameControl.Instance.transform, false);
        effect.transform.position = transform.position;
        //首先确定消除的泡泡
        List<BeadType> typesIn = new List<BeadType>();
        foreach (var b in existTypes)
        {
            if (b > BeadType.bubble_6)
            {
                typesIn.Add(b);
            }
        }
        BeadType target;
        if (typesIn.Count > 0)
        {
            target = typesIn[Random.Range(0, typesIn.Count)];
        }
        else
        {
            target = existTypes[Random.Range(0, existTypes.Count)];
        }
        //存储待消除的泡
        var clearqueue = new List<Point>[11];
        for (int i = 0; i < clearqueue.Length; ++i)
        {
            clearqueue[i] = new List<Point>();
        }
        foreach (var bead in beads)
        {
            if (bead.Value.trulyType == target)
            {
                clearqueue[bead.Value.point.height].Add(bead.Value.point);
            }
        }
        StartCoroutine(DoShakeClear(clearqueue, target));
    }

    /// <summary>
    /// Each height bucket takes one step, 0.08 s apart, so the eleven buckets take about 0.88 s
    /// even when most are empty. Ice types are broken in place rather than removed. The game state
    /// is rechecked before OnClearEnd, so clusters found loose then are dropped by that same
    /// OnClearEnd.
    /// </summary>
    IEnumerator DoShakeClear(List<Point>[] clearqueue, BeadType type)
    {
        if (type == BeadType.icebox || type == BeadType.icebox_spread)
        {
            foreach (List<Point> ps in clearqueue)
            {
                foreach (Point p in ps)
                {
                    GetBead(p).BreakIce();
                }
                yield return new WaitForSeconds(0.08f);
            }
        }
        else
        {
            foreach (List<Point> ps in clearqueue)
            {
                foreach (Point p in ps)
                {
                    RemoveAndDrop(p);
                }
                yield return new WaitForSeconds(0.08f);
            }
        }
        TeachGameControl.Instance.CheckState();
        TeachGameControl.Instance.OnClearEnd();
    }

    /// <summary>
    /// Drops beads that CheckChip already took off the map; the null test also passes over
    /// destroyed beads, since Unity's equality treats destroyed objects as null.
    /// </summary>
    public void ClearChip(List<List<TeachBead>> chips)
    {
        foreach (List<TeachBead> chip in chips)
        {
            foreach (TeachBead go in chip)
            {
                if (go != null)
                {
                    go.DropOut();
                }
            }
        }
    }

    /// <summary>
    /// Advances spreading ice by one bead: one spread bead with at least one normal neighbour is
    /// picked at random, then one of those neighbours, also at random, becomes ice and spread. The
    /// next flag lists each bead once however many normal neighbours it has, and nothing changes
    /// when no spread bead touches a normal one.
    /// </summary>
    public void FindNextSpread()
    {
        List<TeachBead> spreadBeads = new List<TeachBead>();
        foreach (var item in beads)
        {
            TeachBead bead = item.Value;
            if (bead.spread)
            {
                bool next = false;
                BeadWheel.GetAllDir(bead.point, (Point p) =>
                {
                    if (!next && beads.ContainsKey(p.key) && beads[p.key].isNormalType)
                    {
                        spreadBeads.Add(bead);
                        next = true;
                    }
                });
                if (next)
                {
                    continue;
                }
            }
        }
        if (spreadBeads.Count > 0)
        {

            TeachBead selected = spreadBeads[Random.Range(0, spreadBeads.Count)];
            List<TeachBead> options = new List<TeachBead>();
            BeadWheel.GetAllDir(selected.point, (Point p) =>
            {
                if (beads.ContainsKey(p.key) && beads[p.key].isNormalType)
                {
                    options.Add(beads[p.key]);
                }
            });
            // Options is never empty here, because the bead was only selected after a normal
            // neighbour was found.
            selected = options[Random.Range(0, options.Count)];
            selected.ice = true;
            selected.spread = true;
            selected.Refresh();
        }
    }

    /// <summary>
    /// Flood-fills from point through cells holding the start bead's beadType, the start bead
    /// included; empty cells and other types are marked visited but not expanded. An empty start
    /// cell returns an empty list, and an ice start bead lands only in nearIce. For example, a shot
    /// bead touching two of its type, one of which touches a third, returns four points.
    /// </summary>
    public List<Point> FindSame(Point point)
    {
        // nearIce is shared state that BreakNearIce reads, so it has to be called after this
        // method.
        nearIce.Clear();
        List<Point> result = new List<Point>();
        if (HasBead(point))
        {
            //广度优先搜索，这里不会出现死循环(会标记所有访问过的place)
            Queue<Point> tempNext = new Queue<Point>();
            List<Point> tempHas = new List<Point>();
            var type = beads[point.key].beadType;
            tempNext.Enqueue(point);
            while (tempNext.Count > 0)
            {
                Point p = tempNext.Dequeue();
                if (tempHas.IndexOf(p) < 0)
                {
                    tempHas.Add(p);
                    if (beads.ContainsKey(p.key))
                    {
                        // Ice beads stop the flood but are remembered, so a successful match can
                        // break them afterwards.
                        if (beads[p.key].ice)
                        {
                            //如果是冰块
                            nearIce.Add(p);
                        }
                        else if (beads[p.key].beadType == type)
                        {
                            result.Add(p);
                            BeadWheel.GetAllDir(p, (Point p0) => { tempNext.Enqueue(p0); });
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the nearIce of the latest FindSame; TeachGameControl.CheckClear calls it only when the
    /// match is big enough, so ice next to a failed match stays.
    /// </summary>
    public void BreakNearIce()
    {
        foreach (var p in nearIce)
        {
            GetBead(p).BreakIce();
        }
    }
    /// <summary>
    /// The beads must already be off the map; this only animates their drop and ends with
    /// OnClearEnd.
    /// </summary>
    public void PopClear(List<TeachBead> bs)
    {
        StartCoroutine(DoPopClear(bs));
    }

    /// <summary>
    /// Holds only the delay of the current pop step and is overwritten on every iteration.
    /// </summary>
    float cd = 0.01f;

    IEnumerator DoPopClear(List<TeachBead> bs)
    {
        for (int i = 0; i < bs.Count; i ++)
        {
            bs[i].DropOut();
            // The delay shrinks as i grows and is clamped to the range 0.01 to 0.05. At i = 1 it
            // is 0.16 / 3.5 ≈ 0.046. Once the delay reaches the floor, three beads drop per step.
            cd = Mathf.Clamp(0.16f / ((i + 1.5f) * i + 1) * Mathf.Max(1, i), 0.01f, 0.05f);
            // The exact float comparison holds because Mathf.Clamp returns the lower bound itself.
            // The floor is first reached at i = 15 (0.16 × 15 / 248.5 ≈ 0.0097), so from the
            // sixteenth bead on, the inner loop moves i past two extra beads, which the for loop
            // then skips.
            if (cd == 0.01f)
            {
                for (int l = 2; l > 0; l --)
                {
                    i ++;
                    if (i < bs.Count)
                    {
                        bs[i].DropOut();
                    }
                    else
                    {
                        break;
                    }
                }
            }
            SoundManager.Play("new/bubblepop.ogg", 1f);
            yield return new WaitForSeconds(cd);
        }
        TeachGameControl.Instance.OnClearEnd();
    }

    /// <summary>
    /// As in RangeClear, points are gathered before any removal, since the map cannot change while
    /// it is enumerated.
    /// </summary>
    public void SpinClear()
    {
        List<Point> clears = new List<Point>();
        foreach (TeachBead b in beads.Values)
        {
            // Only beads at height 8 or more are flung off by a spin.
            if (b.point.height > 7)
            {
                clears.Add(b.point);
            }
        }
        foreach (var c in clears)
        {
            RemoveAndDrop(c);
        }
    }
}
