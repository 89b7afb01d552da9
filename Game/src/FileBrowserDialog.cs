/*
 * Shows a full-screen FileBrowser and hands the chosen path to a caller.
 */
using System;
using UnityEngine;

public class FileBrowserDialog : MonoBehaviour
{
	private FileBrowser browser;

	private void OnGUI()
	{
	    // browser stays null until CreateDialog assigns it, so nothing is drawn before that.
	    if (browser != null)
            browser.OnGUI();
	}

    /// <summary>
    /// 创建简易文件对话框
    /// </summary>
    /// <param name="callback">回调返回选中文件</param>
	public static void CreateDialog(Action<string> callback)
	{
		GameObject go = new GameObject("FileBrowserDialog");
		var dialog = go.AddComponent<FileBrowserDialog>();
		dialog.browser = new FileBrowser(new Rect(0, 0, Screen.width, Screen.height), "选择文件", path =>
		{
		    if (callback != null)
		    {
                callback(path);
		        // The captured GameObject is destroyed one second after the callback runs.
		        Destroy(go,1f);
            }
		});
	}
}
