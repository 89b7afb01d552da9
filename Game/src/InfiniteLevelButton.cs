/*
 * Level button for the infinite levels, which use negative ids. It shows the level's star count
 * and dims the button when locked. A click on a locked level shows an unlock prompt; a click on an
 * unlocked level stores the negative id as GameControl.LevelID and opens GameView.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfiniteLevelButton : EXMonoBehaviour
{
    public Text starText;
    public int id;
    public Image bgImage;
    public CanvasGroup canvasGroup;

    LevelData levelData;

    public override void EXStart()
    {
        base.EXStart();
        // id must be -1 or lower: -1 maps to Infinites[0] and -2 to Infinites[1].
        levelData = GameData.Infinites[-id - 1];
        starText.text = string.Empty + levelData.numStar;
        if (levelData.locked)
        {
            canvasGroup.alpha = 0.7f;
            bgImage.sprite = SpriteManager.Load("hlddd/DDcaitu_0004_图层-31.png");
        }
    }

    public void OnClick()
    {
        if (id < 0)
        {
            if (levelData.locked)
            {
                // The prompt gives the star requirement and the level range that counts toward it.
                PromptBox.Create(transform.position, string.Format(LanguageManager.Get("Collect {0} stars in {1}~{2} to unlock"), levelData.limit, levelData.startlevel, levelData.endlevel), null, "hlddd/未标题-2-恢复的_0006_图层-35.png", 1);
            }
            else
            {
                GameControl.LevelID = id;
                ViewTransition.Cover(delegate ()
                {
                    ViewRoot.Main.IntoView(View<GameView>.Info);
                }, 0);
            }
        }
    }
}
