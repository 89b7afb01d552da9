using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BelviNia;
using BelviNia.Rate;

public class RateTest : MonoBehaviour {

    public Dropdown dropDownItem;
	
    /// <summary>
    /// Each entry must spell a RateApp.Channel member exactly, because ButtonClick parses the
    /// chosen text back into that enum.
    /// </summary>
    List<string> temoNames = new List<string> ();

    void Start(){
        TJSDKBase.Instance.Setup ();

        temoNames.Add ("unknown");
        temoNames.Add ("appstore");
        temoNames.Add ("google");
        temoNames.Add ("oppo");
        temoNames.Add ("vivo");
        temoNames.Add ("huawei");
        temoNames.Add ("meizu");
        temoNames.Add ("jinli");
        temoNames.Add ("lenovo");
        temoNames.Add ("coolpay");
        temoNames.Add ("yyb");
        temoNames.Add ("qihoo");
        temoNames.Add ("xiaomi");
        temoNames.Add ("m4399");
        temoNames.Add ("jiuyou");
        temoNames.Add ("baidu");
        temoNames.Add ("nubia");
        temoNames.Add ("samsung");
        temoNames.Add ("taptap");
        temoNames.Add ("haoyou");
        temoNames.Add ("xiaoqi");
        temoNames.Add ("youyi");
        temoNames.Add ("sougou");
        temoNames.Add ("anzhi");
        temoNames.Add ("ppzs");
        temoNames.Add ("mmy");
        temoNames.Add ("dangle");
        temoNames.Add ("cczs");
        temoNames.Add ("guopan");
        temoNames.Add ("yyh");
        temoNames.Add ("mzw");
        temoNames.Add ("tongbu");
        temoNames.Add ("yiwan");
        UpdateDropDownItem (temoNames);
    }

    void UpdateDropDownItem(List<string> showNames)
    {
        dropDownItem.options.Clear ();
        for (int i = 0; i < showNames.Count; i++) 
        {
            Dropdown.OptionData optionDataTemp = new Dropdown.OptionData ();
            optionDataTemp.text = showNames [i];
            dropDownItem.options.Add (optionDataTemp);
        }
        // Clearing and refilling options leaves the caption as it was, so it is set by hand.
        // showNames must not be empty.
        dropDownItem.captionText.text = showNames[0];
    }

    public void ButtonClick()
    {
        // The caption text is read rather than the dropdown value. Enum.Parse is case-sensitive
        // and throws on a name that is not in the enum.
        TJSDKBase.Instance.RateGame ((RateApp.Channel) System.Enum.Parse (typeof(RateApp.Channel),dropDownItem.captionText.text));
    }
}
