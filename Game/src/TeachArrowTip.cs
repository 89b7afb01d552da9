/*
 * Aims a tip arrow from the cannon's position along a drag direction and, each frame, eases the
 * arrow's opacity and body length toward targets. Set stores the direction, works out its angle
 * from the positive x axis, moves the arrow onto the cannon and rotates it. EXUpdate then reads
 * that stored direction and angle. It fades the arrow out when the direction points too little
 * upward. Otherwise it stretches the body toward the screen edge the arrow points at, but no
 * further than the drag length allows.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeachArrowTip : EXMonoBehaviour
{
    /// <summary>
    /// Degrees from the positive x axis, set by Set; EXUpdate may fold it into 0–90.
    /// </summary>
    private float angle;

    public static TeachArrowTip Instance;

    public CanvasGroup canvasGroup;

    public RectTransform bodyImage;

    private Vector2 Dir = Vector2.zero;

    public void Set(Vector2 dir)
    {
        // A zero direction is still stored, so EXUpdate hides the arrow because its y is below 10.
        this.Dir = dir;
        this.angle = this.VectorAngle(dir, Vector3.right);
        base.transform.localPosition = TeachCannon.Instance.transform.localPosition;
        if (dir != Vector2.zero)
        {
            // Skipped for a zero direction, so the arrow keeps its previous rotation.
            base.transform.rotation = Quaternion.Euler(new Vector3(0, 0, this.angle));
        }
    }

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    public override void EXUpdate()
    {
        base.EXUpdate();

        // Directions with y below 10 (flat, downward or zero) fade the arrow out and shrink its
        // body to zero length. Each Lerp moves 30% of the remaining gap per frame.
        if (this.Dir.y < 10)
        {
            this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 0, 0.3f);
            this.bodyImage.sizeDelta = Vector2.Lerp(this.bodyImage.sizeDelta, new Vector2(0, 10), 0.3f);
        }
        else
        {
            // Half the screen width and the height above the arrow bound the area the arrow can
            // point into.
            var width = ViewRoot.GameResolution.x / 2f;
            var height = Mathf.Abs(transform.localPosition.y) + ViewRoot.GameResolution.y / 2f;
            this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 1, 0.3f);
            // Cosine of the angle to the top corner. For example, width 360 and height 1000 give
            // about 0.339.
            var cornerCos = width / Mathf.Sqrt(Mathf.Pow(width, 2) + Mathf.Pow(height, 2));

            var cos = 0f;
            var l = 0f;

            // Folds left-pointing angles onto the right so one quadrant's geometry serves both
            // sides.
            if (angle > 90)
            {
                angle = 180 - angle;
            }

            if (angle != 90)
            {
                cos = Mathf.Cos(angle * Mathf.Deg2Rad);
                // A cosine above the corner's means the ray meets the side edge, otherwise the top
                // edge. With the numbers above, 60° has cos 0.5 > 0.339, so l = 360 / 0.5 = 720.
                if (cos > cornerCos)
                {
                    l = width / cos;
                }
                else
                {
                    l = height / Mathf.Sin(angle * Mathf.Deg2Rad);
                }
            }
            else
            {
                // Straight up reaches the top edge at exactly the height, avoiding a division by a
                // zero cosine.
                l = height;
            }

            l -= 100;

            // The length is capped at the drag length plus 100, so a short drag gives a short
            // arrow even when the edge is far.
            this.bodyImage.sizeDelta = Vector2.Lerp(this.bodyImage.sizeDelta, new Vector2(Mathf.Min(l, Dir.magnitude + 100), 10), 0.3f);
        }
    }

    /// <summary>
    /// Unsigned angle between the vectors, negated when the cross product's z is positive. With to
    /// = right, that happens when from has a negative y. Either argument equal to Vector2.one
    /// returns 0.
    /// </summary>
    float VectorAngle(Vector2 from, Vector2 to)
    {
        if (from == Vector2.one || to == Vector2.one)
        {
            return 0;
        }
        float ang = Vector2.Angle(from, to);
        return (Vector3.Cross(from, to).z > 0) ? -ang : ang;
    }
}
