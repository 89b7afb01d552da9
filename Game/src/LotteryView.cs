/*
 * Runs the daily lucky-wheel popup. Refresh picks one of two layouts: the spinnable wheel when a
 * daily gift is available, or a countdown with an ad or shop button when it is not. LuckDraw
 * starts the spin and DragLerp polls it each frame until it stops, then GetGift reads the final
 * angle to award a prop and closes the view a second later. ADDailyGift clears the gift date after
 * a rewarded video and calls Refresh again, so the wheel layout can come back. The spin coroutine
 * and the tick sound both work through luckWheel's angularVelocity and angularDrag and through
 * lastSector.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using BelviNia.TJAndroid.Ads;

public class LotteryView : View<LotteryView> {
    public RotateAnimation luckWheel;
    public GameObject wheelGO;
    public GameObject tipGO;
    public GameObject shopButtonGO;
    public GameObject adButtonGO;
    public Transform titleGO;
    public Image bgImage;
    public Text timeText;
    public Text timeUnitText;
    public Text infoText;
    /// <summary>
    /// Index of the 45° sector the wheel was last seen in, from 0 to 7; for example, 100° gives
    /// sector 2.
    /// </summary>
    int lastSector = 0;
    public override void EXStart() {
        base.EXStart();
        Refresh();
        StartCoroutine(MoveIn());
        // Random start angle. lastSector tracks the 45° sector so a tick plays on each sector
        // change.
        luckWheel.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 260));
        // eulerAngles.z is in [0, 360), and Range(0, 260) on ints gives 0 to 259, so the starting
        // sector is 0 to 5.
        lastSector = (int)(luckWheel.transform.eulerAngles.z / 45.0f);

    }
    /// <summary>
    /// Waits one frame before fading the backdrop from clear to 75% black over 0.6 seconds.
    /// </summary>
    System.Collections.IEnumerator MoveIn() {
        bgImage.color = Color.clear;
        yield return 1;
        bgImage.DOColor(new Color(0, 0, 0, 0.75f), 0.6f);
    }
    /// <summary>
    /// Chooses between the two layouts; the title sits at y 355 over the wheel and moves up to 413
    /// over the countdown.
    /// </summary>
    void Refresh() {
        base.Refresh();
        if (GameData.HasDailyGift) {
            titleGO.localPosition = new Vector3(0, 355, 0);
            timeText.gameObject.SetActive(false);
            wheelGO.SetActive(true);
            tipGO.SetActive(false);


        } else {
            titleGO.localPosition = new Vector3(0, 413, 0);
            // DailyGiftTime is split on ':' and the fields are read by index: hours, minutes and
            // seconds are fields 0, 1 and 2.
            var parts = GameData.DailyGiftTime.Split(new char[] { ':' });
            // Shows only the largest non-zero unit; "00:07:30" becomes "7" with the minutes label.
            // The string needs at least three fields, and "00:00:00" leaves the text empty after
            // trimming.
            if (parts[0] != "00") {
                // Leading zeros are dropped; "05" shows as "5".
                timeText.text = parts[0].TrimStart(new char[] { '0' });
                timeUnitText.text = "小时";
            } else if (parts[1] != "00") {
                timeText.text = parts[1].TrimStart(new char[] { '0' });
                timeUnitText.text = "分钟";
            } else {
                timeText.text = parts[2].TrimStart(new char[] { '0' });
                timeUnitText.text = "秒";
            }
            wheelGO.SetActive(false);
            tipGO.SetActive(true);
            // The video button appears only when an ad-granted gift is still available and the ad
            // location reports Open; in every other case the shop button appears.
            if (GameData.HasADDailyGift) {
                if (TJSDKBase.Instance.GetAdLocState() == AdLocation.AdLocState.Open) {
                    shopButtonGO.SetActive(false);
                    adButtonGO.SetActive(true);
                    infoText.text = LanguageManager.Get("Watch video and play spin again");
                } else {
                    shopButtonGO.SetActive(true);
                    adButtonGO.SetActive(false);
                    infoText.text = LanguageManager.Get("I do not want to wait, I want to pay.");
                }
            } else {
                shopButtonGO.SetActive(true);
                adButtonGO.SetActive(false);
                infoText.text = LanguageManager.Get("I do not want to wait, I want to pay.");
            }
        }

    }

    public void LuckDraw() {
        // Ignores taps while the wheel is still spinning.
        if (luckWheel.angularVelocity == 0) {
            if (GameData.HasDailyGift) {
                // The counter grows with every spin, so the "prize1" event fires only on the very
                // first spin.
                GameData.LuckDrawCount++;
                if (GameData.LuckDrawCount == 1) {
                    TJGA.HolaT0O("prize1");
                }
                // Range with min > max still returns a value between them, so the speed lands
                // between -1500 and -2500 degrees per second.
                luckWheel.angularVelocity = UnityEngine.Random.Range(-1500, -2500);
                StartCoroutine(DragLerp());
                TJGA.Event("CJ_KS");
                TJSDKBase.Instance.AnalyzeEvent("roll", null);
            }
        }
    }
    System.Collections.IEnumerator DragLerp() {
        for (int i = 0; i < 9999; i++) {
            yield return 1;
            // Stopped when speed drops below 1; the 9999-frame cap ends the loop even if the wheel
            // never slows.
            if (Mathf.Abs(luckWheel.angularVelocity) < 1) {
                luckWheel.angularVelocity = 0;
                GetGift();
                break;
            } else {
                // Crossing a sector boundary plays the click sound once, so the ticks slow down
                // along with the wheel.
                var sector = (int)(luckWheel.transform.eulerAngles.z / 45.0f);
                if (lastSector != sector) {
                    lastSector = sector;
                    SoundManager.Play("new/click2.ogg", 1);
                }
            }
            // Drag eases toward 0.7 by 8% a frame, so the wheel slows gradually instead of
            // stopping abruptly.
            luckWheel.angularDrag = Mathf.Lerp(luckWheel.angularDrag, 0.7f, 0.08f);
        }
    }

    /// <summary>
    /// The prop is granted only if GameData.GetDailyGift succeeds; otherwise nothing happens and
    /// the view stays open.
    /// </summary>
    private void GetGift() {
        #region 获得礼物
        if (GameData.GetDailyGift()) {
            float angle = luckWheel.transform.eulerAngles.z;//获取当前转盘z轴角度
            // 角度为0,2,5时：地洞+1
            // 角度为1,4,6时：雷达+1
            // 角度为3,7时：魔杖+1
            switch ((int)Mathf.Abs(angle / 45.0f)) {
                case 0:
                case 2:
                case 5:
                    #region 地洞+1
                    Prop.ChangeCount(PropType.炸弹消除, 1);
                    TJGA.T0H("d_bb", PropType.炸弹消除, 1, GameControl.LevelID);
                    #endregion
                    break;
                case 1:
                case 4:
                case 6:
                    #region 雷达+1
                    Prop.ChangeCount(PropType.刷新顺序, 1);
                    TJGA.T0H("d_rf", PropType.刷新顺序, 1, GameControl.LevelID);
                    #endregion
                    break;
                case 3:
                case 7:
                    #region 魔杖+1
                    Prop.ChangeCount(PropType.Laser, 1);
                    TJGA.T0H("d_laser", PropType.Laser, 1, GameControl.LevelID);
                    #endregion
                    break;
            }
            // Redraws the info bars and any open level-select view so the new prop count shows at
            // once.
            InfoBar.RefreshAll();
            if (View<SelectLevelView>.Current != null)
                View<SelectLevelView>.Current.Refresh();
            SoundManager.Play("new/compliment.ogg", 1);
            // Waits one second so the player sees the result before the view closes.
            Timer.DelayToDo(this, () => {
                ViewRoot.Main.RemoveCurrentView();
                UnityEngine.Debug.Log("tetris_daily");
                TJSDKBase.Instance.ShowInsert(null, null);
                TJGA.HolaT0P("prize_ad");
            }, 1.0f);
        }
        #endregion
    }
    /// <summary>
    /// The callback's flag tells whether the video finished; only then is GetADDailyGift tried, and
    /// only if that succeeds is the gift date reset and the layout rebuilt.
    /// </summary>
    public void ADDailyGift() {
        TJSDKBase.Instance.AnalyzeEvent("AD_roll", null);
        TJSDKBase.Instance.AnalyzeEvent("watch", null);
        TJSDKBase.Instance.ShowIncent((ok) => {
            if (ok) {
                if (GameData.GetADDailyGift()) {
                    UnityEngine.Debug.Log("激励曝光");
                    // Sets the daily gift date to DateTime's default value.
                    GameData.DailyGiftDate = new System.DateTime();
                    Refresh();
                }
            } else {
                UnityEngine.Debug.Log("无激励");
                TJSDKBase.Instance.toastText("暂无广告");
            }
        },null);
    }
    /// <summary>
    /// While the shop is locked, a prompt appears offset up and to the right of this view, and
    /// tapping it closes it. Otherwise this view closes before the shop opens, so the two are never
    /// stacked.
    /// </summary>
    public void Shop() {
        if (GameData.ShopLocked) {
            // Shows how many more of 9 stars are needed to open the shop.
            PromptBox.Create(transform.position + (Vector3.up * 90 + Vector3.right * 165) / ViewRoot.WorldScale, string.Format(LanguageManager.Get("Collect {0} more stars\nto unlock"), 9 - GameData.StarCount), "<color=#FF6767>" + LanguageManager.Get("Store") + "</color>", "hlddd/未标题-2-恢复的_0006_图层-35.png", 1).touchClose = true;
        } else {
            ViewRoot.Main.RemoveCurrentView();
            ViewRoot.Main.OpenView(View<ShopView>.Info);
        }

    }
    public void Close() {
        ViewRoot.Main.RemoveCurrentView();
    }
    public override void OnCurrentViewESC() {
        ViewRoot.Main.RemoveCurrentView();
    }
}
