/*
 * Draws the aiming laser from the cannon. Set traces the path by casting rays against walls and
 * reflecting off them, storing each segment's start, direction and length into laserParts in
 * reverse order. It then casts against a second layer to find where the path is cut and totals the
 * visible length in maxLength. EXUpdate moves currentLength toward maxLength each frame, showing
 * whole parts plus one partial part, which laserParts[0] always plays. When Set gets no usable
 * direction, the laser fades out.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LaserTip : EXMonoBehaviour {
    public static LaserTip Instance;
    const float laserWidth = 24;
    public CanvasGroup canvasGroup;
    public float maxLength;
    public float currentLength;
    /// <summary>
    /// The running fade. Non-null means a fade has already started, so repeated unusable calls
    /// don't restart it.
    /// </summary>
    Tween cgTween;

    public List<LaserPart> laserParts = new List<LaserPart>();

    Vector2 Dir = Vector2.zero;
    List<float> lengths = new List<float>();
    List<Vector2> points = new List<Vector2>();
    List<Vector2> dirs = new List<Vector2>();

    public override void EXAwake() {
        base.EXAwake();
        Instance = this;
    }
    public override void EXStart() {
        base.EXStart();
        transform.localPosition = Cannon.Instance.transform.localPosition;
    }

    public void Set(Vector2 dir) {
        float r = Bead.ShotRadius;
        Dir = dir;
        transform.localPosition = Cannon.Instance.transform.localPosition;
        // Only directions with y above 10 draw a laser; dir is not normalized, so this compares
        // the raw component.
        if (dir != Vector2.zero && Dir.y > 10) {
            if (cgTween != null) {
                cgTween.Kill();
                cgTween = null;
            }
            canvasGroup.alpha = 1;
            lengths.Clear();
            points.Clear();
            dirs.Clear();
            var o = ( Vector2 ) transform.position;
            for (int i = 0; i < laserParts.Count; i++) {
                points.Add(o);
                dirs.Add(dir);
                // These perpendicular offsets of the shot radius, converted to world units, start
                // two side rays, so the full bead width is tested and not only its centre line.
                var o1 = ( Vector2 ) ( Quaternion.Euler(0, 0, 90) * dir.normalized * r / ViewRoot.WorldScale );
                var o2 = ( Vector2 ) ( Quaternion.Euler(0, 0, -90) * dir.normalized * r / ViewRoot.WorldScale );
                Vector2 lo = Vector2.zero;
                Vector2 o3 = o + o1;
                Vector2 o4 = o + o2;
                RaycastHit2D c2d1 = Physics2D.Raycast(o, dir, 100, 1 << 29);
                RaycastHit2D c2d2 = Physics2D.Raycast(o + o1, dir + o1, 100, 1 << 29);
                RaycastHit2D c2d3 = Physics2D.Raycast(o + o2, dir + o2, 100, 1 << 29);

                bool has = false;
                float d1 = 999;
                float d2 = 999;
                float d3 = 999;
                if (c2d1) {
                    has = true;
                    d1 = Vector2.Distance(c2d1.point, o);
                }
                if (c2d2) {
                    has = true;
                    d2 = Vector2.Distance(c2d2.point, o3);
                }
                if (c2d3) {
                    has = true;
                    d3 = Vector2.Distance(c2d3.point, o4);
                }
                // The closest of the three hits wins, and on ties the centre ray is kept. lo is
                // the opposite offset, which moves a side hit back onto the centre line.
                if (d2 < d1 && d2 < d3) {
                    c2d1 = c2d2;
                    lo = o2;
                } else if (d3 < d1 && d3 < d2) {
                    c2d1 = c2d3;
                    lo = o1;
                }
                if(has) {
                    Vector2 to;
                    to = o;
                    o = c2d1.point + lo;
                    var n = C2N(c2d1.collider);
                    var a = Vector2.Angle(dir, n);
                    var cos = Mathf.Cos(a * Mathf.Deg2Rad);
                    var tan = Mathf.Tan(a * Mathf.Deg2Rad);
                    // Backs the point off along dir so the bead's edge, not its centre, meets the
                    // wall. At a = 0 it backs off r; at a = 60° it backs off r * (2 - 1.732) ≈
                    // 0.27r.
                    o -= dir.normalized * (r/cos - r * tan) / ViewRoot.WorldScale;
                    dir = Vector2.Reflect(dir, n);
                    // Multiplying back by WorldScale keeps the lengths in UI units.
                    lengths.Add(Vector2.Distance(o, to) * ViewRoot.WorldScale);
                } else {
                    // When no wall is ahead the path ends, which can leave fewer segments than
                    // laserParts.
                    break;
                }
            }
            // Segments are stored in reverse, so laserParts[0] is the one drawn last.
            for (int i = 0; i < lengths.Count; i++) {
                laserParts[laserParts.Count - 1 - i].maxLength = lengths[i];
                laserParts[laserParts.Count - 1 - i].transform.position = points[i];
                var a = VectorAngle(dirs[i], Vector2.right);
                laserParts[laserParts.Count - 1 - i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, a));
            }
            int maxL = 4;
            bool realMaxLength = false;
            // Walks the segments in travel order and stops at the first one where a ray on layer 8
            // hits. That segment becomes the last one drawn, and maxL counts the segments up to
            // and including it.
            for (int i = 0; i < points.Count; i++) {
                o = points[i];
                dir = dirs[i];
                var o1 = ( Vector2 ) ( Quaternion.Euler(0, 0, 90) * dir.normalized * r / ViewRoot.WorldScale );
                var o2 = ( Vector2 ) ( Quaternion.Euler(0, 0, -90) * dir.normalized * r / ViewRoot.WorldScale );
                Vector2 lo = Vector2.zero;
                Vector2 o3 = o + o1;
                Vector2 o4 = o + o2;
                RaycastHit2D c2d1 = Physics2D.Raycast(o, dir, 100, 1 << 8);
                RaycastHit2D c2d2 = Physics2D.Raycast(o + o1, dir + o1, 100, 1 << 8);
                RaycastHit2D c2d3 = Physics2D.Raycast(o + o2, dir + o2, 100, 1 << 8);
                bool has = false;
                float d1 = 999;
                float d2 = 999;
                float d3 = 999;
                float dist = 0;
                if (c2d1) {
                    has = true;
                    d1 = Vector2.Distance(c2d1.point, o);
                }
                if (c2d2) {
                    has = true;
                    d2 = Vector2.Distance(c2d2.point, o3);
                }
                if (c2d3) {
                    has = true;
                    d3 = Vector2.Distance(c2d3.point, o4);
                }
                if (d2 < d1 && d2 < d3) {
                    c2d1 = c2d2;
                    lo = o2;
                    dist = d2;
                } else if (d3 < d1 && d3 < d2) {
                    c2d1 = c2d3;
                    lo = o1;
                    dist = d3;
                } else {
                    dist = d1;
                }
                if (has) {
                    // laserParts[0] holds the cut length of the final segment.
                    laserParts[0].maxLength = dist * ViewRoot.WorldScale;
                    maxL = i + 1;
                    realMaxLength = true;
                    break;
                }
            }
            // With no hit, maxL stays 4 and the final length is capped at half the game width.
            if (!realMaxLength) {
                laserParts[0].maxLength = Mathf.Min(ViewRoot.GameResolution.x / 2, laserParts[0].maxLength);
            }

            maxLength = 0;
            // Sums the full segments before the last one, which sit at the end of the list because
            // of the reverse order, then adds the final one less 1.5 shot radii. For example, 4
            // parts with a hit on the second segment give maxL = 2, so laserParts[3] plus
            // laserParts[0] minus 1.5r.
            for (int i = 1; i < maxL; i++) {
                maxLength += laserParts[laserParts.Count - maxL + i].maxLength;
            }
            maxLength += laserParts[0].maxLength - r * 1.5f;
        } else if (cgTween == null) {
            // currentLength restarts at zero, so the laser grows again from the cannon when it
            // reappears.
            currentLength = 0;
            cgTween = canvasGroup.DOFade(0, 0.9f);
        }
    }
    public override void EXUpdate() {
        base.EXUpdate();
        if (Dir != Vector2.zero) {
            if(currentLength > maxLength) {
                // Steps by 7.5% of the game width per frame (54 units at 720 wide), clamped so it
                // never passes maxLength.
                currentLength = Mathf.Max(currentLength - ViewRoot.GameResolution.x * 0.075f, maxLength);
            } else if(currentLength < maxLength) {
                currentLength = Mathf.Min(currentLength + ViewRoot.GameResolution.x * 0.075f, maxLength);
            }
            var cl = currentLength;
            int maxL = 0;
            // Counts segments from the first, which is the last list entry, until currentLength
            // runs out; cl ends as minus the uncovered part of that segment. For example, lengths
            // 300 then 200 with currentLength 350 give maxL = 2 and cl = -150.
            for (int i = 0; i < laserParts.Count; i++) {
                maxL++;
                var v = laserParts[laserParts.Count - 1 - i].maxLength;
                if (cl < v) {
                    cl -= v;
                    break;
                }
                cl -= v;
            }
            if (maxL > 0) {
                // Hides parts 1 up to index Count - maxL, including the part that laserParts[0]
                // stands in for; the rest show at full length.
                for (int i = 1; i < laserParts.Count - maxL+1; i++) {
                    laserParts[i].partCG.alpha = 0;
                }
                for (int i = laserParts.Count - maxL + 1; i < laserParts.Count; i++) {
                    laserParts[i].partCG.alpha = 1;
                    laserParts[i].partImage.sizeDelta = new Vector2(laserParts[i].maxLength, laserWidth);
                }
                int j = laserParts.Count - maxL;
                laserParts[0].transform.position = laserParts[j].transform.position;
                laserParts[0].transform.rotation = laserParts[j].transform.rotation;
                // laserParts[0] takes over that segment's position and rotation at its partial
                // length, 200 - 150 = 50 in the example above.
                laserParts[0].partImage.sizeDelta = new Vector2(laserParts[j].maxLength + cl, laserWidth);
            }
        }
    }
    /// <summary>
    /// Maps a wall collider's GameObject name to its normal; any other name, or a null collider,
    /// gives zero.
    /// </summary>
    Vector2 C2N(Collider2D c2d) {
        Vector2 n = Vector2.zero;
        if (c2d != null) {
            switch (c2d.gameObject.name) {
                case "top": n = Vector2.up; break;
                case "bottom": n = Vector2.down; break;
                case "left": n = Vector2.left; break;
                case "right": n = Vector2.right; break;
            }
        }
        return n;
    }
    /// <summary>
    /// Signed angle for the part's z rotation. With to = right, an upward from gives a negative
    /// cross z, so (0,1) returns +90. If either argument equals Vector2.one, it returns 0.
    /// </summary>
    private float VectorAngle(Vector2 from, Vector2 to) {
        if (from == Vector2.one || to == Vector2.one) {
            return 0;
        } else {
            float angle = Vector2.Angle(from, to);
            Vector3 cross = Vector3.Cross(from, to);
            return cross.z > 0 ? -angle : angle;
        }
    }
}
