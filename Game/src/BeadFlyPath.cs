/*
 * Fades a trail dot out over 2.2 seconds, then destroys it. The component starts disabled and runs
 * only after Fade resets the timer and enables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeadFlyPath : EXMonoBehaviour {
	public Image image;
	float duration;
	float maxDuration = 2.2f;
	
	public override void EXAwake() {
        base.EXAwake();
        enabled = false;
        image = GetComponent<Image>();
	}
	
	public override void EXFixedUpdate() {
		base.EXFixedUpdate();
		duration -= Time.fixedDeltaTime;
		if(duration > 0) {
			// Alpha is the remaining share of 2.2 seconds, so 1.1 seconds left gives 0.5.
			image.color = new Color(1, 1, 1, duration / maxDuration);
		} else {
			GameObject.Destroy(gameObject);
		}
	}
	
	public void Fade() {
		duration = maxDuration;
		enabled = true;
	}
}
