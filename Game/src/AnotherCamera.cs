/*
 * Keeps its object active only briefly: Draw sets a one-step countdown, and the second EXUpdate
 * after that deactivates the object.
 */
using UnityEngine;

public class AnotherCamera : EXMonoBehaviour {
	public static AnotherCamera Instance;
	private int updateCount = 0;
	
	public override void EXAwake() {
		base.EXAwake();
		Instance = this;
	}
	
	public override void EXUpdate() {
		base.EXUpdate();
		if(updateCount > 0) {
			updateCount--;
		} else {
			gameObject.SetActive(false);
		}
	}
	
	public void Draw() {
		gameObject.SetActive(true);
		updateCount = 1;
	}
}
