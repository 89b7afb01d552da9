using UnityEngine;

/// <summary>
/// Drifts each child cloud to the right, wrapping it round past the screen's edges.
/// </summary>
public class CloudAnimation : EXMonoBehaviour {

    public float speed = 15;

    public override void EXUpdate() {
        base.EXUpdate();
        float edge = ViewRoot.GameResolution.x / 2 + 200;
        for (int i = 0; i < transform.childCount; i++) {
            var cloud = transform.GetChild(i);
            var p = cloud.localPosition;
            p.x += speed * Time.deltaTime;
            if (p.x > edge) p.x -= 2 * edge;
            cloud.localPosition = p;
        }
    }
}
