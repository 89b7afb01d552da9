/*
 * Builds and drives the scrolling level map. EXStart lays out one LevelButton per
 * GameData.LevelDatas entry along the GameData.LevelPos pattern, repeated once per 2000-unit
 * floor, and joins neighbouring buttons with path dots; all of these start inactive. Each
 * OnScrollMove clamps the scroll, moves the star bar and calls CheckState, which activates only
 * what lies near the screen and fades clouds and backgrounds the same way. lockFloor, from
 * GameData.LockData, caps the scroll height and places the unlock line. Fixed updates switch
 * ambient music by depth and spin the lottery wheel, and Update refreshes the gift indicators
 * every 300 frames.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class SelectLevelView : View<SelectLevelView>
{
    /// <summary>
    /// Static so the scroll offset outlives this view. CheckSlidePosition stores it and EXStart
    /// restores it before the first culling pass.
    /// </summary>
    public static Vector2 slidePosition = Vector2.zero;

    public RectTransform levelContext;
    public RectTransform scrollContext;
    public ScrollRect levelScrollRect;

    List<LevelButton> levelButtons = new List<LevelButton>();
    List<GameObject> levelPathDots = new List<GameObject>();
    List<GameObject> levelPathDotLines = new List<GameObject>();

    public CanvasGroup[] backgrounds;
    public CanvasGroup[] clouds;

    public GameObject unlockInfoGO;
    public GameObject starBarGO;
    public Text unlockInfoText;
    Vector3 starBarP0;

    public int lockFloor;
    /// <summary>
    /// Parallax share: CheckState shifts levelContext by this fraction of the scroll. The 1.35
    /// factors used below equal 1 + dvRatio.
    /// </summary>
    const float dvRatio = 0.35f;

    float offsetX, offsetY;
    private Rect viewRect = Rect.zero;
    private float lastScrollVertical = 0;

    public RotateAnimation lotteryRotate;
    public Text lotteryTimeText;
    public GameObject lotteryTip;

    AudioSource bgAS;

    /// <summary>
    /// Starts at 3, so the first wheel kick comes about one second after start and later kicks come
    /// every 4 seconds.
    /// </summary>
    float lotteryRotateCD = 3;
    int updateCD = 0;
    public GameObject newGiftIcon;
    public override void EXOnDestroy()
    {
        base.EXOnDestroy();
    }

    public override void EXAwake()
    {
        base.EXAwake();
        bgAS = gameObject.AddComponent<AudioSource>();
        bgAS.loop = true;
    }
    public override void EXStart()
    {
        base.EXStart();

        starBarP0 = starBarGO.transform.localPosition;

        //layout
        var go = PrefabManager.New("MenuPlate");
        go.transform.SetParent(this.transform, false);
        go.GetComponent<RectTransform>().anchorMax = go.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0f);
        go.GetComponent<RectTransform>().anchoredPosition = new Vector2(-280, 90);

        // x is taken as the first locked floor and y as the stars still needed. An x of 0 leads to
        // the everything-unlocked branch below.
        var info = GameData.LockData;
        lockFloor = Mathf.RoundToInt(info.x);
        int shortNum = Mathf.RoundToInt(info.y);
        // Level i sits on floor i / LevelPos.Length in pattern slot i % LevelPos.Length. With 10
        // slots, index 23 is floor 2, slot 3, placed 4000 units up plus LevelPos[3] / 1.5.
        for (int i = 0; i < GameData.LevelDatas.Count; i++)
        {
            if (i > 0)
            {
                // Step from the previous button to this one. At a floor boundary the pattern wraps
                // back to slot 0, so the 2000-unit floor height is added to keep the step pointing
                // upward.
                var dPos = (GameData.LevelPos[i % GameData.LevelPos.Length] - GameData.LevelPos[(i - 1) % GameData.LevelPos.Length]) / 1.5f;
                if (i % GameData.LevelPos.Length == 0)
                {
                    dPos += 2000 * Vector2.up;
                }
                // One dot per 60 units, minus 2 for room around the buttons. A 450-unit step gives
                // 7 - 2 = 5 dots, at 100, 160, 220, 280 and 340 units back from this button. Steps
                // under 180 units get no dots.
                int n = (int)(dPos.magnitude / 60) - 2;
                for (int j = 0; j < n; j++)
                {
                    go = PrefabManager.New("LevelPathDot");
                    go.SetActive(false);
                    go.transform.SetParent(levelContext, false);
                    go.transform.localPosition = (i / GameData.LevelPos.Length * 2000) * Vector2.up + GameData.LevelPos[i % GameData.LevelPos.Length] / 1.5f - dPos.normalized * (100 + j * 60);
                    levelPathDots.Add(go);
                }

                // The first level of the locked floor gets a horizontal barrier of 13 dots, spaced
                // by a thirteenth of the screen width, 100 units above the floor base. The unlock
                // info is placed beside it, and the line is culled like the dots.
                if (i % GameData.LevelPos.Length == 0 && i / GameData.LevelPos.Length == lockFloor)
                {
                    var line = new GameObject("LevelPathDotLine");
                    line.SetActive(false);
                    line.transform.SetParent(levelContext, false);
                    line.transform.localPosition = (lockFloor * 2000 + 100) * Vector2.up;
                    levelPathDotLines.Add(line);
                    unlockInfoGO.transform.localPosition = line.transform.localPosition + new Vector3(-170, 50);
                    for (int j = 0; j < 13; j++)
                    {
                        go = PrefabManager.New("LevelPathDot");
                        go.transform.SetParent(line.transform, false);
                        go.transform.localPosition = Vector2.right * (-6 + j) * ViewRoot.GameResolution.x / 13;
                    }
                }
            }
            var lb = PrefabManager.New("LevelButton").GetComponent<LevelButton>();
            lb.gameObject.SetActive(false);
            lb.transform.SetParent(levelContext, false);
            lb.transform.localPosition = (i / GameData.LevelPos.Length * 2000) * Vector2.up + GameData.LevelPos[i % GameData.LevelPos.Length] / 1.5f;
            lb.id = i + 1;
            levelButtons.Add(lb);
        }
        // Nothing locked: lockFloor becomes the count of full floors, the scroll height adds the y
        // of slot LevelDatas.Count % LevelPos.Length, and the unlock text is parked two screens
        // below.
        if (lockFloor == 0)
        {
            lockFloor = GameData.LevelDatas.Count / GameData.LevelPos.Length;
            scrollContext.sizeDelta = new Vector2(0, (lockFloor * 2000 - ViewRoot.GameResolution.y + GameData.LevelPos[GameData.LevelDatas.Count % GameData.LevelPos.Length].y) / 1.35f + ViewRoot.GameResolution.y + 150);
            unlockInfoText.transform.localPosition = Vector2.down * ViewRoot.GameResolution.y * 2;

        }
        else
        {
            // The scroll covers the unlocked floors divided by 1.35, plus one screen and 150
            // units. For example, lockFloor 2 on a 1280-high screen gives (4000 - 1280) / 1.35 +
            // 1430 ≈ 3445.
            scrollContext.sizeDelta = new Vector2(0, (lockFloor * 2000 - ViewRoot.GameResolution.y) / 1.35f + ViewRoot.GameResolution.y + 150);
            unlockInfoText.text = string.Format(LanguageManager.Get("Collect {0} more stars to unlock"), shortNum);
        }
        // Runs after lockFloor is final, so the sliding line starts at the base of the floor below
        // lockFloor.
        UnlockAnimation();

        scrollContext.localPosition = slidePosition;

        // Everything was created inactive, so this first pass turns on what is in view before any
        // scrolling.
        OnScrollMove(new Vector2(levelScrollRect.horizontalNormalizedPosition, levelScrollRect.verticalNormalizedPosition));
        if (GameData.StarCount < 1)
        {
            HandTip.Create(levelButtons[0].transform.position, 235, 120, 3).transform.SetParent(levelContext);
        }
        if(GameData.ShopLocked)
        {
            lotteryRotate.transform.parent.gameObject.SetActive(false);
            lotteryTip.SetActive(false);
            newGiftIcon.SetActive(false);
        }
        Refresh();

        TJGA.HolaT05();
        BannerControl.instance.CloseBanner();
    }
    public void CheckSlidePosition()
    {
        slidePosition = scrollContext.localPosition;
    }
    private void OnApplicationPause(bool pause)
    {
        if(!pause)
        {
            TJGA.HolaT05();
        }
    }
    /// <summary>
    /// Slides a temporary 13-dot line off to the left over 2.8 s and then destroys it. Unlike the
    /// barrier lines, it is never added to the culled lists.
    /// </summary>
    void UnlockAnimation()
    {
        var line = new GameObject("LevelPathDotLine");
        line.transform.SetParent(levelContext, false);
        line.transform.localPosition = ((lockFloor - 1) * 2000 + 100) * Vector2.up;
        for (int j = 0; j < 13; j++)
        {
            var go = PrefabManager.New("LevelPathDot");
            go.transform.SetParent(line.transform, false);
            go.transform.localPosition = Vector2.right * (-6 + j) * ViewRoot.GameResolution.x / 13;
        }

        line.transform.DOLocalMoveX(-ViewRoot.GameResolution.x, 2.8f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            Destroy(line);
        });
    }

    /// <summary>
    /// viewRect is the screen-sized rect in scroll space. Levels, dots and lines are active only if
    /// their parallax-shifted position lies within 200 units above or below it. Clouds are tested
    /// 500 units higher with a 700-unit margin, and backgrounds with margins of 1000 horizontally
    /// and 1280 vertically.
    /// </summary>
    void CheckState()
    {
        // Must be set before the loops, since every level, dot and line position below adds this
        // offset.
        levelContext.localPosition = Vector2.up * (scrollContext.localPosition.y + ViewRoot.GameResolution.y) * dvRatio;
        viewRect = new Rect(-ViewRoot.GameResolution.x / 2, -scrollContext.localPosition.y - ViewRoot.GameResolution.y, ViewRoot.GameResolution.x, ViewRoot.GameResolution.y);
        offsetX = 0;
        offsetY = 200;
        foreach (var lb in levelButtons)
        {
            Vector2 pos = lb.transform.localPosition + levelContext.localPosition;
            if (new Rect(viewRect.x - offsetX, viewRect.y - offsetY, viewRect.width + offsetX * 2, viewRect.height + offsetY * 2).Contains(pos))
            {
                lb.gameObject.SetActive(true);
            }
            else
            {
                lb.gameObject.SetActive(false);
            }
        }
        foreach (var go in levelPathDots)
        {
            Vector2 pos = go.transform.localPosition + levelContext.localPosition;
            if (new Rect(viewRect.x - offsetX, viewRect.y - offsetY, viewRect.width + offsetX * 2, viewRect.height + offsetY * 2).Contains(pos))
            {
                go.gameObject.SetActive(true);
            }
            else
            {
                go.gameObject.SetActive(false);
            }
        }
        foreach (var go in levelPathDotLines)
        {
            Vector2 pos = go.transform.localPosition + levelContext.localPosition;
            if (new Rect(viewRect.x - offsetX, viewRect.y - offsetY, viewRect.width + offsetX * 2, viewRect.height + offsetY * 2).Contains(pos))
            {
                go.gameObject.SetActive(true);
            }
            else
            {
                go.gameObject.SetActive(false);
            }
        }

        offsetX = 0;
        offsetY = 700;
        foreach (var cg in clouds)
        {
            Vector2 pos = cg.transform.localPosition + Vector3.up * 500;
            if (new Rect(viewRect.x - offsetX, viewRect.y - offsetY, viewRect.width + offsetX * 2, viewRect.height + offsetY * 2).Contains(pos))
            {
                cg.alpha = 1;
            }
            else
            {
                cg.alpha = 0;
            }
        }

        offsetX = 1000;
        offsetY = 1280;
        foreach (var cg in backgrounds)
        {
            Vector2 pos = cg.transform.localPosition;
            if (new Rect(viewRect.x - offsetX, viewRect.y - offsetY, viewRect.width + offsetX * 2, viewRect.height + offsetY * 2).Contains(pos))
            {
                cg.alpha = 1;
            }
            else
            {
                cg.alpha = 0;
            }
        }


    }
    /// <summary>
    /// dp allows a quarter screen of over-scroll at either end. A 1280 screen over a 12800 height
    /// gives dp 0.025 and a range of -0.025 to 1.025.
    /// </summary>
    public void OnScrollMove(Vector2 pos)
    {
        var dp = 0.25f * ViewRoot.GameResolution.y / scrollContext.sizeDelta.y;
        pos.y = Mathf.Clamp(pos.y, -dp, 1 + dp);
        levelScrollRect.verticalNormalizedPosition = pos.y;
        if (lockFloor > 0)
        {
            // Min(0, ...) keeps the star bar at or below starBarP0. It drops only once (height +
            // scroll y) * 1.35 falls under 90.
            starBarGO.transform.localPosition = starBarP0 + Vector3.up * Mathf.Min(0, (scrollContext.sizeDelta.y + scrollContext.localPosition.y) * 1.35f - 90);
        }
        CheckState();
        lastScrollVertical = levelScrollRect.verticalNormalizedPosition;
    }

    public override void OnCurrentViewESC()
    {
        ReturnLastView();
    }

    public void Lottery()
    {
        ViewRoot.Main.OpenView(View<LotteryView>.Info);
        TJGA.HolaT06("i_prize");
        TJGA.Event("YX_CJ");
        TJSDKBase.Instance.AnalyzeEvent("gift_button");
    }
    public void Special()
    {
        ViewRoot.Main.OpenView(View<NewGiftView>.Info);
        TJGA.HolaT06("i_pack");
        TJGA.Event("YX_CJ");
        TJGA.T0C("i_pack", 0);
        TJSDKBase.Instance.AnalyzeEvent("new_button");
        TJSDKBase.Instance.AnalyzeEvent("new_buy");
    }


    public override void EXFixedUpdate()
    {
        base.EXFixedUpdate();
        // C# % keeps the dividend's sign, so a negative offset cycles through (-8, 0] screens.
        // Above -3.5 plays birds and deeper plays space: -5 screens is space, while -9 wraps to -1
        // and plays birds. A clip restarts only when it changes.
        var y = scrollContext.localPosition.y / ViewRoot.GameResolution.y % 8;

        if (y > -3.5f)
        {
            if (bgAS.clip != SoundManager.Load("new/birds.ogg"))
            {
                bgAS.clip = SoundManager.Load("new/birds.ogg");
                bgAS.Play();
            }
        }
        else
        {
            if (bgAS.clip != SoundManager.Load("new/space.ogg"))
            {
                bgAS.clip = SoundManager.Load("new/space.ogg");
                bgAS.Play();
            }
        }


        // Accumulates fixed time. Each time it passes 4 s, the wheel gets a fresh -300 angular
        // velocity and the timer resets.
        lotteryRotateCD += Time.fixedDeltaTime;
        if (lotteryRotateCD > 4)
        {
            lotteryRotateCD = 0;
            lotteryRotate.angularVelocity = -300;
        }
    }

    public override void EXUpdate()
    {
        base.EXUpdate();        
        if(GameData.HasDailyGift)
        {
            lotteryTimeText.text = null;
        }
        else
        {
            lotteryTimeText.text = GameData.DailyGiftTime;
        }
        // Frame countdown that starts at 0, so the first Update refreshes at once and later
        // refreshes come every 300 frames.
        if ((--updateCD) <= 0)
        {
            updateCD = 300;
            Refresh();
        }
    }
    /// <summary>
    /// Does nothing while the shop is locked, so the items hidden in EXStart stay hidden. Otherwise
    /// the new-gift icon shows until NewGiftFlag is set, the lottery button needs NetTime synced,
    /// and the tip shows while either daily gift is available.
    /// </summary>
    public override void Refresh()
    {
        if(GameData.ShopLocked)
        {
            return;
        }
        if(GameData.NewGiftFlag)
        {
            newGiftIcon.SetActive(false);
        }
        else
        {
            newGiftIcon.SetActive(true);
        }
        if(!NetTime.IsSync)
        {
            lotteryRotate.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            lotteryRotate.transform.parent.gameObject.SetActive(true);
        }
        if (GameData.HasDailyGift || GameData.HasADDailyGift)
        {
            lotteryTip.SetActive(true);
            if (GameData.HasDailyGift)
            {
                lotteryTip.GetComponent<Image>().overrideSprite = null;
            }
            else
            {
                lotteryTip.GetComponent<Image>().overrideSprite = null;
            }
        }
        else
        {
            lotteryTip.SetActive(false);
        }
    }
}
