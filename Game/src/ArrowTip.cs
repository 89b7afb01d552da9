/*
 * Draws the aiming arrow at the cannon: Set stores the aim vector and rotates the arrow to it, and
 * each EXUpdate eases the arrow's alpha and body length 30 percent toward targets. When aim y is
 * at least 10, length is capped where the ray meets the side or top edge of the game area, less
 * 100.
 */
using UnityEngine;

public class ArrowTip : EXMonoBehaviour {
	public static ArrowTip Instance;
	public CanvasGroup canvasGroup;
	public RectTransform bodyImage;
	private float angle;
	private Vector2 Dir = Vector2.zero;
	
	public void Set(Vector2 dir) {
		Dir = dir;
		angle = VectorAngle(dir, Vector3.right);
		transform.localPosition = Cannon.Instance.transform.localPosition;
		if(dir != Vector2.zero) {
			transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
		}
	}
	
	public override void EXAwake() {
		base.EXAwake();
		Instance = this;
	}
	
	public override void EXUpdate() {
		base.EXUpdate();
		if(Dir.y < 10) {
			canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, 0.3f);
			bodyImage.sizeDelta = Vector2.Lerp(bodyImage.sizeDelta, new Vector2(0, 10), 0.3f);
		} else {
			float x = ViewRoot.GameResolution.x / 2;
			float y = Mathf.Abs(transform.localPosition.y) + ViewRoot.GameResolution.y / 2;
			canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, 0.3f);
			
			float cornerCos = x / Mathf.Sqrt(Mathf.Pow(x, 2) + Mathf.Pow(y, 2));
			float cos = 0;
			float lengthLimit = 0;
			// Folds left-pointing aims into 0–90 degrees so the same right-edge math serves both
			// sides.
			if(angle > 90) {
				angle = 180 - angle;
			}
			if(angle != 90) {
				cos = Mathf.Cos(angle * Mathf.Deg2Rad);
				// cornerCos is the cosine toward the top corner; with x 360 and y 640 it is about
				// 0.49, so an aim of 30 degrees (cos 0.866) hits the side at 360 / 0.866, about
				// 416.
				if(cos > cornerCos) { // right side
					lengthLimit = x / cos;
				} else { // top
					lengthLimit = y / Mathf.Sin(angle * Mathf.Deg2Rad);
				}
			} else {
				lengthLimit = y;
			}
			
			lengthLimit -= 100;
			bodyImage.sizeDelta = Vector2.Lerp(bodyImage.sizeDelta, new Vector2(Mathf.Min(lengthLimit, Dir.magnitude + 100), 10), 0.3f);
		}
	}
	
	float VectorAngle(Vector2 from, Vector2 to) {
		// A Vector2.one argument returns 0 without measuring.
		if(from == Vector2.one || to == Vector2.one) {return 0f;}
		float a = Vector2.Angle(from, to);
		Vector3 cross = Vector3.Cross(from, to);
		// Vector2.Angle is unsigned, so the cross product's z supplies the sign; against right it
		// is positive for upward aims and negative for downward ones.
		return cross.z > 0 ? -a : a;
	}
}
