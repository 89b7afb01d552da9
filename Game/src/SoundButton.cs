/*
 * Toggles SoundManager.SoundState on click and logs analytics. The alternate sprite is shown only
 * while sound is off, both at start and after each toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundButton : EXMonoBehaviour {

    public Image buttonImage;
    // Use this for initialization
    public override void EXStart () {
        base.EXStart();
        Refresh();
	}

    public void OnClick()
    {
        SoundManager.SoundState = !SoundManager.SoundState;
        Refresh();
        TJGA.HolaT06("m_music");
        TJGA.Event("CD_YY");
        TJSDKBase.Instance.AnalyzeEvent("music");
    }
    private void Refresh()
    {
        if(SoundManager.SoundState)
        {
            // Clearing overrideSprite falls back to the image's own sprite.
            buttonImage.overrideSprite = null;
        }
        else
        {
            buttonImage.overrideSprite = SpriteManager.Load("hlddd/功能_0002_图层-66-拷贝.png");
        }
    }
}
