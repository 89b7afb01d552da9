// Stand-in for the maker's SDK namespaces (BelviNia.*): share platforms, the ad location state,
// cross-promotion icons (nothing shown), A/B config (no remote config: new T()), rating channels.
namespace BelviNia
{
    public enum Platform { WEIXIN }
}

namespace BelviNia.Data
{
    public static class SDKData { }
}

namespace BelviNia.TJAndroid
{
    public class CallBackInfo { }

    public class PushIconPanel
    {
        public static readonly PushIconPanel Instance = new PushIconPanel();
        public void PushClick() { }
        public void PushIconClose() { }
    }

    public static class HolaAbtConfig<T> where T : new()
    {
        public static T Get(string key) => new T();
    }
}

namespace BelviNia.TJAndroid.Ads
{
    public static class AdLocation
    {
        public enum AdLocState { Close, Open }
    }
}

namespace BelviNia.Rate
{
    public static class RateApp
    {
        public enum Channel
        {
            unknown, appstore, google, oppo, vivo, huawei, meizu, jinli, lenovo, coolpay, yyb, qihoo, xiaomi, m4399, jiuyou, baidu,
            nubia, samsung, taptap, haoyou, xiaoqi, youyi, sougou, anzhi, ppzs, mmy, dangle, cczs, guopan, yyh, mzw, tongbu, yiwan
        }
    }
}
