// Stand-in for the maker's SDK (ads, billing, share, analytics, rating), not rebuilt: ads are never
// ready and answer false, the ad location answers closed, billing answers unpaid, share answers
// false; analytics, toasts and messages log a line.
using System;
using System.Collections.Generic;
using UnityEngine;
using BelviNia;
using BelviNia.Rate;
using BelviNia.TJAndroid;
using BelviNia.TJAndroid.Ads;

public class TJSDKBase
{
    public static readonly TJSDKBase Instance = new TJSDKBase();

    // The stand-in's own switch for tests: what PayAndroid answers. Only a test's own call sets it.
    public static bool PayAnswerForTests;

    public bool hasAds = true, hasPay = true, hasShare = true, hasAnalyze = true;
    public string sharePath = "";

    public void Setup() { }
    public void SetAdLocCallBack(Action callback) => callback?.Invoke();
    public AdLocation.AdLocState GetAdLocState() => AdLocation.AdLocState.Close;
    public void QuitGame() => Debug.Log("TJSDKBase.QuitGame");

    public void ShowBanner(Action<bool> callback) => callback?.Invoke(false);
    public void CloseBanner() { }
    public bool IsInsertReady() => false;
    public void ShowInsert(Action<bool> callback, CallBackInfo info = null) => callback?.Invoke(false);
    public bool IsIncentInsertReady() => false;
    public void ShowIncentInsert(Action<bool> callback) => callback?.Invoke(false);
    public bool IsIncentReady() => false;
    public void ShowIncent(Action<bool> callback, CallBackInfo info = null) => callback?.Invoke(false);
    public void toastText(string text) => Debug.Log("TJSDKBase.toastText " + text);

    public void PayAndroid(string money, string payName, string payDesc, Action<bool> callback)
    {
        Debug.Log("TJSDKBase.PayAndroid " + money + " " + payName + " -> " + PayAnswerForTests);
        callback?.Invoke(PayAnswerForTests);
    }

    public void Share(string title, string text, string imagePath, string url, Action<bool> callback, CallBackInfo info = null) => callback?.Invoke(false);
    public void Share(Platform platform, string title, string text, string imagePath, string url, Action<bool> callback) => callback?.Invoke(false);

    public void AnalyzeEvent(string id, Dictionary<string, string> data = null)
        => Debug.Log("TJSDKBase.AnalyzeEvent " + id + (data == null ? "" : " " + string.Join(",", data)));
    public void AnalyzePay(string money, string payName, Dictionary<string, string> data = null)
        => Debug.Log("TJSDKBase.AnalyzePay " + money + " " + payName);

    public void RateGame(RateApp.Channel channel) => Debug.Log("TJSDKBase.RateGame " + channel);
}

public static class TJGA
{
    static void L(string name, params object[] args) => Debug.Log("TJGA." + name + "(" + string.Join(", ", args) + ")");

    public static void Event(string id) => L(nameof(Event), id);
    public static void StartLevel(string level) => L(nameof(StartLevel), level);
    public static void FinishLevel(string level) => L(nameof(FinishLevel), level);
    public static void FailLevel(string level, string reason) => L(nameof(FailLevel), level, reason);
    public static void Bonus(string item, int count, int source) => L(nameof(Bonus), item, count, source);
    public static void SetUserLevel(int level) => L(nameof(SetUserLevel), level);
    public static void T0C(string id, int value) => L(nameof(T0C), id, value);
    public static void T0D(string id, int price) => L(nameof(T0D), id, price);
    public static void T0E() => L(nameof(T0E));
    public static void T0H(string id, object prop, int count, int level) => L(nameof(T0H), id, prop, count, level);
    public static void HolaT03() => L(nameof(HolaT03));
    public static void HolaT05() => L(nameof(HolaT05));
    public static void HolaT06(string id) => L(nameof(HolaT06), id);
    public static void HolaT07(int level) => L(nameof(HolaT07), level);
    public static void HolaT08(int level) => L(nameof(HolaT08), level);
    public static void HolaT09(int level, int win, int stars, int score, int time) => L(nameof(HolaT09), level, win, stars, score, time);
    public static void HolaT0O(string id) => L(nameof(HolaT0O), id);
    public static void HolaT0P(string id) => L(nameof(HolaT0P), id);
    public static void HolaT0R(string id) => L(nameof(HolaT0R), id);
}

public static class TJAPP
{
    public static void ShowMessage(string text) => Debug.Log("TJAPP.ShowMessage " + text);
    public static void Quit() => Debug.Log("TJAPP.Quit");
}

public static class TJIAP
{
    public enum PurchaseType { 豪华礼包, 超级礼包, 泡泡礼包, 每日礼包, _5个震荡消除, _5个更换弹夹, _5个炸弹消除, _5个引导线, _5个超级旋风, _1个超级旋风 }

    // The amounts the game names for each type (ShopProductItem, the 1-yuan revive).
    static readonly int[] prices = { 25, 12, 8, 3, 3, 3, 3, 3, 5, 1 };

    public static int GetPrice(PurchaseType type) => prices[(int)type];
    public static string GetPID(PurchaseType type) => type.ToString();
}
