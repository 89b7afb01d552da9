/*
 * Builds and animates the level-complete screen. EXAwake attaches an AudioSource with the
 * completion sound. From level 5 up it also calls TJSDKBase.Instance.ShowInsert and records
 * events. Settlement(addStar) must come after EXAwake because it plays that AudioSource: it fills
 * the texts, may grant one random prop, starts SettlementAnimation and plays the sound.
 * SettlementAnimation hides every panel, waits, then brings the panels back one at a time with
 * DOTween tweens. The button handlers only forward to GameControl.Instance.
 */
using UnityEngine.UI;
using UnityEngine;
using BelviNia.TJAndroid;
using System;
using System.Collections;
using DG.Tweening;

public class GameSettlement2View : View<GameSettlement2View>
{
    public Text settlementTitleText;
    public Text settlementProgressText;
    public Text settlementScoreText;
    public Text settlementHighScoreText;
    public Text settlementAddStarText;
    public Text settlementAddPropText;
    public Text settlementShareText;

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

    public Image settlementAddPropImage;

    /// <summary>
    /// Created in EXAwake and played in Settlement, so Settlement depends on EXAwake having run
    /// first.
    /// </summary>
    AudioSource AS;

    public override void EXAwake()
    {
        base.EXAwake();

        PushIconPanel.Instance.PushClick();

        AS = gameObject.AddComponent<AudioSource>();
        AS.clip = SoundManager.Load("new/levelcompleted2.ogg");
        AS.volume = 0.7f;

        Debug.Log("---------GameSettlement2View---------------------EXAwake---------------");

        // Levels below 5 skip both the ShowInsert request and the "game_over" event.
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
            // Recorded straight after the request, whatever the callback later reports;
            // "ad_Game_over" is recorded only when the callback gets true.
            TJSDKBase.Instance.AnalyzeEvent("game_over");
        }
    }

    public void Settlement(int addStar)
    {
        // For example, 3 stars shows "+3".
        settlementAddStarText.text = ("+" + addStar);

        GameParamAbt w_abt = HolaAbtConfig<GameParamAbt>.Get("Ngame_start");
        // Random.Range with ints excludes 100, so it yields 0 to 99. A WinerGift of 30 passes 30
        // of those 100 values, about a 30% chance; 0 never passes. Zero added stars never gives a
        // gift.
        if (addStar > 0 && UnityEngine.Random.Range(0, 100) < w_abt.WinerGift)
        {
            // Kept as Spin if k matches none of the cases below.
            PropType type = PropType.Spin;
            // k indexes this array, so the switch cases must stay in the same order as the weights
            // (Laser, BubbleBomb, Refresh, BubbleRepellent, SuperRotation).
            int k = MyTool.MyRandom(
                    new float[] { w_abt.Laser_p, w_abt.BubbleBomb_p, w_abt.Refresh_p, w_abt.BubbleRepellent_p, w_abt.SuperRotation_p }
                    );
            switch (k)
            {
                case 0:
                    type = PropType.Laser;
                    break;
                case 1:
                    type = PropType.炸弹消除;
                    break;
                case 2:
                    type = PropType.刷新顺序;
                    break;
                case 3:
                    type = PropType.震荡消除;
                    break;
                case 4:
                    type = PropType.Spin;
                    break;
            }
            Prop.ChangeCount(type, 1);
            // The prop text and icon are set only in this branch; without a gift they keep
            // whatever the prefab holds.
            settlementAddPropText.text = "+1";
            settlementAddPropImage.sprite = SpriteManager.Load(Prop.NormalIconPath(type));

            TJGA.T0H("star_3", type, 1, GameControl.LevelID);
        }
        // The English text is the lookup key, and the level fills {0}; for level 12 an
        // untranslated key gives "Level 12 Passed!".
        settlementTitleText.text = string.Format(LanguageManager.Get("Level {0} Passed!"), GameControl.LevelID);
        settlementShareText.text = string.Format(LanguageManager.Get("Yo~ I Passed level {0} in Bubble go！"), GameControl.LevelID);
        settlementScoreText.text = GameControl.Instance.score.ToString();
        settlementHighScoreText.text = GameControl.Instance.selectLevel.highScore.ToString();
        settlementProgressText.text = GameControl.Instance.progress + "％";

        // The sound plays at once, while the panels stay hidden for the first 3.5 seconds of the
        // coroutine.
        StartCoroutine(SettlementAnimation());
        
        if (SoundManager.SoundState)
        {
			AS.Play();
        }
    }

    IEnumerator SettlementAnimation()
    {
        // The positions set in the editor are saved first because they are the targets that the
        // panels slide back to.
        Vector3 settlementFoewardPos = settlementFoeward.transform.localPosition;
        Vector3 settlementSharePos = settlementShare.transform.localPosition;
        Vector3 settlementPlatePos = settlementPlate.transform.localPosition;
        Vector3 settlementNextPos = settlementNext.transform.localPosition;
        Vector3 settlementRestartPos = settlementRestart.transform.localPosition;

        settlementTitle.transform.localScale = Vector3.zero;
        settlementScores.transform.localScale = Vector3.zero;
        settlementIcons.transform.localScale = Vector3.zero;
        // Pushing a panel down by a full screen height puts it below the visible area, so it can
        // slide up into place.
        settlementFoeward.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        settlementNext.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        settlementRestart.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        settlementShare.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        settlementPlate.transform.localPosition = Vector3.down * ViewRoot.GameResolution.y;
        lightImage.color = new Color(1, 1, 1, 0);
        settlementBG.color = Color.clear;
        lightImage.gameObject.GetComponent<RotateAnimation>().angularVelocity = -20;

        // Nothing appears for 3.5 seconds.
        yield return new WaitForSeconds(3.5f);
        // Passing true keeps starTargets at its world position while it becomes a child of this
        // view.
        GameControl.Instance.starTargets.SetParent(transform, true);
        // These two fades last 1.5 seconds and are not awaited, so they run alongside the steps
        // that follow.
        settlementBG.DOColor(new Color(0, 0, 0, 0.5f), 1.5f);
        lightImage.DOColor(Color.white, 1.5f);
        // Each tween lasts 0.3 seconds and each wait matches it, so the steps run one after
        // another: title at 3.5 s, plate at 3.8 s, scores at 4.1 s, icons at 4.4 s, the three
        // buttons at 4.7 s, and share from 5.0 s to 5.3 s.
        settlementTitle.transform.DOScale(Vector3.one, 0.3f);
        yield return new WaitForSeconds(0.3f);
        settlementPlate.transform.DOLocalMove(settlementPlatePos, 0.3f);
        yield return new WaitForSeconds(0.3f);
        settlementScores.transform.DOScale(Vector3.one, 0.3f);
        yield return new WaitForSeconds(0.3f);
        settlementIcons.transform.DOScale(Vector3.one, 0.3f);
        yield return new WaitForSeconds(0.3f);
        settlementFoeward.transform.DOLocalMove(settlementFoewardPos, 0.3f);
        settlementNext.transform.DOLocalMove(settlementNextPos, 0.3f);
        settlementRestart.transform.DOLocalMove(settlementRestartPos, 0.3f);
        yield return new WaitForSeconds(0.3f);
        settlementShare.transform.DOLocalMove(settlementSharePos, 0.3f);
    }
    /// <summary>
    /// This handler and the three after it hold no logic of their own and pass straight through to
    /// GameControl.Instance.
    /// </summary>
    public void NextLevel()
    {
        GameControl.Instance.NextLevel();
    }

    public void RestartLevel()
    {
        GameControl.Instance.RestartLevel();
    }

    public void QuitLevel()
    {
        GameControl.Instance.QuitLevel();
    }

    public void FBShare()
    {
        GameControl.Instance.FBShare();
    }
}
