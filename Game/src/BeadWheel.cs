/*
 * Keeps the spinning wheel of beads on a hex grid, with installed beads in a dictionary keyed by
 * their Point's key; Key2Pos and Pos2Key map between cells and local positions under beadContent.
 * A shot bead joins through ShotAppend, which snaps it to a free cell, gives GameControl a
 * snapshot of the wheel and adds spin. CheckState then rebuilds the type lists and danger
 * warnings. Matches come from FindSame and loose groups from CheckChip. The clear methods
 * unregister beads through RemoveBead, which also drops their AnotherBeadWheel mirror, and then
 * drop them, often over several frames in coroutines that end by calling GameControl.OnClearEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class BeadWheel : EXMonoBehaviour
{
    public static BeadWheel Instance = null;
    public RectTransform beadContent;
    public RotateAnimation rotateAnimation;

    /// <summary>
    /// Installed beads keyed by Point.key; adds, removes and lookups all go through this map, so a
    /// bead missing from it is no longer part of the wheel even while its object still exists.
    /// </summary>
    private Dictionary<string, Bead> beads = new Dictionary<string, Bead>();

    /// <summary>
    /// Rebuilt by CheckState: existTypes holds each distinct trulyType on the wheel,
    /// existNormalTypes each distinct beadType among beads with hasNormalType.
    /// </summary>
    public List<BeadType> existTypes = new List<BeadType>();
    public List<BeadType> existNormalTypes = new List<BeadType>();

    /// <summary>
    /// Ice cells met by the latest FindSame, which clears it first; BreakNearIce works on it, so it
    /// must follow the FindSame it belongs to.
    /// </summary>
    private List<Point> nearIce = new List<Point>();

    /// <summary>
    /// The beads that can reach a wall as the wheel turns; GameControl checks them every step.
    /// </summary>
    public List<Bead> dangerBeads = new List<Bead>();

    public int StarCount { get; private set; }

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    /// <summary>
    /// Turning the wheel off also stops its spin by zeroing the angular velocity; turning it on
    /// changes nothing else.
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

    private bool collision = true;

    /// <summary>
    /// Whether the wheel takes hits: its beads' colliders follow it (off while teaching and
    /// spinning up).
    /// </summary>
    public bool Collision
    {
        get { return collision; }
        set
        {
            collision = value;
            // Only beads installed at this moment are updated.
            foreach (var bead in beads.Values)
            {
                bead.enable = value;
            }
        }
    }

    /// <summary>
    /// Neighbouring cells are 2 x Bead.CollisionRadius apart.
    /// </summary>
    public static Vector2 Key2Pos(string key)
    {
        // With R = Bead.CollisionRadius, cell (2,0) maps to (2R, 0) and cell (1,1) to (R, R√3),
        // both 2R from the centre.
        Point p = new Point(key);
        return new Vector2(p.x * Bead.CollisionRadius, p.y * Bead.CollisionRadius * Mathf.Sqrt(3));
    }

    /// <summary>
    /// The key of the nearest cell: axial (q, r) with x = 2q + r, y = r, rounded as cube
    /// coordinates.
    /// </summary>
    public static string Pos2Key(Vector2 pos)
    {
        // r counts rows of height R√3 and q follows from x/R = 2q + r; for pos (2R, 0) this gives
        // r = 0, q = 1, s = -1, so Point (2, 0).
        float r = pos.y / (Bead.CollisionRadius * Mathf.Sqrt(3));
        float q = (pos.x / Bead.CollisionRadius - r) / 2;
        float s = -q - r;
        int rq = Mathf.RoundToInt(q);
        int rr = Mathf.RoundToInt(r);
        int rs = Mathf.RoundToInt(s);
        float dq = Mathf.Abs(rq - q);
        float dr = Mathf.Abs(rr - r);
        float ds = Mathf.Abs(rs - s);
        // Rounding each coordinate alone can break q + r + s = 0, so the one with the largest
        // rounding error is rebuilt from the other two, which makes the result an existing cell.
        if (dq > dr && dq > ds)
        {
            rq = -rr - rs;
        }
        else if (dr > ds)
        {
            rr = -rq - rs;
        }
        return new Point(2 * rq + rr, rr).key;
    }

    /// <summary>
    /// Calls the action on the six neighbours in a fixed order, taking positive y as up: right,
    /// upper right, upper left, left, lower left, lower right. Queue-based searches visit
    /// neighbours in this order.
    /// </summary>
    public static void GetAllDir(Point p, Action<Point> action)
    {
        action(new Point(p.x + 2, p.y));
        action(new Point(p.x + 1, p.y + 1));
        action(new Point(p.x - 1, p.y + 1));
        action(new Point(p.x - 2, p.y));
        action(new Point(p.x - 1, p.y - 1));
        action(new Point(p.x + 1, p.y - 1));
    }

    /// <summary>
    /// Fills rings 2 to size with random beads; the centre and ring 1 are not added here. Ring i
    /// has 6i cells: the while loop places the side cells (±(2i - lMin), ±lMin) for lMin from 0 to
    /// i - 1, and the k loop places the rows y = ±i with x from -i to i in steps of 2.
    /// </summary>
    public void RandomLoad(int size)
    {
        for (int i = 2; i < size + 1; i ++)
        {
            int lMin = 0;
            int lMax = i * 2;
            while (lMin < i)
            {
                int wayMax = 1;
                if (lMax != 0)
                {
                    wayMax = 2;
                }
                for (int j = 0; j < wayMax; j ++)
                {
                    int wayMin = 1;
                    if (lMin != 0)
                    {
                        wayMin = 2;
                    }
                    for (int k = 0; k < wayMin; k ++)
                    {
                        int x = lMax;
                        int y = lMin;
                        AddBead(x, y, BeadType.random);
                        // Flipping the sign gives the mirror cell below; for lMin = 0 a single
                        // pass runs, so an axis cell is not added twice.
                        lMin = -lMin;
                    }
                    lMin = Mathf.Abs(lMin);
                    lMax = -lMax;
                }
                lMax = Mathf.Abs(lMax);
                lMin ++;
                lMax --;
            }
            // For i = 2 the side loop adds (4,0), (-4,0), (3,±1) and (-3,±1), and this loop adds
            // (-2,±2), (0,±2) and (2,±2): 12 cells.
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
                    AddBead(x, y, BeadType.random);
                    // i is negated to reach the bottom row, and the Abs below restores it, so the
                    // outer loop counter is unchanged after each k.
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
    /// An empty cell logs its key and gives null.
    /// </summary>
    public Bead GetBead(Point p)
    {
        if (HasBead(p))
        {
            return beads[p.key];
        }
        Debug.Log("p = " + p.key);
        return null;
    }

    /// <summary>
    /// Reads before removing, because RemoveBead unregisters the bead; an empty cell gives null and
    /// removes nothing.
    /// </summary>
    public Bead GetBeadAndRemove(Point p)
    {
        Bead bead = GetBead(p);
        RemoveBead(p);
        return bead;
    }

    /// <summary>
    /// Creates a bead of type bt at the centre of cell p and installs it. An occupied cell only
    /// logs an error and returns null, and nothing is created.
    /// </summary>
    public Bead AddBead(Point p, BeadType bt)
    {
        if (!HasBead(p))
        {
            Bead go = Bead.Create(bt);
            go.transform.SetParent(beadContent, false);
            go.point = p;
            go.transform.localPosition = Key2Pos(go.point.key);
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

    public Bead AddBead(int x, int y, BeadType bt)
    {
        return AddBead(new Point(x, y), bt);
    }

    /// <summary>
    /// Unregisters a bead without destroying it, so the caller keeps the object, usually to drop
    /// it. It also leaves dangerBeads, shows its own picture again and loses its AnotherBeadWheel
    /// mirror. Empty cells are ignored.
    /// </summary>
    public void RemoveBead(Point point)
    {
        if (HasBead(point))
        {
            var bead = GetBead(point);
            beads.Remove(point.key);
            dangerBeads.Remove(bead);
            bead.beadImage.gameObject.SetActive(true);
            AnotherBeadWheel.Instance.RemoveBead(point);
        }
    }

    public void RemoveAndDrop(Point point)
    {
        if (HasBead(point))
        {
            // Fetched first because RemoveBead makes the bead unreachable by point.
            Bead b = GetBead(point);
            RemoveBead(point);
            b.DropOut();
        }
    }

    /// <summary>
    /// Points without a bead are skipped, so the result can be shorter than ps; with remove set,
    /// each found bead is also unregistered.
    /// </summary>
    public List<Bead> Points2Beads(List<Point> ps, bool remove = false)
    {
        List<Bead> result = new List<Bead>();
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

    public Point Pos2Point(Vector3 pos)
    {
        // A throwaway child of beadContent converts the world position into beadContent's local
        // frame, so the wheel's current turn and offset are accounted for before Pos2Key rounds
        // it. The object is destroyed afterwards.
        GameObject go = new GameObject();
        go.transform.SetParent(beadContent.transform, false);
        go.transform.position = pos;
        Point result = new Point(Pos2Key(go.transform.localPosition));
        Destroy(go);
        return result;
    }

    //发射时会出现穿模，即将发射的泡泡在指定位置放不下
    //这里修正最后获得的位置
    private Point FindLastEmpty(Point p0)
    {
        // Breadth-first search from p0 that passes through occupied cells and cells with height
        // below 2. It returns the first free cell of height 2 or more, so a free p0 of that height
        // comes back unchanged.
        Queue<Point> nextCheck = new Queue<Point>();
        List<Point> hasChecked = new List<Point>();
        nextCheck.Enqueue(p0);
        while (nextCheck.Count > 0)
        {
            Point p = nextCheck.Dequeue();
            if (!hasChecked.Contains(p))
            {
                hasChecked.Add(p);
                if (HasBead(p) || p.height < 2)
                {
                    GetAllDir(p, (Point po) =>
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
        return p0;
    }

    public Point Pos2PointByLast(Vector3 pos)
    {
        return FindLastEmpty(Pos2Point(pos));
    }

    /// <summary>
    /// Signed angle in degrees, positive when the cross product's z is positive
    /// (counter-clockwise): from (1,0) to (0,1) gives 90, and the reverse gives -90. Either
    /// argument equal to Vector2.one gives 0.
    /// </summary>
    private static float VectorAngle(Vector2 from, Vector2 to)
    {
        if (from == Vector2.one || to == Vector2.one)
        {
            return 0;
        }
        float angle = Vector2.Angle(from, to);
        float s = Vector3.Cross(from, to).z;
        return s > 0 ? angle : -angle;
    }

    public void ShotAppend(Bead go)
    {
        Point p = Pos2PointByLast(go.transform.position);
        // Angle between the bead's last flight direction and the line from the bead to the wheel's
        // centre; it is 0 for a shot aimed at the centre.
        float offsetAngle = VectorAngle(go.lastVelocity, transform.position - go.transform.position);
        if (enable)
        {
            // The wheel before this shot, kept for time reversal.
            Dictionary<Point, BeadType> last = new Dictionary<Point, BeadType>();
            foreach (var bead in beads.Values)
            {
                last[bead.point] = bead.trulyType;
            }
            GameControl.Instance.NearGameEnd(last, go.trulyType);
            if (AppendBead(go, p))
            {
                // power0 falls as the wheel fills, counted after the append: 100 beads give (3735
                // - 1500) / 26 ≈ 86, and from 248 beads on it stays at the floor of 1.
                float power0 = Mathf.Max(1f, (3735 - 15 * beads.Count) / 26f);
                // The sine makes a dead-centre hit add no spin and a side-on hit add all of
                // power0; the sign of the angle sets the direction.
                rotateAnimation.angularVelocity += Mathf.Sin(offsetAngle * Mathf.Deg2Rad) * power0;
            }
        }
    }

    /// <summary>
    /// Adds the bead to the nearest free cell even while the wheel is off, with no snapshot for
    /// GameControl and no added spin.
    /// </summary>
    public void PunishAppend(Bead go)
    {
        AppendBead(go, Pos2PointByLast(go.transform.position));
    }

    /// <summary>
    /// Reparents the bead under beadContent but keeps it at the world point where it hit; it is not
    /// moved to its cell's centre. tmp is a Vector2, so the position's z becomes 0. An occupied p
    /// logs an error and returns false.
    /// </summary>
    public bool AppendBead(Bead go, Point p)
    {
        if (!HasBead(p))
        {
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
        // Integer Random.Range excludes the upper bound, so each listed type is equally likely.
        // With an empty list, index 0 is invalid, so callers check the count first, as
        // Cannon.FillDepot does.
        get { return existNormalTypes[Random.Range(0, existNormalTypes.Count)]; }
    }

    /// <summary>
    /// Removals come first so that the type lists and danger list built afterwards already reflect
    /// them. With no beads both counts are 0, and the first loop removes nothing.
    /// </summary>
    public void CheckState()
    {
        //如果只剩一种特殊泡泡就移除（移除时会掉落）
        List<Point> otherPs = new List<Point>();
        foreach (var bead in beads)
        {
            if (!bead.Value.hasNormalType)
            {
                otherPs.Add(bead.Value.point);
            }
        }
        if (beads.Count == otherPs.Count)
        {
            foreach (Point otherP in otherPs)
            {
                RemoveAndDrop(otherP);
            }
        }
        //调整泡泡转盘转速
        const float baseDrag = 0.75f;
        // Low-friction levels use a third of the drag: 0.25 instead of 0.75.
        rotateAnimation.angularDrag = GameControl.Instance.selectLevel.lowFriction ? baseDrag / 3 : baseDrag;
        //更新场上有哪些种类
        existTypes.Clear();
        existNormalTypes.Clear();
        foreach (var bead in beads)
        {
            if (!existTypes.Contains(bead.Value.trulyType))
            {
                existTypes.Add(bead.Value.trulyType);
            }
            if (bead.Value.hasNormalType && !existNormalTypes.Contains(bead.Value.beadType))
            {
                existNormalTypes.Add(bead.Value.beadType);
            }
        }
        CheckDanger();
    }

    void CheckDanger()
    {
        // A bead can reach a side wall or the top when its distance from the centre plus half its
        // radius reaches the limit GameControl measures against.
        float side = GameControl.Instance.wallCollisionRadius;
        // The top limit shrinks as the wheel sits higher. The half radius added here and to reach
        // cancels, so the top test is distance ≥ height / 2 - y.
        float top = GameControl.Instance.unCollisionRect.height / 2 - transform.localPosition.y + Bead.CollisionRadius / 2;
        dangerBeads.Clear();
        foreach (var bead in beads.Values)
        {
            // Key2Pos ignores the wheel's turn, so this uses the distance from the centre. For
            // example, cell (4,0) lies 4R out, which gives reach 4.5R.
            float reach = Key2Pos(bead.point.key).magnitude + Bead.CollisionRadius / 2;
            if (reach >= side || reach >= top)
            {
                dangerBeads.Add(bead);
                bead.DoWarning();
            }
            else
            {
                bead.EndWarning();
            }
        }
    }

    /// <summary>
    /// 3 stars come with an empty wheel and end the level once its last bubbles have fallen.
    /// </summary>
    public void SetStar(int star)
    {
        StarCount = star;
        // Thanks to the gameOver check, a repeated 3 only stores the count. Settlement runs 1
        // second after DoGameOver.
        if (star == 3 && !GameControl.Instance.gameOver)
        {
            GameControl.Instance.gameOver = true;
            GameControl.Instance.DoGameOver();
            Timer.DelayToDo(this, () => GameControl.Instance.OnGameSettlement(), 1f);
        }
    }

    /// <summary>
    /// The won stars among GameControl.starTargets' children pop up one after another.
    /// </summary>
    public void DoStarUp()
    {
        Transform targets = GameControl.Instance.starTargets;
        for (int i = 0; i < StarCount; i++)
        {
            Transform star = targets.GetChild(i);
            star.gameObject.SetActive(true);
            star.localScale = Vector3.zero;
            // Star i starts after 0.3 i seconds and grows for 0.3 seconds, so three stars finish
            // 0.9 seconds after the first begins; targets needs at least StarCount children.
            DOTween.Sequence().AppendInterval(0.3f * i).Append(star.DOScale(Vector3.one, 0.3f));
        }
    }

    /// <summary>
    /// Splits the wheel into connected groups and takes out each group that has no bead at height
    /// 2. Those beads are unregistered here and returned for ClearChip to drop. restBeads[0] always
    /// holds a bead, so each pass removes at least one point and the loop ends.
    /// </summary>
    public List<List<Bead>> CheckChip()
    {
        List<List<Bead>> chips = new List<List<Bead>>();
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
    /// Recursive flood fill over the six neighbours. bs doubles as the visited list, and the
    /// recursion depth can reach the group's size.
    /// </summary>
    private void FindChip(List<Point> bs, Point point)
    {
        if (HasBead(point) && !bs.Contains(point))
        {
            bs.Add(point);
            GetAllDir(point, (Point p) => { FindChip(bs, p); });
        }
    }

    /// <summary>
    /// Beads whose Point difference from p is at most 2 are gathered first, because RemoveBead
    /// changes the dictionary, and it cannot change while being enumerated.
    /// </summary>
    public void RangeClear(Point p)
    {
        List<Bead> clears = new List<Bead>();
        foreach (var bead in beads)
        {
            if (bead.Value.point - p <= 2)
            {
                clears.Add(bead.Value);
            }
        }
        foreach (Bead b in clears)
        {
            RemoveBead(b.point);
        }
        StartCoroutine(DoRangeClear(clears));
    }

    IEnumerator DoRangeClear(List<Bead> clears)
    {
        // Yielding 1 waits one frame, so the drop starts on the next frame, after the beads have
        // left the wheel.
        yield return 1;
        foreach (Bead b in clears)
        {
            b.DropOut();
        }
        GameControl.Instance.OnClearEnd();
    }

    public void ShakeClear()
    {
        GameObject effect = PrefabManager.New("ShakeClearEffect");
        effect.transform.SetParent(GameControl.Instance.transform, false);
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
        // Types ordered after BeadType.bubble_6 in the enum are preferred; otherwise any type on
        // the wheel is chosen.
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

    IEnumerator DoShakeClear(List<Point>[] clearqueue, BeadType type)
    {
        // Icebox types only lose their ice and stay; other types are dropped. Each height list is
        // a wave 0.08 seconds after the previous one, empty lists included, so 0.88 seconds pass
        // before GameControl checks the state.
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
        GameControl.Instance.CheckState();
        GameControl.Instance.OnClearEnd();
    }

    /// <summary>
    /// Drops beads that CheckChip has already taken off the wheel, skipping null entries.
    /// </summary>
    public void ClearChip(List<List<Bead>> chips)
    {
        foreach (List<Bead> chip in chips)
        {
            foreach (Bead go in chip)
            {
                if (go != null)
                {
                    go.DropOut();
                }
            }
        }
    }

    /// <summary>
    /// Spreads ice to one bead per call. It gathers spread beads with an isNormalType neighbour,
    /// picks one at random, and turns one of its such neighbours into an ice spread bead. options
    /// is never empty, because the chosen bead was kept for having such a neighbour.
    /// </summary>
    public void FindNextSpread()
    {
        List<Bead> spreadBeads = new List<Bead>();
        foreach (var item in beads)
        {
            Bead bead = item.Value;
            if (bead.spread)
            {
                bool next = false;
                GetAllDir(bead.point, (Point p) =>
                {
                    if (!next && beads.ContainsKey(p.key) && beads[p.key].isNormalType)
                    {
                        spreadBeads.Add(bead);
                        // Keeps a bead from being listed once per matching neighbour.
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

            Bead selected = spreadBeads[Random.Range(0, spreadBeads.Count)];
            List<Bead> options = new List<Bead>();
            GetAllDir(selected.point, (Point p) =>
            {
                if (beads.ContainsKey(p.key) && beads[p.key].isNormalType)
                {
                    options.Add(beads[p.key]);
                }
            });
            selected = options[Random.Range(0, options.Count)];
            selected.ice = true;
            selected.spread = true;
            selected.Refresh();
            // A mirrored bead's copy is rebuilt so that it shows the new ice.
            if (AnotherBeadWheel.Instance.beads.ContainsKey(selected.point.key))
            {
                AnotherBeadWheel.Instance.RemoveBead(selected.point);
                AnotherBeadWheel.Instance.AddBead(selected.point, selected);
            }
        }
    }

    /// <summary>
    /// Breadth-first flood over beads with the same beadType as the bead at point, returning their
    /// points. Ice beads stop the flood and go into nearIce instead. An iced start gives an empty
    /// result with only that cell in nearIce, and an empty cell gives an empty result.
    /// </summary>
    public List<Point> FindSame(Point point)
    {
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
                        if (beads[p.key].ice)
                        {
                            //如果是冰块
                            nearIce.Add(p);
                        }
                        else if (beads[p.key].beadType == type)
                        {
                            result.Add(p);
                            GetAllDir(p, (Point p0) => { tempNext.Enqueue(p0); });
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The cells must still hold beads, since GetBead gives null for an empty one.
    /// </summary>
    public void BreakNearIce()
    {
        foreach (var p in nearIce)
        {
            GetBead(p).BreakIce();
        }
    }
    public void PopClear(List<Bead> bs)
    {
        StartCoroutine(DoPopClear(bs));
    }

    float cd = 0.01f;

    IEnumerator DoPopClear(List<Bead> bs)
    {
        for (int i = 0; i < bs.Count; i ++)
        {
            bs[i].DropOut();
            // cd = 0.16 × max(1, i) / ((i + 1.5) i + 1), clamped to 0.01–0.05: i = 0 gives 0.05, i
            // = 2 gives 0.04, and from i = 15 on it stays at 0.01.
            cd = Mathf.Clamp(0.16f / ((i + 1.5f) * i + 1) * Mathf.Max(1, i), 0.01f, 0.05f);
            // At the floor, two more beads drop in the same step, so long lists pop three at a
            // time; the break stops at the list's end.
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
        GameControl.Instance.OnClearEnd();
    }

    /// <summary>
    /// Beads at height 8 or more and those in dangerBeads are gathered first, because RemoveAndDrop
    /// changes both the dictionary being enumerated and dangerBeads.
    /// </summary>
    public void SpinClear()
    {
        List<Point> clears = new List<Point>();
        foreach (Bead b in beads.Values)
        {
            // Beads at height 8 or more, and those that can reach a wall, are flung off by a spin.
            if (b.point.height > 7 || dangerBeads.Contains(b))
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
