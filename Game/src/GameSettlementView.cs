/*
 * Shows a passed level's score, high score, progress and added stars, and offers one revive choice
 * behind a single button. EXAwake loads the completion sound; EXStart settles reliveStep and sets
 * the button icon and label to match. Settlement fills the labels, starts SettlementAnimation and
 * plays the sound when sound is on. TimeReversal then runs the revive path stored in reliveStep,
 * and every successful path ends in GameControl.Instance.TimeReversal. The navigation and share
 * handlers forward to GameControl and then log an analytics event.
 */
using UnityEngine.UI;
using UnityEngine;
using BelviNia.TJAndroid;
using BelviNia.TJAndroid.Ads;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Result screen that also offers a revive through a Spin item, a rewarded ad or a small payment.
/// </summary>
public class GameSettlementView : View<GameSettlementView>
{
    public Text settlementTitleText;
    public Text settlementProgressText;
    public Text settlementScoreText;
    public Text settlementHighScoreText;
    public Text settlementAddStarText;
    public Text settlementAddPropText;
    public Text settlementShareText;

    /// <summary>
    /// Label under the revive button: EXStart first sets the localized prompt, and the payment
    /// branches then overwrite it with the price text.
    /// </summary>
    public Text timeReversalInfoText;

    public GameObject settlementTitle;
    public GameObject settlementScores;
    public GameObject settlementIcons;
    public GameObject settlementFoeward;
    public GameObject settlementShare;
    public GameObject settlementPlate;
    public GameObject settlementNext;
    public GameObject settlementRestart;

    public Image settlementBG;
    public Image lightImage;

    /// <summary>
    /// Icon of the revive button; only the rewarded-ad path uses the ad variant of the Spin icon.
    /// </summary>
    public Image settlementTimeReversal;

    /// <summary>
    /// Stays null until EXAwake adds the component, so Settlement must not run before EXAwake.
    /// </summary>
    AudioSource AS;

    /// <summary>
    /// Spin道具、广告、付费标记
    /// </summary>
    private int reliveStep;

    public override void EXAwake()
    {
        base.EXAwake();

        PushIconPanel.Instance.PushClick();

        // A fresh AudioSource is added to this view's object, with its clip loaded here so it is
        // ready when Settlement calls Play.
        AS = gameObject.AddComponent<AudioSource>();
        AS.clip = SoundManager.Load("new/levelcompleted2.ogg");
        AS.volume = 0.7f;
    }

    /// <summary>
    /// Picks the revive path once when the screen starts; TimeReversal reuses this choice even if
    /// counts change later.
    /// </summary>
    public override void EXStart()
    {
        base.EXStart();

        // Set before the branches, so only the paths that show a price need to replace it.
        timeReversalInfoText.text = LanguageManager.Get("Use Super Rotation to take you back!");
        // An owned Spin item is tried first, so it is used before any ad or payment is offered.
        if (Prop.GetCount(PropType.Spin) > 0)
        {
            // reliveStep codes are 1 for the owned item, 2 for a rewarded ad and 3 for payment;
            // TimeReversal switches on these exact values.
            reliveStep = 1;
            settlementTimeReversal.sprite = SpriteManager.Load(Prop.NormalIconPath(PropType.Spin));
        }
        else if (GameControl.ADTimeReversalCount > 0)
        {
            // A revive already earned through an ad (count above zero) sends the player straight
            // to payment, even if ads are available; for example, count 1 with no Spin item gives
            // step 3.
            reliveStep = 3;
            timeReversalInfoText.text = "1元";
            settlementTimeReversal.sprite = SpriteManager.Load(Prop.NormalIconPath(PropType.Spin));
        }
        else if (TJSDKBase.Instance.GetAdLocState() == AdLocation.AdLocState.Open)
        {
            reliveStep = 2;
            // The ad icon tells the player the revive costs watching an ad rather than an item.
            settlementTimeReversal.sprite = SpriteManager.Load(Prop.ADIconPath(PropType.Spin));
        }
        else
        {
            // Reached when there is no item, no earlier ad revive, and the ad location is not
            // open.
            reliveStep = 3;
            timeReversalInfoText.text = "1元";
            settlementTimeReversal.sprite = SpriteManager.Load(Prop.NormalIconPath(PropType.Spin));
        }
        Debug.Log("Prop.GetCount(Prop.PropType.Spin) = " + Prop.GetCount(PropType.Spin));
        Debug.Log("GameControl.ADTimeReversalCount = " + GameControl.ADTimeReversalCount);
        Debug.Log("reliveStep = " + reliveStep);

        Debug.Log("----------GameSettlementView-----EXStart-----------------------");
        // Same rule as the other result screen: no interstitial before level 5.
        if (GameControl.LevelID >= 5)
        {
            Debug.Log("----LevelID--ShowInsert--------------");
            TJSDKBase.Instance.ShowInsert(delegate (bool ok)
            {
                if (ok)
                {
                    TJSDKBase.Instance.AnalyzeEvent("ad_Game_over");
                }
                else
                {

                }
            });
            TJSDKBase.Instance.AnalyzeEvent("game_over");
        }
    }

    /// <summary>
    /// addStar is only displayed; this screen never grants a bonus item.
    /// </summary>
    public void Settlement(int addStar)
    {
        // The value is shown with a plus sign, so 3 reads "+3" and 0 reads "+0".
        settlementAddStarText.text = ("+" + addStar);

        settlementTitleText.text = string.Format(LanguageManager.Get("Level {0} Passed!"), GameControl.LevelID);
        settlementShareText.text = string.Format(LanguageManager.Get("Yo~ I Passed level {0} in Bubble go！"), GameControl.LevelID);
        settlementScoreText.text = GameControl.Instance.score.ToString();
        settlementHighScoreText.text = GameControl.Instance.selectLevel.highScore.ToString();
        // The progress value is followed by a full-width percent sign.
        settlementProgressText.text = GameControl.Instance.progress + "％";

        StartCoroutine(SettlementAnimation());

        if (SoundManager.SoundState)
        {
            // The sound plays right away, while the coroutine still waits 3.5 seconds before
            // showing anything.
            AS.Play();
        }
    }

    /// <summary>
    /// Same entrance sequence as the other result screen; the starting positions must be read
    /// before the panels are moved off screen.
    /// </summary>
    IEnumerator SettlementAnimation()
    {
        Vector3 settlementFoewardPos = settlementFoeward.transform.localPosition;
        Vector3 settlementSharePos = settlementShare.transform.localPosition;
        Vector3 settlementPlatePos = settlementPlate.transform.localPosition;
        Vector3 settlementNextPos = settlementNext.transform.localPosition;
        Vector3 settlementRestartPos = settlementRestart.transform.localPosition;

        settlementTitle.transform.localScale = Vector3.zero;
        settlementScores.transform.localScale = Vector3.zero;
        settlementIcons.transform.localScale = Vector3.zero;
        // Each sliding panel starts one full game-resolution height below its layout spot, out of
        // view.
        settlementFoeward.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        settlementNext.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        settlementRestart.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        settlementShare.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        settlementPlate.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        lightImage.color = new Color(1, 1, 1, 0);
        settlementBG.color = Color.clear;
        lightImage.gameObject.GetComponent<RotateAnimation>().angularVelocity = -20;

        // Nothing is visible for the first 3.5 seconds, after which the backdrop and light fade in
        // over 1.5 seconds.
        yield return new WaitForSeconds(3.5f);
        // The star targets are moved under this view while keeping their world position, so they
        // appear with this screen.
        GameControl.Instance.starTargets.SetParent(transform, true);
        settlementBG.DOColor(new Color(0, 0, 0, 0.5f), 1.5f);
        lightImage.DOColor(Color.white, 1.5f);
        settlementTitle.transform.DOScale(Vector3.one, 0.3f);
        // Each wait matches the 0.3 second tween, so the title, plate, scores and icons come in
        // one after another.
        yield return new WaitForSeconds(0.3f);
        settlementPlate.transform.DOLocalMove(settlementPlatePos, 0.3f);
        yield return new WaitForSeconds(0.3f);
        settlementScores.transform.DOScale(Vector3.one, 0.3f);
        yield return new WaitForSeconds(0.3f);
        settlementIcons.transform.DOScale(Vector3.one, 0.3f);
        yield return new WaitForSeconds(0.3f);
        // The forward, next and restart panels slide in together, and share follows 0.3 seconds
        // later.
        settlementFoeward.transform.DOLocalMove(settlementFoewardPos, 0.3f);
        settlementNext.transform.DOLocalMove(settlementNextPos, 0.3f);
        settlementRestart.transform.DOLocalMove(settlementRestartPos, 0.3f);
        yield return new WaitForSeconds(0.3f);
        settlementShare.transform.DOLocalMove(settlementSharePos, 0.3f);
    }
    public void NextLevel()
    {
        GameControl.Instance.NextLevel();
        // Navigation runs first and the event is logged after it.
        TJSDKBase.Instance.AnalyzeEvent("next");
    }

    public void RestartLevel()
    {
        GameControl.Instance.RestartLevel();
        TJSDKBase.Instance.AnalyzeEvent("Again");
    }

    public void QuitLevel()
    {
        GameControl.Instance.QuitLevel();
        TJSDKBase.Instance.AnalyzeEvent("back");
    }

    public void FBShare()
    {
        GameControl.Instance.FBShare();
        TJSDKBase.Instance.AnalyzeEvent("share");
    }

    /// <summary>
    /// 超级旋风
    /// </summary>
    public void TimeReversal()
    {
        CallBackInfo callback = new CallBackInfo();
        // The switch has no default case, so a reliveStep of 0 (EXStart not yet run) makes the tap
        // do nothing.
        switch (reliveStep)
        {
            // The item is removed before the revive runs, and no count check is made here.
            case 1:
                Prop.ChangeCount(PropType.Spin, -1);
                GameControl.Instance.TimeReversal();
                // Logs the spent item as a change of -1 together with the current level.
                TJGA.T0H("end_sr", PropType.Spin, -1, GameControl.LevelID);
                TJSDKBase.Instance.AnalyzeEvent("CJXZ_1");
                TJSDKBase.Instance.AnalyzeEvent("restart_CJXZ");
                TJSDKBase.Instance.AnalyzeEvent("restart_bmx_CJXZ");
                break;
            // The ad state is checked again at tap time, because it may have closed since EXStart.
            case 2:
                if (TJSDKBase.Instance.GetAdLocState() == AdLocation.AdLocState.Open)
                {
                    // The second argument passed to ShowIncent is null.
                    TJSDKBase.Instance.ShowIncent(delegate (bool ok)
                    {
                        if (ok)
                        {
                            Debug.Log("激励曝光");
                            // The count goes up only after a completed ad, and it switches the
                            // next screen to the payment path.
                            GameControl.ADTimeReversalCount++;
                            GameControl.Instance.TimeReversal();
                            TJSDKBase.Instance.AnalyzeEvent("restart_ad");
                            TJSDKBase.Instance.AnalyzeEvent("restart_bmx_ad");
                        }
                        else
                        {
                            Debug.Log("无激励");
                            // A skipped or unavailable ad only shows a toast; no revive happens
                            // and the count is left unchanged.
                            TJSDKBase.Instance.toastText("暂无广告");
                        }
                    }, null);
                }
                else
                {
                    // Add comes before the purchase and Sub runs in both callback branches, so the
                    // protect overlay is always removed after the purchase reports its result.
                    ProtectImage.Add(true);
                    // When the ad has closed, this falls back to the same payment as step 3, but
                    // on success it logs TJGA.T0E instead of showing a message or the pay events.
                    TJSDKBase.Instance.PayAndroid("1", "1个超级旋风", "1个超级旋风", delegate (bool ok)
                        {
                            if (ok)
                            {
                                ProtectImage.Sub();
                                GameControl.Instance.TimeReversal();
                                TJGA.T0E();
                            }
                            else
                            {
                                ProtectImage.Sub();
                            }
                        }
                    );
                }
                break;
            case 3:
                // The protect overlay goes up before the purchase starts and is removed in both
                // callback branches.
                ProtectImage.Add(true);
                TJSDKBase.Instance.PayAndroid("1", "1个超级旋风", "1个超级旋风", delegate (bool ok)
                {
                    if (ok)
                    {
                        ProtectImage.Sub();
                        GameControl.Instance.TimeReversal();
                        // Only this path confirms the purchase to the player and records the paid
                        // amount for analytics.
                        TJAPP.ShowMessage("1个超级旋风购买成功!");
                        TJSDKBase.Instance.AnalyzeEvent("CJXZ_JX");
                        TJSDKBase.Instance.AnalyzePay("1", "1个超级旋风");
                    }
                    else
                    {
                        ProtectImage.Sub();
                        // A failed purchase shows a message and leaves the game state unchanged.
                        TJAPP.ShowMessage("购买失败");
                    }
                });
                // This runs right after starting the purchase, before the result is known.
                TJGA.T0D("Super Rotation+1", TJIAP.GetPrice(TJIAP.PurchaseType._1个超级旋风));
                break;
        }
    }
}
