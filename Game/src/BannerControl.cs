/*
 * Exposes a static instance whose methods close the SDK banner and hide its close button, or show
 * that button again.
 */
using UnityEngine;

public class BannerControl : MonoBehaviour {
	public static BannerControl instance;
	public GameObject BannerCloseBtn;

	void Awake () {
		instance = this;
	}

	public void CloseBanner()
	{
		TJSDKBase.Instance.CloseBanner ();
		Debug.Log ("close banner");
		BannerCloseBtn.SetActive (false);
	}

	public void ShowCloseBannerBtn()
	{
		BannerCloseBtn.SetActive (true);
	}
}
