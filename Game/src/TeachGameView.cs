/*
 * Plays a looping demo of one teaching level. Start shows the prop hint icon, or hides it when
 * there is no prop, and takes the level from GameData.TeachLevels[teachId]. A coroutine then
 * creates a TeachGameControl under controlContent, runs it for five seconds, destroys it and
 * repeats. Destroying this view calls TeachingEnd on GameControl.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TeachGameView : View<TeachGameView> {

    public Transform controlContent;
    public Text  titleText;
    public GameObject clickGO;
    public Image clickIconImage;

    public int teachId;
    public PropType propType;

    LevelData levelData;

    public override void EXOnDestroy()
    {
        base.EXOnDestroy();
        GameControl.Instance.TeachingEnd();
    }

    public override void EXStart()
    {
        base.EXStart();
        if (propType != PropType.None) {
           
            clickIconImage.sprite = SpriteManager.Load(Prop.NormalIconPath(propType));
        } else {
            clickGO.SetActive(false);
        }
        levelData = GameData.TeachLevels[teachId];

        StartCoroutine(DoTeaching());
    }

    IEnumerator DoTeaching() {

        while (true)
        {
            PrefabManager.New("TeachGameControl");
            TeachGameControl.Instance.transform.SetParent(controlContent, false);
            TeachGameControl.Instance.selectLevel = levelData;
            // The loop never exits, so the demo keeps restarting for as long as the coroutine
            // runs.
            yield return new WaitForSeconds(5);
            Destroy(TeachGameControl.Instance.gameObject);
        }
    }
}
