/*
 * Level selection button. EXStart reads its level's data and draws stars or a locked look, and
 * OnClick starts that level through a covered view transition unless it is locked.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class LevelButton : EXMonoBehaviour {
    public int id;
    public Text idText;
    public Image[] starImage;
    public Image bgImage;
    public CanvasGroup canvasGroup;

    LevelData levelData;
    public override void EXAwake() {
        base.EXAwake();
    }
    public override void EXStart() {
        base.EXStart();
        // id here is 1-based, so button 1 reads LevelDatas[0], while LevelData.id is the 0-based
        // list index.
        levelData = GameData.LevelDatas[id - 1];
        Refresh();
        if (levelData.lowFriction ) {
            var rt = gameObject.AddComponent<RotateAnimation>();
            rt.angularVelocity = -10;
        }
    }
    void Refresh() {
        idText.text = id.ToString();
        if (levelData.numStar > 0) {
            foreach (var c in starImage) {
                c.gameObject.SetActive(true);
            }
            // All star images are shown, but only the first numStar get the earned sprite.
            for (int i = 0; i < levelData.numStar; i++) {
                starImage[i].sprite = SpriteManager.Load("hlddd/222.png");
            }
        } else {
            foreach (var c in starImage) {
                c.gameObject.SetActive(false);
            }
            if (levelData.locked) {
                // Only locked levels without stars are dimmed and given the other background.
                canvasGroup.alpha = 0.7f;
                bgImage.sprite = SpriteManager.Load("hlddd/zhujm.png");
            }
        }
    }
    public void OnClick() {
        if (levelData.locked) {
            return;
        }
        if (id > 0) {
            View<SelectLevelView>.Current.CheckSlidePosition();
            GameControl.LevelID = id;
            GameControl.ADTimeReversalCount = 0;
            ViewTransition.Cover(() => {
                ViewRoot.Main.IntoView(View<GameView>.Info);
                TJSDKBase.Instance.AnalyzeEvent("level" + id, null);
            }, 0f);
        }

        // Sent for every unlocked click, including ids of zero or below, which skip the
        // transition.
        TJGA.HolaT07(id);
    }

}
