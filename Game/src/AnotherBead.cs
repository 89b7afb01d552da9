using UnityEngine.UI;

/// <summary>
/// Mirror copy of an installed bead that AnotherBeadWheel keeps: it draws the bead's picture and
/// its ice, while the bead hides its own picture.
/// </summary>
public class AnotherBead : EXMonoBehaviour {
	static AnotherBead Instance;
	public Point point;
	public Image beadImage;
	public Image iceImage;
	
	public override void EXAwake() {
		base.EXAwake();
		Instance = this;
	}
	
	/// <summary>
	/// Relies on PrefabManager.New running EXAwake, which sets the static Instance to the new copy.
	/// </summary>
	public static AnotherBead Create(Bead bead) {
		PrefabManager.New("AnotherBead");
		Instance.beadImage.sprite = bead.beadImage.sprite;
		Instance.iceImage.sprite = bead.iceImage.sprite;
		Instance.iceImage.gameObject.SetActive(bead.ice);
		return Instance;
	}
	
	public void BreakIce() {
		iceImage.gameObject.SetActive(false);
	}
}
