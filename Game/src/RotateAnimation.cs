using UnityEngine;

/// <summary>
/// Turns its transform about z by angularVelocity (degrees a second) each fixed step, slowed by
/// angularDrag (a share of the speed a second).
/// </summary>
public class RotateAnimation : EXMonoBehaviour {

    public float angularVelocity;
    public float angularDrag;

    public override void EXFixedUpdate() {
        base.EXFixedUpdate();
        transform.Rotate(0, 0, angularVelocity * Time.fixedDeltaTime);
        angularVelocity *= 1 - angularDrag * Time.fixedDeltaTime;
    }
}
