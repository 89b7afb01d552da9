/*
 * Sets up the in-game screen in EXStart. It creates the GameControl and MenuPlate prefabs under
 * this view, picks the background by theme, adds a button for each unlocked prop, hides the
 * bead-change control while level 8 is locked, and requests a banner. The game calls the other
 * methods to show or hide the laser overlay, animate the progress bar and reset the infinity star.
 * Escape returns to SelectLevelView behind a cover transition.
 */
using BelviNia.TJAndroid;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameView : View<GameView>
{
    public GameObject BannerCloseBtn;
    public Image progressImage;
    public Image laserModeImage;
    public Image gameBGImage;
    public CanvasGroup laserModeCG;
    public CloudAnimation cloudAnimation;

    public Transform propContent;

    public GameObject changeBeadGO;

    public InfinityStar infinityStar;
    public RectTransform[] starPos;

    AudioSource AS;
    Vector3 infinityStarPos;

    public override void EXStart()
    {
        base.EXStart();

        PushIconPanel.Instance.PushIconClose();

        GameObject go = PrefabManager.New("GameControl");
        go.transform.SetParent(transform, false);
        // Sibling index 1 makes GameControl the second child. MenuPlate, added next, goes last, so
        // it draws over GameControl.
        go.transform.SetSiblingIndex(1);
        go = PrefabManager.New("MenuPlate");
        go.transform.SetParent(transform, false);

        AS = gameObject.AddComponent<AudioSource>();
        AS.clip = SoundManager.Load("new/levelcompleted2.ogg");
        AS.volume = 0.7f;

        TJGA.HolaT08(GameControl.LevelID);

        // A theme other than day or night keeps the prefab's sprite and cloud state.
        switch (GameControl.themeType)
        {
            case GameControl.ThemeType.day:
                gameBGImage.sprite = SpriteManager.Load("游戏界面/背景.png");
                cloudAnimation.gameObject.SetActive(true);
                break;
            case GameControl.ThemeType.night:
                gameBGImage.sprite = SpriteManager.Load("hlddd/night/gameBG.png");
                cloudAnimation.gameObject.SetActive(false);
                break;
        }

        // Saved because InfinityStar moves the star away; SetInfinityStar puts it back here.
        infinityStarPos = infinityStar.transform.position;

        // The order of this array sets the order of the buttons; locked props get no button.
        PropType[] types = new PropType[]
        {
            PropType.震荡消除,
            PropType.刷新顺序,
            PropType.炸弹消除,
            PropType.Laser,
        };
        foreach (var type in types)
        {
            if (!Prop.IsLocked(type))
            {
                PropButton b = PrefabManager.New("PropButton.prefab").GetComponent<PropButton>();
                b.transform.SetParent(propContent, false);
                b.propType = type;
            }
        }
        // When no prop is unlocked, the empty bar is hidden.
        if (propContent.childCount < 1)
        {
            propContent.gameObject.SetActive(false);
        }

        if (GameData.IsLevelLocked(8))
        {
            changeBeadGO.SetActive(false);
        }

        // The close button for the banner appears only when the callback reports success.
        TJSDKBase.Instance.ShowBanner(delegate (bool ok)
        {
            if (ok)
            {
                Debug.Log("banner ok");
                BannerControl.instance.ShowCloseBannerBtn();
            }
            else
            {

            }
        });
    }

    public override void OnCurrentViewESC()
    {
        ViewTransition.Cover(delegate ()
        {
            ViewRoot.Main.ReturnTo(View<SelectLevelView>.Info);
        }, 0);
    }

    public void OpenLaserMode()
    {
        laserModeCG.alpha = 1;
    }

    public void CloseLaserMode()
    {
        laserModeCG.alpha = 0;
    }

    /// <summary>
    /// p is a percent. For example, 45 fills to 0.45 over 0.5 seconds. DOKill first stops any
    /// running fill tween, so fast updates don't run against each other.
    /// </summary>
    public void SetProgress(int p)
    {
        progressImage.DOKill();
        progressImage.DOFillAmount((p / 100f), 0.5f);
    }

    /// <summary>
    /// Stops any running tweens, returns the star to its saved position and grows it from zero to
    /// 0.4 scale. SetNum also clears enabled, which stops the follow in InfinityStar.EXFixedUpdate
    /// until DoMove runs.
    /// </summary>
    public void SetInfinityStar()
    {
        infinityStar.transform.DOKill();
        infinityStar.transform.position = infinityStarPos;
        infinityStar.transform.localScale = Vector3.zero;
        infinityStar.gameObject.SetActive(true);
        infinityStar.SetNum(GameControl.Instance.selectLevel.numStar + 1);
        infinityStar.transform.DOScale(Vector3.one * 0.4f, 0.9f).SetEase(Ease.OutElastic);
    }

    public void FBShare()
    {
    }

    /// <summary>
    /// 超级旋风
    /// </summary>
    public void TimeReversal()
    {
        GameControl.Instance.TimeReversal();
    }

    public void ChangeShotBead()
    {
        GameControl.Instance.ChangeShotBead();
        TJSDKBase.Instance.AnalyzeEvent("HW_use");
    }
}
