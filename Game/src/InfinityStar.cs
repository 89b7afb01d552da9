/*
 * Star counter. DoMove sets enabled so that EXFixedUpdate eases the star toward BeadWheel; SetNum
 * clears enabled, which leaves the star where it is.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfinityStar : EXMonoBehaviour
{
    public Text starNumText;
    public ParticleSystem Ps;

    public void SetNum(int num)
    {
        enabled = false;
        // A negative count shows blank text.
        if (num < 0)
        {
            starNumText.text = string.Empty;
        }
        else
        {
            starNumText.text = string.Empty + num;
        }
    }

    public void DoMove()
    {
        enabled =true;
        Ps.Play();
    }

    public override void EXFixedUpdate()
    {
        base.EXFixedUpdate();
        // Each step covers 8% of the remaining distance, so the star slows as it gets close.
        transform.position = Vector2.Lerp(transform.position, BeadWheel.Instance.transform.position, 0.08f);
        transform.localScale = BeadWheel.Instance.transform.localScale * 0.4f;
    }
}
