/*
 * Lets a tester pick a channel name from a Dropdown and ask TJSDKBase to rate the game for that
 * channel. Start calls Setup, then fills the Dropdown from the channels list. ButtonClick, which
 * must be wired to a UI button, reads the caption text and parses it into RateApp.Channel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BelviNia;
using BelviNia.Rate;

public class RateTest : MonoBehaviour {

    public Dropdown dropDownItem;
	
    /// <summary>
    /// Each entry must match a RateApp.Channel member name exactly, because Enum.Parse is
    /// case-sensitive and throws for an unknown name.
    /// </summary>
    List<string> channels = new List<string> ();

    void Start(){
        TJSDKBase.Instance.Setup ();

        channels.Add ("unknown");
        channels.Add ("appstore");
        channels.Add ("google");
        channels.Add ("oppo");
        channels.Add ("vivo");
        channels.Add ("huawei");
        channels.Add ("meizu");
        channels.Add ("jinli");
        channels.Add ("lenovo");
        channels.Add ("coolpay");
        channels.Add ("yyb");
        channels.Add ("qihoo");
        channels.Add ("xiaomi");
        channels.Add ("m4399");
        channels.Add ("jiuyou");
        channels.Add ("baidu");
        channels.Add ("nubia");
        channels.Add ("samsung");
        channels.Add ("taptap");
        channels.Add ("haoyou");
        channels.Add ("xiaoqi");
        channels.Add ("youyi");
        channels.Add ("sougou");
        channels.Add ("anzhi");
        channels.Add ("ppzs");
        channels.Add ("mmy");
        channels.Add ("dangle");
        channels.Add ("cczs");
        channels.Add ("guopan");
        channels.Add ("yyh");
        channels.Add ("mzw");
        channels.Add ("tongbu");
        channels.Add ("yiwan");
        UpdateDropDownItem (channels);
    }

    void UpdateDropDownItem(List<string> showNames)
    {
        // Existing options are cleared first, so calling this again replaces the list and does not
        // append to it.
        dropDownItem.options.Clear ();
        for (int i = 0; i < showNames.Count; i++) 
        {
            Dropdown.OptionData optionDataTemp = new Dropdown.OptionData ();
            optionDataTemp.text = showNames [i];
            dropDownItem.options.Add (optionDataTemp);
        }
        // The caption is set directly to the first name, here "unknown". An empty list would throw
        // here.
        dropDownItem.captionText.text = showNames[0];
    }

    public void ButtonClick()
    {
        // Parses the caption text, not the Dropdown's value index. The two match once the user
        // picks an option, because picking updates the caption.
        TJSDKBase.Instance.RateGame ((RateApp.Channel) System.Enum.Parse (typeof(RateApp.Channel),dropDownItem.captionText.text));
    }
}
