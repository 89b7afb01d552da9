/*
 * Drives a test screen for TJSDKBase. Start calls Setup and then registers a callback that logs
 * GetAdLocState, and Escape calls QuitGame. OnGUI draws rows of buttons in four groups, shown only
 * when the matching hasAds, hasPay, hasShare or hasAnalyze flag is true. Each button calls one SDK
 * method and, where the method takes one, passes a lambda that logs the boolean result. The quit
 * row is drawn whatever the flags say.
 */
using System;
using System.Collections.Generic;
using BelviNia;
using UnityEngine;

public class Demo : MonoBehaviour
{
    #region 回调
    /// <summary>
    /// 插屏广告回调
    /// </summary>
    static Action interactiveCallBack;
    /// <summary>
    /// 激励插屏广告回调
    /// </summary>
    static Action<bool> rewardInteractiveCallBack;
    /// <summary>
    /// 激励视频广告回调
    /// </summary>
    static Action<bool> rewardCallBack;
    /// <summary>
    /// 分享回调
    /// </summary>
    static Action<bool> shareCallBack;
    /// <summary>
    /// 展示横幅
    /// </summary>
    static Action<bool> showBannerCallBack;
    /// <summary>
    /// 展示插屏
    /// </summary>
    static Action<bool> showInsertCallBack;
    /// <summary>
    /// 展示激励插屏
    /// </summary>
    static Action<bool> showIncentInsertCallBack;
    /// <summary>
    /// 展示激励视频
    /// </summary>
    static Action<bool> showIncentCallBack;
    #endregion
    void Start()
    {
        TJSDKBase.Instance.Setup();

        // The callback is registered after Setup, so it reads the state through the same Instance.
        TJSDKBase.Instance.SetAdLocCallBack(() =>
        {
            Debug.Log("接收到屏蔽回调:" + TJSDKBase.Instance.GetAdLocState());
        });
    }

    void Update()
    {
        // On Android, Unity reports the system back button as KeyCode.Escape, so the back button
        // also quits.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            TJSDKBase.Instance.QuitGame();
        }
    }

    /// <summary>
    /// Unity can call OnGUI several times per frame, once per GUI event. GUILayout.Button returns
    /// true only on the event that completes the click, so each SDK call runs once per click.
    /// </summary>
    private void OnGUI()
    {
        if (TJSDKBase.Instance.hasAds)
        {
            GUILayout.BeginHorizontal();
            // Paired buttons each take half the width, and Screen.width / 2 is integer division: a
            // 1080-pixel-wide screen gives 540 per button. Every row is a tenth of the screen
            // height.
            if (GUILayout.Button("展示横幅", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                TJSDKBase.Instance.ShowBanner((success) => { Debug.Log(success ? "横幅已展示" : "横幅展示失败"); });
            }
            if (GUILayout.Button("关闭横幅", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                TJSDKBase.Instance.CloseBanner();
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("展示插屏", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                TJSDKBase.Instance.ShowInsert((success) => { Debug.Log(success ? "插屏已展示" : "插屏展示失败"); });
            }
            if (GUILayout.Button("检测插屏状态", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                bool isReady = TJSDKBase.Instance.IsInsertReady();
                Debug.Log("插屏状态:" + isReady);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("展示激励插屏", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                TJSDKBase.Instance.ShowIncentInsert((success) => { Debug.Log(success ? "激励插屏已展示" : "激励插屏展示失败"); });
            }
            if (GUILayout.Button("检测激励插屏状态", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                bool isReady = TJSDKBase.Instance.IsIncentInsertReady();
                Debug.Log("激励插屏状态:" + isReady);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("展示激励广告", GUILayout.Width(Screen.width), GUILayout.Height(Screen.height / 10f)))
            {
                // The incentive ad is shown only when IsIncentReady is true. Otherwise the click
                // does nothing and logs nothing.
                if (TJSDKBase.Instance.IsIncentReady())
                    TJSDKBase.Instance.ShowIncent((success) => { Debug.Log(success ? "激励广告已展示" : "激励广告展示失败"); });
            }
            GUILayout.EndHorizontal();
        }

        if (TJSDKBase.Instance.hasPay)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("支付", GUILayout.Width(Screen.width), GUILayout.Height(Screen.height / 10f)))
            {
                // The first argument is the string "1".
                TJSDKBase.Instance.PayAndroid(1.ToString(), "20钻石", "获得20钻石", (success) => { Debug.Log(success ? "支付成功" : "支付失败"); });
            }
            GUILayout.EndHorizontal();
        }

        if (TJSDKBase.Instance.hasShare)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("分享", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                // Share is called without a platform here. The next button uses the overload that
                // takes Platform.WEIXIN first.
                TJSDKBase.Instance.Share("分享标题", "分享内容", null, TJSDKBase.Instance.sharePath, (success) => { Debug.Log(success ? "分享成功" : "分享失败"); });
            }
            if (GUILayout.Button("分享(微信)", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                TJSDKBase.Instance.Share(Platform.WEIXIN, "分享标题", "分享内容", null, TJSDKBase.Instance.sharePath, (success) => { Debug.Log(success ? "分享成功" : "分享失败"); });
            }
            GUILayout.EndHorizontal();
        }

        if (TJSDKBase.Instance.hasAnalyze)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("事件1", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                TJSDKBase.Instance.AnalyzeEvent("自定义事件1");
            }
            if (GUILayout.Button("事件2 (含字典参数)", GUILayout.Width(Screen.width / 2), GUILayout.Height(Screen.height / 10f)))
            {
                // The event data maps names to string values, so numbers such as 500 are passed as
                // text.
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("addCoin", "500");
                data.Add("addDiamond", "20");
                TJSDKBase.Instance.AnalyzeEvent("自定义事件2", data);
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("退出游戏", GUILayout.Width(Screen.width), GUILayout.Height(Screen.height / 10f)))
        {
            TJSDKBase.Instance.QuitGame();
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Reads a public static field of BelviNia.Data.SDKData by name through reflection.
    /// GetValue(null) is used because a static field has no instance. It returns null when no field
    /// has that name.
    /// </summary>
    private string GetSDKDataValue(string valueName)
    {
        string dataValue = null;
        if(typeof(BelviNia.Data.SDKData).GetField(valueName) != null)
        {
            dataValue = typeof(BelviNia.Data.SDKData).GetField(valueName).GetValue(null).ToString();
        }
        return dataValue;
    }
}
